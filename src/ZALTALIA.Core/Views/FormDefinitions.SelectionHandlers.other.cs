/*
 * Handles taps on the form list and the question list of the definitions page. Picking a form
 * stores its ID in FormID and awaits GetQuestions, which builds its request from that ID. Picking
 * a question hides the question list and copies the question's type, description and maximum
 * length into page fields. The type name is looked up by index in the QuestionPicker items. A
 * FormID of 20 or 10 blocks form changes, the panel fade and the audit entries. Any exception,
 * including one raised by a null selection, ends in an audit log entry.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZALTALIA.Core.Helpers;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Acr.UserDialogs;
using Newtonsoft.Json;

namespace ZALTALIA.Core
{
    // Repeats of OnFormSelected/OnQuestionSelected (the build keeps the action-sheet ones in DORRERIA-Forms/Core/Views and backup/Views).
    public partial class FormDefinitions : ContentPage
    {
        async void OnFormSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnFormSelected, FormDefinitions");
            }
            catch
            {
            }

            try
            {
                var SelectedForm = e.SelectedItem;
                var SForm = SelectedForm as Utils.IncidentForm;
                // When FormID is already 20 or 10, this handler ignores the tap, so it never moves
                // FormID away from those values.
                if (FormID != 20 && FormID != 10)
                {
                    FormID = SForm.ID;
                    // GetQuestions is awaited before the audit entry is written. GetQuestions
                    // catches its own errors, so the entry is logged even when loading fails.
                    await GetQuestions();
                    string AuditEntry = Settings.FirstName + " " + Settings.LastName + " selected form " + FormID.ToString();
                    new Audit().AuditLog(AuditEntry);
                }
            }
            catch (Exception ext)
            {
                string AuditEntry = "There was an error whilst getting a form (Form Definitions): " + ext.Message;
                new Audit().AuditLog(AuditEntry);
            }
        }

        async void OnQuestionSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnQuestionSelected, FormDefinitions");
            }
            catch
            {
            }

            try
            {
                var SelectedQuestion = e.SelectedItem;
                var SQuestion = SelectedQuestion as Utils.IncidentQuestions;
                QuestionsList.IsVisible = false;
                // For FormID 20 or 10 the question panel is not faded in, but the question fields
                // below are still filled.
                if (FormID != 20 && FormID != 10)
                {
                    QuestionView.IsVisible = true;
                    await QuestionView.FadeTo(1, 250);
                }
                QuestionTypeInt = SQuestion.QuestionType;
                // QuestionTypeInt is used as a zero-based index into the picker items. A value
                // outside the item range throws ArgumentOutOfRangeException, which the catch below
                // logs.
                QuestionType = ((Xamarin.Forms.Picker)FindByName("QuestionPicker")).Items[QuestionTypeInt];
                QuestionDescription = SQuestion.Description;
                MaxLength = SQuestion.MaxLength;

                if (FormID != 20 && FormID != 10)
                {
                    string AuditEntry = Settings.FirstName + " " + Settings.LastName + " selected question " + SQuestion.ID.ToString();
                    new Audit().AuditLog(AuditEntry);
                }
            }
            catch (Exception ext)
            {
                string AuditEntry = "There was an error whilst selecting a question (Form Definitions): " + ext.Message;
                new Audit().AuditLog(AuditEntry);
            }
        }
    }
}
