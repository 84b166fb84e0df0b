/*
 * Shows one result as a compact cell: the runner and their time on the first row, and the race
 * below. The runner text goes through RaceConverter and the race through ResultRaceConverter; Time
 * is shown as bound.
 */
using Xamarin.Forms;
using JalnoTo.Views;
using JalnoTo.Helpers;
using Styles = JalnoTo.Helpers.Styles;

namespace JalnoTo.Views.Templates
{
	public class ResultsByRunnerCell:ViewCell
	{
		public ResultsByRunnerCell ()
		{
			var LabelTitle = new Label();
			var LabellRace = new Label();
			var LabelProva = new Label();

			//setting binding variables
			LabelTitle.SetBinding( Label.TextProperty, "Runner", BindingMode.Default,converter:new RaceConverter());
			LabelTitle.Font = Styles.List.TitleBold;
			// Set after Font, because assigning Font also sets the size. Device.OnPlatform gives
			// 13 on iOS and 15 on Android and Windows Phone.
			LabelTitle.FontSize=Device.OnPlatform(13,15,15);
			LabelTitle.TextColor = Color.Black;

			LabelProva.SetBinding( Label.TextProperty, "Time");
			LabelProva.Font = Styles.List.Title;
			LabelProva.TextColor = Color.Black;

			//binding with a converter
			LabellRace.SetBinding( Label.TextProperty, "Race", BindingMode.Default,new ResultRaceConverter());
			LabellRace.Font = Styles.List.Title;
			LabellRace.TextColor = Styles.List.GrisOscuro;

			//positioning right side labels
			StackLayout rightLayout = new StackLayout ();
			rightLayout.Orientation = StackOrientation.Horizontal;
			// End alignment keeps the time flush right within the column it occupies.
			rightLayout.HorizontalOptions = LayoutOptions.End;
			rightLayout.Children.Add (LabelProva);

			StackLayout raceLayout = new StackLayout ();
			raceLayout.Orientation = StackOrientation.Horizontal;
			raceLayout.Children.Add (LabellRace);
			raceLayout.Padding = new Thickness (0, 0, 0, 5);

			// Column 0 is Auto, so the runner text takes only its own width. Column 1 is star and
			// takes the rest, which is where rightLayout right-aligns the time.
			Grid FinalGrid = new Grid{RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
				ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Auto},
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, 
				}
			};

			FinalGrid.Children.Add (LabelTitle, 0, 1, 0, 1);
			FinalGrid.Children.Add (rightLayout, 1, 2, 0, 1);

			StackLayout StackLayout = new StackLayout();
			StackLayout.Padding = Styles.TemplateDralelor.PaddingGeneralCelda;
			StackLayout.Orientation = StackOrientation.Vertical;
			StackLayout.VerticalOptions = LayoutOptions.CenterAndExpand;
			// Zero spacing keeps the race line tight under the runner row; the only gap is the
			// 5-unit bottom padding of raceLayout.
			StackLayout.Spacing = 0d;
			StackLayout.Children.Add (FinalGrid);
			StackLayout.Children.Add (raceLayout);

			// Windows Phone gets a 2-unit light divider. It is added after the race line, so it
			// closes the cell.
			Device.OnPlatform (WinPhone: () => {
				StackLayout.Children.Add(new BoxView(){ Color = Styles.PrinotorBaseColors.GrisClaro, HeightRequest = 2 });
			});
			//View
			this.View = StackLayout;
		}
	}
}
