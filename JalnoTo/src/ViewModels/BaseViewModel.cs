/*
 * Shared plumbing for the view models: SetProperty stores a value and raises PropertyChanged only
 * when it differs, MostrarError and EsconderError toggle the page's error through ErrorMessage and
 * ShowError, and IsLogued and IsGuest read the login flag of the UserModel singleton on every get.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using JalnoTo.Models;

namespace JalnoTo.ViewModels
{
    /// <summary>
    /// Base of the view models: change notification, the busy flag, the error shown by the page
    /// and whether the user is logged in.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public const string TitlePropertyName = "Title";

        bool _isBusy;
        string _errorMessage;
        bool _showError;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { SetProperty(ref _errorMessage, value); }
        }

        public bool ShowError
        {
            get { return _showError; }
            set { SetProperty(ref _showError, value); }
        }

        public bool IsLogued => UserModel.Instance.IsLogin;

        public bool IsGuest => !UserModel.Instance.IsLogin;

        /// <summary>
        /// The message is set before ShowError so the error appears already holding its new text.
        /// </summary>
        protected void MostrarError(string message)
        {
            ErrorMessage = message;
            ShowError = true;
        }

        /// <summary>
        /// Only the flag is cleared; ErrorMessage keeps its last text until the next MostrarError.
        /// </summary>
        protected void EsconderError()
        {
            ShowError = false;
        }

        protected void SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = null)
        {
            // Equal values, compared with the type's default comparer, leave the field alone and
            // raise nothing.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return;
            backingStore = value;
            OnPropertyChanged(propertyName);
        }

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
