/*
 * Wraps a ButtonDralelor in a full-width StackLayout and restyles it as white with accent text and
 * a 1-pixel accent border.
 */
using Xamarin.Forms;

namespace JalnoTo.Helpers.Styles
{
    /// <summary>
    /// Secondary action: like ButtonResaltado but accent text and border on white.
    /// </summary>
    public class ButtonNoResaltado : StackLayout
    {
        /// <summary>
        /// Public so callers can handle Clicked; the wrapper handles no events.
        /// </summary>
        public Button botonButton;

        public ButtonNoResaltado(string text)
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            // The initializer runs after ButtonDralelor's constructor, so these values replace any
            // colours it set.
            botonButton = new ButtonDralelor(text)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                TextColor = PrinotorBaseColors.Accent,
                BorderColor = PrinotorBaseColors.Accent,
                BorderWidth = 1
            };
            Children.Add(botonButton);
        }
    }
}
