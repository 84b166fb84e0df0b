/*
 * Builds, in code, a three-tab results page over a ResultsViewModel, with tabs for races, runners
 * and the user's own results. The constructor lays out every control, wires the events, then opens
 * the personal-results tab. Each tab is a StackLayout holding a busy indicator, an error area and
 * a ListView bound to a view-model collection. Tab switching goes through the single _selected
 * value and SelectTab, which toggles visibility, swaps the search bars and recolors the tab
 * buttons. Search text, the advanced filter page and list taps feed commands on the view model,
 * and the appearance of a list's last row asks for its next page. Detail and filter pages report
 * back through MessagingCenter subscriptions that this page holds.
 */
using JalnoTo.Helpers;
using JalnoTo.Models;
using JalnoTo.ViewModels;
using JalnoTo.Views.Pages.Results;
using JalnoTo.Views.Pages.Runners;
using JalnoTo.Xamls.Pages.Results;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Styles = JalnoTo.Helpers.Styles;
using DralelorPages = JalnoTo.Xamls.Pages;

namespace JalnoTo.Views.Pages.Results
{

    /// <summary>
    /// Page over ResultsViewModel that also implements ILazyLoad, whose LoadData method refreshes
    /// the tab currently selected.
    /// </summary>
    public class ResultsRacesPage : PageBase<ViewModels.ResultsViewModel>, ILazyLoad
    {
        /// <summary>
        /// Busy spinners, one per tab, created in LoadTab, each bound to its own busy flag on the
        /// view model.
        /// </summary>
        ActivityIndicator _progressRaces;
        ActivityIndicator _progressRunners;
        ActivityIndicator _progressMyResults;
        /// <summary>
        /// Opens the advanced race filter. SelectTab shows it only on the races tab.
        /// </summary>
        Button _btnAdvancedSearch;
        /// <summary>
        /// Tab that SelectTab should show. The Load*Page methods set it just before they call
        /// SelectTab.
        /// </summary>
        Selected _selected;

        /// <summary>
        /// Search row shared by the races and runners tabs. Both search bars sit in its first cell
        /// and the filter button sits in its second.
        /// </summary>
        private Grid _gridSearch;

        /// <summary>
        /// Tab buttons, recolored by ChangeColorsButtons. Each gets a tap recognizer in SetEvents
        /// that switches to its tab.
        /// </summary>
        private Styles.ImageAndLabel _races;
        private Styles.ImageAndLabel _runners;
        private Styles.ImageAndLabel _myResults;
        /// <summary>
        /// Only one of these is visible at a time, depending on the selected tab. FilterDataByText
        /// reads the text of the one matching _selected.
        /// </summary>
        SearchBar _raceSearchBar;
        SearchBar _runnerSearchBar;

        /// <summary>
        /// Lists for the three tabs. Each asks for its next page when its last row appears.
        /// </summary>
        ListView _runnersListView;
        ListView _racesListView;
        ListView _myresultsListView;

        /// <summary>
        /// Per-tab containers. SelectTab shows one and hides the others, and it checks a tab's
        /// IsVisible to skip a switch that is already in place.
        /// </summary>
        StackLayout _racesView;
        StackLayout _runnersView;
        StackLayout _myResultsView;
        /// <summary>
        /// Kept as fields so the recognizers live as long as the page. They are created and
        /// attached in SetEvents.
        /// </summary>
        TapGestureRecognizer _racesButtonGesture;
        TapGestureRecognizer _runnersButtonGesture;
        TapGestureRecognizer _myresultsButtonGesture;
        /// <summary>
        /// Filter summary row, visible while the view model's FilterSearch is true. It is wrapped
        /// in _advancedRaceSearchStackLayout, which SelectTab shows only on the races tab.
        /// </summary>
        StackLayout _advancedSearchFilters;
        StackLayout _advancedRaceSearchStackLayout;

        //Errores
        Label _raceErrorLabel;
        /// <summary>
        /// Red error labels. Their text and visibility are bound to each tab's message and
        /// show-error properties on the view model.
        /// </summary>
        Label _runnerErrorLabel;
        Label _resultErrorLabel;

        /// <summary>
        /// Error containers, created hidden. SelectTab makes the current tab's container visible
        /// and never hides it again, so each label's bound visibility decides what shows after
        /// that.
        /// </summary>
        StackLayout _raceErrorStackLayout;
        StackLayout _runnerErrorStackLayout;
        StackLayout _resultErrorStackLayout;

        StackLayout _errorMessageStack;

        /// <summary>
        /// Tabs the page can show. The only state that tracks the choice is _selected.
        /// </summary>
        enum Selected
        {
            Races,
            Runners,
            MyResults
        }

        /// <summary>
        /// Order matters here. LoadControls creates every control SetEvents attaches to.
        /// LoadMyResultsPage then moves from the races tab, which LoadControls marks as selected,
        /// to the personal-results tab. Because all tab views start hidden, that first SelectTab
        /// call passes its visibility check and does the full switch.
        /// </summary>
        public ResultsRacesPage()
            : base()
        {
            this.Title = Properties.Resources.Races;
            this.BackgroundColor = Color.White;
            Content = LoadControls();
            SetEvents();

            LoadMyResultsPage();
        }

        /// <summary>
        /// Builds the page tree and returns its root for Content. From top to bottom it holds the
        /// header with tabs and search, the filter row, a list area with the three tab views, and a
        /// banner.
        /// </summary>
        StackLayout LoadControls()
        {
            //Establecemos en el modelo el modo de filtrado
            ViewModel.FilterType = ResultsViewModel.FilterMode.Race;

            // The error containers must exist before the tab stacks below take them as children.
            LoadMessageErrorDisplays();

            // Creates _advancedRaceSearchStackLayout, which is added to tabContent further down.
            ButtonAdvancedSearch();

            StackLayout tabContent = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = Device.OnPlatform<Color>(Styles.PrinotorBaseColors.BlancoRoto,
                    Styles.PrinotorBaseColors.BlancoRoto,
                    Color.White)
            };

            // LoadTab also creates the progress indicators, search bars and tab buttons. It must
            // run before the tab stacks below use _progressRaces and the others.
            var tabHeader = LoadTab();

            var listsContent = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };

            // Race rows are drawn with ResultRaceTemplate at a fixed height. The binding that
            // follows ties ItemsSource to the Races path of the binding context.
            _racesListView = new ListView
            {
                ItemsSource = ViewModel.Races,
                ItemTemplate = new DataTemplate(typeof(Templates.ResultRaceTemplate)),
                BackgroundColor = Color.White,
                RowHeight = Styles.TemplateDralelor.HeightRequestListView
            };
            _racesListView.SetBinding(ListView.ItemsSourceProperty, "Races");

            _racesView = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                Children =
                {
                    _progressRaces,
                    _raceErrorStackLayout,
                    _racesListView
                }
            };
            listsContent.Children.Add(_racesView);

            // Runner rows use ResultsByRunnerCell. ItemsSource is then bound to the Runners path,
            // which sets what the list shows.
            _runnersListView = new ListView
            {
                ItemsSource = ViewModel.Races,
                ItemTemplate = new DataTemplate(typeof(Templates.ResultsByRunnerCell)),
                BackgroundColor = Color.White,
                RowHeight = Styles.TemplateDralelor.HeightRequestListView,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            _runnersListView.SetBinding(ListView.ItemsSourceProperty, "Runners");

            _runnersView = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                Children =
                {
                    _progressRunners,
                    _runnerErrorStackLayout,
                    _runnersListView
                }
            };
            listsContent.Children.Add(_runnersView);

            // Personal results use ProfileResultsCell and are bound to the MyResults path below.
            // Row height is set per platform next.
            _myresultsListView = new ListView
            {
                ItemsSource = ViewModel.MyResults,
                ItemTemplate = new DataTemplate(typeof(Templates.ProfileResultsCell)),
                BackgroundColor = Color.White
            };

            // The four-action OnPlatform runs the second action on Android, which gives
            // fixed-height rows there. iOS and Windows Phone have no action of their own, so they
            // fall to the last action and their rows size to their content.
            Device.OnPlatform(null, () =>
                {
                    _myresultsListView.RowHeight = Styles.TemplateDralelor.HeightRequestListView;
                },
                null,
                () =>
                {
                    _myresultsListView.HasUnevenRows = true;
                });

            _myresultsListView.SetBinding(ListView.ItemsSourceProperty, "MyResults");

            // Shown in place of the list for guests. Its visibility is bound to IsGuest and its
            // inner banner is hidden.
            var loginRequired = new LoginRequired("")
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                IsEnabled = false
            };
            loginRequired.banner.IsVisible = false;
            loginRequired.SetBinding(VisualElement.IsVisibleProperty, "IsGuest");

            var myResultsList = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                Children =
                {
                    _progressMyResults,
                    _resultErrorStackLayout,
                    _myresultsListView
                }
            };
            // The list part follows IsLogued, so which of loginRequired and this list shows
            // depends on the two view-model flags.
            myResultsList.SetBinding(VisualElement.IsVisibleProperty, "IsLogued");

            // Container switched by SelectTab. Inside it, the login flags choose between the guest
            // notice and the list.
            _myResultsView = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                Children =
                {
                    loginRequired,
                    myResultsList
                }
            };
            listsContent.Children.Add(_myResultsView);

            // EndAndExpand pushes the banner to the bottom of tabContent, below the lists.
            var bannerLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            // Pintamos el BMR
            bannerLayout.Children.Add(new CustomBanner());

            // The order of Children sets the on-screen order: header, filter row, list area,
            // banner.
            tabContent.Children.Add(tabHeader);
            _advancedRaceSearchStackLayout.IsVisible = true;
            tabContent.Children.Add(_advancedRaceSearchStackLayout);
            tabContent.Children.Add(listsContent);
            // select first tab
            _gridSearch.IsVisible = true;
            _raceSearchBar.IsVisible = true;
            tabContent.Children.Add(bannerLayout);
            _selected = Selected.Races;
            return tabContent;
        }


        /// <summary>
        /// Creates the busy indicators, filter button, both search bars and the tab buttons. It
        /// returns the header, which holds a platform title on iOS and Android, then the tab grid,
        /// then the search grid.
        /// </summary>
        StackLayout LoadTab()
        {
            this._progressRaces = new ActivityIndicator
            {
                IsEnabled = true
            };

            // Visibility and running state follow the same IsBusy flag, so the spinner only takes
            // space while loading.
            this._progressRaces.SetBinding(ActivityIndicator.IsVisibleProperty, new Binding("IsBusy"));
            this._progressRaces.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsBusy"));

            this._progressRunners = new ActivityIndicator
            {
                IsEnabled = true
            };

            // Runners use their own flag, IsBusyResultsRunners, so a race load does not show a
            // spinner on this tab.
            this._progressRunners.SetBinding(ActivityIndicator.IsVisibleProperty, new Binding("IsBusyResultsRunners"));
            this._progressRunners.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsBusyResultsRunners"));

            this._progressMyResults = new ActivityIndicator
            {
                IsEnabled = true
            };

            // Personal results likewise use IsBusyMyResults.
            this._progressMyResults.SetBinding(ActivityIndicator.IsVisibleProperty, new Binding("IsBusyMyResults"));
            this._progressMyResults.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsBusyMyResults"));

            // Transparent filter button with an image chosen per platform, in the order iOS,
            // Android, Windows Phone.
            _btnAdvancedSearch = new Button
            {
                BackgroundColor = Color.Transparent,
                TextColor = Color.White,
                Image = Device.OnPlatform("filtro.png", "filtro.png", "Resources/filtrar.png"),
                Font = Styles.List.Title
            };

            // Only Windows Phone gets a transparent border. The other two actions are null.
            Device.OnPlatform(null, null, () =>
            {
                _btnAdvancedSearch.BorderColor = Color.Transparent;
            });

            _raceSearchBar = new SearchBar()
            {
                Placeholder = JalnoTo.Properties.Resources.SearchRaceBar,
                CancelButtonColor = Styles.PrinotorBaseColors.Accent
            };
            // The two-way binding keeps the races search text and the view model's Name in step.
            _raceSearchBar.SetBinding(SearchBar.TextProperty, new Binding("Name", BindingMode.TwoWay));

            _runnerSearchBar = new SearchBar()
            {
                Placeholder = JalnoTo.Properties.Resources.SearchRaceBarResult,
                CancelButtonColor = Styles.PrinotorBaseColors.Accent,
            };
            // Runner search text is bound to RunnerSearchBar. FilterDataByText also copies it
            // there explicitly before loading.
            _runnerSearchBar.SetBinding(SearchBar.TextProperty, new Binding("RunnerSearchBar"));


            // One auto-height row with two columns: a star column for the search bar and a button
            // column 30 wide on iOS and Android, 90 on Windows Phone. SelectTab changes the second
            // column's width per tab.
            _gridSearch = new Grid()
            {
                ColumnSpacing = 0,
                RowDefinitions = 
                        {
                            new RowDefinition {Height = GridLength.Auto},
                        },
                ColumnDefinitions = 
                        {
                            new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                            new ColumnDefinition {Width = new GridLength(Device.OnPlatform(30, 30, 90))},
                        }
            };

            // Both search bars share cell (0,0), and SelectTab keeps only one of them visible.
            _gridSearch.Children.Add(_runnerSearchBar, 0, 0);
            _gridSearch.Children.Add(_raceSearchBar, 0, 0);
            _gridSearch.BackgroundColor = Styles.PrinotorBaseColors.GrisSearchAndroid;

            _gridSearch.Children.Add(_btnAdvancedSearch, 1, 0);


            // Races starts with its "on" image because it is the tab LoadControls first marks as
            // selected.
            _races = new Styles.ImageAndLabel(JalnoTo.Properties.Resources.ByRace,
                Device.OnPlatform("mis_resultados_on.png", "mis_resultados_on.png", "Resources/misresultados_on.png"));

            // Unlike the other two tab buttons, the runners image name is the same on every
            // platform here. ChangeColorsButtons replaces it later with per-platform names.
            _runners = new Styles.ImageAndLabel(JalnoTo.Properties.Resources.ByRunner, "corredores_normal.png");

            _myResults = new Styles.ImageAndLabel(JalnoTo.Properties.Resources.ResultsPersonal,
                 Device.OnPlatform("mis_resultados_normal.png", "mis_resultados_normal.png", "resources/misresultados_normal.png"));


            // On phones, a tab title longer than maxLength is cut to its first maxLength - 1
            // characters plus a period, so it ends up exactly maxLength long. For example, a
            // 12-character title becomes 8 characters and a dot, while titles of 9 characters or
            // fewer are kept whole.
            var maxLength = 9;
            if (Device.Idiom == TargetIdiom.Phone)
            {
                if (JalnoTo.Properties.Resources.ByRace.Length > maxLength)
                {
                    _races.Label.Text = JalnoTo.Properties.Resources.ByRace.Substring(0, maxLength - 1) + ".";
                }
                if (JalnoTo.Properties.Resources.ByRunner.Length > maxLength)
                {
                    _runners.Label.Text = JalnoTo.Properties.Resources.ByRunner.Substring(0, maxLength - 1) + ".";
                }
                if (JalnoTo.Properties.Resources.ResultsPersonal.Length > maxLength)
                {
                    _myResults.Label.Text = JalnoTo.Properties.Resources.ResultsPersonal.Substring(0, maxLength - 1) + ".";
                }
            }

            // Three equal star columns, so each tab button gets a third of the width.
            var tabGrid = new Grid
            {
                Padding = new Thickness(5, 10, 5, 10),
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
                ColumnDefinitions = 
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } 
                    },

                BackgroundColor = Styles.PrinotorBaseColors.BlancoRoto
            };

            // Column order from left to right: my results, runners, races.
            tabGrid.Children.Add(_myResults, 0, 1, 0, 1);
            tabGrid.Children.Add(_runners, 1, 2, 0, 1);
            tabGrid.Children.Add(_races, 2, 3, 0, 1);

            //Implementamos un Header propio del SO
            var header = new StackLayout
            {
                BackgroundColor = Styles.PrinotorBaseColors.BlancoRoto,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };

            // iOS and Android add a title header above the tabs. Windows Phone only sets the
            // background color, which is already BlancoRoto.
            Device.OnPlatform(
                 iOS: () =>
                 {
                     header.Children.Add(new Styles.Header(JalnoTo.Properties.Resources.Results));
                 },
                 Android: () =>
                 {
                     header.Children.Add(new Styles.Header(JalnoTo.Properties.Resources.Results));
                 },
                 WinPhone: () =>
                 {
                     header.BackgroundColor = Styles.PrinotorBaseColors.BlancoRoto;
                 }
                );

            // Tabs first, then the search row, so the search bar sits under the tab buttons.
            header.Children.Add(tabGrid);

            header.Children.Add(_gridSearch);

            return header;
        }

        /// <summary>
        /// Applies _selected to the screen. Each case first checks whether its view is already
        /// visible and skips the switch if so. Every call clears the toolbar items and hides the
        /// filter row before choosing.
        /// </summary>
        void SelectTab()
        {
            ToolbarItems.Clear();
            // Hidden here and shown again only in the races case, so the filter row never stays on
            // another tab.
            _advancedRaceSearchStackLayout.IsVisible = false;

            switch (_selected)
            {
                case Selected.Races:
                    // Set outside the visibility check, so the filter row comes back even when the
                    // races view is already showing.
                    _advancedRaceSearchStackLayout.IsVisible = true;
                    if (!_racesView.IsVisible)
                    {
                        ChangeColorsButtons(_selected);

                        _runnersView.IsVisible = false;
                        _myResultsView.IsVisible = false;

                        _runnerSearchBar.IsVisible = false;
                        _raceSearchBar.IsVisible = true;

                        _racesView.IsVisible = true;

                        _btnAdvancedSearch.IsVisible = true;

                        _gridSearch.IsVisible = true;

                        // Restores the filter button column that the runners tab shrinks: 30 on
                        // iOS and Android, 90 on Windows Phone.
                        _gridSearch.ColumnDefinitions[1].Width = new GridLength(Device.OnPlatform(30, 30, 90));

                        _raceErrorStackLayout.IsVisible = true;

                        _advancedRaceSearchStackLayout.IsVisible = true;

                        // Races are refreshed only when the tab is entered, not when it is
                        // selected again while already showing.
                        ViewModel.RefreshRaces();
                    }
                    break;
                case Selected.Runners:
                    if (!_runnersView.IsVisible)
                    {
                        ChangeColorsButtons(_selected);

                        _raceSearchBar.IsVisible = false;
                        // The runners tab has no advanced filter, so the button is hidden along
                        // with the races bar.
                        _btnAdvancedSearch.IsVisible = false;

                        _racesView.IsVisible = false;
                        _myResultsView.IsVisible = false;

                        _runnersView.IsVisible = true;

                        _gridSearch.IsVisible = true;

                        // Shrinks the button column to one unit, so the runners search bar takes
                        // almost the whole row.
                        _gridSearch.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Absolute);

                        _runnerSearchBar.IsVisible = true;

                        _runnerErrorStackLayout.IsVisible = true;
                    }
                    break;
                case Selected.MyResults:
                    if (!_myResultsView.IsVisible)
                    {
                        ChangeColorsButtons(_selected);

                        _racesView.IsVisible = false;
                        _runnersView.IsVisible = false;
                        _btnAdvancedSearch.IsVisible = false;

                        // My results has no search, so the whole search row is hidden.
                        _gridSearch.IsVisible = false;

                        _myResultsView.IsVisible = true;

                        _resultErrorStackLayout.IsVisible = true;
                    }


                    // This check sits outside the visibility test, so every SelectTab on this tab
                    // reloads a logged-in user's results, including LoadData calls while the tab
                    // is already shown. Guests send no request.
                    if (JalnoTo.Models.UserModel.Instance.IsLogin)
                    {
                        ViewModel.RefreshMyResults();
                    }
                    break;
            }

        }


        /// <summary>
        /// Gives the chosen tab the Accent text color and its "on" image, and gives the other two
        /// DarkGrey and their "normal" images. Image names are picked per platform in the order
        /// iOS, Android, Windows Phone.
        /// </summary>
        void ChangeColorsButtons(Selected sel)
        {
            switch (sel)
            {
                case Selected.Races:
                    _races.Label.TextColor = Styles.PrinotorBaseColors.Accent;
                    _races.Image.Source = Device.OnPlatform("mis_resultados_on.png", "mis_resultados_on.png", "Resources/misresultados_on.png");

                    _runners.Label.TextColor = Styles.PrinotorBaseColors.DarkGrey;
                    _runners.Image.Source = Device.OnPlatform("corredores_normal.png", "corredores_normal.png", "Resources/corredores_normal.png");

                    _myResults.Label.TextColor = Styles.PrinotorBaseColors.DarkGrey;
                    _myResults.Image.Source = Device.OnPlatform("favorito_normal.png", "favoritos_normal.png", "resources/favoritos_normal.png");

                    break;
                case Selected.Runners:
                    _races.Label.TextColor = Styles.PrinotorBaseColors.DarkGrey;
                    _races.Image.Source = Device.OnPlatform("mis_resultados_normal.png", "mis_resultados_normal.png", "Resources/misresultados_normal.png");
                    _runners.Label.TextColor = Styles.PrinotorBaseColors.Accent;
                    _runners.Image.Source = Device.OnPlatform("corredores_on.png", "corredores_on.png", "Resources/corredores_on.png");
                    _myResults.Label.TextColor = Styles.PrinotorBaseColors.DarkGrey;
                    _myResults.Image.Source = Device.OnPlatform("favorito_normal.png", "favoritos_normal.png", "resources/favoritos_normal.png");

                    break;
                case Selected.MyResults:
                    _races.Label.TextColor = Styles.PrinotorBaseColors.DarkGrey;
                    _races.Image.Source = Device.OnPlatform("mis_resultados_normal.png", "mis_resultados_normal.png", "Resources/misresultados_normal.png");
                    _runners.Label.TextColor = Styles.PrinotorBaseColors.DarkGrey;
                    _runners.Image.Source = Device.OnPlatform("corredores_normal.png", "corredores_normal.png", "Resources/corredores_normal.png");
                    _myResults.Label.TextColor = Styles.PrinotorBaseColors.Accent;
                    _myResults.Image.Source = Device.OnPlatform("favorito_on.png", "favoritos_on.png", "resources/favoritos_on.png");

                    break;
            }
        }

        /// <summary>
        /// Builds the row that shows the active filter. It has a FilterText label that reopens the
        /// filter page when tapped and a reset image that cancels the filter, all wrapped in
        /// _advancedRaceSearchStackLayout.
        /// </summary>
        void ButtonAdvancedSearch()
        {
            // Starts from the current FilterSearch value, then binds to it so the row appears and
            // disappears with the filter.
            _advancedSearchFilters = new StackLayout
            {

                IsVisible = ViewModel.FilterSearch
            };
            _advancedSearchFilters.SetBinding(VisualElement.IsVisibleProperty, "FilterSearch");

            var imageReset = new Image
            {
                Source = Device.OnPlatform("ico_run_ko_24.png", "ico_run_ko_24.png", "Resources/ico_run_ko_24.png"),
            };

            // The text starts from FilterText and is then bound to it, so the summary follows
            // later filter changes.
            var labelFilter = new Styles.ImageAndLabel(ViewModel.FilterText, "");
            labelFilter.Label.SetBinding(Label.TextProperty, "FilterText");

            var resetGesture = new TapGestureRecognizer();
            resetGesture.Tapped += (s, e) => { CancelarBusquedaAvanzada(); };
            imageReset.GestureRecognizers.Add(resetGesture);

            var filterGesture = new TapGestureRecognizer();
            filterGesture.Tapped += (s, e) => { ModificarBusquedaAvanzada(); };
            labelFilter.GestureRecognizers.Add(filterGesture);

            // One row, 30 high on iOS and Android and 90 on Windows Phone, with 10 units of right
            // padding. The label spans the first two columns and the reset image takes the third.
            var filterGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        Height = new GridLength(Device.OnPlatform(30, 30, 90))
                    }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition{ Width = GridLength.Auto },
                    new ColumnDefinition{ Width = GridLength.Auto }
                },
                Padding = new Thickness(0, 0, 10, 0)
            };

            filterGrid.Children.Add(labelFilter, 0, 2, 0, 1);
            filterGrid.Children.Add(imageReset, 2, 3, 0, 1);

            _advancedSearchFilters.BackgroundColor = Device.OnPlatform(Styles.PrinotorBaseColors.BlancoRoto,
                                                                        Styles.PrinotorBaseColors.BlancoRoto,
                                                                        Color.White);
            _advancedSearchFilters.Children.Add(filterGrid);

            _advancedRaceSearchStackLayout = new StackLayout();
            _advancedRaceSearchStackLayout.Children.Add(_advancedSearchFilters);
        }

        /// <summary>
        /// Each tab loader only records its target in _selected. SelectTab does the visible work.
        /// </summary>
        void LoadRacesPage()
        {
            _selected = Selected.Races;
            SelectTab();
        }

        void LoadRunnersPage()
        {
            _selected = Selected.Runners;
            SelectTab();
        }

        void LoadMyResultsPage()
        {
            _selected = Selected.MyResults;
            SelectTab();
        }
        /// <summary>
        /// Handler for the personal results list. It offers deleting, sharing or posting on Facebook
        /// the tapped result.
        /// Any other choice, including cancel, only clears the selection.
        /// </summary>
        async void ItemTapped(object sender, ItemTappedEventArgs e)
        {

            var result = (ResultModel)e.Item;
            // Shows a Cancel button and three options, with no destructive button. The returned
            // text is compared with the same resource strings to pick an action, so Cancel or a
            // dismissed sheet matches none of them.
            var showOptionsResult = await DisplayActionSheet(JalnoTo.Properties.Resources.WhatDoYouDo, JalnoTo.Properties.Resources.Cancel, null, JalnoTo.Properties.Resources.DeleteResult, JalnoTo.Properties.Resources.OtherShare, JalnoTo.Properties.Resources.PostOnFacebook);
            if (showOptionsResult == JalnoTo.Properties.Resources.DeleteResult)
            {
                // RemoveResult is not awaited, so the selection is cleared below before the
                // removal finishes.
                RemoveResult(result.ClasificationId);
            }
            else if (showOptionsResult == JalnoTo.Properties.Resources.OtherShare)
            {
                ViewModel.SharingOtherPlatforms(result);
            }
            else if (showOptionsResult == JalnoTo.Properties.Resources.PostOnFacebook)
            {
                ViewModel.PostOnFacebook(result);
            }
            // Runs after every choice, so the tapped row does not stay highlighted.
            _myresultsListView.SelectedItem = null;
        }

        /// <summary>
        /// Starts the view model's asynchronous removal from the event handler. This async void
        /// method awaits it, but callers cannot.
        /// </summary>
        async void RemoveResult(int id)
        {
            await ViewModel.RemoveResult(id);
        }

        /// <summary>
        /// Attaches every handler. It must run after LoadControls, because all the controls it
        /// touches are created there.
        /// </summary>
        void SetEvents()
        {
            // Search on either bar runs FilterDataByText, which reads the bar that matches
            // _selected.
            _raceSearchBar.SearchButtonPressed += (sender, e) =>
            {
                FilterDataByText();
            };

            _runnerSearchBar.SearchButtonPressed += (sender, e) =>
            {
                FilterDataByText();
            };

            // Clearing the bar reloads the list: the filter reruns when the text becomes empty
            // from a non-null value. Both inner branches make the same call, whatever the length
            // of the old text.
            _raceSearchBar.TextChanged += (object sender, TextChangedEventArgs args) =>
            {
                if (args.NewTextValue == string.Empty && args.OldTextValue != null)
                {
                    if (args.OldTextValue.Length > 1)
                    {
                        this.FilterDataByText();
                    }
                    else
                    {
                        this.FilterDataByText();
                    }
                }
            };
            // Same clearing rule for the runners bar. FilterDataByText then loads runners with
            // empty search text.
            _runnerSearchBar.TextChanged += (object sender, TextChangedEventArgs args) =>
            {
                if (args.NewTextValue == string.Empty && args.OldTextValue != null)
                {
                    if (args.OldTextValue.Length > 1)
                    {
                        this.FilterDataByText();
                    }
                    else
                    {
                        this.FilterDataByText();
                    }
                }
            };
            // Each tab button's tap records that tab and calls SelectTab through its Load*Page
            // method.
            _racesButtonGesture = new TapGestureRecognizer();
            _racesButtonGesture.Tapped += (sender, e) =>
                   {
                       LoadRacesPage();
                   };
            _races.GestureRecognizers.Add(_racesButtonGesture);
            _runnersButtonGesture = new TapGestureRecognizer();
            _runnersButtonGesture.Tapped += (sender, e) =>
                   {
                       LoadRunnersPage();
                   };
            _runners.GestureRecognizers.Add(_runnersButtonGesture);
            _myresultsButtonGesture = new TapGestureRecognizer();
            _myresultsButtonGesture.Tapped += (sender, e) =>
                   {
                       LoadMyResultsPage();
                   };
            _myResults.GestureRecognizers.Add(_myresultsButtonGesture);

            // Goes through MessageCenterSearch, which either edits the active filter or opens a
            // new filter page.
            _btnAdvancedSearch.Clicked += (s, e) =>
            {
                MessageCenterSearch();
            };
            // Clears the selection, then opens the times page for the tapped race. It is pushed
            // onto the stack on iOS and Android and shown modally on Windows Phone.
            _racesListView.ItemTapped += (sender, e) =>
                {
                    _racesListView.SelectedItem = null;
                    Device.OnPlatform(
                        iOS: () =>
                        {
                            Navigation.PushAsync(new ResultsTimesViewPage(e.Item as RaceModel));
                        },
                        Android: () =>
                        {
                            Navigation.PushAsync(new ResultsTimesViewPage(e.Item as RaceModel));
                        },
                        WinPhone: () =>
                        {
                            Navigation.PushModalAsync(new ResultsTimesViewPage(e.Item as RaceModel));
                        }
                    );
                };

            // Opens the runner's result detail page, pushed on iOS and Android and modal on
            // Windows Phone. Before that, the AddMyResults subscription is renewed.
            _runnersListView.ItemTapped += (sender, e) =>
            {
                _runnersListView.SelectedItem = null;
                // "AddMyResults" from the detail page adds that result to the personal list. The
                // subscription of an earlier tap is dropped first, so a result is added once.
                MessagingCenter.Unsubscribe<ResultRunnerDetailPage, ResultModel>(this, "AddMyResults");
                MessagingCenter.Subscribe<ResultRunnerDetailPage, ResultModel>(this, "AddMyResults", (s, args) =>
                {
                    ViewModel.AddToMyResults(args);
                });


                Device.OnPlatform(
                    iOS: () =>
                    {
                        Navigation.PushAsync(new ResultRunnerDetailPage(e.Item as ResultModel));
                    },
                    Android: () =>
                    {
                        Navigation.PushAsync(new ResultRunnerDetailPage(e.Item as ResultModel));
                    },
                    WinPhone: () =>
                    {
                        Navigation.PushModalAsync(new ResultRunnerDetailPage(e.Item as ResultModel));
                    }
                );

            };

            // Personal results use the named handler ItemTapped, which shows the action sheet.
            _myresultsListView.ItemTapped += ItemTapped;

            // ListView cells
            _racesListView.ItemAppearing += (object sender, ItemVisibilityEventArgs args) =>
            {
                // Infinite scroll. While more pages exist and the appearing row is the last item
                // of Races, the next-page command runs. For example, with 20 races loaded, the
                // twentieth row appearing asks for page two.
                if (ViewModel.LoadMoreRacesVisibility)
                {
                    var race = (RaceModel)args.Item;
                    var _lastRace = ViewModel.Races.Last();

                    if (race == _lastRace) // LAST CELL 
                    {
                        ViewModel.NextPageRacesResults.Execute(0);

                    }
                }
            };

            // Same pattern for runners: the last row of Runners appearing runs
            // NextPageRunnersResults.
            _runnersListView.ItemAppearing += (object sender, ItemVisibilityEventArgs args) =>
            {
                if (ViewModel.LoadMoreRunnersVisibility)
                {
                    var result = (ResultModel)args.Item;
                    var lastResult = ViewModel.Runners.Last();

                    if (result == lastResult) // LAST CELL 
                    {
                        ViewModel.NextPageRunnersResults.Execute(0);

                    }
                }
            };

            // Same pattern for personal results, using the last item of MyResults and
            // NextPageRunnersMyResults.
            _myresultsListView.ItemAppearing += (object sender, ItemVisibilityEventArgs args) =>
            {
                if (ViewModel.LoadMoreMyResultsVisibility)
                {
                    var result = (ResultModel)args.Item;
                    var lastResult = ViewModel.MyResults.Last();

                    if (result == lastResult) // LAST CELL 
                    {
                        ViewModel.NextPageRunnersMyResults.Execute(0);

                    }
                }
            };
        }

        /// <summary>
        /// If a filter is already active, the filter page opens with it prefilled through
        /// ModificarBusquedaAvanzada. Otherwise the method subscribes for the result and opens an
        /// empty filter page, pushed on iOS and modal on Android and Windows Phone.
        /// </summary>
        void MessageCenterSearch()
        {
            if (ViewModel.FilterSearch)
            {
                ModificarBusquedaAvanzada();
                return;
            }
            // The subscription of an earlier opening is dropped first. When a filter is sent
            // back, it is stored and FilterRacesResults runs once.
            MessagingCenter.Unsubscribe<Page, FilterModel>(this, "FilterRacesResult");
            MessagingCenter.Subscribe<Page, FilterModel>(this, "FilterRacesResult", (sender, args) =>
            {
                // The filter is stored before the command runs, so FilterRacesResults sees the new
                // values.
                ViewModel.Filter = args;
                ViewModel.FilterRacesResults.Execute(0);
            });

            Device.OnPlatform(
                 iOS: () =>
                 {
                     Navigation.PushAsync(new ResultsSearchPage());
                 },
                 Android: () =>
                 {
                     Navigation.PushModalAsync(new ResultsSearchPage());
                 },
                 WinPhone: () =>
                 {
                     Navigation.PushModalAsync(new ResultsSearchPage());
                 });
        }

        /// <summary>
        /// ILazyLoad entry point: the login may have changed since the page was built. The tab's
        /// load is skipped while the ViewModel is busy, so a load already running is not restarted.
        /// </summary>
        public void LoadData()
        {
            // Raising these two lets the guest notice and the personal list re-evaluate their
            // bound visibility after a login change.
            ViewModel.OnPropertyChanged("IsLogued");
            ViewModel.OnPropertyChanged("IsGuest");
            if (ViewModel == null || ViewModel.IsBusy)
            {
                return;
            }

            SelectTab();
        }

        /// <summary>
        /// Copies the current tab's search text into the view model, sets the matching filter mode
        /// and runs that tab's load command, then focuses its list. On the My results tab nothing
        /// happens, since the switch has no case for it.
        /// </summary>
        public void FilterDataByText()
        {
            switch (_selected)
            {
                case Selected.Races:
                    ViewModel.Name = _raceSearchBar.Text;
                    ViewModel.FilterType = ResultsViewModel.FilterMode.Race;
                    ViewModel.LoadRacesData.Execute(0);
                    _racesListView.Focus();
                    break;
                case Selected.Runners:
                    ViewModel.RunnerSearchBar = _runnerSearchBar.Text;
                    ViewModel.FilterType = ResultsViewModel.FilterMode.Runner;
                    ViewModel.LoadRunnersData.Execute(0);
                    _runnersListView.Focus();
                    break;
            }
        }
        /// <summary>
        /// Clears the race filter in the view model, then reloads races in race filter mode so the
        /// unfiltered list returns.
        /// </summary>
        void CancelarBusquedaAvanzada()
        {
            ViewModel.CancelarFiltradoRace();
            ViewModel.FilterType = ResultsViewModel.FilterMode.Race;
            ViewModel.LoadRacesData.Execute(0);
            _racesListView.Focus();
        }

        /// <summary>
        /// Opens the filter page with the current filter, pushed on iOS and modal on Android and
        /// Windows Phone. No subscription is made here, so only a FilterRacesResult subscription
        /// already in place receives what the page sends back.
        /// </summary>
        void ModificarBusquedaAvanzada()
        {
            Device.OnPlatform(
               iOS: () =>
               {
                   Navigation.PushAsync(new ResultsSearchPage(ViewModel.Filter));
               },
               Android: () =>
               {
                   Navigation.PushModalAsync(new ResultsSearchPage(ViewModel.Filter));
               },
               WinPhone: () =>
               {
                   Navigation.PushModalAsync(new ResultsSearchPage(ViewModel.Filter));
               }
            );
        }

        /// <summary>
        /// Creates the three red error labels and their hidden containers. LoadControls calls it
        /// first, because the tab stacks take these containers as children.
        /// </summary>
        void LoadMessageErrorDisplays()
        {
            _raceErrorLabel = new Label
                {
                    TextColor = Color.Red,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };

            // Text and visibility come from separate properties, so a message can stay set while
            // RaceShowError hides it.
            _raceErrorLabel.SetBinding(Label.TextProperty, new Binding("RaceErrorMessage"));
            _raceErrorLabel.SetBinding(Label.IsVisibleProperty, new Binding("RaceShowError"));

            _runnerErrorLabel = new Label
            {
                TextColor = Color.Red,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            _runnerErrorLabel.SetBinding(Label.TextProperty, new Binding("RunnerErrorMessage"));
            _runnerErrorLabel.SetBinding(Label.IsVisibleProperty, new Binding("RunnerShowError"));

            _resultErrorLabel = new Label
            {
                TextColor = Color.Red,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            _resultErrorLabel.SetBinding(Label.TextProperty, new Binding("ResultErrorMessage"));
            _resultErrorLabel.SetBinding(Label.IsVisibleProperty, new Binding("ResultShowError"));


            // Hidden at first. SelectTab shows each container the first time its tab is entered.
            _raceErrorStackLayout = new StackLayout
                {
                    Children =
                        {
                            _raceErrorLabel
                        },
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    IsVisible = false
                };

            _runnerErrorStackLayout = new StackLayout
            {
                Children =
                        {
                            _runnerErrorLabel
                        },
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = false
            };

            _resultErrorStackLayout = new StackLayout
            {
                Children =
                        {
                            _resultErrorLabel
                        },
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = false
            };
        }

        /// <summary>
        /// Adds nothing to the base behavior. Tab data is refreshed through SelectTab and LoadData.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

    }
}
