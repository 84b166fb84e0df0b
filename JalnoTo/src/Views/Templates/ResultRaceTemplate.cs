/*
 * Builds a list cell that shows a name beside a race-type icon. The constructor builds the layout
 * once and keeps the icon Image in a field. OnBindingContextChanged is the only place that sets
 * its Source, so the icon follows whichever RaceModel the cell is currently bound to.
 */
using System;
using Xamarin.Forms;
using JalnoTo.Views;
using System.Collections.Generic;
using JalnoTo.Models;
using JalnoTo.Helpers;
using Styles = JalnoTo.Helpers.Styles;

namespace JalnoTo.Views.Templates
{
	public class ResultRaceTemplate : ViewCell
	{
		/// <summary>
		/// Kept as a field so OnBindingContextChanged can swap its Source without searching the
		/// view tree.
		/// </summary>
		Image tiperace;

		/// <summary>
		/// Initializes a new instance of the <see cref="JalnoTo.Views.Templates.ResultRaceTemplate"/> class.
		/// </summary>
		public ResultRaceTemplate ()
		{
			//label for Title
			var TitleLabel = new Label();
			// The text comes from the item's Name through ResultRaceConverter, not straight from
			// the property.
			TitleLabel.SetBinding( Label.TextProperty, "Name", BindingMode.Default, new ResultRaceConverter());
			TitleLabel.Font = Styles.List.Title;
			TitleLabel.TextColor = Color.Black;

			//new StackLayout
			StackLayout TitleLayout = new StackLayout();

			StackLayout Icons = new StackLayout ();
			StackLayout RightIcons = new StackLayout();

			Grid CenterIcon = new Grid{RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
				ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Auto}}
			};

			//StackLayout image Center
			StackLayout ImagenCenterLayout = new StackLayout ();
			ImagenCenterLayout.Orientation = StackOrientation.Horizontal;

			CenterIcon.Children.Add (ImagenCenterLayout,0,0);

			TitleLayout.Orientation = StackOrientation.Horizontal;
			TitleLayout.Children.Add (CenterIcon);
			TitleLayout.Children.Add (TitleLabel);
			TitleLayout.Padding = new Thickness (0, 5, 0, 10);
			TitleLayout.VerticalOptions = LayoutOptions.CenterAndExpand;

			tiperace = new Image ();

			RightIcons.Orientation = StackOrientation.Horizontal;
			// EndAndExpand pushes the icon group to the right edge of the row, after the title
			// block.
			RightIcons.HorizontalOptions = LayoutOptions.EndAndExpand;
			RightIcons.Children.Add (tiperace);
			RightIcons.Padding = new Thickness (0, 0, 5, 0);

			Icons.Orientation = StackOrientation.Horizontal;
			Icons.VerticalOptions = LayoutOptions.CenterAndExpand;
			Icons.Children.Add (TitleLayout);
			Icons.Children.Add (RightIcons);

			//new StackLayout to call padding.
			StackLayout space = new StackLayout ();
			space.Orientation = StackOrientation.Vertical;
			space.VerticalOptions = LayoutOptions.CenterAndExpand;
			space.Children.Add (Icons);
			// The 2-unit BoxView adds a divider line on Windows Phone only; other platforms get
			// none.
			Device.OnPlatform (WinPhone: () => {
				space.Children.Add(new BoxView(){ Color = Styles.PrinotorBaseColors.GrisClaro, HeightRequest = 2 });
			});
			space.Padding = Styles.TemplateDralelor.PaddingGeneralCelda;
			this.View = space;
		}

		protected override void OnBindingContextChanged ()
		{
			base.OnBindingContextChanged ();
			// A null context casts to null and is skipped below; a context of any other type makes
			// this cast throw.
			var item = (RaceModel)BindingContext;
			if (item != null) {
				// An empty or null Type leaves whatever Source the icon already had.
				if (!String.IsNullOrEmpty (item.Type)) {
					// Example: Type "trail" gives "icon_tipus_trail.png" on iOS and Android and
					// "Resources/icon_tipus_trail.png" on Windows Phone.
					this.tiperace.Source = Device.OnPlatform<string>(iOS:String.Format ("icon_tipus_{0}.png", item.Type), Android:String.Format ("icon_tipus_{0}.png", item.Type), WinPhone: String.Format ("Resources/icon_tipus_{0}.png", item.Type));
				}
			}
		}
	}
}
