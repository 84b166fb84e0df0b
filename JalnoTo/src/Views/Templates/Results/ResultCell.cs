/*
 * Lays out a race row with the name on top, a line of distance, date and year separated by bars
 * below it, and a type icon on the right. Every value comes from bindings set in the constructor,
 * so the cell fills itself from whatever item the list binds to it. The Tipus value reaches the
 * icon through IconRacesConverter.
 */
using Xamarin.Forms;
using JalnoTo.Helpers;
using Styles = JalnoTo.Helpers.Styles;
using JalnoTo.Models;

namespace JalnoTo.Views.Templates.Results
{
	public class ResultCell : ViewCell
	{
		public ResultCell ()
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
			// NoWrap keeps a long name on one line instead of making the row taller.
			LabelCursa.LineBreakMode = LineBreakMode.NoWrap;

			// Example: Dist 400 shows as "400m.".
			LabelData.SetBinding (Label.TextProperty, "Dist", stringFormat: "{0}m.");
			LabelData.Font = JalnoTo.Helpers.Styles.List.TitleDetail;
			LabelData.TextColor = JalnoTo.Helpers.Styles.List.Default;

			// Both date labels read Data_Cursa: this one as a culture-dependent short date, the
			// next as "Edición" followed by the four-digit year.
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

			StackLayout Left = new StackLayout{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Orientation = StackOrientation.Horizontal,
				Children = {
					LabelData,
					LabelSeparador,
					LabelDia,
					LabelSeparador2,
					LabelEdicion
				}
			};

			StackLayout Right = new StackLayout{ 
				VerticalOptions= LayoutOptions.Fill, 
				Orientation= StackOrientation.Horizontal,
				Children = {
					ImageIconRace
				},
				HorizontalOptions= LayoutOptions.EndAndExpand,
				Padding = new Thickness(0, 0, 5, 0)
				
			};

			// Top holds Left alone and sits under the name inside Final.
			StackLayout Top = new StackLayout{ 
				HorizontalOptions= LayoutOptions.Fill, 
				Orientation= StackOrientation.Horizontal,
				Children = { 
					Left
				}
			};

			StackLayout Final = new StackLayout{ 
				VerticalOptions= LayoutOptions.StartAndExpand, 
				HorizontalOptions= LayoutOptions.Fill,
				Children = {	
					LabelCursa,
					Top
				},
				Orientation= StackOrientation.Vertical
			};

			// Final and Right sit side by side. Right's EndAndExpand pushes the icon to the right
			// edge, while the text column stays at the start.
			StackLayout All = new StackLayout {
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Fill,
				Children = {
					Final,
					Right
				},
				Orientation= StackOrientation.Horizontal
			};

			this.View = All;
		}
	}
}
