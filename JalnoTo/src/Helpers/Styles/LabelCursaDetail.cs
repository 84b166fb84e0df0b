using Xamarin.Forms;

namespace JalnoTo.Helpers.Styles
{
    /// <summary>
    /// Detail line of a race or runner page; callers restyle Label.
    /// </summary>
    public class LabelCursaDetail : StackLayout
    {
        public Label Label { get; }

        public LabelCursaDetail(string text)
        {
            Padding = new Thickness(10, 2);
            Label = new Label { Text = text, TextColor = List.GrisOscuro };
            Children.Add(Label);
        }
    }
}
