/*
 * Builds a list row showing a bound date on the left, a bound name beside it and a type icon
 * pushed to the right edge. Both labels get their text through bindings with converters, but the
 * icon has no binding. OnBindingContextChanged reads the item's Type and sets the image file name
 * by hand, so the constructor must already have created tiperace when a binding context arrives.
 */
using System;
using Xamarin.Forms;
using JalnoTo.Helpers;
using JalnoTo.Models;

namespace JalnoTo.Views.Templates
{
    public class CalendarTemplate : ViewCell
    {
        /// <summary>
        /// Kept as a field, unlike the labels, because OnBindingContextChanged sets its Source
        /// after construction.
        /// </summary>
        private Image tiperace;

        public CalendarTemplate()
        {
            Label race, date;

            date = new Label
            {
                Font = Helpers.Styles.List.Title,
                TextColor = Helpers.Styles.PrinotorBaseColors.Accent
            };
            date.SetBinding (Label.TextProperty, new Binding ("Date", converter: new DateConverter ()));


			this.tiperace = new Image ();

            race = new Label
            {
                Font = Helpers.Styles.List.Title,
                TextColor =  Helpers.Styles.PrinotorBaseColors.GrisClaro
            };
            race.SetBinding(Label.TextProperty, new Binding("Name", converter: new RaceConverter ()));

			StackLayout fecha = new StackLayout {
				Children = { date },
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Center,
				Spacing = 0
			};

			var res = new Grid ();
			res.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			res.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });
			// The one-cell Grid with auto-sized row and column wraps the date stack, so it takes
			// only the width it needs next to the name label.
			res.Children.Add (fecha, 0, 0);

			res.VerticalOptions = LayoutOptions.CenterAndExpand;

			StackLayout texto = new StackLayout {
				Children = {
					res,
					race
				},
				Padding = new Thickness(0, 5, 0, 10),
				Orientation = StackOrientation.Horizontal,
				Spacing = 0
			};

			// EndAndExpand lets this stack take the spare width and place the icon at the right
			// end of the row.
			StackLayout imagen = new StackLayout {
				Children = {tiperace},
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				Spacing = 0
			};

			StackLayout layout = new StackLayout {
				Children = {
					texto,
					imagen
				},
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Spacing = 0
			};

			StackLayout VistaGral = new StackLayout {
				Children = {
					layout
				},
				Orientation = StackOrientation.Vertical,
				Padding = Helpers.Styles.TemplateDralelor.PaddingGeneralCelda
			};

            VistaGral.VerticalOptions = LayoutOptions.CenterAndExpand;

            // Only on Windows Phone, a line two units high is appended under the row as a
            // separator.
            Device.OnPlatform(WinPhone: () =>
            {
                VistaGral.Children.Add(new BoxView
                {
                    Color = Helpers.Styles.PrinotorBaseColors.GrisClaro,
                    HeightRequest = 2
                });
            });

            View = VistaGral;
    }

    protected override void OnBindingContextChanged ()
		{
			base.OnBindingContextChanged ();

			// A direct cast: null passes and is skipped below, but a context of any other type
			// throws InvalidCastException.
			var item = (RaceModel)BindingContext;
			if (item != null)
			{
				// For a Type of 3, iOS and Android load "icon_tipus_3.png" and Windows Phone loads
				// "Resources/icon_tipus_3.png".
				tiperace.Source = Device.OnPlatform(
					iOS: string.Format("icon_tipus_{0}.png", item.Type),
					Android: string.Format("icon_tipus_{0}.png", item.Type),
					WinPhone: string.Format("Resources/icon_tipus_{0}.png", item.Type)
				);
			}
		}
    }
}
