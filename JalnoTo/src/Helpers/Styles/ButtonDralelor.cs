/*
 * Square-cornered button with white bold text on the accent colour. Both constructors apply the
 * same styling. Text is padded with two spaces on each side.
 */
using Xamarin.Forms;

namespace JalnoTo.Helpers.Styles
{
    public class ButtonDralelor : Button
    {
        /// <summary>
        /// Write-only. It pads the same way as the constructor, so text set later matches.
        /// </summary>
        public string Texto { set { Text = "  " + value + "  "; } }

        public ButtonDralelor(string text)
        {
            BorderRadius = 0;

            Text = "  " + text + "  ";
            // Device.OnPlatform takes values for iOS, Android and Windows Phone in that order, so
            // Windows Phone gets medium text that is not bold.
            Font = Device.OnPlatform(Font.SystemFontOfSize(12, FontAttributes.Bold), Font.SystemFontOfSize(NamedSize.Large, FontAttributes.Bold), Font.SystemFontOfSize(NamedSize.Medium));
            TextColor = Color.White;
            BackgroundColor = PrinotorBaseColors.Accent;
        }

        /// <summary>
        /// Leaves Text unset; set it through Texto to keep the padding.
        /// </summary>
        public ButtonDralelor()
        {
            BorderRadius = 0;
            Font = Device.OnPlatform(Font.SystemFontOfSize(12, FontAttributes.Bold), Font.SystemFontOfSize(NamedSize.Large, FontAttributes.Bold), Font.SystemFontOfSize(NamedSize.Medium));
            TextColor = Color.White;
            BackgroundColor = PrinotorBaseColors.Accent;
        }
    }
}
