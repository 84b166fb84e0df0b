/*
 * Lets the user edit a profile. The given profile is handed to a ProfileDetailsViewModel and
 * bound, then the country, gender and privacy pickers are filled from its values. Saving validates
 * the required entries and builds a new ProfileModel from the controls. It then runs the view
 * model's save command, broadcasts ProfileChanged and leaves the page. Loading and saving must
 * keep the same picker item order, since selections are turned back into profile values by text or
 * index.
 */
namespace JalnoTo.Xamls.Pages.Profile
{
    using System;
    using System.Linq;
    using Models;
    using Properties;
    using ViewModels;
    using Helpers.Styles;
    using System.Collections.Generic;
    using Xamarin.Forms;

    public partial class ProfileEditionPageView : ContentPage
    {
        private readonly ProfileDetailsViewModel viewModel;

        public ProfileEditionPageView(ProfileModel profile)
        {
            // The profile is set on the view model before binding, so the bindings created by
            // InitializeComponent see the profile being edited.
            viewModel = new ProfileDetailsViewModel();
            viewModel.SetProfileForEdition(profile);
            BindingContext = viewModel;
            InitializeComponent();
            // The third action runs only on Windows Phone, where a toolbar save item replaces the
            // in-page save button and the page header is shown.
            Device.OnPlatform(null, null, () =>
            {
                var saveButton = new ToolbarItem(Properties.Resources.Save, "Resources/save.png", this.Guardar, ToolbarItemOrder.Default, 0);
                this.ToolbarItems.Add(saveButton);
                this.SaveButtonStackLayout.IsVisible = false;
                this.PageHeader.IsVisible = true;
            }, null);
            // The asterisk marks the three fields that Guardar rejects when empty.
            this.NameLabel.Text += "*";
            this.UsernameLabel.Text += "*";
            this.EmailLabel.Text += "*";
            this.LoadPickerCountries();
            this.LoadPickerGender();
            this.LoadPickerPrivacy();
        }

        private void LoadPickerPrivacy()
        {
            this.ProfilePrivacyPicker.Items.Add(Properties.Resources.PrivacyPublic);
            this.ProfilePrivacyPicker.Items.Add(Properties.Resources.PrivacyFriends);
            this.ProfilePrivacyPicker.Items.Add(Properties.Resources.PrivacyPrivate);
            // Privacy enum values start at 1 while picker indexes start at 0, so the value 1
            // selects the first item added; Guardar adds the 1 back, which ties this item order to
            // the enum.
            this.ProfilePrivacyPicker.SelectedIndex = (int)viewModel.Profile.Privacy - 1;
        }

        private void LoadPickerCountries()
        {
            this.CountryPicker.SelectedIndex = 0;
            Device.OnPlatform(
                null,
                null,
                () =>
                    {
                        this.CountryPicker.SelectedIndex = 0;
                        this.CountryPicker.IsEnabled = true;
                        while (this.CountryPicker.Items.Count > 1)
                        {
                            this.CountryPicker.Items.RemoveAt(1);
                        }
                        var countriesModel = this.viewModel.Database.GetCountryItems().ToList();
                        // The first entry of the database country list is dropped; with [A, B, C]
                        // returned, only B and C become picker items.
                        countriesModel.RemoveAt(0);
                        for (var i = 0; i < countriesModel.Count(); i++)
                        {
                            this.CountryPicker.Items.Add(countriesModel[i].Name);
                            if (!string.IsNullOrEmpty(this.viewModel.Profile.Country) && countriesModel[i].Name == this.viewModel.Profile.Country)
                            {
                                // The name just added is selected, after the markup item kept
                                // before the countries.
                                this.CountryPicker.SelectedIndex = this.CountryPicker.Items.Count - 1;
                            }
                        }

                        // With no stored country, or one that matches none, the first picker item
                        // is selected.
                        if (this.CountryPicker.SelectedIndex == -1)
                        {
                            this.CountryPicker.SelectedIndex = 0;
                        }
                    },
                () =>
                    {
                        // Default action, used on platforms without their own; the picker is
                        // cleared fully, so a country's list index equals its picker index.
                        this.CountryPicker.Items.Clear();
                        var countriesModel = this.viewModel.Database.GetCountryItems().ToList();
                        countriesModel.RemoveAt(0);
                        for (var i = 0; i < countriesModel.Count(); i++)
                        {
                            this.CountryPicker.Items.Add(countriesModel[i].Name);
                            if (!string.IsNullOrEmpty(this.viewModel.Profile.Country) && countriesModel[i].Name == this.viewModel.Profile.Country)
                            {
                                // Example: if the stored country matches the second remaining
                                // entry, i is 1 and picker item 1 is selected.
                                this.CountryPicker.SelectedIndex = i;
                            }
                        }

                        if (this.CountryPicker.SelectedIndex == -1)
                        {
                            this.CountryPicker.SelectedIndex = 0;
                        }
                    });
        }

        private void LoadPickerGender()
        {
            this.GenderPicker.SelectedIndex = 0;
            this.GenderPicker.IsEnabled = true;
            this.GenderPicker.Items.Add(Properties.Resources.Male);
            this.GenderPicker.Items.Add(Properties.Resources.Female);

            // Gender is kept as the localized picker text, so only an exact match with the Female
            // resource selects index 1; an empty, Male or unrecognised value selects index 0.
            if (!string.IsNullOrEmpty(this.viewModel.Profile.Gender))
            {
                if (this.viewModel.Profile.Gender == Properties.Resources.Female)
                {
                    this.GenderPicker.SelectedIndex = 1;
                }
                else
                {
                    this.GenderPicker.SelectedIndex = 0;
                }
            }
            else
            {
                this.GenderPicker.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Handler of the in-page save button, hidden on Windows Phone where the toolbar item calls
        /// Guardar directly.
        /// </summary>
        private void Button_SaveOnClick(object sender, EventArgs e)
        {
            this.Guardar();
        }

        private void Guardar()
        {
            // Every required entry is checked before returning, so all empty fields get the error
            // color together and filled ones lose an earlier one; only the list's count is used.
            var fieldInError = new List<string>();
            if (string.IsNullOrEmpty(this.NameEntry.Text))
            {
                this.NameEntry.BackgroundColor = PrinotorBaseColors.FormError;
                fieldInError.Add("Name");
            }
            else
            {
                this.NameEntry.BackgroundColor = Color.Default;
            }

            if (string.IsNullOrEmpty(this.UsernameEntry.Text))
            {
                this.UsernameEntry.BackgroundColor = PrinotorBaseColors.FormError;
                fieldInError.Add("DisplayName");
            }
            else
            {
                this.UsernameEntry.BackgroundColor = Color.Default;
            }

            if (string.IsNullOrEmpty(this.EmailEntry.Text))
            {
                this.EmailEntry.BackgroundColor = PrinotorBaseColors.FormError;
                fieldInError.Add("Email");
            }
            else
            {
                this.EmailEntry.BackgroundColor = Color.Default;
            }

            if (fieldInError.Count > 0)
            {
                this.DisplayAlert(Properties.Resources.Alert, Properties.Resources.SomeFields, Properties.Resources.Ok);
                return;
            }

            // The format check runs only once all required fields are filled, so an empty email is
            // reported as missing rather than malformed.
            if (!this.viewModel.IsValidEmailId(this.EmailEntry.Text))
            {
                this.DisplayAlert(Properties.Resources.FomatError, Properties.Resources.EmailFormat, Properties.Resources.Ok);
                return;
            }

            // A new model is built from the controls rather than changing the edited one; country
            // and gender are stored as the selected item text, privacy as the index plus 1.
            var profile = new ProfileModel();
            profile.DisplayName = this.UsernameEntry.Text;
            profile.Name = this.NameEntry.Text;
            profile.SecondName = this.SecondNameEntry.Text;
            profile.Email = this.EmailEntry.Text;
            profile.Club = this.ClubEntry.Text;
            profile.Nif = this.NifEntry.Text;
            profile.Address = this.AdressEntry.Text;
            profile.City = this.CityEntry.Text;
            profile.Cp = this.CpEntry.Text;
            profile.Xip = this.ChipEntry.Text;
            profile.Country = this.CountryPicker.Items[this.CountryPicker.SelectedIndex];
            profile.Gender = this.GenderPicker.Items[this.GenderPicker.SelectedIndex];
            profile.Privacy = (ProfilePrivacy)(this.ProfilePrivacyPicker.SelectedIndex + 1);
            this.viewModel.ProfileToSave = profile;
            this.viewModel.SaveProfileData.Execute(0);
            // After the save command, the new profile is sent to MessagingCenter subscribers under
            // "ProfileChanged" with this page as sender, then the page is popped from the
            // navigation stack, or from the modal stack on Windows Phone.
            MessagingCenter.Send<Page, ProfileModel>(this, "ProfileChanged", profile);
            Device.OnPlatform(() => this.Navigation.PopAsync(),() => this.Navigation.PopAsync(),() => this.Navigation.PopModalAsync());
        }
    }
}
