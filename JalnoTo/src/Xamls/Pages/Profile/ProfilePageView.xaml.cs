/*
 * Shows the signed-in user's profile: the view model is bound and its load command requested, then
 * the controls are built and each field title gets a ": " suffix.
 */
namespace JalnoTo.Xamls.Pages.Profile
{
    using ViewModels;
    using Models;
    using Xamarin.Forms;

    public partial class ProfilePageView : ContentPage
    {
        private readonly ProfileDetailsViewModel viewModel;

        public ProfilePageView()
        {
            this.viewModel = new ProfileDetailsViewModel();
            this.BindingContext = this.viewModel;
            this.LoadData();
            InitializeComponent();
            this.CompleteLabelsText();
        }
        private void CompleteLabelsText()
        {
            this.CompleteNameTittleLabel.Text += ": ";
            this.EmailTittleLabel.Text += ": ";
            this.ClubTittleLabel.Text += ": ";
            this.ChipTittleLabel.Text += ": ";
            this.AddressTittleLabel.Text += ": ";
            this.CpTittleLabel.Text += ": ";
            this.CityTittleLabel.Text += ": ";
            this.CountryTittleLabel.Text += ": ";
        }

        public void LoadData()
        {
            // Loading is skipped while the view model is busy or no user is logged in, so calling
            // this again does not start a second load.
            if (this.viewModel == null || this.viewModel.IsBusy || !UserModel.Instance.IsLogin)
            {
                return;
            }

            this.viewModel.LoadDataProfile.Execute(0);
        }
    }
}
