/*
 * Shows the comments of one race. Its RaceCommentViewModel gets the race id, becomes the binding
 * context and loads the first page. The list's ItemAppearing and the send button, wired in XAML,
 * run NextPage and AddComment on that same view model.
 */
using System;
using System.Linq;
using JalnoTo.Models;
using JalnoTo.ViewModels;
using Xamarin.Forms;

namespace JalnoTo.Xamls.Pages.Calendar
{
    public partial class RaceCommentPageView : ContentPage
    {
        public RaceCommentPageView(int raceId)
        {
            InitializeComponent();
            var viewModel = new RaceCommentViewModel { RaceId = raceId };
            BindingContext = viewModel;
            viewModel.LoadData.Execute(0);
        }

        /// <summary>
        /// The last comment coming into view asks for the next page while pages come back full.
        /// </summary>
        public void OnCommentListViewItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var viewModel = (RaceCommentViewModel)BindingContext;
            // Only the current last comment, compared by reference, triggers NextPage, so
            // scrolling over earlier rows requests nothing.
            if (viewModel.LoadMoreVisibility && (CommentModel)e.Item == viewModel.Comments.Last())
            {
                viewModel.NextPage.Execute(0);
            }
        }

        public void OnSendCommentButtonClicked(object sender, EventArgs e)
        {
            ((RaceCommentViewModel)BindingContext).AddComment.Execute(0);
        }
    }
}
