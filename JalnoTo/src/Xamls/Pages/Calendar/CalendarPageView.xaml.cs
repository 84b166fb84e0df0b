/*
 * Shows the race calendar list and routes its gestures to a CalendarViewModel, which the
 * constructor creates and every handler reads back from BindingContext. Tapping a race opens its
 * detail page. Reaching the last row asks for the next page. The search bar, the filter cancel and
 * the advanced search all end by executing FilterCalendar. The advanced search page sends its
 * filter back through a "Filter" message, and this page subscribes to that message before opening
 * it.
 */
using JalnoTo.Models;
using JalnoTo.ViewModels;
using JalnoTo.Views.Pages;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalnoTo.Xamls.Pages.Calendar
{
	public partial class CalendarPageView : ContentPage, ILazyLoad
	{
		public CalendarPageView()
		{
			InitializeComponent();
			BindingContext = new CalendarViewModel();
		}
		public void LoadData() { }

		/// <summary>
		/// Device.OnPlatform takes the iOS, Android and Windows Phone actions in that order, so the
		/// detail page is pushed onto the stack on the first two and shown modally on the third.
		/// Passing false sets IsScheduler false and IsCalendar true in the detail view model.
		/// </summary>
		public async void OnRaceListViewItemTapped(object sender, ItemTappedEventArgs e)
		{
			Device.OnPlatform(() =>
            {
                Navigation.PushAsync(new RaceDetailPageView(e.Item as RaceModel, false) { Title = JalnoTo.Properties.Resources.Calendar});
            }, () =>
            {
                Navigation.PushAsync(new RaceDetailPageView(e.Item as RaceModel, false) { Title = JalnoTo.Properties.Resources.Calendar });
            }, () =>
            {
                Navigation.PushModalAsync(new RaceDetailPageView(e.Item as RaceModel, false) { Title = JalnoTo.Properties.Resources.Calendar });
            });
            (sender as ListView).SelectedItem = null; //para desactivar el color de autorespuesta de iOS
        }

        /// <summary>
        /// More rows are requested only while LoadMoreVisibility is set, the loaded count is a
        /// multiple of 20 and the row appearing is the last one. With 40 races, the 40th row runs
        /// NextPage; with 37 races, nothing happens.
        /// </summary>
        public async void OnRaceListViewItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var context = (BindingContext as CalendarViewModel);
            if (context.LoadMoreVisibility && context.Races.Count %20 == 0)
            {
                var _race = (RaceModel)e.Item;
                var _lastrace = context.Races.Last();
                if (_race == _lastrace)
                {
                    context.NextPage.Execute(0);
                }
            }
        }

        public async void OnAdvancedSearchButtonClick(object sender, EventArgs e)
        {
            MessageCenterSearch();
        }

        private void MessageCenterSearch()
        {
			var context = (BindingContext as CalendarViewModel);
			// Registered before navigating, on both paths, so the "Filter" message sent back from
			// the search page can store the filter and rerun the query. The subscription of an
			// earlier opening is dropped first, so the query runs once.
			MessagingCenter.Unsubscribe<Page, FilterModel>(this, "Filter");
			MessagingCenter.Subscribe<Page, FilterModel>(this, "Filter", (sender, args) =>
            {
                context.Filter = args;
				context.FilterCalendar.Execute(0);
            });
			// With a filter already applied, the search page opens on the current filter.
			if (context.FilterSearch)
			{
				ModificarBusquedaAvanzada(context.Filter);
				return;
			}

			// Without a filter, the search page opens empty; iOS pushes it, and Android and
			// Windows Phone show it modally.
			Device.OnPlatform(() =>
			{
				Navigation.PushAsync(new CalendarSearchPageView());
			}, () =>
			{
				Navigation.PushModalAsync(new CalendarSearchPageView());
			}, () =>
			{
				Navigation.PushModalAsync(new CalendarSearchPageView());
			});
		}

		private void ModificarBusquedaAvanzada(FilterModel Filter)
        {
            Device.OnPlatform(() =>
            {
                Navigation.PushAsync(new CalendarSearchPageView(Filter));
            }, () =>
            {
                Navigation.PushModalAsync(new CalendarSearchPageView(Filter));
            }, () =>
            {
                Navigation.PushModalAsync(new CalendarSearchPageView(Filter));
            });
        }

        /// <summary>
        /// CancelarFiltrado runs before FilterCalendar, so the query runs on the state it leaves.
        /// </summary>
        public async void OnCancelFilterTapGestureRecognizerTapped(object sender, EventArgs e)
        {
            var ViewModel = (CalendarViewModel)BindingContext;
            ViewModel.CancelarFiltrado();

            ViewModel.FilterCalendar.Execute(0);
        }

        /// <summary>
        /// Only a change to empty text reruns the query, and a change whose old text is null is
        /// ignored, so typing on its own never queries.
        /// </summary>
        public async void OnRaceSearchBarTextChanged(object sender, TextChangedEventArgs e)
        {
            var ViewModel = (CalendarViewModel)BindingContext;
            if (e.NewTextValue == string.Empty && e.OldTextValue != null)
            {
                ViewModel.FilterCalendar.Execute(0);
            }
        }

        public async void OnRaceSearchBarSearchButtonPressed(object sender, EventArgs e)
        {
            var ViewModel = (CalendarViewModel)BindingContext;
            ViewModel.FilterCalendar.Execute(0);

            (sender as SearchBar).Unfocus();
        }

    }
}
