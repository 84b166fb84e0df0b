using Xamarin.Forms;
using JalnoTo.Helpers.Styles;

namespace JalnoTo.Helpers
{
    /// <summary>
    /// Shown instead of a section that needs a logged-in user: the section title, the notice and
    /// an ad banner. It shows itself only while the binding context reports IsGuest.
    /// </summary>
    public class LoginRequired : StackLayout
    {
        public View banner = new CustomBanner { VerticalOptions = LayoutOptions.EndAndExpand };

        public LoginRequired(string sectionTitle)
        {
            BackgroundColor = PrinotorBaseColors.BlancoRoto;
            VerticalOptions = LayoutOptions.FillAndExpand;
            if (!string.IsNullOrEmpty(sectionTitle))
                Children.Add(new Header(sectionTitle));
            Children.Add(new Label
            {
                Text = Properties.Resources.LoginRequiredMessage,
                TextColor = List.GrisOscuro,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(20, 40)
            });
            Children.Add(banner);
            this.SetBinding(IsVisibleProperty, "IsGuest");
        }
    }
}
