/*
 * Builds a page where the user types a new password twice, checks it on the device and hands it to
 * the view model to save. The constructor builds the controls before wiring events, because
 * SetEvents attaches handlers to the buttons and eye image that LoadControls creates. The spinner,
 * the error text and the error visibility are bound by name to IsBusy, ErrorMessage and ShowError.
 * Validation shows a message by calling view model methods instead of editing labels. After a
 * successful save the page navigates back.
 */
using Xamarin.Forms;
using System;
using Xamarin.Forms.Xaml;
using JalnoTo.Helpers.Styles;

using JalnoTo.Helpers;
using JalnoTo.Properties;
using JalnoTo.ViewModels;

namespace JalnoTo.Views.Pages.Profile
{
	internal class  ChangePasswordPage : PageBase<ProfileDetailsViewModel>
	{
		StackLayout _newpass, _repeat, _errorMessageStack;
		Title _title;
		Label _textEmpty;
		Entry _newpassEntry, _repeatEntry;
		/// <summary>
		/// True while both entries show plain text; the tap handler flips it together with
		/// IsPassword on both entries so the two fields stay in step.
		/// </summary>
		bool _seePassNow = false;
		Image _seePass;
		ActivityIndicator _progress;
		Button _confirmar, _cancelar;
		Color _labelColor = Color.Black;

		public ChangePasswordPage()
		{
			BackgroundColor = Color.White;
			Title = Properties.Resources.Runatar;
			LoadControls();
			SetEvents();
		}

		void LoadControls()
		{
			_title = new Title(Properties.Resources.ChangePassword)
			{
				Font = Font.SystemFontOfSize(NamedSize.Large, FontAttributes.Bold),
				HorizontalOptions = LayoutOptions.StartAndExpand,
			};

			_progress = new ActivityIndicator { IsEnabled = true };
			_progress.SetBinding(IsVisibleProperty, "IsBusy");
			_progress.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");

			// Android gets top padding, while other platforms get a large bottom padding instead.
			Device.OnPlatform(
				Android: () => Padding = new Thickness(15, 20, 15, 0),
				Default: () => Padding = new Thickness(15, 0, 15, 200)
			);

			// Must run before detail is built, because it creates _errorMessageStack; otherwise
			// that field would still be null when added to the layout below.
			LoadMessageErrorDisplays();

			_seePass = new Image();
			_seePass.Source = Device.OnPlatform<String>("eye.png", "eye.png", "resources/eye.png");
			_seePass.HeightRequest = 23;
			_seePassNow = false;

			var seePassStack = new StackLayout
			{
				Children = { _seePass },
				HorizontalOptions = LayoutOptions.EndAndExpand
			};

			_newpassEntry = new Entry
			{
				IsPassword = true,
				Placeholder = Properties.Resources.PutNewPassword,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.White
			};
			_newpass = LabelAndEntry(Properties.Resources.NewPassword, _newpassEntry);
			_repeatEntry = new Entry
			{
				IsPassword = true,
				Placeholder = Properties.Resources.PutRepeatPassword,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.White
			};
			_repeat = LabelAndEntry(Properties.Resources.RepeatPass, _repeatEntry);

			var confirmarStackLayout = new ButtonResaltado(Properties.Resources.Ok);
			_confirmar = confirmarStackLayout.botonButton;

			var cancelarStackLayout = new ButtonNoResaltado(Properties.Resources.Cancel);
			_cancelar = cancelarStackLayout.botonButton;

			var detail = new StackLayout
			{
				Children = {
					_title,
					_progress,
					seePassStack,
					_newpass,
					_repeat,
					_errorMessageStack
				},
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};

			// On Windows Phone, saving goes through a toolbar item that calls SavePassword
			// directly, and the OK/Cancel row is never added to the page. The buttons are still
			// created, so SetEvents can hook them.
			Device.OnPlatform(
				WinPhone: () =>
				{
					ToolbarItems.Add(new ToolbarItem(Properties.Resources.Save, "Resources/save.png", SavePassword));
				},
				Default: () =>
				{
					var buttonsLayout = new StackLayout
					{
						Children = { confirmarStackLayout, cancelarStackLayout },
						Orientation = StackOrientation.Horizontal,
						HorizontalOptions = LayoutOptions.FillAndExpand,
					};

					detail.Children.Add(buttonsLayout);
				}

			);
			Content = detail;

		}

		/// <summary>
		/// Windows Phone pops a modal page, while iOS and Android pop a pushed page; on any other
		/// platform nothing happens.
		/// </summary>
		void ReturnBack()
		{
			Device.OnPlatform(
				iOS: () => { Navigation.PopAsync(); },
				Android: () => { Navigation.PopAsync(); },
				WinPhone: () => { Navigation.PopModalAsync(); }

			);

		}

		/// <summary>
		/// Clears old errors first, then checks in order that both fields are filled, that the
		/// first is at least 6 characters and that the two match. The first failure shows its
		/// message and stops. For example, "abc12" typed twice fails the length check, while
		/// "abcdef" and "abcdeg" pass length but fail the match.
		/// </summary>
		async void SavePassword()
		{
			ViewModel.EsconderErrores();

			string password = _newpassEntry.Text;
			string passwordConfirmation = _repeatEntry.Text;

			if (string.IsNullOrEmpty(password) || string.IsNullOrEmpty(passwordConfirmation))
			{
				ViewModel.MostrarErrorView(Properties.Resources.AllFields);
				return;
			}

			// Only the first entry is measured; the second passes only by being equal to it.
			if (password.Length < 6)
			{
				ViewModel.MostrarErrorView(Properties.Resources.ShortPass);
				return;
			}

			if (password != passwordConfirmation)
			{
				ViewModel.MostrarErrorView(Properties.Resources.PassMatch);
				return;
			}

			// Navigates back only when the view model returns true; on false the page stays open.
			var blnSaved = await ViewModel.SavePassword(password);
			if (blnSaved)
				ReturnBack();
		}

		public void SetEvents()
		{
			_confirmar.Clicked += (sender, e) =>
			{
				SavePassword();
			};

			_cancelar.Clicked += (sender, e) =>
			{
				ReturnBack();
			};

			var seePassGesture = new TapGestureRecognizer();
			seePassGesture.Tapped += (object sender, EventArgs args) =>
			{
				if (!_seePassNow)
				{
					_newpassEntry.IsPassword = false;
					_repeatEntry.IsPassword = false;

					_seePassNow = true;
				}
				else
				{
					_newpassEntry.IsPassword = true;
					_repeatEntry.IsPassword = true;

					_seePassNow = false;
				}
			};
			_seePass.GestureRecognizers.Add(seePassGesture);
		}

		StackLayout LabelAndEntry(string title, Entry entry)
		{
			var label = new Label
			{
				Text = title,
				TextColor = Color.Black
			};

			return new StackLayout
			{
				Children = { label, entry },
				HorizontalOptions = LayoutOptions.FillAndExpand

			};
		}

		private void LoadMessageErrorDisplays()
		{
			_textEmpty = new Label
			{
				TextColor = Color.Black,
				Text = ViewModel.ErrorMessage
			};

			// The binding replaces the initial Text taken from ErrorMessage, and the later color
			// assignment leaves the text red.
			_textEmpty.SetBinding(Label.TextProperty, "ErrorMessage");
			_textEmpty.TextColor = Color.Red;

			_errorMessageStack = new StackLayout
			{
				Children = { _textEmpty },
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				IsVisible = false };

			// Hidden at first, then shown or hidden through the ShowError binding.
			_errorMessageStack.SetBinding(IsVisibleProperty, "ShowError");
		}

	}
	}
