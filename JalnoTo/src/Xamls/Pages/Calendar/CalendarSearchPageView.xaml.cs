using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalnoTo.Helpers;
using JalnoTo.Models;
using JalnoTo.Properties;
using JalnoTo.Services;
using JalnoTo.ViewModels;

namespace JalnoTo.Xamls.Pages.Calendar
{
    public partial class CalendarSearchPageView : ContentPage
    {
        private DralelorDatabase _database;
        public CalendarSearchPageView()
        {
            InitializeComponent();
            _database = new DralelorDatabase();
            BindingContext = new CalendarSearchViewModel();
        }

        /// <summary>
        /// Opens on the filter being edited: each picker is set in cascade order, so the regions
        /// of the country and the provinces of the region are loaded before they are chosen.
        /// </summary>
        public CalendarSearchPageView(FilterModel filter) : this()
        {
            var data = (CalendarSearchViewModel) BindingContext;
            if (!string.IsNullOrEmpty(filter.Country)) data.CountrySelected = filter.Country;
            if (!string.IsNullOrEmpty(filter.Region)) data.CcaaSelected = filter.Region;
            if (!string.IsNullOrEmpty(filter.Province)) data.ProvinceSelected = filter.Province;
            if (!string.IsNullOrEmpty(filter.Type)) data.TypeSelected = Data.Type[filter.Type];
            data.YearSelected = filter.Year;
            if (!string.IsNullOrEmpty(filter.Month)) data.MonthSelected = Data.month[int.Parse(filter.Month)];
        }

        /// <summary>
        /// The "all" entries leave their field unset. The filter is saved for the user and sent
        /// back to the calendar, and the page closes the way it was opened.
        /// </summary>
        public void ButtonClicked(object sender, EventArgs e)
        {
            var data = (CalendarSearchViewModel) BindingContext;
            var filter = new FilterModel();
            if (data.CountrySelected != null && data.CountrySelected != Properties.Resources.All) filter.Country = data.CountrySelected;
            if (data.CcaaSelected != null && data.CcaaSelected != Properties.Resources.All) filter.Region = data.CcaaSelected;
            if (data.ProvinceSelected != null && data.ProvinceSelected != Properties.Resources.All) filter.Province = data.ProvinceSelected;
            if (data.TypeSelected != null && data.TypeSelected != Properties.Resources.All)
                filter.Type = Data.Type.FirstOrDefault(x => x.Value == data.TypeSelected).Key;
            filter.Year = data.YearSelected;
            // Slot 0 of the months is "all"; 1 to 12 are sent as the month's number.
            if (Array.IndexOf(Data.month, data.MonthSelected) > 0)
                filter.Month = Array.IndexOf(Data.month, data.MonthSelected).ToString();

            _database.SetFilterToUser(filter, UserModel.Instance.UserName);
            MessagingCenter.Send<Page, FilterModel>(this, "Filter", filter);
            Device.OnPlatform(() =>
            {
                Navigation.PopAsync();
            }, () =>
            {
                Navigation.PopModalAsync();
            }, () =>
            {
                Navigation.PopModalAsync();
            });
        }

        private void LoadCcaaPicker(string country)
        {
            // Rebuilt on every country change, so regions from a previously chosen country never
            // remain in the picker.
            var ccaaPicker = this.FindByName<ListPicker>("CcaaPicker");
            var ccaaItemsName = new ObservableCollection<string>();

            // Choosing "all countries" leaves the region picker with the single "all" entry.
            if (country != Properties.Resources.All)
            {
                var countries = _database.GetCountryItems();
                var countryModel = countries.FirstOrDefault(x => x.Name == country);
                // A country name with no match in the database leaves the region picker as it was.
                if (countryModel != null)
                {
                    var results = _database.GetCcaaItemsFromIdCountry(countryModel.ID).Select(x => x.Name);
                    foreach (var result in results.DefaultIfEmpty(Properties.Resources.All))
                    {
                        ccaaItemsName.Add(result);
                    }

                    // The first slot always reads Resources.All, written over the first region
                    // name returned for the country (a country with no regions gets only it).
                    ccaaItemsName[0] = Properties.Resources.All;
                    ccaaPicker.ItemsSource = ccaaItemsName;
                }
            }
            else
            {
                ccaaItemsName.Add(Properties.Resources.All);
                ccaaPicker.ItemsSource = ccaaItemsName;
            }
        }

        public void OnCountryPickerSelectedIndexChanged(object sender, EventArgs e)
        {
            // Assumes the picker has a selected item whenever its index changes.
            LoadCcaaPicker(((ListPicker)sender).SelectedItem.ToString());
        }

        public void OnCcaaPickerSelectedIndexChanged(object sender, EventArgs e)
        {
            // No region (while the regions are rebuilt) or "all" offers every province, the first
            // stored one being the "all" placeholder; a region offers its own after "all".
            var ccaa = ((ListPicker)sender).SelectedItem as string;
            var region = _database.GetCcaaItems().FirstOrDefault(x => x.Name == ccaa && ccaa != Properties.Resources.All);
            var provinces = region == null ? _database.GetProvinceItems().Skip(1) : _database.GetProvinceItemsFromCcaa(region.ID);
            var provincesName = new ObservableCollection<string> { Properties.Resources.All };
            foreach (var province in provinces)
            {
                provincesName.Add(province.Name);
            }
            ProvincePicker.ItemsSource = provincesName;
        }
    }
}
