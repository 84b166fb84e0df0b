/*
 * Defines a menu row that shows the bound Runner text in white on a grey background, indented 20
 * units from the left.
 */
using Xamarin.Forms;

namespace JalnoTo.Views.Templates.Results
{
    public class MenuTemplate : ViewCell
    {
        public MenuTemplate()
        {
            var listLabel = new Label();
            listLabel.SetBinding(Label.TextProperty, "Runner");
            listLabel.TextColor = Color.White;

            listLabel.Font = Font.SystemFontOfSize(NamedSize.Large);

            // This platform choice is the font the label keeps: Medium on iOS and Android, Large
            // on Windows Phone.
            listLabel.Font = Device.OnPlatform(
                iOS: Font.SystemFontOfSize(NamedSize.Medium),
                WinPhone: Font.SystemFontOfSize(NamedSize.Large),
                Android: Font.SystemFontOfSize(NamedSize.Medium));

            var mainLayout = new StackLayout
            {
                BackgroundColor = Color.FromRgb(113, 113, 113),
                Children =
                    {
                        listLabel
                    },
                Padding = new Thickness(20, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center
            };

            View = mainLayout;
        }
    }
}
