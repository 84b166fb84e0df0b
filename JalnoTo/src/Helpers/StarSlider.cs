/*
 * Shows a caption over a 0-to-5 slider, with a row of star characters beside it that redraws on
 * each move.
 */
using System;
using Xamarin.Forms;
using JalnoTo.Helpers.Styles;

namespace JalnoTo.Helpers
{
    /// <summary>
    /// Captioned slider from 0 to 5 stars; the stars shown follow the rounded value.
    /// </summary>
    public class StarSlider : StackLayout
    {
        private readonly Slider _slider = new Slider(0, 5, 0);

        public double RoundedValue
        {
            // Math.Round rounds halves to even by default, so 2.5 gives 2 and 3.5 gives 4.
            get { return Math.Round(_slider.Value); }
        }

        public StarSlider(string caption)
        {
            var stars = new Label { TextColor = PrinotorBaseColors.Accent };
            // The slider starts at 0, so the stars label stays empty until the first change. A
            // move to 4.6 rounds to 5 and shows five stars.
            _slider.ValueChanged += (sender, e) => stars.Text = new string('★', (int)RoundedValue);
            Children.Add(new Label { Text = caption, Font = List.TitleBold });
            Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, Children = { new ContentView { Content = _slider, HorizontalOptions = LayoutOptions.FillAndExpand }, stars } });
        }
    }
}
