/*
 * Large, horizontally centred label in the accent colour. The two constructors share the same
 * styling, and only the one taking a string sets Text.
 */
using Xamarin.Forms;

namespace JalnoTo.Helpers.Styles
{
    /// <summary>
    /// Large centred title label in the accent colour.
    /// </summary>
    public class Title : Label
    {
        public Title(string text)
        {
            Text = text;
            HorizontalOptions = LayoutOptions.Center;
            // All three OnPlatform arguments are identical, so every platform gets the same large
            // system font.
            Font = Device.OnPlatform(Font.SystemFontOfSize(NamedSize.Large), Font.SystemFontOfSize(NamedSize.Large), Font.SystemFontOfSize(NamedSize.Large));
            TextColor = Device.OnPlatform(PrinotorBaseColors.Accent, PrinotorBaseColors.Accent, PrinotorBaseColors.Accent);
        }

        /// <summary>
        /// Text stays unset here, so assign Text after construction.
        /// </summary>
        public Title()
        {
            HorizontalOptions = LayoutOptions.Center;
            Font = Device.OnPlatform(Font.SystemFontOfSize(NamedSize.Large), Font.SystemFontOfSize(NamedSize.Large), Font.SystemFontOfSize(NamedSize.Large));
            TextColor = Device.OnPlatform(PrinotorBaseColors.Accent, PrinotorBaseColors.Accent, PrinotorBaseColors.Accent);
        }

    }
}
