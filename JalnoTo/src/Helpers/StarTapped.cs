/*
 * Builds a five-star rating control whose Value is a two-way bindable int with a default of 3.
 * Each star's tap sets Value. The propertyChanged callback then repaints, so taps and bound
 * changes follow the same path. The constructor paints once, because the default value raises no
 * change.
 */
using Xamarin.Forms;
using JalnoTo.Helpers.Styles;

namespace JalnoTo.Helpers
{
    /// <summary>
    /// Five stars; tapping the n-th sets Value to n and fills the stars up to it.
    /// </summary>
    public class StarTapped : StackLayout
    {
        /// <summary>
        /// Because the binding is two-way, a tap writes Value back to the bound source.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(int), typeof(StarTapped), 3,
            BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => ((StarTapped)bindable).Paint());

        /// <summary>
        /// Starts at 3, the rating's default in ValorationViewModel.
        /// </summary>
        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public StarTapped()
        {
            Orientation = StackOrientation.Horizontal;
            HorizontalOptions = LayoutOptions.Center;
            for (var i = 1; i <= 5; i++)
            {
                var star = new Label { Text = "★", FontSize = 40 };
                // Copies i for the lambda. The for variable is shared across iterations and ends
                // at 6, so without the copy every tap would set 6.
                var value = i;
                var tap = new TapGestureRecognizer();
                tap.Tapped += (sender, e) => Value = value;
                star.GestureRecognizers.Add(tap);
                Children.Add(star);
            }
            // The default 3 never raises propertyChanged, so this first call colours the stars.
            Paint();
        }

        private void Paint()
        {
            // The children are only the five star labels. Star i is filled when i < Value; Value 3
            // fills stars 0, 1 and 2, and Value 0 fills none.
            for (var i = 0; i < Children.Count; i++)
                ((Label)Children[i]).TextColor = i < Value ? PrinotorBaseColors.Accent : PrinotorBaseColors.GrisClaro;
        }
    }
}
