/*
 * Defines a list cell for a race, filled entirely through bindings: the name centred at the top,
 * then a line with the distance, a bar and the date, and the place below.
 */
using Xamarin.Forms;

namespace JalnoTo.Views.Templates
{
    class RacesCell:ViewCell
    {
        public RacesCell()
        {
            //formato celda
            Label name = new Label();
            name.SetBinding(Label.TextProperty, "Name");
            name.TextColor = Color.FromRgb(251, 56, 0);

            Label distance = new Label();
            // The last argument is a string format, so a Distance of 5000 shows as "5000m.".
            distance.SetBinding(Label.TextProperty, new Binding("Distance", BindingMode.OneWay, null, null, "{0}m."));
            
            Label date = new Label();
            // The "{0:d}" format uses the short date pattern of the current culture.
            date.SetBinding(Label.TextProperty, new Binding("Date", BindingMode.OneWay, null, null, "{0:d}"));

            Label separator = new Label();
            // A fixed bar between the distance and the date, in the same colour as the name.
            separator.Text = "|";
            separator.TextColor = Color.FromRgb(251, 56, 0);

            Label place = new Label();
            // The "{0}" format only turns Place into its string form.
            place.SetBinding(Label.TextProperty, new Binding("Place", BindingMode.OneWay, null, null, "{0}"));

            StackLayout nameLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { name },
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            StackLayout detailsLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { distance, separator, date }
            };

            StackLayout center = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children = {nameLayout,detailsLayout,place}
            };

            View = new StackLayout
            {
                Children = { center },
                Orientation=StackOrientation.Horizontal
            };
        }
    }
}
