/*
 * Shows one race's results as either a scrolling list or a statistics panel, switching between
 * them by toggling the visibility of two containers. The constructor builds a
 * ResultsTimesViewModel holding the race and makes it the binding context, which the appearing
 * handler reads back through Vm. Both tab handlers and the year picker handler leave exactly one
 * container visible and call ChangeColorsButtons so the two tab buttons match that choice. Rows
 * scrolling into view drive paging: when the last loaded result appears, the view model's NextPage
 * command runs.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using JalnoTo.ViewModels;
using Xamarin.Forms.Xaml;
using JalnoTo.Models;
using JalnoTo.Properties;
using JalnoTo.Helpers;
using JalnoTo.Helpers.Styles;

namespace JalnoTo.Xamls.Pages.Results
{
    public class ResultsTimesViewPage : ContentPage
    {
        private StackLayout GeneralStack;
        private StackLayout Header;
        private ListPicker YearsPicker;
        private ImageAndLabel ResultsButton;
        private ImageAndLabel StatisticsButton;
        private StackLayout ContentList;
        private ListView ResultsListView;
        private ScrollView ContentStatistics;
        private StackLayout Statistics;
        private StackLayout BestTime;
        private StackLayout LastTime;
        private StackLayout MeanTime;
        private StackLayout MedianTime;
        private StackLayout GraphContent;
        private StackLayout TitleGraph;
        private PercentChart Graph;
        private ChartCaption GraphDetails;
        private StackLayout Footer;

        /// <summary>
        /// Null when the binding context is not a ResultsTimesViewModel, so callers must check it.
        /// </summary>
        private ResultsTimesViewModel Vm => BindingContext as ResultsTimesViewModel;

        /// <summary>
        /// Loads the page layout from XAML, then looks up each named element into its field; the
        /// fields stay null until this runs.
        /// </summary>
        void InitializeComponent()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::JalnoTo.Xamls.Pages.Results.ResultsTimesViewPage));
            this.GeneralStack = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "GeneralStack");
            this.Header = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "Header");
            this.YearsPicker = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::JalnoTo.Helpers.ListPicker>(this, "YearsPicker");
            this.ResultsButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::JalnoTo.Helpers.Styles.ImageAndLabel>(this, "ResultsButton");
            this.StatisticsButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::JalnoTo.Helpers.Styles.ImageAndLabel>(this, "StatisticsButton");
            this.ContentList = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "ContentList");
            this.ResultsListView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>(this, "ResultsListView");
            this.ContentStatistics = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ScrollView>(this, "ContentStatistics");
            this.Statistics = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "Statistics");
            this.BestTime = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "BestTime");
            this.LastTime = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "LastTime");
            this.MeanTime = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "MeanTime");
            this.MedianTime = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "MedianTime");
            this.GraphContent = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "GraphContent");
            this.TitleGraph = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "TitleGraph");
            this.Graph = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::JalnoTo.Helpers.PercentChart>(this, "Graph");
            this.GraphDetails = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::JalnoTo.Helpers.ChartCaption>(this, "GraphDetails");
            this.Footer = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "Footer");
        }

        public ResultsTimesViewPage(RaceModel race)
        {
            // Must come first so the named fields exist before anything touches them.
            InitializeComponent();
            Title = global::JalnoTo.Properties.Resources.Results;
            this.BindingContext = new ResultsTimesViewModel()
            {
                Race = race
            };
        }

        public async void OnTapGestureResults(object sender, EventArgs e)
        {
            ContentStatistics.IsVisible = false;
            ContentList.IsVisible = true;
            ChangeColorsButtons(Selected.Races);
        }

        public async void OnTapGestureStatistics(object sender, EventArgs e)
        {
            ContentList.IsVisible = false;
            ContentStatistics.IsVisible = true;
            ChangeColorsButtons(Selected.Statistics);
        }

        private enum Selected
        {
            Races,
            Statistics
        }

        /// <summary>
        /// The chosen tab gets the Accent colour and its "on" image, the other gets DarkGrey and
        /// its "off" image; WinPhone paths add a Resources folder prefix.
        /// </summary>
        private void ChangeColorsButtons(Selected sel)
        {
            switch (sel)
            {
                case Selected.Races:
                    ResultsButton.Label.TextColor = PrinotorBaseColors.Accent;
                    ResultsButton.Image.Source = Device.OnPlatform(
                        iOS: "ClasificationOn.png",
                        Android: "ClasificationOn.png",
                        WinPhone: "Resources/ClasificationOn.png");
                    StatisticsButton.Label.TextColor = PrinotorBaseColors.DarkGrey;
                    StatisticsButton.Image.Source = Device.OnPlatform(
                        iOS: "stadisticasOff.png",
                        Android: "stadisticasOff.png",
                        WinPhone: "Resources/stadisticasOff.png");
                    break;
                case Selected.Statistics:
                    ResultsButton.Label.TextColor = PrinotorBaseColors.DarkGrey;
                    ResultsButton.Image.Source = Device.OnPlatform(
                        iOS: "ClasificationOff.png",
                        Android: "ClasificationOff.png",
                        WinPhone: "Resources/ClasificationOff.png");
                    StatisticsButton.Label.TextColor = PrinotorBaseColors.Accent;
                    StatisticsButton.Image.Source = Device.OnPlatform(
                        iOS: "stadisticasON.png",
                        Android: "stadisticasON.png",
                        WinPhone: "Resources/stadisticasON.png");
                    break;
            }
        }

        /// <summary>
        /// Whichever tab was showing, a year change returns to the list tab.
        /// </summary>
        public void OnYearPickerSelected(object sender, EventArgs e)
        {
            ChangeColorsButtons(Selected.Races);
            this.ContentStatistics.IsVisible = false;
            this.ContentList.IsVisible = true;
        }

        public async void OnRaceListViewItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection leaves no row highlighted after a tap.
            ResultsListView.SelectedItem = null;
        }

        public async void OnRaceListViewItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Skips paging unless both the view model and a ResultModel item are present.
            if (Vm is { } vm && e.Item is ResultModel item)
            {
                // Example: with 20 results loaded, only the 20th row appearing requests the next
                // page; the row is compared with ==.
                var lastResult = vm.ResultsTimes.Last();
                if (lastResult == item)
                {
                    vm.NextPage.Execute(0);
                }
            }
        }
    }
}
