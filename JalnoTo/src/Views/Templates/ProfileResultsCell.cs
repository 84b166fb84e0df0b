/*
 * Builds a two-line row for a runner's result. The top line is a grid that holds the race name,
 * passed through a converter, at its natural width and pushes the finish time to the far right.
 * The bottom line is a single-row grid that holds place, distance and date, each bound through its
 * own converter or as plain text. Both lines sit in a vertical stack with no spacing between them.
 * The labels are locals, so the cell keeps no fields, and their bindings follow whatever binding
 * context the list assigns.
 */
using JalnoTo.Helpers;
using JalnoTo.Helpers.Styles;
using Xamarin.Forms;

namespace JalnoTo.Views.Templates
{
    /// <summary>
    /// A runner's result row: race name with finish time on the right, then place, distance and
    /// date below.
    /// </summary>
    class ProfileResultsCell:ViewCell
    {
        /// <summary>
        /// All views and bindings are created once here; a new binding context only refreshes the
        /// bound text, it does not rebuild the layout.
        /// </summary>
        public ProfileResultsCell()
        {
            Label race, time, place, distance, date;
            date = new Label
            {
                Font = Helpers.Styles.List.Title,
                TextColor = Helpers.Styles.List.GrisOscuro,
                HorizontalOptions = LayoutOptions.End
            };
            // With End, the date sits at the right edge of its 30% column instead of that column's
            // left edge.
            date.SetBinding(Label.TextProperty, new Binding("Date"));

            race = new Label
            {
                Font = Helpers.Styles.List.TitleBold,
                TextColor = Color.Black,
                FontSize = Device.OnPlatform(iOS: 13, Android: 15, WinPhone: 15)
            };
            race.SetBinding(Label.TextProperty, new Binding("Race", converter: new RaceConverter()));

            time = new Label
            {
                Font = Helpers.Styles.List.Title,
                TextColor = Color.Black
            };
            time.SetBinding(Label.TextProperty, "Time");

            distance = new Label
            {
                Font = Helpers.Styles.List.Title,
                TextColor = Helpers.Styles.List.GrisOscuro,
                HorizontalOptions = LayoutOptions.Center
            };
            // Center places the distance in the middle of its 20% column, between place and date.
            distance.SetBinding(Label.TextProperty, new Binding("Distance", converter: new DistanceMToKmConverter()));

            place = new Label
            {
                Font = Helpers.Styles.List.Title,
                TextColor = Helpers.Styles.List.GrisOscuro
            };
            // Place is shown through the tablet/phone string converter.
            place.SetBinding(Label.TextProperty, new Binding("Place", converter: new StringConverterTabletPhone()));

            // Star widths of 0.5, 0.2 and 0.3 split the row into 50%, 20% and 30% for place,
            // distance and date.
            Grid contenido = new Grid
            {
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition {Height=GridLength.Auto}
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width=new GridLength(0.5, GridUnitType.Star) },
                    new ColumnDefinition {Width=new GridLength(0.2, GridUnitType.Star) },
                    new ColumnDefinition {Width=new GridLength(0.3, GridUnitType.Star) }
                }
            };

            // Each label fills exactly one cell of the single row: left and right mark the column
            // span, top and bottom mark row 0.
            contenido.Children.Add(place,0,1,0,1);
            contenido.Children.Add(distance,1,2,0,1);
            contenido.Children.Add(date,2,3,0,1);
            // FillAndExpand lets the grid take the full width of the horizontal stack, so the star
            // columns share the whole row and not just the width of the text.
            contenido.HorizontalOptions = LayoutOptions.FillAndExpand;

            // The bottom padding of 5 leaves a gap under the details line before the next row or
            // the separator.
            StackLayout centrardatos = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { contenido },
                Padding = new Thickness(0, 0, 0, 5)
            };

            // End keeps the time against the right edge of the star column it sits in.
            StackLayout contenidoderecha = new StackLayout
            {
                Orientation= StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.End,
                Children = { time }
            };

            // The Auto column holds the race name at its natural width, and the star column takes
            // the rest so the time can sit at the far end.
            Grid containertotal = new Grid
            {
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition {Height=GridLength.Auto}
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width=GridLength.Auto },
                    new ColumnDefinition {Width=new GridLength(1, GridUnitType.Star) }
                }
            };

            containertotal.Children.Add(race, 0, 1, 0, 1);
            containertotal.Children.Add(contenidoderecha, 1,2,0,1);

            // Spacing 0 keeps the name line and the details line close together; children are
            // stacked in the order listed, name line first.
            StackLayout all = new StackLayout
            {
                Padding = Helpers.Styles.TemplateDralelor.PaddingGeneralCelda,
                Orientation=StackOrientation.Vertical,
                Spacing=0,
                Children={containertotal,centrardatos}
            };

            // The iOS branch is empty, so only Windows Phone gets the separator and Android gets
            // nothing.
            Device.OnPlatform(iOS:()=> { },

            WinPhone: () => {
                BoxView separador = new BoxView();
                separador.Color = PrinotorBaseColors.GrisClaro;
                separador.HeightRequest = 2;

                // Added after both lines, so the separator ends up as the last child at the bottom
                // of the row.
                all.Children.Add(separador);
            });

        

            View = all;
        }


    }
}
