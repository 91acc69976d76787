/*
 * Builds, in code, the list cell that shows one staff member. A bold header bound to NameAndID
 * spans both grid columns, and caption and value label pairs sit below it. CreateCaption puts
 * fixed text in column 0, and CreateValue binds a property path in column 1. Every binding
 * resolves against the cell's BindingContext, which is the list item. Colours come from resource
 * keys as dynamic resources, apart from the missing-docs colour, which comes from the item.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZALTALIA.Core {
    public partial class HR : global::Xamarin.Forms.ContentPage {

        private sealed partial class StaffCellTemplate {
            internal object LoadDataTemplate() {
                var cell = new ViewCell();
                var nameScope = new NameScope();
                // Each call makes a fresh scope and attaches it to its own cell, so the
                // "StaffNameLabel" name in one cell never collides with the same name in another
                // cell.
                NameScope.SetNameScope(cell, nameScope);

                var grid = new Grid { Margin = new Thickness(5d) };
                // A dynamic resource is looked up by key and re-applied if the "Primary" entry is
                // replaced at runtime.
                grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
                for (int row = 0; row < 5; row++) {
                    // Auto heights size each row to its tallest label.
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                }
                // Two star columns split the width equally, so a 300-unit grid gives 150 to
                // captions and 150 to values.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var staffNameLabel = new Label {
                    FontSize = 16d,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                    IsVisible = true
                };
                nameScope.RegisterName("StaffNameLabel", staffNameLabel);
                // The element name becomes the StyleId only when no StyleId has been set yet.
                if (staffNameLabel.StyleId == null) {
                    staffNameLabel.StyleId = "StaffNameLabel";
                }
                Grid.SetRow(staffNameLabel, 0);
                Grid.SetColumn(staffNameLabel, 0);
                // Spanning both columns makes this label the header across the full cell width.
                Grid.SetColumnSpan(staffNameLabel, 2);
                staffNameLabel.SetBinding(Label.TextProperty, "NameAndID");
                staffNameLabel.SetDynamicResource(Label.TextColorProperty, "ButtonText");
                staffNameLabel.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryDark");
                grid.Children.Add(staffNameLabel);

                grid.Children.Add(CreateCaption("Mobile No: ", 1));
                var mobileLabel = CreateValue("MobileNo", 1);
                mobileLabel.FontAttributes = FontAttributes.Bold;
                mobileLabel.IsVisible = true;
                grid.Children.Add(mobileLabel);

                grid.Children.Add(CreateCaption("District: ", 2));
                grid.Children.Add(CreateValue("District", 2));

                grid.Children.Add(CreateCaption("Missing Docs: ", 3));
                var docsLabel = new Label {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(docsLabel, 3);
                Grid.SetColumn(docsLabel, 1);
                docsLabel.SetBinding(Label.TextProperty, "OutStandingDocs");
                // Unlike the other labels, this text colour comes from the item's DocsColour, so
                // it can differ from one staff member to the next.
                docsLabel.SetBinding(Label.TextColorProperty, "DocsColour");
                grid.Children.Add(docsLabel);

                grid.Children.Add(CreateCaption("Next Of Kin: ", 4));
                grid.Children.Add(CreateValue("NextOfKin", 4));

                grid.Children.Add(CreateCaption("Next Of Kin Contact: ", 5));
                grid.Children.Add(CreateValue("NextOfKinContact", 5));

                var stack = new StackLayout();
                stack.Children.Add(grid);
                cell.View = stack;
                // Returned as object so the caller can use the result as the template's content.
                return cell;
            }

            /// <summary>
            /// Makes a bold caption in column 0 of the given row, using the "ControlNormal" colour.
            /// </summary>
            private static Label CreateCaption(string text, int row) {
                var label = new Label {
                    Text = text,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(label, row);
                Grid.SetColumn(label, 0);
                label.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
                return label;
            }

            /// <summary>
            /// Makes a label in column 1 of the given row whose text is bound to path on the item.
            /// </summary>
            private static Label CreateValue(string path, int row) {
                var label = new Label {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(label, row);
                Grid.SetColumn(label, 1);
                label.SetBinding(Label.TextProperty, path);
                label.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
                return label;
            }
        }
    }
}
