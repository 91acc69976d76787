/*
 * Builds a ViewCell that shows one bound item's venue, role, shift, hours, pay rate, nett pay and
 * notes. The cell holds a six-column, four-row grid of labels. Each label's text comes from a
 * binding path and its colours from dynamic resources. Each label gets its row, column and span
 * through attached Grid properties before it is added, so the layout is fixed when the cell is
 * built.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Resources;
using Plugin.Iconize;

namespace ZALTALIA.Core {
	public partial class PaymentAdvice : global::Xamarin.Forms.ContentPage {

		/// <summary>
		/// Returns a new cell on each call. The binding paths name no source, so they resolve
		/// against the BindingContext the cell inherits from its container.
		/// </summary>
		private ViewCell CreatePaymentCell ()
		{
			var grid = new Grid {
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			// A dynamic resource is looked up by key at runtime and re-applied when that resource
			// changes, so the theme can change without rebuilding cells.
			grid.SetDynamicResource (VisualElement.BackgroundColorProperty, "Primary");
			// The three star rows split the height left over after the auto-sized fourth row
			// equally between them.
			grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Star) });
			grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Star) });
			grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Star) });
			grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			// Six equal columns let row 0 split into halves (span 3) and row 2 into thirds (span
			// 2). For example, hours covers columns 0–1, pay rate covers 2–3 and nett pay covers
			// 4–5.
			for (int i = 0; i < 6; i++)
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });

			var venueLabel = new Label {
				FontSize = 14,
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment = TextAlignment.Center
			};
			Grid.SetRow (venueLabel, 0);
			Grid.SetColumn (venueLabel, 0);
			Grid.SetColumnSpan (venueLabel, 3);
			venueLabel.SetBinding (Label.TextProperty, "VenueName");
			venueLabel.SetDynamicResource (Label.TextColorProperty, "ControlNormal");
			// The label background is set to the same key as the grid, so the header keeps the
			// grid's colour.
			venueLabel.SetDynamicResource (VisualElement.BackgroundColorProperty, "Primary");
			grid.Children.Add (venueLabel);

			var roleLabel = new Label {
				FontSize = 14,
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment = TextAlignment.Center
			};
			Grid.SetRow (roleLabel, 0);
			Grid.SetColumn (roleLabel, 3);
			Grid.SetColumnSpan (roleLabel, 3);
			roleLabel.SetBinding (Label.TextProperty, "RoleName");
			roleLabel.SetDynamicResource (Label.TextColorProperty, "ControlNormal");
			roleLabel.SetDynamicResource (VisualElement.BackgroundColorProperty, "Primary");
			grid.Children.Add (roleLabel);

			// Only this label wraps by word, so long shift text breaks across the full six-column
			// width.
			var shiftLabel = new Label {
				FontSize = 14,
				HorizontalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Center,
				LineBreakMode = LineBreakMode.WordWrap
			};
			Grid.SetRow (shiftLabel, 1);
			Grid.SetColumn (shiftLabel, 0);
			Grid.SetColumnSpan (shiftLabel, 6);
			shiftLabel.SetBinding (Label.TextProperty, "Shift");
			shiftLabel.SetDynamicResource (Label.TextColorProperty, "ControlNormal");
			grid.Children.Add (shiftLabel);

			var hoursLabel = new Label {
				FontSize = 12,
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			Grid.SetRow (hoursLabel, 2);
			Grid.SetColumn (hoursLabel, 0);
			Grid.SetColumnSpan (hoursLabel, 2);
			hoursLabel.SetBinding (Label.TextProperty, "HoursString");
			hoursLabel.SetDynamicResource (Label.TextColorProperty, "ControlNormal");
			grid.Children.Add (hoursLabel);

			var payRateLabel = new Label {
				FontAttributes = FontAttributes.Bold,
				FontSize = 12,
				HorizontalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			Grid.SetRow (payRateLabel, 2);
			Grid.SetColumn (payRateLabel, 2);
			Grid.SetColumnSpan (payRateLabel, 2);
			payRateLabel.SetBinding (Label.TextProperty, "PayRateString");
			payRateLabel.SetDynamicResource (Label.TextColorProperty, "ControlNormal");
			grid.Children.Add (payRateLabel);

			var nettPayLabel = new Label {
				FontAttributes = FontAttributes.Bold,
				FontSize = 12,
				HorizontalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			Grid.SetRow (nettPayLabel, 2);
			Grid.SetColumn (nettPayLabel, 4);
			Grid.SetColumnSpan (nettPayLabel, 2);
			nettPayLabel.SetBinding (Label.TextProperty, "NettPayString");
			nettPayLabel.SetDynamicResource (Label.TextColorProperty, "ControlNormal");
			grid.Children.Add (nettPayLabel);

			// Notes sits in the auto-height row, so that row grows or shrinks with the length of
			// the note text.
			var notesLabel = new Label {
				FontSize = 12,
				HorizontalTextAlignment = TextAlignment.Center
			};
			Grid.SetRow (notesLabel, 3);
			Grid.SetColumn (notesLabel, 0);
			Grid.SetColumnSpan (notesLabel, 6);
			notesLabel.SetBinding (Label.TextProperty, "Notes");
			notesLabel.SetDynamicResource (Label.TextColorProperty, "ControlNormal");
			grid.Children.Add (notesLabel);

			// The grid is placed inside a stack that fills horizontally, and that stack becomes
			// the cell's view.
			var stack = new StackLayout {
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			stack.Children.Add (grid);

			return new ViewCell {
				View = stack
			};
		}
	}
}
