/*
 * Builds a form for editing a user profile and saves the result. The constructor gives the
 * incoming profile to the view model, then LoadControls fills each entry and picker from
 * ViewModel.Profile and arranges them in a different layout on iOS, Android and Windows Phone.
 * Guardar marks any missing required fields and checks the email format. It then copies every
 * control into a new ProfileModel, passes it to the view model's save command, broadcasts it as
 * "ProfileChanged" and closes the page. Gender and country are stored as their picker texts, and
 * privacy as the picker index plus one.
 */
using JalnoTo.Helpers.Styles;
using JalnoTo.Models;
using JalnoTo.Properties;
using JalnoTo.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace JalnoTo.Views.Pages.Profile
{
    /// <summary>
    /// Each input is kept in a field so Guardar can read the edited values back after LoadControls
    /// has built them.
    /// </summary>
    internal class ProfileEditionPage : PageBase<ProfileDetailsViewModel>
    {
        #region Declaration

        private ActivityIndicator _progress;

        private readonly Color _labelColor = Color.Black;
        /// <summary>
        /// Device.OnPlatform takes iOS, Android and Windows Phone values in that order, so pickers
        /// are transparent on the first two and light grey on Windows Phone.
        /// </summary>
        private readonly Color _pickerColor = Device.OnPlatform(Color.Transparent, Color.Transparent, PrinotorBaseColors.GrisClaro);

        private Label _displayNameLabel;
        private Entry _displayName;

        private Label _nameLabel;
        private Entry _name;

        private Label _secondNameLabel;
        private Entry _secondName;

        private Label _clubLabel;
        private Entry _club;

        private Label _genderLabel;
        private Picker _gender;

        private Label _nifLabel;
        private Entry _nif;

        private Label _countryLabel;
        private Picker _countryPicker;

        private Label _addressLabel;
        private Entry _address;

        private Label _cityLabel;
        private Entry _city;

        private Label _cpLabel;
        private Entry _cp;

        private Label _xipLabel;
        private Entry _xip;

        private Label _emailLabel;
        private Entry _email;

        private Label _privacyLabel;
        private Picker _privacy;

        /// <summary>
        /// Holds the gender texts in the same order as the picker items, so Guardar can turn the
        /// selected index back into the text to store.
        /// </summary>
        private List<string> _genderPickerData;

        #endregion

        public ProfileEditionPage(ProfileModel profile)
        {
            BackgroundColor = Color.White;

            Title = Properties.Resources.Runatar;

            // LoadControls reads ViewModel.Profile throughout, so the profile is handed to the
            // view model before any control is built.
            ViewModel.SetProfileForEdition(profile);

            LoadControls();
        }

        private void LoadControls()
        {
            _progress = new ActivityIndicator { IsEnabled = true };
            // Both the indicator's visibility and its spinning follow the IsBusy value resolved
            // through the page's binding context.
            _progress.SetBinding(IsVisibleProperty, "IsBusy");
            _progress.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");

            //Title Bar
            var lblTitle = new Header(Properties.Resources.ProfileEdit);

            // Display Name
            _displayNameLabel = new Label { Text = Properties.Resources.Username + Properties.Resources.Asterisk, TextColor = _labelColor };
            // Each entry starts with the profile's current value, so a field left untouched is
            // saved back unchanged.
            _displayName = new Entry { Placeholder = Properties.Resources.Username, Text = ViewModel.Profile.DisplayName };

            //Name
            _nameLabel = new Label { Text = Properties.Resources.Name + Properties.Resources.Asterisk, TextColor = _labelColor };
            _name = new Entry { Placeholder = Properties.Resources.Name, Text = ViewModel.Profile.Name };

            //Second Name
            _secondNameLabel = new Label { Text = Properties.Resources.Surname, TextColor = _labelColor };
            _secondName = new Entry { Placeholder = Properties.Resources.Surname, Text = ViewModel.Profile.SecondName };

            //Email
            _emailLabel = new Label { Text = Properties.Resources.Email + Properties.Resources.Asterisk, TextColor = _labelColor };
            _email = new Entry { Placeholder = Properties.Resources.Email, Text = ViewModel.Profile.Email };

            //Club
            _clubLabel = new Label { Text = Properties.Resources.Club, TextColor = _labelColor };
            _club = new Entry { Placeholder = Properties.Resources.Club, Text = ViewModel.Profile.Club };

            //Gender
            _genderLabel = new Label { Text = Properties.Resources.Gender, TextColor = _labelColor };
            _gender = new Picker { BackgroundColor = _pickerColor };
            // LoadPickerGender works on the _gender field, so it can only run after the picker has
            // been assigned on the line above.
            LoadPickerGender();

            //Nif
            _nifLabel = new Label { Text = Properties.Resources.Nif, TextColor = _labelColor };
            _nif = new Entry { Placeholder = Properties.Resources.Nif, Text = ViewModel.Profile.Nif };

            //Country
            _countryLabel = new Label { Text = Properties.Resources.Country, TextColor = _labelColor };
            _countryPicker = new Picker { BackgroundColor = _pickerColor };
            // Like the gender picker, LoadPickerCountries needs _countryPicker to be assigned
            // first.
            LoadPickerCountries();

            //Address
            _addressLabel = new Label { Text = Properties.Resources.Adress, TextColor = _labelColor };
            _address = new Entry { Placeholder = Properties.Resources.Adress, Text = ViewModel.Profile.Address };

            //City
            _cityLabel = new Label { Text = Properties.Resources.City, TextColor = _labelColor };
            _city = new Entry { Placeholder = Properties.Resources.City, Text = ViewModel.Profile.City };

            //CP
            _cpLabel = new Label { Text = Properties.Resources.CP, TextColor = _labelColor };
            _cp = new Entry { Placeholder = Properties.Resources.CP, Text = ViewModel.Profile.Cp };

            //XIP
            _xipLabel = new Label { Text = Properties.Resources.Chip, TextColor = _labelColor };
            _xip = new Entry { Placeholder = Properties.Resources.Chip, Text = ViewModel.Profile.Xip };

            //Privacity
            _privacyLabel = new Label { Text = Properties.Resources.ProfilePrivacyTitle, TextColor = _labelColor };
            _privacy = new Picker { BackgroundColor = _pickerColor };
            _privacy.Items.Add(Properties.Resources.PrivacyPublic);
            _privacy.Items.Add(Properties.Resources.PrivacyFriends);
            _privacy.Items.Add(Properties.Resources.PrivacyPrivate);
            // Enum value n selects item n-1, so value 1 selects the public entry. A value of 0
            // gives -1, which means no selection, and Guardar then saves it back as 0.
            _privacy.SelectedIndex = ((int) ViewModel.Profile.Privacy) - 1;
            _privacy.IsVisible = true;

            //Layout controls
            var stackDisplayName = Contenido(_displayNameLabel, _displayName, LayoutOptions.FillAndExpand);
            // The order these stacks are built in does not matter; the Children list of
            // stackLayout below sets the order on screen.
            var stackEmail = Contenido(_emailLabel, _email, LayoutOptions.FillAndExpand);
            var stackClub = Contenido(_clubLabel, _club, LayoutOptions.FillAndExpand);
            var stackGender = Contenido(_genderLabel, _gender, LayoutOptions.FillAndExpand);
            var stackNif = Contenido(_nifLabel, _nif, LayoutOptions.FillAndExpand);
            var stackAdress = Contenido(_addressLabel, _address, LayoutOptions.FillAndExpand);
            var stackName = Contenido(_nameLabel, _name, LayoutOptions.FillAndExpand);
            var stackSecondName = Contenido(_secondNameLabel, _secondName, LayoutOptions.FillAndExpand);
            var stackCountry = Contenido(_countryLabel, _countryPicker, LayoutOptions.FillAndExpand);
            var stackCity = Contenido(_cityLabel, _city, LayoutOptions.FillAndExpand);
            var stackCp = Contenido(_cpLabel, _cp, LayoutOptions.FillAndExpand);
            var stackXip = Contenido(_xipLabel, _xip, LayoutOptions.FillAndExpand);
            var stackPrivacity = Contenido(_privacyLabel, _privacy, LayoutOptions.FillAndExpand);

            //Buttons
            var buttonSave = new ButtonDralelor(Properties.Resources.Save);
            buttonSave.Clicked += (sender, args) => Guardar();
            var buttonStack = new StackLayout { Children = { buttonSave }, Padding = new Thickness(10, 0, 10, 10) };

            // lblTitle must stay the first child, because each platform branch below removes child
            // 0 to take the header out of the scrolling area.
            var stackLayout = new StackLayout
            {
                Children =
                {
                    lblTitle,
                    stackDisplayName,
                    stackName,
                    stackSecondName,
                    stackEmail,
                    stackClub,
                    stackGender,
                    stackNif,
                    stackCountry,
                    stackAdress,
                    stackCity,
                    stackCp,
                    stackXip,
                    stackPrivacity
                }
            };

            // Adds bottom padding
            stackLayout.Padding = new Thickness(1, 4, 1, 15);

            //Save toolbar item for Windows Phone
            Device.OnPlatform(null, null, () =>
            {
                // The toolbar item calls the same Guardar as the button. The Windows Phone layout
                // below leaves the button stack out, so this item is the only way to save there.
                var save = new ToolbarItem(Properties.Resources.Save, "Resources/save.png", Guardar);
                ToolbarItems.Add(save);
            }, null);

            //Padding for scroll
            var scroll = new ScrollView { Padding = new Thickness(10, 10, 10, 20) };
            // Device.OnPlatform takes the iOS, Android, Windows Phone and default actions in that
            // order. Each of the first three removes the header from the form and builds its own
            // Content around the scroll view.
            Device.OnPlatform(() =>
            {
                //Header
                stackLayout.Children.RemoveAt(0);
                // With lblTitle removed, the scroll view holds only the form fields.
                scroll.Content = stackLayout;
                // iOS shows no header label; its text becomes the page Title, replacing the title
                // set in the constructor.
                Title = Properties.Resources.ProfileEdit;
                scroll.HeightRequest = 3000;
                //Layout contents
                var layout = new StackLayout
                {
                    Children =
                    {
                        new StackLayout
                        {
                            Children = {scroll}
                        },
                        buttonStack
                    }
                };

                //set edition page
                Content = layout;
            }, () =>
            {
                //Header
                stackLayout.Children.RemoveAt(0);
                // On Android the page Title stays as set in the constructor, and lblTitle sits
                // above the scrolling form and the Save button.
                scroll.Content = stackLayout;
                scroll.HeightRequest = 3000;
                //Layout contents
                var layout = new StackLayout
                {
                    Children =
                    {
                        lblTitle,
                        new StackLayout
                        {
                            Children = {scroll}
                        },
                        buttonStack
                    }
                };

                //set edition page
                Content = layout;
            }, () =>
            {
                //Header
                stackLayout.Children.RemoveAt(0);
                scroll.Content = stackLayout;
                Title = Properties.Resources.ProfileEdit;
                scroll.HeightRequest = 3000;
                //Layout contents
                var layout = new StackLayout
                {
                    Children =
                    {
                        new StackLayout
                        {
                            // Windows Phone places the header above the scroll view and adds no
                            // button stack, because saving goes through the toolbar item.
                            Children =
                            {
                                lblTitle,
                                scroll
                            }
                        }
                    }
                };

                //set edition page
                Content = layout;
            }, null);
        }

        /// <summary>
        /// Runs from both the Save button and the Windows Phone toolbar item. Nothing is saved
        /// unless the display name, name and email are all filled in and the email passes the view
        /// model's format check.
        /// </summary>
        private void Guardar()
        {
            var errorForm = new List<string>();

            // An entry never typed in holds null, which counts as empty; a value made only of
            // spaces counts as filled.
            if (string.IsNullOrEmpty(_name.Text))
            {
                // A field that fails is tinted, and one that passes is reset to the default
                // colour. A field fixed after a failed attempt therefore loses its error tint on
                // the next try.
                _name.BackgroundColor = PrinotorBaseColors.FormError;
                errorForm.Add("Name");
            }
            else
            {
                _name.BackgroundColor = Color.Default;
            }

            if (string.IsNullOrEmpty(_displayName.Text))
            {
                _displayName.BackgroundColor = PrinotorBaseColors.FormError;
                errorForm.Add("DisplayName");
            }
            else
            {
                _displayName.BackgroundColor = Color.Default;
            }

            if (string.IsNullOrEmpty(_email.Text))
            {
                _email.BackgroundColor = PrinotorBaseColors.FormError;
                errorForm.Add("Email");
            }
            else
            {
                _email.BackgroundColor = Color.Default;
            }

            // All three fields are checked before this early return, so every missing one is
            // tinted in a single pass.
            if (errorForm.Count > 0)
            {
                DisplayAlert(Properties.Resources.Alert, Properties.Resources.SomeFields, Properties.Resources.Ok);
                return;
            }

            // The email format is only checked once all required fields are present, so the two
            // alerts never appear together.
            if (!ViewModel.IsValidEmailId(_email.Text))
            {
                DisplayAlert(Properties.Resources.FomatError, Properties.Resources.EmailFormat, Properties.Resources.Ok);
                return;
            }

            // A fresh ProfileModel is built from the controls alone. Country and gender take the
            // text of the selected item, and privacy adds one back to the picker index, so index 2
            // is saved as 3.
            var profile = new ProfileModel
            {
                DisplayName = _displayName.Text,
                Name = _name.Text,
                SecondName = _secondName.Text,
                Email = _email.Text,
                Club = _club.Text,
                Nif = _nif.Text,
                Address = _address.Text,
                City = _city.Text,
                Cp = _cp.Text,
                Xip = _xip.Text,
                Country = _countryPicker.Items[_countryPicker.SelectedIndex],
                Gender = _genderPickerData[_gender.SelectedIndex],
                Privacy = (ProfilePrivacy) (_privacy.SelectedIndex + 1)
            };

            // ProfileToSave is set first, and then SaveProfileData is executed with 0 as its
            // parameter.
            ViewModel.ProfileToSave = profile;
            ViewModel.SaveProfileData.Execute(0);
            // Subscribers to "ProfileChanged" with a Page sender receive the new profile right
            // after the save command is started.
            MessagingCenter.Send<Page, ProfileModel>(this, "ProfileChanged", profile);
            // iOS and Android pop the page from the navigation stack, while Windows Phone closes
            // it with PopModalAsync.
            Device.OnPlatform(() => { Navigation.PopAsync(); },
                () => { Navigation.PopAsync(); },
                () =>
                {
                    Navigation.PopModalAsync();
                }
            );
        }

        /// <summary>
        /// Fills the gender picker with the two resource texts. It selects the second one only when
        /// the profile's gender equals the Female resource text exactly.
        /// </summary>
        private void LoadPickerGender()
        {
            _gender.SelectedIndex = 0;
            _gender.IsEnabled = true;
            _genderPickerData = new List<string>
            {
                Properties.Resources.Male,
                Properties.Resources.Female
            };

            for (var i = 0; i < _genderPickerData.Count(); i++)
            {
                _gender.Items.Add(_genderPickerData[i]);
            }

            // Null, empty or any other text, including a gender saved under a different resource
            // language, falls through to index 0, the Male entry.
            if (!string.IsNullOrEmpty(ViewModel.Profile.Gender) && ViewModel.Profile.Gender == Properties.Resources.Female)
            {
                _gender.SelectedIndex = 1;
            }
            else
            {
                _gender.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Builds a vertical StackLayout with the label above the input. When label is null, the
        /// stack holds only the view.
        /// </summary>
        public StackLayout Contenido(Label label, View view, LayoutOptions options)
        {
            var contenido = new StackLayout { HorizontalOptions = options };
            if (label == null)
            {
                contenido.Children.Add(view);
                return contenido;
            }

            contenido.Children.Add(label);
            contenido.Children.Add(view);
            return contenido;
        }

        /// <summary>
        /// Fills the country picker from the database list and selects the entry whose name matches
        /// the profile's country.
        /// </summary>
        private void LoadPickerCountries()
        {
            _countryPicker.SelectedIndex = 0;
            // iOS and Android have no own action here, so they run the fourth (default) action.
            // The third action runs only on Windows Phone.
            Device.OnPlatform(null, null, () =>
            {
                _countryPicker.SelectedIndex = 0;
                _countryPicker.IsEnabled = true;

                // Clears every item after the first one, leaving at most one item before the
                // database names are appended.
                while (_countryPicker.Items.Count > 1)
                {
                    _countryPicker.Items.RemoveAt(1);
                }

                var ls = ViewModel.Database.GetCountryItems().ToList();
                // The first item returned by GetCountryItems is not added. Picker index i then
                // corresponds to ls[i], not to the database's own position.
                ls.RemoveAt(0);
                for (var i = 0; i < ls.Count(); i++)
                {
                    _countryPicker.Items.Add(ls[i].Name);
                    // When several entries share the profile's country name, the last one wins.
                    // For example, a match at ls[2] leaves SelectedIndex at 2.
                    if (!string.IsNullOrEmpty(ViewModel.Profile.Country) && ls[i].Name == ViewModel.Profile.Country)
                    {
                        _countryPicker.SelectedIndex = i;
                    }
                }

                // A profile with no country, or one that matches none, falls back to the first
                // entry in the list.
                if (_countryPicker.SelectedIndex == -1)
                {
                    _countryPicker.SelectedIndex = 0;
                }
            }, () =>
            {
                // This branch clears the picker completely before adding names, so picker indexes
                // line up with ls exactly.
                _countryPicker.Items.Clear();
                var ls = ViewModel.Database.GetCountryItems().ToList();
                ls.RemoveAt(0);
                for (var i = 0; i < ls.Count(); i++)
                {
                    _countryPicker.Items.Add(ls[i].Name);
                    if (!string.IsNullOrEmpty(ViewModel.Profile.Country) && ls[i].Name == ViewModel.Profile.Country)
                    {
                        _countryPicker.SelectedIndex = i;
                    }
                }

                if (_countryPicker.SelectedIndex == -1)
                {
                    _countryPicker.SelectedIndex = 0;
                }
            });
        }
    }
}
