/*
 * Defines a list cell for a notification: a picture on the left spanning three rows, the name and
 * description stacked to its right, and a type icon with the date under them. Every shown value is
 * filled through bindings on the item. The only code run per item is OnBindingContextChanged,
 * which tints the row when the item is unread. It sets the colour through the notificationStack
 * field because the tint goes on the outer stack, not on the grid.
 */
using Xamarin.Forms;

namespace JalnoTo.Views.Templates
{
    class NotificationCell : ViewCell
    {
        Label _name, _description, _date;
        Image _icon, _type;
        StackLayout notificationStack;

        public NotificationCell()
        {
            _icon = new Image();
            _icon.SetBinding(Image.SourceProperty, "Picture");
            _icon.HeightRequest = 60;

            _name = new Label();
            _name.SetBinding(Label.TextProperty, "Name");
            _name.TextColor = Color.Black;
            _name.VerticalOptions = LayoutOptions.FillAndExpand;

            _description = new Label();
            _description.SetBinding(Label.TextProperty, new Binding("Description", BindingMode.OneWay));
            _description.TextColor = Helpers.Styles.List.GrisOscuro;

            _date = new Label();
            _date.SetBinding(Label.TextProperty, "Date");
            _date.TextColor = Helpers.Styles.List.GrisOscuro;

            _type = new Image();
            // The Type value goes through the IconNotifications converter to become the image
            // source.
            _type.SetBinding(Image.SourceProperty, new Binding("Type", converter: new Helpers.IconNotifications()));

            // Three auto-sized rows and three auto-sized columns. Each child below is placed by
            // left, right, top and bottom, with the right and bottom bounds exclusive.
            var container = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                RowDefinitions =
				{
					new RowDefinition { Height = new GridLength(5, GridUnitType.Auto) },
					new RowDefinition { Height = new GridLength(5, GridUnitType.Auto) },
					new RowDefinition { Height = new GridLength(5, GridUnitType.Auto) },

				},
                ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = GridLength.Auto }
				}
            };


            // The icon covers column 0 across rows 0 to 2. The name and the description each span
            // columns 1 and 2, and the last row splits into the type in column 1 and the date in
            // column 2.
            container.Children.Add(_icon, 0, 1, 0, 3);
            container.Children.Add(_name, 1, 3, 0, 1);
            container.Children.Add(_description, 1, 3, 1, 2);
            container.Children.Add(_type, 1, 2, 2, 3);
            container.Children.Add(_date, 2, 3, 2, 3);



            notificationStack = new StackLayout
            {

                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(10, 0, 10, 0),
                Children = 
                { container }
            };


            View = notificationStack;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The context is a NotificationsModel, or null once the row leaves the list.
            var item = (Models.NotificationsModel)BindingContext;
            // A read item, or none, gets the default colour back, so a recycled cell does not keep
            // the highlight of an unread item.
            if(item != null && item.IsRead == false)
            {
                notificationStack.BackgroundColor = Color.FromHex("EECB9B");
            }
            else
            {
                notificationStack.BackgroundColor = Color.Default;
            }
        }
    }
}
