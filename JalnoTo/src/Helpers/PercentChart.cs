using System.Collections.Generic;
using Xamarin.Forms;

namespace JalnoTo.Helpers
{
    /// <summary>
    /// Horizontal bar split into one coloured band per ChartValue, each as wide as its percent.
    /// Like ChartCaption, it is rebuilt only when a new Values collection is assigned.
    /// </summary>
    public class PercentChart : Grid
    {
        public static readonly BindableProperty ValuesProperty = BindableProperty.Create(nameof(Values), typeof(IEnumerable<ChartValue>),
            typeof(PercentChart), null, propertyChanged: (bindable, oldValue, newValue) => ((PercentChart)bindable).CreateControl());

        public IEnumerable<ChartValue> Values
        {
            get { return (IEnumerable<ChartValue>)GetValue(ValuesProperty); }
            set { SetValue(ValuesProperty, value); }
        }

        public PercentChart()
        {
            ColumnSpacing = 0;
            HeightRequest = 30;
        }

        private void CreateControl()
        {
            Children.Clear();
            ColumnDefinitions = new ColumnDefinitionCollection();
            if (Values == null)
                return;
            // Empty bands get no column, so they take no width.
            foreach (var value in Values)
            {
                if (value.Value <= 0)
                    continue;
                ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(value.Value, GridUnitType.Star) });
                Children.Add(new BoxView { Color = value.Color }, ColumnDefinitions.Count - 1, 0);
            }
        }
    }
}
