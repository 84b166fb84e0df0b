using Xamarin.Forms;

namespace JalnoTo.Helpers.Styles
{
    /// <summary>
    /// Page header bar: the title in white bold on the accent colour, across the whole width.
    /// </summary>
    public class Header : StackLayout
    {
        public Header(string title)
        {
            BackgroundColor = PrinotorBaseColors.Accent;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            Padding = new Thickness(10);
            Children.Add(new Label { Text = title, TextColor = Color.White, Font = Font.SystemFontOfSize(NamedSize.Large, FontAttributes.Bold), HorizontalOptions = LayoutOptions.Center });
        }
    }
}
