/*
 * Builds a menu list cell with an image on the left, a text label in the middle and a switch on
 * the right, laid out in a three-column grid. Texto and LeftImageSource only write through to
 * their child views. SwitchIsToggled stores its value in a bindable property and copies it to the
 * switch.
 */
using Xamarin.Forms;

namespace JalnoTo.Helpers.MenuCell
{
    public class MenuSwitchCell : ViewCell
    {
        public Image LeftImage;
        public Label TextLabel;
        public Switch ConnectSwitch { get; set; }

        /// <summary>
        /// Declared with Switch as owner and IsToggled as name, yet it is read and written on this
        /// cell through SwitchIsToggled. Toggles made by the user on the switch are not copied back
        /// into it here.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create<Switch, bool>(
            w => w.IsToggled, default(bool));

        public string Texto
        {
            set { TextLabel.Text = value; }
        }

        public ImageSource LeftImageSource
        {
            set { LeftImage.Source = value; }
        }

        public bool SwitchIsToggled
        {
            get { return (bool) GetValue(ValueProperty); }
            set
            {
                SetValue(ValueProperty, value);
                ConnectSwitch.IsToggled = value;
            }
        }

        public MenuSwitchCell()
        {
            LeftImage = new Image {Source = "", Aspect = Aspect.AspectFit};
            TextLabel = new Label {Text = ""};
            ConnectSwitch = new Switch {IsToggled = false};



            // The grid has auto-sized image and switch columns, with the star column between them
            // giving the label the remaining width.
            var cellWrapper = new Grid();

            cellWrapper.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Star)});
            cellWrapper.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Auto});
            cellWrapper.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)});
            cellWrapper.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Auto});
           
            cellWrapper.Children.Add(LeftImage, 0, 1, 0, 1);
            cellWrapper.Children.Add(new StackLayout {Children = {TextLabel}, VerticalOptions = LayoutOptions.Center}, 1, 2,
                0, 1);
            cellWrapper.Children.Add(new StackLayout {Children = {ConnectSwitch}, VerticalOptions = LayoutOptions.Center}, 2, 3,
                0, 1);
            cellWrapper.Padding = new Thickness(5, 0, 10, 0);
            
            // Only on Windows Phone is the label made black and large. The white background below
            // applies on every platform.
            Device.OnPlatform(WinPhone: () =>
            {
                TextLabel.TextColor = Color.Black;
                TextLabel.Font = Font.SystemFontOfSize(NamedSize.Large);
                
            });
            
            
            cellWrapper.BackgroundColor = Color.White;
            
            View = cellWrapper;
        }
    }
}
