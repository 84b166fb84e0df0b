using Xamarin.Forms;

namespace JalnoTo.Helpers.Styles
{
    /// <summary>
    /// Section title: the accent Title label over a thin accent rule.
    /// </summary>
    public class TitleDralelor : StackLayout
    {
        public TitleDralelor(string title)
        {
            Padding = new Thickness(10, 10, 10, 0);
            Children.Add(new Title(title));
            Children.Add(new BoxView { Color = PrinotorBaseColors.Accent, HeightRequest = 2 });
        }
    }
}
