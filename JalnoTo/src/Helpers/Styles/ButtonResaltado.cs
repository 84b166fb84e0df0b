using Xamarin.Forms;

namespace JalnoTo.Helpers.Styles
{
    /// <summary>
    /// Highlighted (main) action: an accent ButtonDralelor filling the wrapper.
    /// </summary>
    public class ButtonResaltado : StackLayout
    {
        public Button botonButton;

        public ButtonResaltado(string text)
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            botonButton = new ButtonDralelor(text) { HorizontalOptions = LayoutOptions.FillAndExpand };
            Children.Add(botonButton);
        }
    }
}
