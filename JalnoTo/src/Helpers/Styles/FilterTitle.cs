/*
 * Header bar with an accent background. A white label sits in an inner stack that hugs the text at
 * the start, and that stack is wrapped in an outer stack.
 */
using Xamarin.Forms;

namespace JalnoTo.Helpers.Styles
{
    public class FilterTitle : StackLayout
    {
        public FilterTitle(string text)
        {
            var label = new Label
            {
                Text = text,
                TextColor = Color.White
            };

            var titleStack = new StackLayout
            {
                BackgroundColor = PrinotorBaseColors.Accent,
                Children = { label },
                HorizontalOptions = LayoutOptions.StartAndExpand,
            };

            // The outer stack is also accent-coloured and uses the default fill options, so the
            // colour spans the whole row.
            var parcialStack = new StackLayout
            {
                Children = { titleStack },
                BackgroundColor = PrinotorBaseColors.Accent
            };
            Children.Add(parcialStack);
        }
    }
}
