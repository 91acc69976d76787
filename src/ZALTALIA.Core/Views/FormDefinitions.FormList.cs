/*
 * Handles two events on the form-definition list page. Tapping a form shows an action sheet with
 * three choices: edit its questions, edit its title and description, or mark it deleted. The add
 * action builds a new form from a prompted title and description. Both handlers rely on shared
 * page state that the prompt helpers fill in: FormID, FormTitle, FormDescription, FormType, the
 * Cancel flag and the MyForms collection. Edits change in-memory items and are shown by rebinding
 * FormsList, and failures go to the audit log instead of being thrown.
 */
using System;
using System.Net.Http;
using ZALTALIA.Core.Helpers;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace ZALTALIA.Core
{
    public partial class FormDefinitions : ContentPage
    {
        async void OnFormSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // The crash-reporting breadcrumb has its own try so that a missing or failing
                // service cannot stop the selection handling.
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnFormSelected, FormDefinitions");
            }
            catch
            {
                // ignored
            }

            try
            {
                // Clearing SelectedItem at the end raises this event again with null, and this
                // check makes that second call do nothing.
                if (e.SelectedItem != null)
                {
                    var form = ((ListView)sender).SelectedItem as Utils.IncidentForm;

                     // FormID is set before any prompt so that the question and title helpers work
                     // on the tapped form.
                     FormID = form.ID;


                    var action = await Acr.UserDialogs.UserDialogs.Instance.ActionSheetAsync("Options: ", "Cancel", null, null, "Edit Form Description/Type", "Edit Form Questions", "Delete Form");

                    if (action != null)

                        switch (action)
                        {
                            case "Edit Form Questions":
                                // An ID of 0 means the form has not been saved yet. It is uploaded
                                // and the list is reloaded, then its new ID is found by matching
                                // the old description, so if descriptions repeat, the last match
                                // wins.
                                if (form.ID == 0)
                                {
                                    await UploadForms();
                                    var oldDescription = form.Description;

                                    await GetForms();
                                    foreach (Utils.IncidentForm forming in MyForms)
                                        if (forming.Description == oldDescription)
                                            FormID = forming.ID;

                                    await GetQuestions();
                                    oldDescription = null;
                                }
                                else
                                    await GetQuestions();

                                break;
                            case "Edit Form Description/Type":
                                await HandleFormTitle();

                                // HandleFormTitle sets Cancel when the user backs out, and the
                                // description prompt runs only if the title was accepted.
                                if (!Cancel)
                                {
                                    form.Title = FormTitle;
                                    await HandleFormDescription();

                                    if (!Cancel)
                                    {
                                        form.Description = FormDescription;
                                        // Setting ItemsSource to null and then reassigning it
                                        // makes the ListView redraw the edited item's text.
                                        FormsList.IsVisible = false;
                                        FormsList.ItemsSource = null;
                                        FormsList.ItemsSource = MyForms;
                                        FormsList.IsVisible = true;
                                    }
                                }

                                // Cancel is reset here so that a cancelled prompt does not affect
                                // the next action.
                                Cancel = false;

                                break;
                            case "Delete Form":
                                // Deletion only flags the item and colours it dark red, and the
                                // item stays in MyForms.
                                form.Deleted = 1;
                                form.DescriptionColour = Color.DarkRed;
                                FormsList.IsVisible = false;
                                FormsList.ItemsSource = null;
                                FormsList.ItemsSource = MyForms;
                                FormsList.IsVisible = true;

                                break;
                        }

                    ((ListView)sender).SelectedItem = null;

                    form = null;
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and nothing is shown to the user.
                string exception = "There was an error whilst selecting a form (Form Definitions): " + ex.Message;
                new Audit().AuditLog(exception);
            }
        }


        async void OnAddQuestion(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("AddForms, FormDefinitions");
            }
            catch
            {
                // ignored
            }

            try
            {
                // If either prompt is cancelled, Cancel is cleared and the handler returns without
                // creating a form.
                await HandleFormTitle();

                if (Cancel)
                {
                    Cancel = false;
                    return;
                }

                await HandleFormDescription();

                if (Cancel)
                {
                    Cancel = false;
                    return;
                }

                // The new form takes the current FormID value and the colour from
                // Settings.ControlNormal, and it is appended between the unbind and the rebind of
                // FormsList.
                Utils.IncidentForm myForm = new Utils.IncidentForm
                {
                    Type = FormType,
                    Title = FormTitle,
                    Description = FormDescription,
                    DescriptionColour = Color.FromHex(Settings.ControlNormal),
                    ID = FormID
                };

                FormsList.IsVisible = false;
                FormsList.ItemsSource = null;

                MyForms.Add(myForm);

                FormsList.ItemsSource = MyForms;
                FormsList.IsVisible = true;
            }
            catch (Exception ex)
            {
                string exception =  "There was an error whilst adding forms (Form Definitions): " + ex.Message;
                new Audit().AuditLog(exception);
            }
        }
    }
}
