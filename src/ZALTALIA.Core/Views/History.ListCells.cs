#pragma warning disable 1591

using Xamarin.Forms;

namespace ZALTALIA.Core
{
	public partial class History : ContentPage
	{
		private sealed partial class ga
		{
			/// <summary>
			/// Each call builds a new cell and shares nothing with earlier calls. Its object return
			/// type matches the Func&lt;object&gt; that a Xamarin.Forms DataTemplate constructor
			/// accepts.
			/// </summary>
			internal object LoadDataTemplate()
			{
				// The 5-unit margin lies outside the grid's background, so neighbouring rows show
				// a gap between their "Primary" panels.
				var grid = new Grid { Margin = new Thickness(5) };
				// SetDynamicResource looks the key up through the resource dictionaries and
				// updates the colour when that resource is replaced.
				grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");

				// All six rows are Auto, so each row is as tall as its tallest label.
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

				// Six equal star columns split the width evenly. A 360-unit-wide cell gives 60
				// units per column, which lets labels below take halves or single sixths.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

				var dateLabel = new Label
				{
					FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
					FontAttributes = FontAttributes.Bold,
					HorizontalTextAlignment = TextAlignment.Center
				};
				// Row 0 spans all six columns, so the date is centred across the full width.
				Grid.SetRow(dateLabel, 0);
				Grid.SetColumn(dateLabel, 0);
				Grid.SetColumnSpan(dateLabel, 6);
				dateLabel.SetBinding(Label.TextProperty, "Date");
				dateLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
				grid.Children.Add(dateLabel);

				// This label uses a fixed size of 18 rather than a named size, and tail truncation
				// keeps a long venue on one line.
				var venueLabel = new Label
				{
					FontSize = 18,
					LineBreakMode = LineBreakMode.TailTruncation,
					HorizontalTextAlignment = TextAlignment.Center
				};
				Grid.SetRow(venueLabel, 1);
				Grid.SetColumn(venueLabel, 0);
				Grid.SetColumnSpan(venueLabel, 6);
				venueLabel.SetBinding(Label.TextProperty, "VenueAndLocation");
				venueLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
				grid.Children.Add(venueLabel);

				var roleLabel = new Label
				{
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
					LineBreakMode = LineBreakMode.TailTruncation,
					HorizontalTextAlignment = TextAlignment.Center
				};
				Grid.SetRow(roleLabel, 2);
				Grid.SetColumn(roleLabel, 0);
				Grid.SetColumnSpan(roleLabel, 6);
				roleLabel.SetBinding(Label.TextProperty, "RoleName");
				// The role's text colour is bound from the item instead of the theme resource, so
				// each entry can colour its own role.
				roleLabel.SetBinding(Label.TextColorProperty, "RoleColour");
				grid.Children.Add(roleLabel);

				var allocatedLabel = new Label
				{
					FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
					FontAttributes = FontAttributes.Bold,
					HorizontalTextAlignment = TextAlignment.Center
				};
				Grid.SetRow(allocatedLabel, 3);
				Grid.SetColumn(allocatedLabel, 0);
				// Allocated spans columns 0 to 2 and attended spans columns 3 to 5. In the
				// 360-unit example each gets 180 units, side by side on row 3.
				Grid.SetColumnSpan(allocatedLabel, 3);
				allocatedLabel.SetBinding(Label.TextProperty, "TimesAllocatedLabel");
				allocatedLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
				grid.Children.Add(allocatedLabel);

				var attendedLabel = new Label
				{
					FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
					FontAttributes = FontAttributes.Bold,
					HorizontalTextAlignment = TextAlignment.Center
				};
				Grid.SetRow(attendedLabel, 3);
				Grid.SetColumn(attendedLabel, 3);
				Grid.SetColumnSpan(attendedLabel, 3);
				attendedLabel.SetBinding(Label.TextProperty, "TimesAttendedLabel");
				attendedLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
				grid.Children.Add(attendedLabel);

				var startLabel = new Label
				{
					FontAttributes = FontAttributes.Bold,
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
					HorizontalTextAlignment = TextAlignment.Center
				};
				// Row 4 puts start, finish, book-on and book-off in single columns 0, 2, 3 and 5.
				// Columns 1 and 4 hold nothing, so in the 360-unit example start fills 0 to 60 and
				// finish fills 120 to 180.
				Grid.SetRow(startLabel, 4);
				Grid.SetColumn(startLabel, 0);
				startLabel.SetBinding(Label.TextProperty, "StartTime");
				startLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
				grid.Children.Add(startLabel);

				var finishLabel = new Label
				{
					FontAttributes = FontAttributes.Bold,
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
					HorizontalTextAlignment = TextAlignment.Center
				};
				Grid.SetRow(finishLabel, 4);
				Grid.SetColumn(finishLabel, 2);
				finishLabel.SetBinding(Label.TextProperty, "FinishTime");
				finishLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
				grid.Children.Add(finishLabel);

				var bookOnLabel = new Label
				{
					FontAttributes = FontAttributes.Bold,
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
					HorizontalTextAlignment = TextAlignment.Center
				};
				Grid.SetRow(bookOnLabel, 4);
				Grid.SetColumn(bookOnLabel, 3);
				bookOnLabel.SetBinding(Label.TextProperty, "BookOn");
				// Book-on and book-off take their colours from the item's OnColour and OffColour
				// rather than "ControlNormal".
				bookOnLabel.SetBinding(Label.TextColorProperty, "OnColour");
				grid.Children.Add(bookOnLabel);

				var bookOffLabel = new Label
				{
					FontAttributes = FontAttributes.Bold,
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
					HorizontalTextAlignment = TextAlignment.Center
				};
				Grid.SetRow(bookOffLabel, 4);
				Grid.SetColumn(bookOffLabel, 5);
				bookOffLabel.SetBinding(Label.TextProperty, "BookOff");
				bookOffLabel.SetBinding(Label.TextColorProperty, "OffColour");
				grid.Children.Add(bookOffLabel);

				var leaveLabel = new Label
				{
					FontAttributes = FontAttributes.Bold,
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
					HorizontalTextAlignment = TextAlignment.Center
				};
				// The leave label also sits in row 4 and spans all six columns. Because it is
				// added after the four time labels, it is drawn above them.
				Grid.SetRow(leaveLabel, 4);
				Grid.SetColumn(leaveLabel, 0);
				Grid.SetColumnSpan(leaveLabel, 6);
				leaveLabel.SetBinding(Label.TextProperty, "LeaveDates");
				leaveLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
				grid.Children.Add(leaveLabel);

				var notesLabel = new Label
				{
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
					HorizontalTextAlignment = TextAlignment.Center
				};
				// The notes label sets no LineBreakMode, so it keeps the Label default and wraps.
				// Its Auto row grows to fit.
				Grid.SetRow(notesLabel, 5);
				Grid.SetColumn(notesLabel, 0);
				Grid.SetColumnSpan(notesLabel, 6);
				notesLabel.SetBinding(Label.TextProperty, "Notes");
				notesLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
				grid.Children.Add(notesLabel);

				// The grid is placed in a StackLayout, and that stack becomes the ViewCell's View.
				var stack = new StackLayout();
				stack.Children.Add(grid);

				var cell = new ViewCell();
				cell.View = stack;
				return cell;
			}
		}

		//Notification cell: date, title and body (ListItems made from a notification log)
		private static ViewCell CreateNotificationCell()
		{
			// Three Auto rows and no column definitions give a single full-width column, with the
			// same margin and "Primary" background as the history row.
			var grid = new Grid { Margin = new Thickness(5) };
			grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			// No Grid.SetRow is called here, so the date takes the default row 0.
			var dateLabel = new Label { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), HorizontalTextAlignment = TextAlignment.Center };
			dateLabel.SetBinding(Label.TextProperty, "Date");
			dateLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
			grid.Children.Add(dateLabel);

			var titleLabel = new Label { FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center };
			Grid.SetRow(titleLabel, 1);
			// The title and body bind to RoleName and Notes, the same property names the history
			// row uses. Items shown in this cell need to expose those names.
			titleLabel.SetBinding(Label.TextProperty, "RoleName");
			titleLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
			grid.Children.Add(titleLabel);

			var bodyLabel = new Label { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), HorizontalTextAlignment = TextAlignment.Center };
			Grid.SetRow(bodyLabel, 2);
			bodyLabel.SetBinding(Label.TextProperty, "Notes");
			bodyLabel.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
			grid.Children.Add(bodyLabel);

			var stack = new StackLayout();
			stack.Children.Add(grid);
			// The object initializer sets View at construction, with the same result as
			// LoadDataTemplate's two-step assignment.
			return new ViewCell { View = stack };
		}
	}
}
#pragma warning restore 1591
