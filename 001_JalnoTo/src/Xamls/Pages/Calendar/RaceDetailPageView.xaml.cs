using JalnoTo.ViewModels;
using System;
using Xamarin.Forms;

using JalnoTo.Models;
using JalnoTo.Views.Pages;
using Xamarin.Forms.Xaml;

namespace JalnoTo.Xamls.Pages.Calendar
{
	public partial class RaceDetailPageView : ContentPage, ILazyLoad
	{
        /// <summary>
        /// Race must be non-null because its Id is read at once. IsCalendar is always the inverse
        /// of IsScheduler, and the title follows the same flag.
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

			LoadData();
        }

		public void LoadData()
		{
            RaceDetailViewModel viewModel = (RaceDetailViewModel)BindingContext;
            // A busy view model is skipped so loads do not overlap. Race data and comments are
            // fetched together.
            if (viewModel != null && !viewModel.IsBusy)
            {
                viewModel.LoadData.Execute(0);
				viewModel.CommentsCommand.Execute(0);
            }
        }

        public async void OnWebTapGestureRecognizerTapped(object sender, EventArgs e)
        {
			// The label text must be an absolute URI, or the Uri constructor throws.
			Device.OpenUri(new Uri((sender as Label).Text));
        }

        public void OnArriveButtonClicked(object sender, EventArgs e)
        {
        }

		public void OnAddScheduleButtonClicked(object sender, EventArgs e)
		{
			var viewModel = (RaceDetailViewModel)BindingContext;
			viewModel.AddRaceCommand.Execute(0);
		}

		public void OnDeleteScheduleButtonClicked(object sender, EventArgs e)
		{
			var viewModel = (RaceDetailViewModel)BindingContext;
			viewModel.RemoveRaceCommand.Execute(0);
		}

        public void OnCommentButtonClicked(object sender, EventArgs e)
        {
            RaceDetailViewModel ViewModel = (RaceDetailViewModel)BindingContext;
            // iOS and Android push the comments page, while Windows Phone shows it modally. Only
            // the race id is passed on.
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
