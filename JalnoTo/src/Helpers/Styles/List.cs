/*
 * Shared fonts and text colours for list rows and other views. LoginRequired, ImageAndLabel and
 * LabelCursaDetail use GrisOscuro, and StarSlider uses TitleBold.
 */
using Xamarin.Forms;

namespace JalnoTo.Helpers.Styles
{
    /// <summary>
    /// Fonts and text colours of list rows.
    /// </summary>
    public static class List
    {
        public static readonly Font Title = Font.SystemFontOfSize(NamedSize.Medium);
        public static readonly Font TitleBold = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold);
        public static readonly Font TitleDetail = Font.SystemFontOfSize(NamedSize.Small);
        public static readonly Color GrisOscuro = Color.FromHex("#4A4A4A");
        /// <summary>
        /// Color.Default leaves the platform's own colour in place.
        /// </summary>
        public static readonly Color Default = Color.Default;
    }
}
