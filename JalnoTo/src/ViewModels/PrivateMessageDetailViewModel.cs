/*
 * Shows one private message and lets the user reply to its sender and mark it read. SenderName and
 * Content read and write straight through the wrapped PrivateMessage, and FotoSender builds the
 * sender's image from it through SourceFiles. AddMessageTask and ReadMessageTask both set the
 * access token on the user service first and share IsBusy, so while one runs the other returns
 * without doing anything.
 */
using Xamarin.Forms;
using System;
using System.Threading.Tasks;
using JalnoTo.Models;
using JalnoTo.Views;
using System.Net.Http;
using Newtonsoft.Json;
using JalnoTo.Helpers;
using Dralelor.Core.Interfaces;
using JalnoTo.Properties;

namespace JalnoTo.ViewModels
{
    public class PrivateMessageDetailViewModel : BaseViewModel
    {
        IUserService _userService;

        public PrivateMessage PrivateMessage;

        SourceFiles Images;

        public ImageSource FotoSender
        {
            get { return Images.ProfileImage(PrivateMessage.Sender, PrivateMessage.FotoSender); }
            // The setter ignores the value and only raises a change, which makes bindings read the
            // image again from PrivateMessage.
            set { OnPropertyChanged("FotoSender"); }
        }

        public string SenderName
        {
            get { return PrivateMessage.SenderName; }
            set
            {
                PrivateMessage.SenderName = value;
                OnPropertyChanged("SenderName");
            }
        }

        public string Content
        {
            get { return PrivateMessage.Content; }
            set
            {
                PrivateMessage.Content = value;
                OnPropertyChanged("Content");
            }
        }

        private string _newContent;
        public string NewContent
        {
            get { return _newContent; }
            set
            {
                _newContent = value;
                OnPropertyChanged("NewContent");
            }
        }

        public PrivateMessageDetailViewModel(PrivateMessage privateMessage)
        {
            _userService = DependencyService.Get<IUserService>();

            Images = new SourceFiles();

            // NewContent starts as the localized prompt text, and AddMessageTask treats that exact
            // text the same as an empty message.
            NewContent = Resources.PrivateMessageEnterTextMessage;

            PrivateMessage = privateMessage;
        }

        public void SetToken()
        {
            _userService.SetToken(UserModel.Instance.User.AccessToken);
        }

        /// <summary>
        /// Built on first read and cached, so every binding gets the same instance.
        /// </summary>
        private Command _addMessageCommand;
        public Command AddMessageCommand
        {
            get
            {
                return _addMessageCommand ?? (_addMessageCommand = new Command(async () =>
                {
                    await AddMessageTask();
                }));
            }
        }
        /// <summary>
        /// False after any attempt that did not get a true result from the service, including empty
        /// input, an early return while busy, and exceptions.
        /// </summary>
        public bool MessageSended { get; set; }
        public async Task AddMessageTask()
        {
            EsconderError();
            MessageSended = false;
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                SetToken();

                if (!string.IsNullOrEmpty(NewContent) && !string.Equals(NewContent, Resources.PrivateMessageEnterTextMessage))
                {
                    // The reply goes to the original message's Sender and comes from the signed-in
                    // runner. A false result from the service is reported the same way as a thrown
                    // exception.
                    var me = await _userService.GetProfile<ProfileModel>();
                    MessageSended = await _userService.NewPrivateMessage(me.Id, PrivateMessage.Sender, NewContent);

                    if (!MessageSended)
                    {
                        MostrarError(Resources.PrivateMessageErrorNoSended);
                    }
                }
                else
                {
                    MostrarError(Resources.PrivateMessageEmptyContentSend);
                }
            }
            catch (Exception)
            {
                MessageSended = false;
                MostrarError(Resources.PrivateMessageErrorNoSended);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async Task ReadMessage()
        {
            // Starts the command without awaiting it, so this method returns before the server
            // call finishes; the command's action does not use the 0 argument.
            ReadMessageCommand.Execute(0);
        }

        private Command _readMessageCommand;
        public Command ReadMessageCommand
        {
            get
            {
                return _readMessageCommand ?? (_readMessageCommand = new Command(async () =>
                {
                    await ReadMessageTask();
                }));
            }
        }

        public async Task ReadMessageTask()
        {
            // Unlike AddMessageTask, this leaves any error that is already shown in place.
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                SetToken();

                await _userService.ReadMessage(PrivateMessage.Id);
            }
            catch (Exception)
            {
            }
            finally
            {
                // Failures of the token setup or the read call are dropped without any message,
                // and only IsBusy is reset.
                IsBusy = false;
            }
        }
    }
}
