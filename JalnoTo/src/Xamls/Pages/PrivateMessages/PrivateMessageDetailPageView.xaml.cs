/*
 * Shows one private message, marks it read and lets the user send a reply. The constructor wraps
 * the given message in a view model, binds it and calls LoadData, which runs ReadMessageTask
 * unless the message Id is 0. The send handler awaits AddMessageTask and leaves the page only if
 * MessageSended is then true.
 */
using System;
using JalnoTo.Helpers;
using JalnoTo.Models;
using JalnoTo.ViewModels;
using JalnoTo.Views.Pages;
using Xamarin.Forms;

namespace JalnoTo.Xamls.Pages.PrivateMessages
{
    public partial class PrivateMessageDetailPageView : ContentPage, ILazyLoad
    {
        /// <summary>
        /// Cleared on the first editor focus, so the editor text is wiped only once per page.
        /// </summary>
        public bool initial = true;

        public async void LoadData()
        {
            var viewModel = (PrivateMessageDetailViewModel)BindingContext;
            if (viewModel.PrivateMessage.Id != 0)
            {
                await viewModel.ReadMessageTask();
            }
        }

        public PrivateMessageDetailPageView(PrivateMessage privateMessage)
        {
            InitializeComponent();
            Title = Properties.Resources.PrivateMessageMainHeader;
            var viewModel = new PrivateMessageDetailViewModel(privateMessage);
            BindingContext = viewModel;
            privateMessage.IsRead = true;
            // LoadData is async void, so the constructor returns before ReadMessageTask completes.
            LoadData();
        }

        public void OnMessageEditorFocused(object sender, EventArgs e)
        {
            if (initial)
            {
                initial = false;
                var editor = (Editor)sender;
                editor.Text = "";
            }
        }

        public async void OnSendMessageButtonClicked(object sender, EventArgs e)
        {
            var viewModel = (PrivateMessageDetailViewModel) BindingContext;
            await viewModel.AddMessageTask();
            if (viewModel.MessageSended)
            {
                // Device.OnPlatform takes iOS, Android and Windows Phone actions in that order, so
                // only Windows Phone pops a modal page.
                Device.OnPlatform(() => Navigation.PopAsync(),
                    () => Navigation.PopAsync(),
                    () => Navigation.PopModalAsync());
            }
        }
    }
}
