/*
 * Shows one race in detail, in agenda or calendar mode, through a RaceDetailViewModel built from
 * the given race's Id. The constructor fills the view model, subscribes to the two rating
 * messages, then loads the race data, comments and rating. Coming back to the page reloads only
 * the comments. Buttons open the map, the web link, the rating and comments pages, share or post
 * the race, and add it to or remove it from the agenda.
 */
using JalnoTo.ViewModels;
using System;
using System.Globalization;
using Xamarin.Forms;

using JalnoTo.Models;
using JalnoTo.Services.Geolocation;
using JalnoTo.Views.Pages;
using Xamarin.Forms.Xaml;

namespace JalnoTo.Xamls.Pages.Calendar
{
	public partial class RaceDetailPageView : ContentPage, ILazyLoad
	{
        /// <summary>
        /// The RaceModel passed in, sent with the agenda messages, while the view model receives
        /// only its Id.
        /// </summary>
        private readonly RaceModel _race;
        private bool _shown;

        /// <summary>
        /// IsScheduler decides the mode: true sets IsCalendar false and the Scheduler title, and
        /// false does the reverse with TitleCalendarPage. Race must not be null, because its Id is
        /// read at once.
        /// </summary>
        public RaceDetailPageView(RaceModel Race, bool IsScheduler)
        {
			InitializeComponent();

            var ViewModel = new RaceDetailViewModel();
            ViewModel.Id = Race.Id;
            ViewModel.IsScheduler = IsScheduler;
            ViewModel.IsCalendar = !IsScheduler;
            ViewModel.Title = IsScheduler ? JalnoTo.Properties.Resources.Scheduler : JalnoTo.Properties.Resources.TitleCalendarPage;

            BindingContext = ViewModel;
            _race = Race;

            // The rating is drawn when it arrives and fetched again once a rating is sent.
            MessagingCenter.Subscribe<string>(this, "LoadStarsDetailRace", (sender) =>
            {
                // Math.Round uses banker's rounding by default, so an average of 3.6 shows 4
                // stars, 2.5 shows 2 and 3.5 shows 4. Raising "Valoration" afterwards refreshes
                // the bindings on it.
                ValorationStars.Value = (int)Math.Round(ViewModel.Valoration.AvgValorations);
                ViewModel.OnPropertyChanged("Valoration");
            });
            MessagingCenter.Subscribe<string>(this, "ReloadStarsDetailRace", (sender) =>
            {
                ViewModel.ValorationCommand.Execute(0);
            });

			// LoadData runs last, after BindingContext is set, because it reads the view model
			// from there.
			LoadData();
        }

        /// <summary>
        /// Coming back from the comments page, the count follows the comments written there (the
        /// first appearing finds them already loaded).
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (_shown)
                ((RaceDetailViewModel)BindingContext).CommentsCommand.Execute(0);
            _shown = true;
        }

		public void LoadData()
		{
            RaceDetailViewModel viewModel = (RaceDetailViewModel)BindingContext;
            // A busy view model is skipped so loads do not overlap. Race data, comments and rating
            // are fetched together.
            if (viewModel != null && !viewModel.IsBusy)
            {
                viewModel.LoadData.Execute(0);
				viewModel.CommentsCommand.Execute(0);
                viewModel.ValorationCommand.Execute(0);
            }
        }

        public async void OnWebTapGestureRecognizerTapped(object sender, EventArgs e)
        {
			// The label's text is the whole address, and a text that is not an absolute URI makes
			// the Uri constructor throw.
			Device.OpenUri(new Uri((sender as Label).Text));
        }

        public void OnArriveButtonClicked(object sender, EventArgs e)
        {
            // Shown only when both coordinates exist; the map takes the longitude first.
            var viewModel = (RaceDetailViewModel)BindingContext;
            // The invariant culture reads a dot as the decimal mark, so "2.17" parses as 2.17
            // whatever the device language.
            DependencyService.Get<IMapService>().OpenGeolocalitation(double.Parse(viewModel.Longitude, CultureInfo.InvariantCulture),
                double.Parse(viewModel.Latitude, CultureInfo.InvariantCulture), viewModel.Name);
        }

		/// <summary>
		/// The agenda tab is told of the race added or removed, so its list follows.
		/// </summary>
		public async void OnAddScheduleButtonClicked(object sender, EventArgs e)
		{
			var viewModel = (RaceDetailViewModel)BindingContext;
			// The message is sent only when AddToSchedule returns true, and likewise only when
			// RemoveToSchedule returns true below.
			if (await viewModel.AddToSchedule())
				MessagingCenter.Send<Page, RaceModel>(this, "ReloadScheduleAdding", _race);
		}

		public async void OnDeleteScheduleButtonClicked(object sender, EventArgs e)
		{
			var viewModel = (RaceDetailViewModel)BindingContext;
			if (await viewModel.RemoveToSchedule())
				MessagingCenter.Send<Page, RaceModel>(this, "ReloadScheduleRemoving", _race);
		}

        public void OnValorationButtonClicked(object sender, EventArgs e)
        {
            var viewModel = (RaceDetailViewModel)BindingContext;
            // The rating page gets only the race Id; iOS and Android push it, and Windows Phone
            // shows it modally.
            Device.OnPlatform(() =>
            {
                Navigation.PushAsync(new ValorationPageView(viewModel.Id) { Title = JalnoTo.Properties.Resources.ValorationTitlePage });
            }, () =>
            {
                Navigation.PushAsync(new ValorationPageView(viewModel.Id) { Title = JalnoTo.Properties.Resources.ValorationTitlePage });
            }, () =>
            {
                Navigation.PushModalAsync(new ValorationPageView(viewModel.Id) { Title = JalnoTo.Properties.Resources.ValorationTitlePage });
            });
        }

        public void OnShareButtonClicked(object sender, EventArgs e)
        {
            ((RaceDetailViewModel)BindingContext).Share();
        }

        /// <summary>
        /// Posts the same link and text as the share.
        /// </summary>
        public void OnFacebookButtonClicked(object sender, EventArgs e)
        {
            var viewModel = (RaceDetailViewModel)BindingContext;
            // The link is the http resource, then CursaUrl, then the race Id; the date and
            // distance are passed as their ToString text.
            viewModel.PostOnFacebook(JalnoTo.Properties.Resources.http + JalnoTo.Properties.Resources.CursaUrl + viewModel.Id,
                viewModel.GenerateBodyResult(viewModel.Name, viewModel.Data.ToString(), viewModel.Place, viewModel.Distance.ToString(), viewModel.Organizer));
        }

        public void OnCommentButtonClicked(object sender, EventArgs e)
        {
            RaceDetailViewModel ViewModel = (RaceDetailViewModel)BindingContext;
            // The comments page gets only the race Id, with the same split: pushed on iOS and
            // Android, modal on Windows Phone.
            Device.OnPlatform(() =>
            {
                Navigation.PushAsync(new RaceCommentPageView(ViewModel.Id) { Title =JalnoTo.Properties.Resources.CommentsPageTitle});
            }, () =>
            {
                Navigation.PushAsync(new RaceCommentPageView(ViewModel.Id) { Title = JalnoTo.Properties.Resources.CommentsPageTitle });
            }, () =>
            {
                Navigation.PushModalAsync(new RaceCommentPageView(ViewModel.Id) { Title = JalnoTo.Properties.Resources.CommentsPageTitle });
            });

        }
    }
}
