/*
 * App-wide colours. Accent fills Header, the filled stars of StarTapped and StarSlider, and
 * ButtonNoResaltado's text and border; BlancoRoto is LoginRequired's background; GrisClaro marks
 * empty stars.
 */
using Xamarin.Forms;

namespace JalnoTo.Helpers.Styles
{
    public static class PrinotorBaseColors
    {
        public static readonly Color Accent = Color.FromHex("#E7511E");
        public static readonly Color BlancoRoto = Color.FromHex("#F7F5F2");
        public static readonly Color DarkGrey = Color.FromHex("#5A5A5A");
        public static readonly Color GrisClaro = Color.FromHex("#E6E6E6");
        public static readonly Color GrisSearchAndroid = Color.FromHex("#D9D9D9");
        public static readonly Color GrisSearchIos = Color.FromHex("#C9C9CE");
        public static readonly Color LoginBackground = Color.FromHex("#2B2B2B");
        public static readonly Color FormError = Color.FromHex("#D32F2F");
    }
}
