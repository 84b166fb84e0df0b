using Xamarin.Forms;

namespace JalnoTo.Helpers.Styles
{
    /// <summary>
    /// Large centred title label in the fixed accent hex colour.
    /// </summary>
    public class Title : Label
    {
        private const string AcentColor = "#E7511E";

        public Title(string text)
        {
            Text = text;
            HorizontalOptions = LayoutOptions.Center;
            // All three platform arguments are identical, so every platform gets the same large
            // system font.
            Font = Device.OnPlatform(Font.SystemFontOfSize(NamedSize.Large), Font.SystemFontOfSize(NamedSize.Large), Font.SystemFontOfSize(NamedSize.Large));
            TextColor = Device.OnPlatform(Color.FromHex(AcentColor), Color.FromHex(AcentColor), Color.FromHex(AcentColor));
        }

        /// <summary>
        /// Parameterless form keeps the same styling and leaves Text unset for later assignment.
        /// </summary>
        public Title()
        {
            HorizontalOptions = LayoutOptions.Center;
            Font = Device.OnPlatform(Font.SystemFontOfSize(NamedSize.Large), Font.SystemFontOfSize(NamedSize.Large), Font.SystemFontOfSize(NamedSize.Large));
            TextColor = Device.OnPlatform(Color.FromHex(AcentColor), Color.FromHex(AcentColor), Color.FromHex(AcentColor));
        }

    }
}
