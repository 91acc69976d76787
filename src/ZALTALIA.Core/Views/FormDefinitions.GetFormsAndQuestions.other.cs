/*
 * Loads the incident forms and then the questions of one form from the web service, and shows them
 * in the page's lists. GetForms fades out and hides the question panel, clears MyForms, and
 * requests the forms for the company database held in Settings.CoDB. GetQuestions builds its
 * request path from Settings.CoDB and FormID, so FormID must be set before it runs. Each JSON
 * object in the reply becomes one list item, tinted with the Settings.ControlNormal colour. Both
 * methods write any failure to the audit log and do not rethrow it.
 */
using System;
using System.Net.Http;
using ZALTALIA.Core.Helpers;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace ZALTALIA.Core
{
    // Repeats of GetForms/GetQuestions (formsportal variants): the build keeps the ones in ZALTALIA.Core/ZALTALIA.Core/ZALTALIA/ZALTALIA.Core/Views/FormDefinitions.xaml.cs.
    public partial class FormDefinitions : ContentPage
    {
        async System.Threading.Tasks.Task GetForms()
        {
            // The crash-report breadcrumb is in its own try block, so if the dependency service is
            // missing or fails, loading still goes ahead.
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("GetForms, FormDefinitions");
            }
            catch
            {
                // ignored
            }

            try
            {
                // The fade is awaited before IsVisible is cleared, so the question panel animates
                // out instead of vanishing at once.
                await QuestionView.FadeTo(0, 250);
                QuestionView.IsVisible = false;
                // Clearing first means that a failed request or an empty reply leaves MyForms
                // empty, not holding forms from an earlier load.
                MyForms.Clear();
                HttpResponseMessage incidentForms = await LetsGetData.GetDataAuth("https://www.formsportal.example/dorreria/Occurrence/IncidentForms/" + Settings.CoDB);

                string statusMessage = incidentForms.Content.ReadAsStringAsync().Result;
                // A reply of exactly "[]" counts as no forms, so FormsList is neither rebound nor
                // made visible.
                if (incidentForms.IsSuccessStatusCode && incidentForms.Content.ReadAsStringAsync().Result != "[]")
                {
                    // Children<JObject>() yields only the object elements of the array, so any
                    // other top-level values are skipped.
                    foreach (JObject item in JArray.Parse(statusMessage).Children<JObject>())
                    {
                        var anInvestigation = item.ToObject<Utils.IncidentForm>();
                        anInvestigation.DescriptionColour = Color.FromHex(Settings.ControlNormal);
                        MyForms.Add(anInvestigation);
                    }

                    FormsList.IsVisible = true;
                    FormsList.ItemsSource = MyForms;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged here and not rethrown, so a caller that awaits GetForms
                // sees it complete normally.
                string exception = "There was an error whilst getting incident forms: " + ex.Message;
                new Audit().AuditLog(exception);
            }
        }


        async System.Threading.Tasks.Task GetQuestions()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("GetQuestions, FormDefinitions");
            }
            catch
            {
                // ignored
            }

            try
            {
                // Questions from the previously chosen form are dropped before the new request is
                // made.
                MyQuestions.Clear();
                HttpResponseMessage incidentQuestions = await LetsGetData.GetDataAuth("https://www.formsportal.example/dorreria/Occurrence/IncidentQuestions/" + Settings.CoDB + "/" + FormID);

                string statusMessage = incidentQuestions.Content.ReadAsStringAsync().Result;
                // The panel's opacity is set to 0 before it is made visible, so the awaited fade
                // runs from fully transparent to opaque.
                if (incidentQuestions.IsSuccessStatusCode && incidentQuestions.Content.ReadAsStringAsync().Result != "[]")
                {
                    foreach (JObject item in JArray.Parse(statusMessage).Children<JObject>())
                    {
                        var anIncidentQuestion = item.ToObject<Utils.IncidentQuestions>();
                        anIncidentQuestion.DescriptionColour = Color.FromHex(Settings.ControlNormal);
                        MyQuestions.Add(anIncidentQuestion);
                    }

                    QuestionsList.ItemsSource = MyQuestions;
                    QuestionView.Opacity = 0;
                    QuestionView.IsVisible = true;
                    await QuestionView.FadeTo(1, 250);
                    QuestionsList.IsVisible = true;
                }
                else if (incidentQuestions.IsSuccessStatusCode && incidentQuestions.Content.ReadAsStringAsync().Result == "[]")
                {
                    foreach (JObject item in JArray.Parse(statusMessage).Children<JObject>())
                    {
                        var anIncidentQuestion = item.ToObject<Utils.IncidentQuestions>();
                        anIncidentQuestion.DescriptionColour = Color.FromHex(Settings.ControlNormal);
                        MyQuestions.Add(anIncidentQuestion);
                    }

                    QuestionsList.ItemsSource = MyQuestions;
                    QuestionView.Opacity = 0;
                    QuestionView.IsVisible = true;
                    await QuestionView.FadeTo(1, 250);
                    QuestionsList.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                // A non-success status matches neither branch and reaches no handler here, so the
                // panel stays as it was.
                string exception = "There was an error getting incident questions: " + ex.Message;
                new Audit().AuditLog(exception);
            }
        }
    }
}
