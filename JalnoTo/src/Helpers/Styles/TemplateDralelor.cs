using Xamarin.Forms;

namespace JalnoTo.Helpers.Styles
{
    /// <summary>
    /// Row height and cell padding shared by the list templates.
    /// </summary>
    public static class TemplateDralelor
    {
        public static readonly int HeightRequestListView = 80;
        public static readonly Thickness PaddingGeneralCelda = new Thickness(10, 5);
    }
}
