/*
 * Builds a search form that filters a results list by country, region, province, type, distance
 * range, year and month, and hands the chosen filter back when the user taps the filter button.
 * LoadControls creates every picker and entry. It fills countries, types, years and months from
 * the view model's database and static data, while the region and province pickers start empty and
 * disabled. Each constructor calls LoadControls before touching any field, then preselects values,
 * and only then calls SetEvents, so the cascading country, region and province reloads are wired
 * after the initial selection. The button handler checks the inputs, stores a FilterModel on the
 * view model, closes the page and broadcasts the filter through MessagingCenter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using JalnoTo.Helpers;
using JalnoTo.Helpers.Styles;
using JalnoTo.Models;
using JalnoTo.Properties;
using JalnoTo.ViewModels;

namespace JalnoTo.Views.Pages.Results
{
    public class ResultsSearchPage : PageBase<ResultsViewModel>
    {
        #region atributtes

        private Button _button;
        private Picker _country;
        private Picker _ccaa;
        private Picker _province;
        private Picker _type;
        private Entry _distmin;
        private Entry _distmax;
        private Picker _year;
        private Picker _month;
        /// <summary>
        /// Country record matched by name to the current country selection; the filter constructor
        /// reads its ID to look up regions, so it must be set before a region is restored.
        /// </summary>
        private CountryModel _countrySelected;
        /// <summary>
        /// Region record matched by name to the current region selection; its ID decides which
        /// provinces are listed.
        /// </summary>
        private CcaaModel _ccaaSelected; 

        #endregion

        #region constructors

        /// <summary>
        /// Opens the form with no filter; only the month and year are preselected from today's
        /// date.
        /// </summary>
        public ResultsSearchPage(): base()
        {
            var scroll = new ScrollView();
            scroll.Content = new StackLayout { Children = { LoadControls() } };
            Content = scroll;
            BackgroundColor = Color.White;

            //Select the current year and month.
            _month.SelectedIndex = DateTime.Now.Month;
            // IndexOf returns -1 when the current year is not in the year picker, which leaves
            // that picker without a selection and makes the button handler skip the year.
            _year.SelectedIndex = _year.Items.IndexOf(DateTime.Now.Year.ToString());

            // Handlers are attached last, so the preselection above does not trigger cascading
            // reloads.
            SetEvents();
        }

        /// <summary>
        /// Reopens the form with an earlier filter restored, in dependency order: country before
        /// region and region before province, because each lower picker is filled only from the one
        /// above it.
        /// </summary>
        public ResultsSearchPage(FilterModel Filter) : base()
        {
            var scroll = new ScrollView();
            scroll.Content = new StackLayout { Children = { LoadControls() } };
            Content = scroll;

            if (!string.IsNullOrEmpty(Filter.Country))
            {
                // No SelectedIndexChanged handler is attached yet, so selecting the country below
                // does not reload regions; that is why LoadPickerCcaa is called explicitly
                // afterwards.
                _countrySelected = ViewModel.Database.GetCountryItems().FirstOrDefault(x => x.Name == Filter.Country);
                for (int i = 0; i < _country.Items.Count; i++)
                {
                    var item = _country.Items[i];
                    if (item == _countrySelected.Name)
                    {
                        _country.SelectedIndex = i;
                    }
                }
                // The action runs only on Windows Phone, matching the blank item LoadControls adds
                // there.
                Device.OnPlatform(null, null, () =>
                {
                    _ccaa.Items.Add("");
                });

                LoadPickerCcaa();
            }

            if (!string.IsNullOrEmpty(Filter.Region))
            {
                // Regions are searched only within the restored country through
                // _countrySelected.ID, so restoring a region depends on the country branch above
                // having run.
                _ccaaSelected = ViewModel.Database.GetCcaaItemsFromIdCountry(_countrySelected.ID).FirstOrDefault(x => x.Name == Filter.Region);
                for (int i = 0; i < _ccaa.Items.Count; i++)
                {
                    var item = _ccaa.Items[i];
                    if (item == _ccaaSelected.Name)
                    {
                        _ccaa.SelectedIndex = i;
                    }
                }
                Device.OnPlatform(null, null, () =>
                {
                    _province.Items.Add("");
                });
                // Fills the province picker for the region just selected, as the region handler
                // would once events are attached.
                LoadPickerProvince();
            }

            if (!string.IsNullOrEmpty(Filter.Province))
            {
                for (var i = 0; i < _province.Items.Count; i++)
                {
                    var item = _province.Items[i];
                    if (item == Filter.Province)
                    {
                        _province.SelectedIndex = i;
                    }
                }
            }

            if (!string.IsNullOrEmpty(Filter.Type))
            {
                // Filter.Type holds a key of Data.Type while the picker shows its values, so the
                // key is turned into its display value before matching; the button handler maps it
                // back.
                var tipo = Data.Type[Filter.Type];
                for (var i = 0; i < _type.Items.Count; i++)
                {
                    var item = _type.Items[i];
                    if (item == tipo)
                    {
                        _type.SelectedIndex = i;
                    }
                }
            }

            // Zero counts as unset, so a stored distance of 0 leaves the entry empty.
            if (Filter.MinDistance > 0)
            {
                _distmin.Text = Filter.MinDistance.ToString();
            }

            if (Filter.MaxDistance > 0)
            {
                _distmax.Text = Filter.MaxDistance.ToString();
            }

            if (!string.IsNullOrEmpty(Filter.Year))
            {
                _year.SelectedIndex = _year.Items.IndexOf(Filter.Year);
            }

            if (!string.IsNullOrEmpty(Filter.Month))
            {
                // The month is stored as the picker index, so "3" selects index 3; index 0 is the
                // entry the button handler treats as no month.
                _month.SelectedIndex = int.Parse(Filter.Month);
            }

            SetEvents();
        } 

        #endregion

        #region private methods

        /// <summary>
        /// This method load the controls to layout.
        /// </summary>
        private StackLayout LoadControls()
        {
            //Title
            var title = new Header(Properties.Resources.Results);

            //Country
            var countrylabel = new Label()
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
                Text = Properties.Resources.Country,
                VerticalOptions = LayoutOptions.Center
            };
            _country = new Picker();
            // The generic Device.OnPlatform takes the iOS, Android and Windows Phone values in
            // that order, so only Windows Phone gets PrinotorBaseColors.GrisClaro.
            _country.BackgroundColor = Device.OnPlatform(Color.Transparent, Color.Transparent, PrinotorBaseColors.GrisClaro);
            foreach (var item in ViewModel.Database.GetCountryItems())
            {
                _country.Items.Add(item.Name);
            }
            // The first database country name is replaced by the All label, so index 0 means no
            // country filter and the button handler copies only indexes above 0.
            _country.Items[0] = Properties.Resources.All;
            _country.SelectedIndex = 0;

            //Ccaa
            var ccaaLabel = new Label()
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
                Text = Properties.Resources.Ccaa,
                VerticalOptions = LayoutOptions.Center
            };
            _ccaa = new Picker();
            _ccaa.BackgroundColor = Device.OnPlatform(Color.Transparent, Color.Transparent, PrinotorBaseColors.GrisClaro);
            // Windows Phone alone starts the region picker with a blank item; the picker stays
            // disabled until a country with more than one region is chosen.
            Device.OnPlatform(null, null, () =>
            {
                _ccaa.Items.Add("");
            });
            _ccaa.IsEnabled = false;

            //Province
            var provinceLabel = new Label()
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
                Text = Properties.Resources.Region,
                VerticalOptions = LayoutOptions.Center
            };
            _province = new Picker();
            _province.BackgroundColor = Device.OnPlatform(Color.Transparent, Color.Transparent, PrinotorBaseColors.GrisClaro);
            Device.OnPlatform(null, null, () =>
            {
                _province.Items.Add("");
            });
            _province.IsEnabled = false;

            //Type
            var typelabel = new Label()
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
                Text = Properties.Resources.Type,
                VerticalOptions = LayoutOptions.Center
            };
            _type = new Picker();
            _type.BackgroundColor = Device.OnPlatform(Color.Transparent, Color.Transparent, PrinotorBaseColors.GrisClaro);
            _type.SelectedIndex = 0;
            // The picker shows the values of Data.Type; the button handler recovers the key by
            // comparing the selected text with each value.
            foreach (var item in Data.Type)
            {
                _type.Items.Add(item.Value);
            }

            //Distance
            var distanceMinlabel = new Label()
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
                Text = Properties.Resources.DistMin,
                VerticalOptions = LayoutOptions.Center
            };
            _distmin = new Entry() { Keyboard = Keyboard.Numeric };
            var distanceMaxlabel = new Label()
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
                Text = Properties.Resources.DistMax,
                VerticalOptions = LayoutOptions.Center
            };
            _distmax = new Entry() { Keyboard = Keyboard.Numeric };

            //Year
            var yearLabel = new Label()
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
                Text = Properties.Resources.Year,
                VerticalOptions = LayoutOptions.Center
            };
            _year = new Picker()
            {
                SelectedIndex = 0,
            };
            _year.BackgroundColor = Device.OnPlatform(Color.Transparent, Color.Transparent, PrinotorBaseColors.GrisClaro);
            // Years later than the current year are left out of the picker.
            var current = DateTime.Now.Year;
            foreach (var year in ViewModel.YearList)
            {
                if (year <= current)
                {
                    _year.Items.Add(year.ToString());
                }
            }

            //Month
            var monthLabel = new Label()
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
                Text = Properties.Resources.Month,
                VerticalOptions = LayoutOptions.Center
            };
            _month = new Picker()
            {
                SelectedIndex = 0,
            };
            _month.BackgroundColor = Device.OnPlatform(Color.Transparent, Color.Transparent, PrinotorBaseColors.GrisClaro);
            _month.VerticalOptions = LayoutOptions.Center;
            // Months are added in Data.month order, so the picker index doubles as the month
            // number stored in the filter.
            foreach (var m in Data.month)
            {
                _month.Items.Add(m);
            }

            //Filter
            _button = new ButtonDralelor(Properties.Resources.Filter);
            _button.HorizontalOptions = LayoutOptions.FillAndExpand;

            //Layout
            Grid grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                },
                Padding = new Thickness(5, 10)
            };
            // Rows 0 to 7 hold label and control pairs, with month placed above year; the last two
            // of the ten declared rows stay empty.
            grid.Children.Add(countrylabel, 0, 0);
            grid.Children.Add(_country, 1, 0);
            grid.Children.Add(ccaaLabel, 0, 1);
            grid.Children.Add(_ccaa, 1, 1);
            grid.Children.Add(provinceLabel, 0, 2);
            grid.Children.Add(_province, 1, 2);
            grid.Children.Add(typelabel, 0, 3);
            grid.Children.Add(_type, 1, 3);
            grid.Children.Add(distanceMinlabel, 0, 4);
            grid.Children.Add(_distmin, 1, 4);
            grid.Children.Add(distanceMaxlabel, 0, 5);
            grid.Children.Add(_distmax, 1, 5);
            grid.Children.Add(monthLabel, 0, 6);
            grid.Children.Add(_month, 1, 6);
            grid.Children.Add(yearLabel, 0, 7);
            grid.Children.Add(_year, 1, 7);

            grid.HorizontalOptions = LayoutOptions.CenterAndExpand;
            // On Windows Phone the rows are packed together and the control column is fixed at 350
            // units instead of its star width.
            Device.OnPlatform(null, null, () => {
                grid.RowSpacing = 0;
                grid.ColumnDefinitions.ElementAt(1).Width = 350;
            });
            // This replaces the padding set in the grid initializer.
            grid.Padding = new Thickness(10, 0, 0, 0);
            StackLayout stack = new StackLayout();
            
            // On iOS the heading goes into the page Title; Android and Windows Phone have no
            // action of their own, so the Default action runs and the Header view is added at the
            // top of the stack instead.
            Device.OnPlatform(() =>
            {
                Title = Properties.Resources.Results;
            }, null, null, () =>
            {
                stack.Children.Add(title);
            });
            stack.Children.Add(grid);
            stack.Children.Add(new StackLayout
            {
                Children = { _button },
                Padding = new Thickness(10, 20, 10, 20)
            });

            return stack;
        }

        /// <summary>
        /// This method set events to controls.
        /// </summary>
        private void SetEvents()
        {
            //Button event Filter result list of routes
            _button.Clicked += (sender, e) =>
            {
                // A fresh filter is built on each tap; fields whose picker is at index 0 or whose
                // entry is blank are left unset.
                FilterModel Filter = new FilterModel();
                // Index 0 is the All entry, so only a real country is copied; region and province
                // follow the same rule.
                if (_country.SelectedIndex > 0)
                {
                    Filter.Country = _country.Items[_country.SelectedIndex];
                }
                if (_ccaa.SelectedIndex > 0)
                {
                    Filter.Region = _ccaa.Items[_ccaa.SelectedIndex];
                }
                if (_province.SelectedIndex > 0)
                {
                    Filter.Province = _province.Items[_province.SelectedIndex];
                }
                // Any selected type is copied, including index 0, by storing the Data.Type key
                // whose value equals the shown text.
                if (_type.SelectedIndex >= 0)
                {
                    foreach (var type in Data.Type)
                    {
                        if (type.Value.Equals(_type.Items[_type.SelectedIndex]))
                        {
                            Filter.Type = type.Key;
                        }
                    }
                }
                // A distance that is not a whole number, for example "10.5", is refused with a
                // format error, even though a numeric keyboard is shown.
                int distMin = 0, distMax = 0;
                // Because && binds tighter than ||, an entry fails only when it has text that
                // Int32.TryParse rejects, for example "abc" as the minimum; blank entries pass and
                // keep 0.
                if (!string.IsNullOrWhiteSpace(_distmin.Text) && !Int32.TryParse(_distmin.Text, out distMin)
                    || !string.IsNullOrWhiteSpace(_distmax.Text) && !Int32.TryParse(_distmax.Text, out distMax))
                {
                    DisplayAlert(Properties.Resources.Error, Properties.Resources.FomatError, Properties.Resources.Ok);
                    return;
                }
                // Only entries with text set a distance, so a blank entry leaves that bound unset
                // at 0.
                if (!string.IsNullOrWhiteSpace(_distmin.Text))
                {
                    Filter.MinDistance = distMin;
                }
                if (!string.IsNullOrWhiteSpace(_distmax.Text))
                {
                    Filter.MaxDistance = distMax;
                }
                // The year is skipped only when SelectedIndex is -1, as when IndexOf found no
                // match in a constructor.
                if (_year.SelectedIndex >= 0)
                {
                    Filter.Year = _year.Items[_year.SelectedIndex];
                }
                // Index 0 is skipped, so a stored month is always 1 or more, the same index the
                // filter constructor restores with int.Parse.
                if (_month.SelectedIndex > 0)
                {
                    Filter.Month = _month.SelectedIndex.ToString();
                }

                // An unset distance stays 0, so the minimum is checked only against a given
                // maximum: 10 with no maximum passes, 30 with a maximum of 20 does not.
                if (Filter.MaxDistance > 0 && Filter.MinDistance > Filter.MaxDistance)
                {
                    DisplayAlert(Properties.Resources.Error, Properties.Resources.MaxDistBiggerThanMinDist, Properties.Resources.Ok);
                    return;
                }

                // The filter is stored on the view model before the page closes, and the same
                // object is then broadcast.
                ViewModel.Filter = Filter;
                // iOS pops the page from the navigation stack, while Android and Windows Phone pop
                // a modal page; the pop is not awaited, so the message below is sent while the
                // page is still closing.
                Device.OnPlatform(() =>
                {
                    this.Navigation.PopAsync();
                }, () =>
                {
                    this.Navigation.PopModalAsync();
                }, () =>
                {
                    this.Navigation.PopModalAsync();
                });
                // Subscribers to "FilterRacesResult" with sender type Page receive the new filter.
                MessagingCenter.Send<Page, FilterModel>(this, "FilterRacesResult", Filter);
            };

            //Event pick country.
            _country.SelectedIndexChanged += (sender, e) =>
            {
                // A new country reloads the regions and clears the provinces.
                LoadPickerCcaa();
            };

            //Event pick state.
            _ccaa.SelectedIndexChanged += (sender, e) =>
            {
                // A new region reloads the provinces.
                LoadPickerProvince();
            };
        }

        /// <summary>
        /// This method loads Provinces depending on the selected Ccaa.
        /// </summary>
        private void LoadPickerProvince()
        {
            // Old provinces are cleared and the picker disabled before the new list is built.
            RemovePickerProvince();
            _province.SelectedIndex = 0;
            // Only a real region, with an index above 0 so the All entry is excluded, loads
            // provinces; otherwise the picker ends up empty and disabled.
            if(_ccaa.SelectedIndex <= _ccaa.Items.Count && _ccaa.SelectedIndex > 0)
            {
                // The region is matched by name across all regions in the database, not only those
                // of the selected country, and its ID then selects the provinces.
                _ccaaSelected = ViewModel.Database.GetCcaaItems().Where(region => region.Name.Equals(_ccaa.Items[_ccaa.SelectedIndex])).FirstOrDefault();

                List<ProvinceModel> listProvinces = ViewModel.Database.GetProvinceItems().Where(province => province.IdCcaa == _ccaaSelected.ID).ToList();

                // All is put first only when provinces exist, so index 0 stays the no-province
                // choice; for example 4 provinces give 5 items.
                if (listProvinces.Count > 0)
                {
                    _province.Items.Add(Properties.Resources.All);
                }

                foreach (var resultProvince in listProvinces)
                {
                    _province.Items.Add(resultProvince.Name);
                }
            }

            // With no items the picker is disabled; one province plus All gives 2 items and
            // enables it.
            if (_province.Items.Count <= 1)
            {
                _province.IsEnabled = false;
            }
            else
            {
                _province.IsEnabled = true;
            }

            _province.SelectedIndex = 0;
        }

        /// <summary>
        /// This method loads Ccaa depending on the selected country.
        /// </summary>
        private void LoadPickerCcaa()
        {
            // Both lower pickers are cleared first, so changing country always resets region and
            // province.
            RemovePickerProvince();
            RemovePickerCcaa();
            _ccaa.SelectedIndex = 0;
            // At country index 0, the All entry, no regions load and the region picker stays empty
            // and disabled.
            if (_country.SelectedIndex > 0)
            {
                _countrySelected = ViewModel.Database.GetCountryItems().Where(country => country.Name.Equals(_country.Items[_country.SelectedIndex])).FirstOrDefault();

                // Regions are kept when their IdCountry equals the ID of the country matched by
                // name just above.
                var listCcaa = ViewModel.Database.GetCcaaItems().Where(x => x.IdCountry == _countrySelected.ID).ToList();

                foreach (var rCcaa in listCcaa)
                {
                    _ccaa.Items.Add(rCcaa.Name);                    
                }

                // The first region name is overwritten with All rather than having All inserted,
                // so 3 regions give 3 items with index 0 as All.
                if (listCcaa.Count > 0)
                {
                    _ccaa.Items[0] = Properties.Resources.All;
                }

                // A country with a single region ends with just the All item and a disabled
                // picker.
                if (_ccaa.Items.Count <= 1)
                {
                    _ccaa.IsEnabled = false;
                }
                else
                {
                    _ccaa.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// This method clear ccaa list and set Ccaa controls to default status. 
        /// </summary>
        private void RemovePickerCcaa()
        {
            // Leaves the picker empty and disabled; the loaders enable it again only when more
            // than one item is added.
            _ccaa.SelectedIndex = 0;
            _ccaa.IsEnabled = false;
            _ccaa.Items.Clear();
        }

        /// <summary>
        /// This method clear Province list and set Provinces controls to default status. 
        /// </summary>
        private void RemovePickerProvince()
        {
            _province.SelectedIndex = 0;
            _province.IsEnabled = false;
            _province.Items.Clear();
        }
        #endregion
    }
}
