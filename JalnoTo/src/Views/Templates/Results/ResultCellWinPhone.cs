/*
 * Builds the same bound race row as ResultCell (name, then distance | date | year, plus a type
 * icon), but places the pieces with grids instead of nested stacks. The outer grid puts the name
 * in row 0 and the detail line in row 1 of its first column. The icon goes in row 0 of an
 * Auto-width second column. The detail pieces sit in five Auto columns of their own grid, so each
 * takes only its measured width.
 */
using Xamarin.Forms;
using JalnoTo.Helpers;
using Styles = JalnoTo.Helpers.Styles;
using JalnoTo.Models;

namespace JalnoTo.Views.Templates.Results
{
	/// <summary>
	/// Grid version of the race cell; unlike ResultCell it has no NoWrap on the name.
	/// </summary>
	class ResultCellWinPhone : ViewCell
	{
		public ResultCellWinPhone ()
		{
			Label LabelCursa = new Label();
			Label LabelData = new Label();
			Label LabelDia = new Label();
			Label LabelEdicion = new Label();
			Label LabelSeparador = new Label();
			Label LabelSeparador2 = new Label();

			Image ImageIconRace = new Image();

			LabelCursa.SetBinding( Label.TextProperty, "Cursa");
			LabelCursa.TextColor = JalnoTo.Helpers.Styles.PrinotorBaseColors.Accent;
			LabelCursa.Font = Styles.List.Title;

			LabelData.SetBinding (Label.TextProperty, "Dist", stringFormat: "{0}m.");
			LabelData.Font = JalnoTo.Helpers.Styles.List.TitleDetail;
			LabelData.TextColor = JalnoTo.Helpers.Styles.List.Default;

			LabelDia.SetBinding (Label.TextProperty, "Data_Cursa", stringFormat: "{0:d}");
			LabelDia.Font = JalnoTo.Helpers.Styles.List.TitleDetail;
			LabelDia.TextColor = JalnoTo.Helpers.Styles.List.Default;

			LabelEdicion.SetBinding(Label.TextProperty, "Data_Cursa", stringFormat: "Edición {0:yyyy}");
			LabelEdicion.Font = JalnoTo.Helpers.Styles.List.TitleDetail;
			LabelEdicion.TextColor = JalnoTo.Helpers.Styles.List.Default;

			LabelSeparador.Text = "|";
			LabelSeparador.TextColor = Styles.PrinotorBaseColors.Accent;
			LabelSeparador.Font = Styles.List.TitleDetail;

			LabelSeparador2.Text = "|";
			LabelSeparador2.TextColor = Styles.PrinotorBaseColors.Accent;
			LabelSeparador2.Font = Styles.List.TitleDetail;

			ImageIconRace.SetBinding(Image.SourceProperty, "Tipus", converter: new IconRacesConverter());

			// Wraps the name label so it can fill the first grid column horizontally.
			StackLayout Respectopadre = new StackLayout{
				Children = {
					LabelCursa,
				},
				HorizontalOptions = LayoutOptions.FillAndExpand
			};


			Grid LayoutDay = new Grid{
				RowDefinitions = {
					new RowDefinition { Height = GridLength.Auto }
				},
				ColumnDefinitions = {
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = GridLength.Auto}
				},
			};

			// Add(view, left, right, top, bottom) spans columns left to right-1 and rows top to
			// bottom-1, so each piece gets exactly one column, 0 through 4, in row 0.
			LayoutDay.Children.Add (LabelData, 0, 1, 0, 1);
			LayoutDay.Children.Add (LabelSeparador, 1, 2, 0, 1);
			LayoutDay.Children.Add (LabelDia, 2, 3, 0, 1);
			LayoutDay.Children.Add (LabelSeparador2, 3, 4, 0, 1);
			LayoutDay.Children.Add (LabelEdicion, 4, 5, 0, 1);

			Grid grid = new Grid { 
				HorizontalOptions= LayoutOptions.FillAndExpand, 
				VerticalOptions= LayoutOptions.FillAndExpand,
				RowDefinitions = {
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto }
				},
				ColumnDefinitions = {
					new ColumnDefinition { Width = new GridLength(30, GridUnitType.Star) },
					new ColumnDefinition { Width = GridLength.Auto }
				}
			};
			grid.Children.Add (Respectopadre, 0, 1, 0, 1);
			grid.Children.Add (LayoutDay, 0, 1, 1, 2);
			// The icon spans only row 0, so it lines up with the name rather than with the detail
			// line.
			grid.Children.Add (ImageIconRace, 1, 2, 0, 1);

			// Zero padding is set only on iOS; other platforms keep the grid's default padding.
			Device.OnPlatform (iOS: () => {
					grid.Padding = new Thickness(0, 0, 0, 0);
				}
			);

			StackLayout All = new StackLayout {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children = {
					grid,
				},
				Orientation= StackOrientation.Horizontal
			};

			this.View = grid;
		}
	}
}
