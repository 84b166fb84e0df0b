/*
 * Builds a white, scrolling page in code that shows one result, with a busy spinner, an error line
 * and three action buttons. The labels read the result passed in directly, while the spinner,
 * error line and add button follow view-model properties through string-named bindings. Each
 * button click calls the view model.
 */
using Xamarin.Forms;
using JalnoTo.Helpers;
using JalnoTo.Helpers.Styles;
using JalnoTo.Models;
using JalnoTo.ViewModels;

namespace JalnoTo.Views.Pages.Results
{
    /// <summary>
    /// A result found by runner name: the user can add it to his results (logged in only), share
    /// it or post it on Facebook.
    /// </summary>
    public class ResultRunnerDetailPage : PageBase<ResultRunnerDetailViewModel>
    {
        public ResultRunnerDetailPage(ResultModel result) : base()
        {
            // Set before anything else, so that sharing, posting, assigning and the message sent
            // after adding all act on this result.
            ViewModel.Result = result;
            Title = Properties.Resources.Results;
            BackgroundColor = Color.White;

            var runner = new Label { Font = List.TitleBold, TextColor = Color.Black, Text = result.Runner };
            var time = new Label { Font = List.TitleBold, TextColor = PrinotorBaseColors.Accent, Text = result.Time };
            var race = new Label { Font = List.Title, TextColor = Color.Black, Text = result.Race };
            // The converter is called directly, outside any binding, with no parameter or culture;
            // place, distance and date are joined by the bar separator.
            var details = new Label
            {
                Font = List.Title,
                TextColor = List.GrisOscuro,
                Text = result.Place + Properties.Resources.BarSpaced
                    + new DistanceMToKmConverter().Convert(result.Distance, typeof(string), null, null)
                    + Properties.Resources.BarSpaced + result.Date
            };

            var progress = new ActivityIndicator();
            // Binding both visibility and running to IsBusy hides the spinner when idle; renaming
            // that view-model property breaks this binding without a compile error.
            progress.SetBinding(ActivityIndicator.IsVisibleProperty, "IsBusy");
            progress.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");

            var errorLabel = new Label { TextColor = Color.Red, HorizontalOptions = LayoutOptions.CenterAndExpand };
            // The message and its visibility are bound separately, so the label shows only while
            // ShowError is true.
            errorLabel.SetBinding(Label.TextProperty, "ErrorMessage");
            errorLabel.SetBinding(IsVisibleProperty, "ShowError");

            // Only a logged-in user has results of his own to add to.
            var addButton = new ButtonDralelor(Properties.Resources.AddToMyResults);
            addButton.SetBinding(IsVisibleProperty, "UserIsLogin");
            addButton.Clicked += async (s, e) =>
            {
                // When AssignResult returns false, nothing is sent and the page stays open.
                if (await ViewModel.AssignResult())
                {
                    // The results tab adds it to its list of my results.
                    MessagingCenter.Send(this, "AddMyResults", ViewModel.Result);
                    // Closed the way the results tab opened it.
                    Device.OnPlatform(() => Navigation.PopAsync(), () => Navigation.PopAsync(), () => Navigation.PopModalAsync());
                }
            };

            var shareButton = new ButtonDralelor(Properties.Resources.OtherShare);
            shareButton.Clicked += (s, e) => ViewModel.Share();

            var facebookButton = new ButtonDralelor(Properties.Resources.PostOnFacebook);
            facebookButton.Clicked += (s, e) => ViewModel.PostOnFacebook();

            // The children stack top to bottom in the order listed.
            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = new Thickness(10, 10),
                    Children = { runner, time, race, details, progress, errorLabel, addButton, shareButton, facebookButton }
                }
            };
        }
    }
}
