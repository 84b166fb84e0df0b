using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalnoTo.Helpers;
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

        public void ButtonClicked(object sender, EventArgs e)
        {
            var data = (CalendarSearchViewModel) BindingContext;
        }

        private void LoadCcaaPicker(string country)
        {
            // Rebuilt on every country change, so regions from a previously chosen country never
            // remain in the picker.
            var item = this.FindByName<ListPicker>("CcaaPicker");
            var ccaaItemsName = new ObservableCollection<string>();

            // Choosing "all countries" leaves the region picker with the single "all" entry.
            if (country != Properties.Resources.All)
            {
                var countries = _database.GetCountryItems();
                var id = countries.FirstOrDefault(x => x.Name == country);
                // A country name with no match in the database leaves the region picker as it was.
                if (id != null)
                {
                    var results = _database.GetCcaaItemsFromIdCountry(id.ID).Select(x => x.Name);
                    foreach (var result in results)
                    {
                        ccaaItemsName.Add(result);
                    }

                    // The first slot always reads Resources.All, written over the first region
                    // name returned for the country.
                    ccaaItemsName[0] = Properties.Resources.All;
                    item.ItemsSource = ccaaItemsName;
                }
            }
            else
            {
                ccaaItemsName.Add(Properties.Resources.All);
                item.ItemsSource = ccaaItemsName;
            }
        }

        public void OnCountryPickerSelectedIndexChanged(object sender, EventArgs e)
        {
            // Assumes the picker has a selected item whenever its index changes.
            LoadCcaaPicker(((ListPicker)sender).SelectedItem.ToString());
        }

        public void OnCcaaPickerSelectedIndexChanged(object sender, EventArgs e)
        {
           
        }
    }
}
