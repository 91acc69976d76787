/*
 * Loads the occurrence forms for the current database and staff member, sorts them into a
 * top-level picker and a child-form picker, and loads the chosen form's questions into the
 * question list. Each question gets a completion icon and a readable summary of its answer.
 * OnAppearing reads one-shot values from Helpers.Settings and resets them, then calls GetForms,
 * which may pick a linked or child form itself and load its questions. Forms and questions come
 * from cached JSON in settings when present, otherwise from an authenticated GET, and an existing
 * occurrence held in settings takes priority over both. The navigation flags set along the way
 * record where the page should return, and CancelClicked hides whichever answer overlay is
 * showing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Globalization;
using System.Net.Http.Headers;
using System.Collections.ObjectModel;
using Xamarin.Forms.Xaml;
using Plugin.AudioRecorder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Acr.UserDialogs;
using SignaturePad.Forms;
using Utils;
using Xamarin.Essentials;
using Plugin.Iconize;
using Plugin.Geolocator;

namespace ZALTALIA.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OccurrencesForms : ContentPage
    {
        /// <summary>
        /// Picker entry text for the form being added, as "ID, Title", with ": &lt;occurrence
        /// id&gt;" appended when viewing a historical occurrence; the form ID is later recovered as
        /// the text before the first comma.
        /// </summary>
        string IDAndTitle = "";
        /// <summary>
        /// Entry text of the last child form seen; a non-empty value is the page's test that at
        /// least one child form exists.
        /// </summary>
        string ChildIDAndTitle = "";
        string dataUrl = "";
        string PhotoUrl;
        /// <summary>
        /// Form ID as text, parsed from the selected picker entry or set from a linked form.
        /// </summary>
        string formID;
        string NotesResponse;
        string audioBase64String;

        DateTime TimeOfIncident = DateTime.Now;
        /// <summary>
        /// Forms parsed by GetForms; cleared on every OnAppearing so a reload does not duplicate
        /// them.
        /// </summary>
        ObservableCollection<IncidentForm> MyForms = new ObservableCollection<IncidentForm>();
        /// <summary>
        /// Questions bound to FormOptionList; cleared at the start of every GetFormQuestions call.
        /// </summary>
        ObservableCollection<IncidentQuestions> FormQuestions = new ObservableCollection<IncidentQuestions>();
        IncidentUploadNew Required = new IncidentUploadNew();
        IncidentUploadNew RequiredPhoto = new IncidentUploadNew();
        ObservableCollection<IncidentUploadNew> BackLog = new ObservableCollection<IncidentUploadNew>();
        /// <summary>
        /// Reused as the loop variable in GetFormQuestions; each ToObject call creates a new
        /// object, so the list entries are not shared.
        /// </summary>
        IncidentQuestions questions = new IncidentQuestions();
        ObservableCollection<ImageSource> PhotoSelection = new ObservableCollection<ImageSource>();
        ObservableCollection<RadioList> RadioListCollec = new ObservableCollection<RadioList>();
        List<string> Answers = new List<string>();

        /// <summary>
        /// Non-zero while an existing occurrence is being viewed; FormPicker_IndexChanged ignores
        /// selections in that state, and choosing a child form moves this value into ParentID.
        /// </summary>
        long HistoricalIncidentID;
        long ParentID;
        long OccurrenceVenueID;

        int IncidentQuestionID;
        int BadgeCount;
        int IncidentQuestionType;
        int TickBoxSelection;
        /// <summary>
        /// Starts at 300, the same number of seconds as the recorder's silence and total timeouts.
        /// </summary>
        int AudioCounter = 300;

        /// <summary>
        /// Set false once a linked form locks FormPicker; GetFormQuestions re-enables the picker
        /// only while this is still true.
        /// </summary>
        bool EnableFormPicker = true;
        /// <summary>
        /// These three flags record where the page should go after saving; GetForms and
        /// GetFormQuestions set them from the path that loaded the questions.
        /// </summary>
        bool NavigateBackToSchedule;
        bool NavigateBackToManagement;
        bool StayOnOccurrences;

        Task<string> recordTask;
        /// <summary>
        /// A clone is needed because InvariantCulture is read-only; the constructor sets its
        /// decimal separator.
        /// </summary>
        CultureInfo CultureDecimal = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        JArray ExistingOccurrenceArray;
        Location position;

        /// <summary>
        /// Silence detection is off, so a recording ends only when it is stopped or when it reaches
        /// the 300-second total limit.
        /// </summary>
        AudioRecorderService recorder = new AudioRecorderService
        {
            StopRecordingOnSilence = false,
            AudioSilenceTimeout = TimeSpan.FromSeconds(300),
            StopRecordingAfterTimeout = true,
            TotalAudioTimeout = TimeSpan.FromSeconds(300),
        };

        public OccurrencesForms()
        {
            try
            {
                // The crash-log breadcrumb sits in an empty catch so that a failure in the logger,
                // including no registered implementation, cannot stop the page from loading.
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OccurrencesForms, OccurrencesForms");
            }
            catch { }

            InitializeComponent();
            FormOptionList.ItemTemplate = new DataTemplate(new pi().LoadDataTemplate);
            RadioButtonList.ItemTemplate = new DataTemplate(typeof(HorizontalAnswer));
            PhotoList.ItemTemplate = new DataTemplate(typeof(OccurrenceAnswerPageTemplate));

            // On iOS the tick box is styled as a bordered button with larger text, starting with
            // the text "No".
            if (Device.RuntimePlatform == "iOS")
            {
                TickBoxTickBox.FontSize = 20;
                TickBoxTickBox.WidthRequest = 60;
                TickBoxTickBox.Text = "No";
                TickBoxTickBox.BorderColor = Color.FromHex(Helpers.Settings.ControlNormal);
                TickBoxTickBox.BorderWidth = 2;
            }
            // Forces a point as the decimal separator in values formatted with CultureDecimal,
            // whatever the device locale.
            CultureDecimal.NumberFormat.NumberDecimalSeparator = ".";
            HandleOccurrencesForms();
        }

        protected override async void OnAppearing()
        {
            // Each settings value here is read once and then reset, so it applies only to the next
            // appearance of the page.
            if (Helpers.Settings.HistoricalOccurrenceID != 0)
            {
                HistoricalIncidentID = Helpers.Settings.HistoricalOccurrenceID;
                Helpers.Settings.HistoricalOccurrenceID = 0;
            }

            if (Helpers.Settings.NavToManagement)
            {
                Helpers.Settings.NavToManagement = false;
                NavigateBackToManagement = true;
            }

            if(Helpers.Settings.OccurrenceVenueID != 0)
            {
                OccurrenceVenueID = Helpers.Settings.OccurrenceVenueID;
                Helpers.Settings.OccurrenceVenueID = 0;
            }

            // OnAppearing runs every time the page is shown, so both pickers and the form list are
            // emptied before GetForms adds entries again.
            MyForms.Clear();
            FormPicker.Items.Clear();
            ChildFormPicker.Items.Clear();
            await GetForms();
            // Location is requested only after the forms have loaded; a null result shows a
            // warning, but the page carries on without a position.
            position = await Geolocator.Geolocate();
            if(position == null)
            {
                await DisplayAlert("Location Blocked", "Your phone is set to block location." + Environment.NewLine + Environment.NewLine
                    + "It is vital location is permitted when submitting occurrences to ensure they submit as expected." + Environment.NewLine + Environment.NewLine
                    + "A note has been made of this.", "Ok");
            }
        }

        async void FormPicker_IndexChanged(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("formPicker_IndexChanged, OccurrencesForms");
            }
            catch { }

            // Selections are ignored while a historical occurrence is open, and also when the
            // index is -1 (nothing chosen).
            if (FormPicker.SelectedIndex != -1 && HistoricalIncidentID == 0)
            {
                FormOptionList.IsVisible = true;
                // An empty string as the source empties the list until the new questions are
                // bound.
                FormOptionList.ItemsSource = "";
                // The form ID is the text before the first comma, e.g. "12, Fire Report: 345"
                // gives "12".
                int indexOfForm = FormPicker.Items[FormPicker.SelectedIndex].ToString().IndexOf(',');
                formID = (FormPicker.Items[FormPicker.SelectedIndex].ToString()).Substring(0, indexOfForm);
                await GetFormQuestions(formID);
            }
        }

        async void ChildFormPicker_IndexChanged(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("ChildFormPicker_IndexChanged, OccurrencesForms");
            }
            catch { }

            if (ChildFormPicker.SelectedIndex != -1)
            {
                // Nothing changes until the user confirms starting the child form as a
                // sub-occurrence of the form shown in FormPicker.
                bool AlertAnswer = await UserDialogs.Instance.ConfirmAsync("Would you like to start a new occurrence: " + ChildFormPicker.SelectedItem + ", as a sub occurrence of occurrence: " + FormPicker.SelectedItem + "?");

                if (AlertAnswer)
                {
                    FormOptionList.IsVisible = true;
                    FormOptionList.ItemsSource = "";
                    int indexOfForm = ChildFormPicker.Items[ChildFormPicker.SelectedIndex].ToString().IndexOf(',');
                    formID = (ChildFormPicker.Items[ChildFormPicker.SelectedIndex].ToString()).Substring(0, indexOfForm);

                    // The occurrence being viewed becomes the parent, and clearing
                    // HistoricalIncidentID and the notes makes the child a new occurrence rather
                    // than an edit of the parent.
                    ParentID = HistoricalIncidentID;
                    HistoricalIncidentID = 0;
                    NotesResponse = null;

                    await GetFormQuestions(formID);
                }
                else
                {
                    // Declining resets the picker to show nothing chosen, so picking the same
                    // entry again counts as a change.
                    ChildFormPicker.SelectedIndex = -1;
                    ChildFormPicker.SelectedItem = "";
                }
            }
        }

        async Task GetForms()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("GetForms, OccurrencesForms");
            }
            catch { }

            IProgressDialog Load = UserDialogs.Instance.Loading("Loading Forms", null, null, true);

            try
            {
                // With no cached forms, the list is fetched from the service path plus CoDB, "/"
                // and StaffID; otherwise the cached JSON array is parsed the same way.
                if (Helpers.Settings.OccurrenceFormsPreLoad == string.Empty)
                {
                    string url = "https://www.dorreria.example/dorreria/Occurrence/IncidentForms032019/";
                    string dBase = Helpers.Settings.CoDB;
                    string slash = "/";

                    var response = await LetsGetData.GetDataAuth(url + dBase + slash + Helpers.Settings.StaffID);
                    var content = response.Content.ReadAsStringAsync();
                    var formsjson = content.Result;

                    JArray jsonObj = JArray.Parse(formsjson);
                    // Each object in the JSON array becomes one IncidentForm.
                    foreach (JObject j in jsonObj.Children<JObject>())
                    {
                        IncidentForm item = j.ToObject<IncidentForm>();
                        MyForms.Add(item);
                    }
                }
                else
                {
                    JArray jsonObj = JArray.Parse(Helpers.Settings.OccurrenceFormsPreLoad);
                    foreach (JObject j in jsonObj.Children<JObject>())
                    {
                        IncidentForm item = j.ToObject<IncidentForm>();
                        MyForms.Add(item);
                    }
                }

                // An empty list and a failed parse end differently: the first shows an alert,
                // while an exception is only written to the audit log.
                if (MyForms.Count > 0)
                {
                    FormPicker.IsEnabled = true;
                    int indexcount = 0;

                    foreach (IncidentForm form in MyForms)
                    {
                        // For a historical occurrence the entry carries the occurrence ID, e.g.
                        // "12, Fire Report: 345"; the text before the comma still yields the form
                        // ID.
                        if (HistoricalIncidentID != 0)
                        {
                            IDAndTitle = form.ID.ToString() + ", " + form.Title + ": " + HistoricalIncidentID;

                            if (form.IsChild)
                            {
                                ChildIDAndTitle = form.ID.ToString() + ", " + form.Title;
                            }
                        }
                        else
                        {
                            IDAndTitle = (form.ID.ToString() + ", " + form.Title);

                            if (form.IsChild)
                            {
                                ChildIDAndTitle = form.ID.ToString() + ", " + form.Title;
                            }
                        }

                        // Child forms go only to ChildFormPicker, and all other forms go to
                        // FormPicker.
                        if (!form.IsChild)
                        {
                            FormPicker.Items.Add(IDAndTitle);
                        }
                        else
                        {
                            ChildFormPicker.Items.Add(ChildIDAndTitle);
                        }

                        // A form linked from elsewhere is selected and FormPicker is locked, the
                        // page is set to return to the schedule, and LinkedFormID is cleared so
                        // the link applies once.
                        if (Helpers.Settings.LinkedFormID == form.ID)
                        {
                            formID = form.ID.ToString();
                            FormPicker.SelectedIndex = FormPicker.Items.IndexOf(IDAndTitle);
                            FormPicker.IsEnabled = false;
                            EnableFormPicker = false;

                            // At this point only child forms earlier in the list have been seen,
                            // which is why the same check is repeated after the loop.
                            if (ChildIDAndTitle.Count() > 0)
                            {
                                ChildFormPicker.IsVisible = true;
                            }

                            NavigateBackToSchedule = true;
                            Helpers.Settings.LinkedFormID = 0;

                            // Setting SelectedIndex raises FormPicker_IndexChanged, but that
                            // handler loads nothing while HistoricalIncidentID is set, so
                            // questions for a historical occurrence are loaded here unless a child
                            // form is pending.
                            if (HistoricalIncidentID != 0 && Helpers.Settings.ChildOccurrenceFormID <= 0)
                            {
                                await GetFormQuestions(formID);
                            }
                        }

                        // A pending child form is selected in ChildFormPicker and its questions
                        // are loaded directly, then the setting is cleared.
                        if (Helpers.Settings.ChildOccurrenceFormID == form.ID)
                        {
                            formID = form.ID.ToString();
                            ChildFormPicker.SelectedIndex = ChildFormPicker.Items.IndexOf(ChildIDAndTitle);

                            if (ChildIDAndTitle.Count() > 0)
                            {
                                ChildFormPicker.IsVisible = true;
                            }

                            await GetFormQuestions(Convert.ToString(Helpers.Settings.ChildOccurrenceFormID));
                            Helpers.Settings.ChildOccurrenceFormID = 0;
                        }

                        indexcount += 1;
                    }

                    // After the loop every child form has been seen, so a locked FormPicker with
                    // at least one child form shows the child picker.
                    if (!FormPicker.IsEnabled && ChildIDAndTitle.Count() > 0) ChildFormPicker.IsVisible = true;

                    // When the setting holds -2 and a child form exists, the child picker is shown
                    // and given focus.
                    if (Helpers.Settings.ChildOccurrenceFormID == -2 && ChildIDAndTitle.Count() > 0)
                    {
                        ChildFormPicker.IsVisible = true;
                        ChildFormPicker.Focus();
                    }

                    // Cleared whatever its value, so every child-form request is used at most
                    // once.
                    Helpers.Settings.ChildOccurrenceFormID = 0;
                    Load.Hide();
                }
                else
                {
                    FormPicker.IsEnabled = true;
                    Load.Hide();
                    await DisplayAlert("Alert", "There was an error gathering occurrence forms, no forms were found. Please try again later.", "Ok");
                    FormPicker.IsEnabled = true;
                }               
            }
            catch (Exception e)
            {
                Load.Hide();
                string auditMessage = "There was a critical error gathering incident forms (Occurrence Forms): " + e.Message;
                new Audit().AuditLog(auditMessage);
            }
        }

        /// <summary>
        /// Fills FormQuestions for FormID from one of three sources, checked in order: an existing
        /// occurrence in settings, then cached questions, then a GET for the form.
        /// </summary>
        async Task GetFormQuestions(string FormID)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("GetFormQuestions, OccurrencesForms");
            }
            catch { }

            IProgressDialog Loading = UserDialogs.Instance.Loading("Loading Questions", null, null, true);

            try
            {
                FormQuestions.Clear();

                // An existing occurrence stored in settings is used first and then cleared, and
                // the page is set to return to the schedule.
                if (Helpers.Settings.ExistingOccurrence != "")
                {
                    ExistingOccurrenceArray = JArray.Parse(Helpers.Settings.ExistingOccurrence);
                    Helpers.Settings.ExistingOccurrence = string.Empty;
                    NavigateBackToSchedule = true;
                }
                else if (!FormPicker.IsEnabled && ChildFormPicker.SelectedIndex != -1)
                {
                    if (Helpers.Settings.OccurrenceQuestionsPreLoad == string.Empty)
                    {
                        var response = await LetsGetData.GetDataAuth("https://www.dorreria.example/dorreria/Occurrence/IncidentQuestions/" + Helpers.Settings.CoDB + "/" + FormID);
                        var content = response.Content.ReadAsStringAsync();
                        var json = content.Result;
                        ExistingOccurrenceArray = JArray.Parse(json);
                    }
                    else
                    {
                        ExistingOccurrenceArray = JArray.Parse(Helpers.Settings.OccurrenceQuestionsPreLoad);
                    }

                    NavigateBackToSchedule = true;
                }
                else
                {
                    // On the normal path the page stays on occurrences after saving rather than
                    // returning to the schedule.
                    if (EnableFormPicker)
                    {
                        FormPicker.IsEnabled = true;
                        EnableFormPicker = true;
                    }

                    if (Helpers.Settings.OccurrenceQuestionsPreLoad == string.Empty)
                    {
                        var response = await LetsGetData.GetDataAuth("https://www.dorreria.example/dorreria/Occurrence/IncidentQuestions/" + Helpers.Settings.CoDB + "/" + FormID);
                        var content = response.Content.ReadAsStringAsync();
                        var json = content.Result;
                        ExistingOccurrenceArray = JArray.Parse(json);
                    }
                    else
                    {
                        ExistingOccurrenceArray = JArray.Parse(Helpers.Settings.OccurrenceQuestionsPreLoad);
                    }
                    StayOnOccurrences = true;
                    NavigateBackToSchedule = false;
                }

                // A form with no questions is handed straight to Save(true) and nothing is bound.
                if (ExistingOccurrenceArray == null || ExistingOccurrenceArray.Count == 0)
                {
                    Loading.Hide();
                    NavigateBackToSchedule = false;
                    StayOnOccurrences = true;
                    await Save(true);
                    return;
                }

                // The array can hold questions for other forms, so only those whose FormID matches
                // the requested ID are kept; a FormID that is not a number makes Convert.ToInt32
                // throw into the catch below.
                foreach (JObject j in ExistingOccurrenceArray.Children<JObject>())
                {
                    questions = j.ToObject<IncidentQuestions>();
                    if (questions.FormID == Convert.ToInt32(FormID))
                    {
                        // Icon rules: required and answered gives a filled check box, required and
                        // unanswered gives an empty box, optional and answered gives a plain
                        // check, and optional and unanswered gives none; an answer of "-" counts
                        // as unanswered.
                        if (questions.Required == 1 && questions.Answer != "-" && questions.Answer != null && questions.Answer != "")
                        {
                            questions.Icon = "md-check-box";
                        }
                        else if (questions.Required == 1)
                        {
                            questions.Icon = "md-check-box-outline-blank";
                        }
                        else
                        {
                            if (questions.Answer != "-" && questions.Answer != null && questions.Answer != "")
                            {
                                questions.Icon = "md-check";
                            }
                            else
                            {
                                questions.Icon = "";
                            }
                        }

                        // Questions that arrive with an ID of 0 take their ID from QuestionID
                        // instead.
                        if (questions.ID == 0)
                        {
                            questions.ID = Convert.ToInt32(questions.QuestionID);
                        }

                        // Any question with a parent hides the child picker.
                        if (questions.ParentID != 0)
                        {
                            ChildFormPicker.IsVisible = false;
                        }

                        // QuestionType decides how the stored answer text becomes DisplayAnswer;
                        // unanswered questions keep whatever DisplayAnswer they arrived with.
                        switch (questions.QuestionType)
                        {
                            case -2:
                                // Notes answers are also kept in NotesResponse.
                                NotesResponse = questions.Answer;
                                questions.DisplayAnswer = NotesResponse;
                                break;
                            case -1:
                                //Photo
                                if (questions.Answer != null && questions.Answer != "-" && questions.Answer != "")
                                {
                                    //IMAGE
                                    questions.Answer = questions.Answer.TrimEnd('~');
                                    // Photo answers are links joined by '~'; trimming the trailing
                                    // '~' first means "a~b~" counts as 2 photos, not 3.
                                    string[] links = questions.Answer.Split('~');
                                    int imgTotal = links.Count();

                                    if (imgTotal == 1)
                                    {
                                        questions.Description = "Occurrence Photo";
                                        questions.DisplayAnswer = "One photo saved";
                                    }
                                    else if (imgTotal > 1)
                                    {
                                        questions.Description = "Occurrence Photo's";
                                        questions.DisplayAnswer = imgTotal.ToString() + " photos saved.";
                                    }
                                }
                                break;
                            case 1:
                                //Date
                                if (questions.Answer != null && questions.Answer != "-" && questions.Answer != "")
                                {
                                    // Convert.ToDateTime parses with the current culture before
                                    // the date is shown as day-month-year.
                                    questions.DisplayAnswer = Convert.ToDateTime(questions.Answer).ToString("dd-MM-yyyy");
                                }
                                break;
                            case 2:
                                //nvarchar
                                if (questions.Answer != null && questions.Answer != "-" && questions.Answer != "")
                                {
                                    questions.DisplayAnswer = questions.Answer;
                                }
                                break;
                            case 3:
                                //Date Time
                                if (questions.Answer != null && questions.Answer != "-" && questions.Answer != "")
                                {
                                    questions.DisplayAnswer = Convert.ToDateTime(questions.Answer).ToString("dd-MM-yyyy HH:mm");
                                }
                                break;
                            case 4:
                                //Tick Box
                                if (questions.Answer != null && questions.Answer != "-" && questions.Answer != "")
                                {
                                    // Type 4 answers map "1" to "Yes" and "0" to "No"; any other
                                    // value leaves DisplayAnswer unchanged.
                                    if (questions.Answer == "1")
                                    {
                                        questions.DisplayAnswer = "Yes";
                                    }
                                    else if (questions.Answer == "0")
                                    {
                                        questions.DisplayAnswer = "No";
                                    }
                                }
                                break;
                            case 5:
                                //Yes/No
                                if (questions.Answer != null && questions.Answer != "-" && questions.Answer != "")
                                {
                                    // Type 5 answers map "1" to "Ticked" and "0" to "Unticked".
                                    if (questions.Answer == "1")
                                    {
                                        questions.DisplayAnswer = "Ticked";
                                    }
                                    else if (questions.Answer == "0")
                                    {
                                        questions.DisplayAnswer = "Unticked";
                                    }
                                }
                                break;
                            case 6:
                                //Signature
                                if (questions.Answer != null && questions.Answer != "-" && questions.Answer != "")
                                {
                                    questions.DisplayAnswer = "Signature Taken";
                                }
                                break;
                            case 7:
                                //Geo Lockation
                                if (questions.Answer != null && questions.Answer != "-" && questions.Answer != "")
                                {
                                    // The answer is "latitude,longitude", e.g. "51.5,-0.12" shows
                                    // as "Latitude: 51.5, Longitude: -0.12".
                                    string[] GeoArray = questions.Answer.Split(',');
                                    questions.DisplayAnswer = "Latitude: " + GeoArray[0] + ", Longitude: " + GeoArray[1];
                                }
                                break;
                            default:
                                //nvarchar
                                if (questions.Answer != "-" && questions.Answer != "")
                                {
                                    questions.DisplayAnswer = questions.Answer;
                                }
                                break;
                        }

                        FormQuestions.Add(questions);
                    }
                }
                // The list is shown and bound only after every matching question has been
                // processed.
                FormOptionList.IsVisible = true;
                FormOptionList.ItemsSource = FormQuestions;
                Loading.Hide();
            }
            catch (Exception e)
            {
                Loading.Hide();
                string auditMessage = "There was a critical error getting incident questions (Occurrence Forms): " + e.Message;
                new Audit().AuditLog(auditMessage);
            }
        }

        void RadioFrame_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("RadioFrame_TextChanged, OccurrenceForms");
            }
            catch { }

            try
            {
                if (e.NewTextValue != null)
                {
                    // Keeps the radio options whose text contains the typed text, ignoring case,
                    // e.g. typing "fi" keeps "Fire".
                    RadioButtonList.ItemsSource = RadioListCollec.Where(i => (e.NewTextValue.ToLower()) != null && i.IndividualAnswer.ToLower().Contains(e.NewTextValue.ToLower()));
                }
            }
            catch (Exception)
            {

            }
        }

        async void CancelClicked(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("CancelClicked, OccurrencesForms");
            }
            catch { }

            // Each overlay is checked on its own; a visible one re-enables the question list,
            // fades out over 250 ms and is then hidden.
            if (EditorBox.IsVisible)
            {
                FormOptionList.IsEnabled = true;
                await EditorBox.FadeTo(0, 250);
                EditorBox.IsVisible = false;
            }

            if (MapFrame.IsVisible)
            {
                FormOptionList.IsEnabled = true;
                await MapFrame.FadeTo(0, 250);
                MapFrame.IsVisible = false;
            }

            if (SigFrame.IsVisible)
            {
                FormOptionList.IsEnabled = true;
                await SigFrame.FadeTo(0, 250);
                SigFrame.IsVisible = false;
            }

            if (RadioFrame.IsVisible)
            {
                FormOptionList.IsEnabled = true;
                await RadioFrame.FadeTo(0, 250);
                RadioFrame.IsVisible = false;
            }

            if (YesNoFrame.IsVisible)
            {
                FormOptionList.IsEnabled = true;
                await YesNoFrame.FadeTo(0, 250);
                YesNoFrame.IsVisible = false;
            }

            if (TickBoxFrame.IsVisible)
            {
                FormOptionList.IsEnabled = true;
                await TickBoxFrame.FadeTo(0, 250);
                TickBoxFrame.IsVisible = false;
            }

            if (PhotoFrame.IsVisible)
            {
                FormOptionList.IsEnabled = true;
                await PhotoFrame.FadeTo(0, 250);
                PhotoFrame.IsVisible = false;
            }

            if (AudioFrame.IsVisible)
            {
                // The audio overlay is hidden and the audio-only setting cleared before recording
                // stops; unlike the other overlays, it does not re-enable the question list.
                try
                {
                    await AudioFrame.FadeTo(0, 250);
                    AudioFrame.IsVisible = false;
                    Helpers.Settings.AudioOccurrenceOnly = false;
                    // Any failure in fading or stopping the recorder is swallowed, so Cancel still
                    // completes.
                    await recorder.StopRecording();
                }
                catch { }
            }
        }
    }
}
