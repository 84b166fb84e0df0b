/*
 * Lays out a chart legend as a grid with one row per ChartValue. Setting Values calls
 * CreateControl, which clears the grid and rebuilds it. Each row holds a percentage cell filled
 * with the value's colour, its From–To range, and its number followed by the Runners label. Only
 * replacing Values rebuilds the grid; the code does not listen for items added to the collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using JalnoTo.Helpers.Styles;
using JalnoTo.Models;
using JalnoTo.Properties;
using Xamarin.Forms;

namespace JalnoTo.Helpers
{
    public class ChartCaption : Grid
    {
        /// <summary>
        /// Three columns per row: percentage, range and count.
        /// </summary>
        public const int COLUMNSNUMBER = 3;

        public static readonly BindableProperty CellColorTitleProperty =
            BindableProperty.Create<ChartCaption, Color>(p => p.CellColorTitle, PrinotorBaseColors.BlancoRoto, BindingMode.OneWay);


        public static readonly BindableProperty ValuesProperty = BindableProperty.Create<ChartCaption, IEnumerable<ChartValue>>(lv => lv.Values, default(IEnumerable<ChartValue>), BindingMode.OneWay, null, OnPropertyChanged);


        public static readonly BindableProperty TextColorGeneralProperty = BindableProperty.Create<ChartCaption, Color>(p => p.TextColorGeneral,
            Color.Gray, BindingMode.OneWay);
        public static readonly BindableProperty TextColorTitleProperty =
            BindableProperty.Create<ChartCaption, Color>(p => p.TextColorTitles, Color.Black, BindingMode.OneWay);


        public ChartCaption()
        {
            // This assignment fires the property-changed callback, so the grid gets its column and
            // row definitions before any real values arrive.
            Values = new ObservableCollection<ChartValue>();
        }

        public IEnumerable<ChartValue> Values
        {
            get { return (IEnumerable<ChartValue>)GetValue(ValuesProperty); }
            set { SetValue(ValuesProperty, value); }
        }

        public Color TextColorGeneral
        {
            get { return (Color)GetValue(TextColorGeneralProperty); }
            set { SetValue(TextColorGeneralProperty, value); }
        }
        public Color TextColorTitles
        {
            get { return (Color)GetValue(TextColorTitleProperty); }
            set { SetValue(TextColorTitleProperty, value); }
        }
        public Color CellColorTitle
        {
            get { return (Color)GetValue(CellColorTitleProperty); }
            set { SetValue(CellColorTitleProperty, value); }
        }

        private static void OnPropertyChanged(BindableObject bindable, IEnumerable<ChartValue> oldValue,
            IEnumerable<ChartValue> newValue)
        {
            var chartCaption = (ChartCaption)bindable;
            chartCaption.CreateControl();
        }
        private void CreateControl()
        {
            // Fresh definitions, together with the Children.Clear below, keep a rebuild from
            // stacking rows and columns onto the previous build.
            ColumnDefinitions = new ColumnDefinitionCollection();
            // Row 0 is left empty; data rows start at 1.
            RowDefinitions = new RowDefinitionCollection {new RowDefinition()};
            GridLength l = GridLength.Auto;
            // Medium is only the starting size. The platform action below replaces it with Small
            // on every platform, because Default covers Android and Windows Phone.
            double fontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            // These settings apply to the listed platforms. The column widths below are set on every
            // platform: WinPhone has its own action, the others take Default.
            Device.OnPlatform(
                Default: () =>
                {
                    ColumnSpacing = 4;
                    fontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                    l = new GridLength(0.33, GridUnitType.Star);
                },
                iOS: () =>
                {
                    ColumnSpacing = 3;
                    l = GridLength.Auto;
                    fontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                });

            Children.Clear();
            Action setColumnWinPhone = null;
            Action setColumnDefault = null;
            for (var i = 0; i < COLUMNSNUMBER; i++)
            {
                // Both actions run inside this iteration, so each reads the current i. Column 1
                // gets a 3-star width, and columns 0 and 2 size to their content.
                setColumnWinPhone = () =>
                {
                    if (i == 1)
                    {
                        ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                    }
                    else
                    {
                        ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    }
                };
                setColumnDefault = () =>
                {
                    if (i == 1)
                    {
                        ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                    }
                    else
                    {
                        ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    }
                };
                Device.OnPlatform(
                    null,
                    null,
                    setColumnWinPhone,
                    setColumnDefault);
            }

            // Adds one auto-height row per value after the empty row 0. Count walks the sequence,
            // which the loop below enumerates again.
            for (var i = 0; i < Values.Count(); i++)
            {
                RowDefinitions.Add(new RowDefinition
                {
                    Height = GridLength.Auto
                });
            }

            var row = 1;
            foreach (var variable in Values)
            {
                // Column 1 shows the range as From, space, dash, space, To.
                Children.Add(new Label
                {
                    Text = variable.From + Properties.Resources.Space + Properties.Resources.Dash + Properties.Resources.Space + variable.To,
                    TextColor = TextColorGeneral,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = fontSize
                }, 1, 2, row, row + 1);



                // Column 2 shows the number right-aligned, with a smaller Micro-size Runners label
                // beside it.
                Children.Add(new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Children =
                        {
                            new Label {Text = variable.Number.ToString(), TextColor = TextColorGeneral, FontSize =fontSize,HorizontalOptions = LayoutOptions.EndAndExpand},
                            new Label {Text = Properties.Resources.Runners,FontSize=Device.GetNamedSize(NamedSize.Micro,typeof(Label)), TextColor = TextColorGeneral,HorizontalOptions =LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand}
                        }
                }, 2, 3, row, row + 1);

                string valuepercent = "";

                // Values below 10 keep at most three characters of their text: 7.456 gives 7.4 and
                // 5 gives 5. From 10 up, the value is truncated to a whole number, so 42.9 gives
                // 42. The decimal separator follows the current culture.
                if (variable.Value < 10)
                {
                    valuepercent =
                        variable.Value.ToString().Substring(0, Math.Min(3, variable.Value.ToString().Length));
                }
                else
                {
                    valuepercent = ((int)variable.Value).ToString();
                }


                // Column 0 holds the percentage on the value's own colour, with narrower side
                // padding on iOS.
                Children.Add(new StackLayout
                {
                    Padding = Device.OnPlatform(new Thickness(4,1,4,1),new Thickness(9,1,9,1),new Thickness(9,1,9,1)),
                    Children =
                    {
                        new Label {Text = valuepercent + Properties.Resources.StatisticsGraphPercent,HorizontalOptions = LayoutOptions.CenterAndExpand, FontSize = fontSize, TextColor = TextColorTitles}
                    },
                    BackgroundColor = variable.Color
                }, 0, 1, row, row + 1);

                // Advances in step with RowDefinitions, so row k holds the k-th value.
                row++;

            }
        }
        /// <summary>
        /// Builds a centred bold label in TextColorTitles on a CellColorTitle background, for use
        /// as a header cell.
        /// </summary>
        private StackLayout RowTitle(string name)
        {
            var content = new StackLayout
            {
                BackgroundColor = CellColorTitle
            };

            content.Children.Add(new Label
            {
                Text = name,
                TextColor = TextColorTitles,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontAttributes = FontAttributes.Bold
            });
            return content;
        }
    }
}
