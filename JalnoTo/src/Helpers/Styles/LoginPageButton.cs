using System;
using Xamarin.Forms;

namespace JalnoTo.Helpers.Styles
{
    /// <summary>
    /// Icon and caption on the login page. Without a handler the caller adds a tap recognizer to
    /// the whole row; with one, the row is a single button whose click runs it (a button takes the
    /// touch, so a recognizer added as well does not fire a second time).
    /// </summary>
    public class LoginPageButton : StackLayout
    {
        public LoginPageButton(string imageFile, string text)
        {
            Init();
            Children.Add(new Image { Source = imageFile, HeightRequest = 35, Aspect = Aspect.AspectFit });
            Children.Add(new Label { Text = text, TextColor = Color.White, VerticalOptions = LayoutOptions.Center });
        }

        public LoginPageButton(string imageFile, string text, EventHandler clicked)
        {
            Init();
            var button = new Button { ImageSource = imageFile, Text = text, TextColor = Color.White, BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.FillAndExpand };
            button.Clicked += clicked;
            Children.Add(button);
        }

        private void Init()
        {
            Orientation = StackOrientation.Horizontal;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            Padding = new Thickness(10, 5);
        }
    }
}
