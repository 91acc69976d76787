/*
 * Manages the question list on a form-definition page. Tapping a question offers to edit or delete
 * it, a button adds a new question, and a template builds each list row. Adding and editing both
 * call the shared prompt helpers HandleQuestionType, HandleQuestionDescription and
 * HandleQuestionMaxLength in that order. They read the results from the shared QuestionTypeInt,
 * QuestionDescription and MaxLength fields and stop when the shared Cancel flag is set. Any
 * exception is written to the audit log instead of escaping the async void handlers.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;

namespace ZALTALIA.Core
{
    public partial class FormDefinitions : ContentPage
    {
        async void OnQuestionSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                try
                {
                    // This records a crash-reporting breadcrumb, and its own empty catch stops a
                    // reporting failure from ending the selection.
                    DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnQuetionSelected, FormDefinitions");
                }
                catch { }

                // Setting SelectedItem to null at the end fires this event again with a null item,
                // and this return ends that second call.
                if (e.SelectedItem is null)
                {
                    return;
                }

                var SelectedQuestion = ((ListView)sender).SelectedItem as Utils.IncidentQuestions;

                string result = await Acr.UserDialogs.UserDialogs.Instance.ActionSheetAsync("Select a choice:", "Cancel", null, null, new string[] { "Edit Question", "Delete Question" });

                if (result == "Edit Question")
                {
                    // Each step runs only if the previous prompt was not cancelled. A later cancel
                    // leaves the fields already assigned in their edited state.
                    await HandleQuestionType();

                    if (!Cancel)
                    {
                        SelectedQuestion.QuestionType = QuestionTypeInt;

                        await HandleQuestionDescription(SelectedQuestion.Description);

                        if (!Cancel)
                        {
                            SelectedQuestion.Description = QuestionDescription;

                            await HandleQuestionMaxLength(SelectedQuestion.MaxLength);

                            if (!Cancel)
                            {
                                SelectedQuestion.MaxLength = MaxLength;
                            }
                        }
                    }
                }
                else if (result == "Delete Question")
                {
                    // Deleting only marks the question and turns its text dark red. The question
                    // stays in MyQuestions.
                    SelectedQuestion.Deleted = 1;
                    SelectedQuestion.DescriptionColour = Color.DarkRed;

                    // Setting ItemsSource to null and back makes the list rebuild its rows, so the
                    // new colour is shown.
                    QuestionsList.IsVisible = false;
                    QuestionsList.ItemsSource = null;
                    QuestionsList.ItemsSource = MyQuestions;
                    QuestionsList.IsVisible = true;
                }

                // Cancel is reset so the next prompt sequence starts uncancelled. Clearing the
                // selection lets the same row be tapped again.
                Cancel = false;
                ((ListView)sender).SelectedItem = null;
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed because an async void handler has no caller to
                // pass it to.
                string AuditMessage = "There was an error whilst selecting questions (Form Definitions): " + ex.Message;
                Audit _AddAudit = new Audit();
                _AddAudit.AuditLog(AuditMessage);
            }
        }

        async void OnAddQuestionClicked(object sender, EventArgs e)
        {
            try
            {
                try
                {
                    DependencyService.Get<ICrashlytics>().UpdateCrashlytics("AddQuestion, FormDefinitions");
                }
                catch { }

                // These are the starting values passed to the prompts: an empty description and a
                // maximum length of 100.
                string QDescription = "";

                int QuestionMaxLength = 100;

                await HandleQuestionType();

                // The type step is checked through QuestionType equal to "Cancel", not through the
                // Cancel flag used by the later steps.
                if(QuestionType == "Cancel")
                {
                    Cancel = false;
                    return;
                }

                await HandleQuestionDescription(QDescription);

                if (Cancel)
                {
                    Cancel = false;
                    return;
                }

                // Each cancel path resets Cancel before returning, so the flag is never left set
                // for the next action.
                await HandleQuestionMaxLength(QuestionMaxLength);

                if (Cancel)
                {
                    Cancel = false;
                    return;
                }
                else
                {
                    // The new item takes its values from the shared fields set by the prompts, not
                    // from the local starting values. Its colour comes from the ControlNormal hex
                    // setting.
                    var NewItem = new Utils.IncidentQuestions
                    {
                        QuestionType = QuestionTypeInt,
                        Description = QuestionDescription,
                        MaxLength = MaxLength,
                        DescriptionColour = Color.FromHex(ZALTALIA.Core.Helpers.Settings.ControlNormal),
                        ID = 0,
                        FormID = FormID,
                    };

                    QuestionsList.IsVisible = false;
                    QuestionsList.ItemsSource = null;

                    // The item is added while the list is detached, and the list is then
                    // reattached so the new row appears.
                    MyQuestions.Add(NewItem);


                    QuestionsList.ItemsSource = MyQuestions;
                    QuestionsList.IsVisible = true;
                }
            }
            catch(Exception ex)
            {
                string AuditMessage = "There was an error whilst adding questions (Form Definitions): " + ex.Message;
                Audit _AddAudit = new Audit();
                _AddAudit.AuditLog(AuditMessage);
            }
        }

        DataTemplate CreateQuestionTemplate()
        {
            // Each row is a bold label bound to Title. Its text colour is bound to
            // DescriptionColour, so deleted questions appear dark red, and its background follows
            // the Primary dynamic resource.
            return new DataTemplate(() =>
            {
                var form = new Label
                {
                    StyleId = "Form",
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Start,
                };
                Grid.SetRow(form, 0);
                form.SetBinding(Label.TextProperty, "Title");
                form.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
                form.SetBinding(Label.TextColorProperty, "DescriptionColour");

                var grid = new Grid
                {
                    Margin = new Thickness(15),
                };
                // The grid has one auto-height row and one star-width column, so the label fills
                // the row's width inside a 15-unit margin.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.Children.Add(form);

                var stack = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                };
                stack.Children.Add(grid);

                return new ViewCell { View = stack };
            });
        }
    }
}
