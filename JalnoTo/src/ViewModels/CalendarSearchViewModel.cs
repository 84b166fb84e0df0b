/*
 * Fills the option lists for a calendar search form and holds the value picked from each. The
 * constructor builds every list once. Countries and provinces come from the local database, types
 * and months from static helper data, and years from the clock. The first entry of the country,
 * province and type lists is then replaced with the localized "all" label. Each selection and list
 * property raises a change notification on set, so bound pickers refresh when a list or a choice
 * is replaced.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Dralelor.Core.Interfaces;
using JalnoTo.Helpers;
using JalnoTo.Properties;
using JalnoTo.Services;
using System;
using JalnoTo.Models;

namespace JalnoTo.ViewModels
{
    public class CalendarSearchViewModel : BaseViewModel
    {
        private readonly ICalendarService _restService;

        /// <summary>
        /// Local store, read only during construction to fill the country and province lists.
        /// </summary>
        private DralelorDatabase _database;
        string _countrySelected;
        string _ccaaSelected;
        string _provinceSelected;
        string _typeSelected;
        string _monthSelected;
        string _yearSelected;

        private ObservableCollection<string> _countries;
        private ObservableCollection<string> _ccaas;
        private ObservableCollection<string> _provinces;
        private ObservableCollection<string> _types;
        private ObservableCollection<string> _years;
        private ObservableCollection<string> _months;

        

        public CalendarSearchViewModel()
        {
            // Country starts on the "all" label; the other selections stay null until the view
            // sets them.
            CountrySelected = Resources.All;
            _database = new DralelorDatabase();

            LoadCountriesPicker();

            // Regions have no data source here, so this list holds only the "all" label.
            Ccaas = new ObservableCollection<string>();
            Ccaas.Add(Resources.All);

            Provinces = new ObservableCollection<string>();
            var provinces = _database.GetProvinceItems();
            foreach (var Item in provinces)
            {
                Provinces.Add(Item.Name);
            }
            // This overwrites the first province name rather than inserting before it, so that
            // name is never offered; the database must return at least one row or this index
            // throws.
            Provinces[0] = Resources.All;

            Types = new ObservableCollection<string>();
            Dictionary<string, string> types = Helpers.Data.Type;
            foreach(KeyValuePair<string,string> entry in types)
            {
                Types.Add(entry.Value);
            }
            // The first value enumerated from the type dictionary is replaced by the "all" label,
            // so its own text never appears as an option; the dictionary must not be empty.
            Types[0] = Resources.All;

            Years = new ObservableCollection<string>();
	{
		// Years run from five years back up to, but not including, five years ahead: with current
		// year Y the list is Y-5 through Y+4, ten entries. The upper bound is recomputed from the
		// clock on each check.
		int i = DateTime.Now.AddYears(-5).Year;
	        while (i < DateTime.Now.AddYears(5).Year)
	        {
	            Years.Add(i.ToString());
	            i = i+1;
	        }

	        Months = new ObservableCollection<string>();
	        // Month names are copied as given, with no "all" entry added.
	        foreach (var mes in Data.month)
	        {
	            Months.Add(mes);
	        }
	}
        }


        /// <summary>
        /// Countries keep the order the database returns them in; index 0 is then given the "all"
        /// label, so at least one row is required.
        /// </summary>
        private void LoadCountriesPicker()
        {
            Countries = new ObservableCollection<string>();
            var countries = _database.GetCountryItems();
            foreach (var Item in countries)
            {
                Countries.Add(Item.Name);
            }
            Countries[0] = Resources.All;
        }


        public string CountrySelected
        {
            get { return _countrySelected; }
            set
            {
                _countrySelected = value;
                OnPropertyChanged("CountrySelected");
            }
        }

        public string CcaaSelected
        {
            get { return _ccaaSelected; }
            set
            {
                _ccaaSelected = value;
                OnPropertyChanged("CcaaSelected");
            }
        }

        public string ProvinceSelected
        {
            get { return _provinceSelected; }
            set
            {
                _provinceSelected = value;
                OnPropertyChanged("ProvinceSelected");
            }
        }

        public string TypeSelected
        {
            get { return _typeSelected; }
            set
            {
                _typeSelected = value;
                OnPropertyChanged("TypeSelected");
            }
        }

        public string MonthSelected
        {
            get { return _monthSelected; }
            set
            {
                _monthSelected = value;
                OnPropertyChanged("MonthSelected");
            }
        }

        public string YearSelected
        {
            get { return _yearSelected; }
            set
            {
                _yearSelected = value;
                OnPropertyChanged("YearSelected");
            }
        }

        public ObservableCollection<string> Countries
        {
            get { return _countries; }
            set
            {
                _countries = value;
                OnPropertyChanged("Countries");
            }
        }

        public ObservableCollection<string> Ccaas
        {
            get { return _ccaas; }
            set
            {
                _ccaas = value;
                OnPropertyChanged("Ccaas");
            }
        }

        public ObservableCollection<string> Provinces
        {
            get { return _provinces; }
            set
            {
                _provinces = value;
                OnPropertyChanged("Provinces");
            }
        }

        public ObservableCollection<string> Types
        {
            get { return _types; }
            set
            {
                _types = value;
                OnPropertyChanged("Types");
            }
        }

        public ObservableCollection<string> Years
        {
            get { return _years; }
            set
            {
                _years = value;
                OnPropertyChanged("Years");
            }
        }

        public ObservableCollection<string> Months
        {
            get { return _months; }
            set
            {
                _months = value;
                OnPropertyChanged("Months");
            }
        }


    }
}
