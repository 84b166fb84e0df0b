using Xamarin.Forms;

namespace JalnoTo.Helpers.Styles
{
    /// <summary>
    /// Tab button: icon above a caption. Callers recolour Label and swap Image.Source to mark the
    /// selected tab, and add their own tap recognizer.
    /// </summary>
    public class ImageAndLabel : StackLayout
    {
        public Label Label { get; }
        public Image Image { get; }

        public ImageAndLabel(string text, string imageFile)
        {
            Image = new Image { Source = imageFile, HeightRequest = 30, Aspect = Aspect.AspectFit };
            Label = new Label { Text = text, Font = Font.SystemFontOfSize(NamedSize.Small), TextColor = List.GrisOscuro, HorizontalOptions = LayoutOptions.Center };
            Spacing = 2;
            Padding = new Thickness(0, 5);
            HorizontalOptions = LayoutOptions.FillAndExpand;
            Children.Add(Image);
            Children.Add(Label);
        }
    }
}
