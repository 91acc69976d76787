/*
 * Lists, adds and saves form definitions and their questions against a web API, with both lists
 * held in observable collections bound to two list views. The constructor adds Save and Add
 * toolbar items, which act on questions when the question panel is visible and on forms otherwise,
 * then loads the forms. The prompt helpers write into shared fields (FormID, QuestionType,
 * QuestionTypeInt, MaxLength, Cancel), and the add methods read those fields afterwards, so each
 * helper has to finish before the new item is built. Each upload flattens every item in its
 * collection into a "¬"-joined string, posts them all in one JSON body, and on success resets
 * FormID to 0 and reloads the forms. Each method first sends a crash-reporting breadcrumb and
 * ignores any failure there, and most errors are written to Audit rather than thrown.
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
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormDefinitions : ContentPage
    {
        /// <summary>
        /// FormID goes into the query string of both definition requests and onto every new
        /// question. Several paths set it back to 0 before reloading forms. QuestionTypeInt starts
        /// at 99 and changes only when HandleQuestionType matches a label. FormID and MaxLength
        /// start at 0.
        /// </summary>
        private int FormID, MaxLength, QuestionTypeInt = 99;
        /// <summary>
        /// These hold scratch values written by the prompt helpers and read by AddForm and
        /// AddQuestion. They are not cleared between uses, so each one keeps the last value
        /// entered.
        /// </summary>
        private string FormTitle = "", FormDescription = "", QuestionType = "", QuestionDescription = "", FormType = "";

        /// <summary>
        /// GetForms binds this collection to FormsList once, then clears and refills it on each
        /// successful fetch, so the list view updates in place rather than being rebound.
        /// </summary>
        private ObservableCollection<Utils.IncidentForm> MyForms = new ObservableCollection<Utils.IncidentForm>();
        /// <summary>
        /// GetQuestions clears and refills this collection and rebinds QuestionsList to it on every
        /// successful fetch.
        /// </summary>
        private ObservableCollection<Utils.IncidentQuestions> MyQuestions = new ObservableCollection<Utils.IncidentQuestions>();

        /// <summary>
        /// These are buffers of serialized rows. UploadQuestions and UploadForms fill them and
        /// clear them as their last step, so a later upload does not resend rows from an earlier
        /// one.
        /// </summary>
        private List<string> Questions = new List<string>(), Forms = new List<string>();

        /// <summary>
        /// Any prompt helper sets this to true when the user backs out. AddQuestion resets it to
        /// false before its first prompt and checks it after each step, so one cancel stops the
        /// remaining prompts.
        /// </summary>
        private bool Cancel = false;

        public FormDefinitions()
        {
            try
            {
                // This sends a crash-reporting breadcrumb. The empty catch means a failure to
                // resolve or call the service cannot stop the page from being built.
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("FormDefinitions, FormDefinitions");
            }
            catch
            {
            }

            // This has to run before HandleFormDefinitions, because that method reads XAML-named
            // elements such as QuestionView, FormsList and the search boxes.
            InitializeComponent();

            // The call is async void and is not awaited, so the constructor returns while the
            // forms are still loading.
            HandleFormDefinitions();
        }

        /// <summary>
        /// This builds the toolbar, loads the forms, then attaches the search filters. Any
        /// exception is caught and audited, which matters because an async void method has no
        /// caller that could observe it.
        /// </summary>
        public async void HandleFormDefinitions()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("HandleFormDefinitions, FormDefinitions");
            }
            catch
            {
            }

            try
            {
                // The Save button decides what to upload by checking whether the question panel is
                // visible. GetForms hides that panel and GetQuestions shows it, so the visible
                // panel always chooses between question upload and form upload.
                ToolbarItems.Add(new ToolbarItem("Save", "save.png", async () => //Save Button
                {
                    if (QuestionView.IsVisible)
                    {
                        await UploadQuestions(); //Upload questions
                    }
                    else
                    {
                        await UploadForms(); //Upload forms
                    }
                }));

                ToolbarItems.Add(new ToolbarItem("Add", "plus.png", () => //Add Button
                {
                    if (QuestionView.IsVisible)
                    {
                        // The add-question click handler is called directly here, with a null
                        // sender and empty event args.
                        OnAddQuestionClicked(null, EventArgs.Empty);
                    }
                    else
                    {
                        AddForm();
                    }
                }));

                // The load is awaited before the search handlers are attached, so text typed
                // during the first load does not filter anything.
                await GetForms();

                SearchForms.TextChanged += (object sender, TextChangedEventArgs e) =>
                {
                    // The filter replaces ItemsSource with a case-insensitive substring match on
                    // Description. For example, typing "fire" keeps a form described "Fire Safety
                    // Check". An empty string is contained in every description, so clearing the
                    // box shows every form again. A null NewTextValue makes the predicate false
                    // for every item, which empties the list.
                    FormsList.ItemsSource = MyForms.Where(i => e.NewTextValue != null && i.Description.ToLower().Contains(e.NewTextValue.ToLower())); //'i' is used as an iterator. This is food for the search.
                };

                SearchQuestions.TextChanged += (object sender, TextChangedEventArgs e) =>
                {
                    // This matches on question Description in the same way as the forms filter
                    // above.
                    QuestionsList.ItemsSource = MyQuestions.Where(i => e.NewTextValue != null && i.Description.ToLower().Contains(e.NewTextValue.ToLower())); //'i' is used as an iterator. This is food for the search.
                };

            }
            catch (Exception exc)
            {
                string AuditEntry = "There was an error whilst setting up form defitions (Form Definitions): " + exc.Message;
                new Audit().AuditLog(AuditEntry);
            }
        }

        /// <summary>
        /// This handles pull-to-refresh. It hides the list, resets FormID to 0 so the request asks
        /// with FormID=0, reloads, and then shows the list again.
        /// </summary>
        public async void FormsListRefreshing(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("FormsListRefreshing, FormDefinitions");
            }
            catch
            {
            }

            try
            {
                FormsList.IsVisible = false;
                FormID = 0;
                await GetForms();
                FormsList.IsVisible = true;

                // GetForms already clears IsRefreshing, and this repeats it after the list has
                // been made visible again.
                FormsList.IsRefreshing = false;
            }
            catch (Exception exc)
            {
                string AuditEntry = "There was an error whilst refreshing form definitions (Form Definitions): " + exc.Message;
                new Audit().AuditLog(AuditEntry);
            }
        }

        /// <summary>
        /// This prompts for title, description and type in that order. Cancelling any prompt shows
        /// one alert and adds nothing. Completing all three appends the new form locally and
        /// uploads the whole form collection.
        /// </summary>
        public async void AddForm()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("AddForm, FormDefinitions");
            }
            catch
            {
            }

            try
            {
                PromptResult res = await UserDialogs.Instance.PromptAsync(null, "Form Title: ", "Ok", "Cancel", null, InputType.Default); //Form title <> string input
                // PromptAsync reports Ok as false when the user presses Cancel. Text that is blank
                // but accepted still passes this check.
                if (res.Ok)
                {
                    FormTitle = res.Text;

                    PromptResult res1 = await UserDialogs.Instance.PromptAsync(null, "Form Description: ", "Ok", "Cancel", null, InputType.Default); //Form description <> string input
                    if (res1.Ok)
                    {
                        FormDescription = res1.Text;

                        // ActionSheetAsync returns the label of the chosen button, or "Cancel"
                        // when the cancel button is pressed.
                        string Type = await UserDialogs.Instance.ActionSheetAsync("Form Type: ", "Cancel", null, null, "Incident Report", "Staff Report", "Site Report", "Reference Report"); //Form type <> dropdown
                        int temptype;

                        // This maps the label to the type code: Incident Report becomes 0, Staff
                        // Report 1, Site Report 2 and Reference Report 3. Any other result, such
                        // as a null from a dismissed sheet, falls to default and also becomes 3.
                        switch (Type) //Convert form type to int
                        {
                            case "Incident Report":
                                {
                                    temptype = 0;
                                    break;
                                }
                            case "Staff Report":
                                {
                                    temptype = 1;
                                    break;
                                }
                            case "Site Report":
                                {
                                    temptype = 2;
                                    break;
                                }
                            case "Reference Report":
                                {
                                    temptype = 3;
                                    break;
                                }
                            case "Cancel":
                                {
                                    await DisplayAlert("Alert", "You have cancelled your form changes.", "Ok");
                                    return;
                                }
                            default:
                                {
                                    temptype = 3;
                                    break;
                                }
                        }

                        // The new form is created with only Title, Description and Type set. All
                        // other properties keep their type defaults, and Type is stored as a
                        // string, for example "2" for a Site Report.
                        MyForms.Add(new Utils.IncidentForm { Title = FormTitle, Description = FormDescription, Type = temptype.ToString() });
                        // UploadForms sends every form in MyForms, both the existing ones and the
                        // one just added.
                        await UploadForms();
                    }
                    else
                        await DisplayAlert("Alert", "You have cancelled your form changes.", "Ok");
                }
                else
                    await DisplayAlert("Alert", "You have cancelled your form changes.", "Ok");
            }
            catch (Exception exc)
            {
                string AuditEntry = "There was an error whilst adding forms (Form Definitions): " + exc.Message;
                new Audit().AuditLog(AuditEntry);
            }
        }

        /// <summary>
        /// This fetches the form definitions for the current FormID, keeps the ones that are not
        /// deleted, and hides the question panel. Every branch hides the loading dialog and clears
        /// IsRefreshing.
        /// </summary>
        public async Task GetForms()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("GetForms, FormDefinitions");
            }
            catch
            {
            }

            // The loading dialog is created before the try block so that both the success path and
            // the catch block can hide it.
            IProgressDialog Loading = UserDialogs.Instance.Loading("Getting your forms...", null, null, true, MaskType.Gradient); //Loading indicator
            try
            {
                FormsList.IsRefreshing = true;
                HttpResponseMessage response = await LetsGetData.GetDataAuth("https://portal.example/api/Occurrence/GetFormDefinitions?CoDB=" + Settings.CoDB + "&FormID=" + FormID); //Gets Form Definitions
                if (response.IsSuccessStatusCode)
                {
                    MyForms.Clear(); //Clear all the forms so we can load new forms
                    QuestionView.IsVisible = false;
                    // Result blocks until the body has been read, because the read is not awaited.
                    var item = response.Content.ReadAsStringAsync().Result; //Read data 
                    var allitems = JsonConvert.DeserializeObject<Utils.IncidentForm[]>(item); //Get all forms from data JSON
                    foreach (var theform in allitems) //loop through forms
                    {
                        // Only forms with Deleted equal to 0 are kept. The audit line below counts
                        // allitems, so if 5 forms come back and 2 are deleted, the list shows 3
                        // while the audit says 5.
                        if (theform.Deleted == 0)
                        {
                            MyForms.Add(theform); //Add form to MyForms
                        }
                    }

                    // ItemsSource is bound only on the first load. Later loads rely on MyForms
                    // raising change events. A search filter also makes ItemsSource non-null, so
                    // this block is skipped once a search has been typed.
                    if (FormsList.ItemsSource == null)
                    {
                        FormsList.ItemsSource = MyForms; //Add form to list
                        FormsList.IsVisible = true;

                        string AuditEntry = Settings.FirstName + " " + Settings.LastName + " got " + allitems.Count().ToString() + " forms";
                        new Audit().AuditLog(AuditEntry);
                    }
                    FormsList.IsRefreshing = false;
                    Loading.Hide();
                }
                else
                {
                    // A non-success status is treated as "no forms": the dialog is hidden, the
                    // failure is audited and the user is alerted.
                    FormsList.IsRefreshing = false;
                    Loading.Hide();
                    string AuditEntry = Settings.FirstName + " " + Settings.LastName + " failed to get forms.";
                    new Audit().AuditLog(AuditEntry);
                    await DisplayAlert("Alert", "No forms found...", "Ok");
                }
            }
            catch (Exception exc)
            {
                string AuditEntry = "There was an error whilst getting forms: " + exc.Message;
                new Audit().AuditLog(AuditEntry);
                FormsList.IsRefreshing = false;
                Loading.Hide();
            }
        }

        /// <summary>
        /// This serializes every form in MyForms into Forms and posts the list together with
        /// Settings.CoDB. On success it reloads the forms from the server with FormID reset to 0.
        /// The Forms buffer is cleared on every path.
        /// </summary>
        public async Task UploadForms()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("UploadForms, FormDefinitions");
            }
            catch
            {
            }

            IProgressDialog Loading = UserDialogs.Instance.Loading("Saving your forms", null, null, true, null); //Loading message
            try
            {
                foreach (var Form in MyForms) //Loop through forms
                {
                    // Each row has the layout ID¬Description¬Title¬Deleted¬Type. For example, ID
                    // 7, description "Daily check", title "Check", Deleted 0 and Type "2" produce
                    // "7¬Daily check¬Check¬0¬2".
                    var formstr = Form.ID.ToString() + "¬" + Form.Description + "¬" + Form.Title + "¬" + Form.Deleted + "¬" + Form.Type; //Join form variables together
                    Forms.Add(formstr); //Add form string to Forms 
                }

                var Data = new Utils.Forms
                {
                    CoDB = Settings.CoDB, //Codb of the site
                    FormAnswers = Forms, //Forms to be saved
                };

                var FormsRequest = JsonConvert.SerializeObject(Data); //Convert object into JSON

                // This uses the authenticated post. UploadQuestions uses LetsGetData.PostData
                // instead.
                HttpResponseMessage response = await LetsGetData.PostDataAuth("https://portal.example/api/Occurrence/FormsAnswers", FormsRequest); //Post data
                var item = response.Content.ReadAsStringAsync().Result;

                // Success needs both a 2xx status and a body that is not exactly "[]", so an empty
                // JSON array from the server counts as a failed save.
                if (response.IsSuccessStatusCode && response.Content.ReadAsStringAsync().Result != "[]") //If successful
                {
                    string AuditEntry = Settings.FirstName + " " + Settings.LastName + " just updated some forms " + FormsRequest;
                    new Audit().AuditLog(AuditEntry);
                    Loading.Hide();
                    await DisplayAlert("Success", "You have successfully updated these forms details", "Ok");

                    // FormID is reset to 0 before the reload so that the form list is requested
                    // with FormID=0.
                    FormID = 0;
                    await GetForms();
                }
                else //If unsuccessful
                {
                    string AuditEntry = Settings.FirstName + " " + Settings.LastName + " failed to update some forms " + FormsRequest;
                    new Audit().AuditLog(AuditEntry);
                    Loading.Hide();
                    await DisplayAlert("Failure", "There was an issue whilst updating these forms and the process has failed. Please try again.", "Ok");
                }
            }
            catch (Exception exc)
            {
                string AuditEntry = "There was an erorr whilst updating forms: " + exc.Message;
                new Audit().AuditLog(AuditEntry);
                Loading.Hide();
                await DisplayAlert("Failure", "There was an issue whilst updating these forms and the process has failed. Please try again.", "Ok");
            }
            // The dialog is hidden again here to cover every branch. Clearing Forms last keeps the
            // field empty for the next upload even after a failure.
            Loading.Hide();
            Forms.Clear();
        }

        /// <summary>
        /// This asks for a form title. It stores the title in FormTitle, or sets Cancel after
        /// alerting when the user cancels.
        /// </summary>
        public async Task HandleFormTitle() //Contains a method to handle all the form titles
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("HandleFormTitle, FormDefinitions");
            }
            catch
            {
            }

            try
            {
                PromptResult res = await UserDialogs.Instance.PromptAsync(null, "Form Title: ", "Ok", "Cancel", null, InputType.Default); //Handles the form title
                if (res.Ok)
                {
                    FormTitle = res.Text; //If title, save the title
                    return;
                }
                else //If cancel
                {
                    await DisplayAlert("Alert", "You have cancelled your form changes", "Ok");
                    Cancel = true;
                }
            }
            catch (Exception exc)
            {
                string AuditEntry = "There was an error whilst handling form title (Form Definitions): " + exc.Message;
                new Audit().AuditLog(AuditEntry);
            }
        }

        /// <summary>
        /// This asks for a form description. It stores it in FormDescription, or sets Cancel and
        /// alerts when the user cancels.
        /// </summary>
        public async Task HandleFormDescription() //Contains a method to handle all the form descriptions
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("HandleFormDescription, FormDefinitions");
            }
            catch
            {
            }

            try
            {
                PromptResult res1 = await UserDialogs.Instance.PromptAsync(null, "Form Description: ", "Ok", "Cancel", null, InputType.Default); //Handles the form description
                if (res1.Ok)
                {
                    FormDescription = res1.Text; //If description, save the description
                    return;
                }
                else //If cancel
                {
                    Cancel = true;
                    await DisplayAlert("Alert", "You have cancelled your form changes.", "Ok");
                }

            }
            catch (Exception exc)
            {
                string AuditEntry = "There was an error whilst handling form description (Form Definitions): " + exc.Message;
                new Audit().AuditLog(AuditEntry);
            }
        }

        /// <summary>
        /// The raw label is stored in FormType with no conversion to a number. When the user picks
        /// "Cancel", FormType stays "Cancel" and Cancel is not set.
        /// </summary>
        public async Task HandleFormType() //Contains a method to handle all the form types
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("HandleFormType, FormDefinitions");
            }
            catch
            {
            }

            try
            {
                string Type = await UserDialogs.Instance.ActionSheetAsync("Form Type: ", "Cancel", null, null, "Incident Report", "Staff Report", "Site Report", "Reference Report"); //Handles the form type
                FormType = Type; //Saves the form type
                if (FormType == "Cancel") //If cancel
                {
                    await DisplayAlert("Alert", "You have cancelled your form changes.", "Ok");
                    return;
                }
            }
            catch (Exception exc)
            {
                string AuditEntry = "There was an error whilst handling form types (Form Definitions): " + exc.Message;
                new Audit().AuditLog(AuditEntry);
            }
        }

        /// <summary>
        /// This loads the questions for the current FormID into MyQuestions and shows the question
        /// panel. It sets Opacity back to 1 because QuestionCancel_Clicked fades the panel to 0.
        /// </summary>
        public async Task GetQuestions()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("GetQuestions, FormDefinitions");
            }
            catch
            {
            }

            IProgressDialog Loading = UserDialogs.Instance.Loading("Getting your questions...", null, null, true, MaskType.Gradient); //Loading indicator
            try
            {
                QuestionsList.IsRefreshing = true;
                // FormID must already hold the form whose questions are wanted, because it is sent
                // as the FormID query parameter.
                HttpResponseMessage response = await LetsGetData.GetDataAuth("https://portal.example/api/Occurrence/GetQuestionDefinitions?CoDB=" + Settings.CoDB + "&FormID=" + FormID); //Gets Question Definitions
                if (response.IsSuccessStatusCode)
                {
                    MyQuestions.Clear(); //Clear all the questions so we can load new questions
                    var item = response.Content.ReadAsStringAsync().Result; //Read data 
                    var allitems = JsonConvert.DeserializeObject<Utils.IncidentQuestions[]>(item); //Get all questions from data JSON
                    // Only questions with Deleted equal to 0 are listed, but the audit count uses
                    // allitems, which includes deleted rows.
                    foreach (var theform in allitems) //loop through questions
                    {
                        if (theform.Deleted == 0)
                        {
                            MyQuestions.Add(theform); //Add question to MyQuestions
                        }
                    }
                    // Unlike GetForms, this rebinds ItemsSource on every load, so a previous
                    // search filter on the questions is replaced.
                    QuestionsList.ItemsSource = MyQuestions;
                    QuestionsList.IsVisible = true;
                    QuestionView.Opacity = 1;
                    QuestionView.IsVisible = true;
                    QuestionsList.IsRefreshing = false;
                    Loading.Hide();

                    string AuditEntry = Settings.FirstName + " " + Settings.LastName + " got " + allitems.Count().ToString() + " questions";
                    new Audit().AuditLog(AuditEntry);
                }
                else
                {
                    // When FormID is 20 or 10, a failed fetch only stops the spinner. It writes no
                    // audit entry and shows no alert.
                    if (FormID != 20 && FormID != 10)
                    {
                        QuestionsList.IsRefreshing = false;
                        Loading.Hide();
                        string AuditEntry = Settings.FirstName + " " + Settings.LastName + " failed to get questions.";
                        new Audit().AuditLog(AuditEntry);
                        await DisplayAlert("Alert", "No questions found...", "Ok");
                    }
                    else
                    {
                        QuestionsList.IsRefreshing = false;
                        Loading.Hide();
                    }
                }
            }
            catch (Exception exc)
            {
                string AuditEntry = "There was an error whilst getting questions (Form Definitions): " + exc.Message;
                new Audit().AuditLog(AuditEntry);
                QuestionsList.IsRefreshing = false;
                Loading.Hide();
            }
        }

        /// <summary>
        /// The panel fades to 0 before it is hidden. The toolbar then targets forms again, because
        /// Save and Add check QuestionView.IsVisible.
        /// </summary>
        async void QuestionCancel_Clicked(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("QuestionCancel_Clicked, FormDefinitions");
            }
            catch
            {
            }

            await QuestionView.FadeTo(0, 250);
            QuestionView.IsVisible = false;
        }

        /// <summary>
        /// This prompts for the question type, then the description, then the max length (for Text
        /// questions only). It checks Cancel after each step. A completed question is appended to
        /// MyQuestions with the current FormID, and the whole collection is uploaded.
        /// </summary>
        public async void AddQuestion()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("AddQuestion, FormDefinitions");
            }
            catch
            {
            }

            try
            {
                // Cancel is cleared here so that a cancel left over from an earlier prompt does
                // not stop this run.
                Cancel = false;
                await HandleQuestionType();
                if (Cancel == false)
                {
                    // The prompt is seeded with whatever is currently typed in the
                    // QuestionDescriptionText entry.
                    QuestionDescription = ((Xamarin.Forms.Entry)FindByName("QuestionDescriptionText")).Text;
                    await HandleQuestionDescription(QuestionDescription);
                    if (Cancel == false)
                    {
                        // Convert.ToInt32 returns 0 for a null string. Non-numeric text throws a
                        // FormatException, which the catch below audits, and nothing is added.
                        MaxLength = Convert.ToInt32(((Xamarin.Forms.Entry)FindByName("QuestionMaxLengthText")).Text);
                        // Only Text questions are asked for a maximum length. Every other type
                        // takes the number from the entry field as it stands.
                        if (QuestionType == "Text")
                        {
                            await HandleQuestionMaxLength(MaxLength);
                            if (Cancel == false)
                            {
                                ((Xamarin.Forms.Entry)FindByName("QuestionMaxLengthText")).Text = MaxLength.ToString();
                                // HandleQuestionMaxLength writes the accepted value into the
                                // MaxLength field. That value is copied back into the entry and
                                // stored on the question.
                                MyQuestions.Add(new Utils.IncidentQuestions { QuestionType = QuestionTypeInt, Description = QuestionDescription, MaxLength = MaxLength, FormID = FormID });
                                await UploadQuestions();
                            }
                        }
                        else if (Cancel == false)
                        {
                            // For non-Text types the entry is read again. An empty entry gives 0.
                            MaxLength = Convert.ToInt32(((Xamarin.Forms.Entry)FindByName("QuestionMaxLengthText")).Text);
                            MyQuestions.Add(new Utils.IncidentQuestions { QuestionType = QuestionTypeInt, Description = QuestionDescription, MaxLength = MaxLength, FormID = FormID });
                            await UploadQuestions();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                string AuditEntry = "There was an error whilst adding questions (Form Definitions): " + exc.Message;
                new Audit().AuditLog(AuditEntry);
            }
        }

        /// <summary>
        /// This serializes every question in MyQuestions and posts the rows with Settings.CoDB. On
        /// success it resets FormID and reloads the forms, which also hides the question panel. The
        /// Questions buffer is cleared on every path.
        /// </summary>
        public async Task UploadQuestions()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("UploadQuestions, FormDefinitions");
            }
            catch
            {
            }

            IProgressDialog Loading = UserDialogs.Instance.Loading("Saving your questions", null, null, true, null); //Loading message
            try
            {
                foreach (var Question in MyQuestions)
                {
                    // Each row has the layout
                    // ID¬QuestionType¬Description¬MaxLength¬Required¬FormID¬Deleted. For example,
                    // a new Text question "Name" with max length 50 on form 4 begins
                    // "0¬0¬Name¬50¬" if ID is an int, and then continues with Required, FormID and
                    // Deleted.
                    var questionstr = Question.ID.ToString() + "¬" + Question.QuestionType.ToString() + "¬" + Question.Description + "¬" + Question.MaxLength.ToString() + "¬" + Question.Required.ToString() + "¬" + Question.FormID.ToString() + "¬" + Question.Deleted.ToString();
                    Questions.Add(questionstr);
                }

                var Data = new Utils.Questions()
                {
                    QuestionAnswers = Questions,
                    CoDB = Settings.CoDB
                };

                var QuestionsRequest = JsonConvert.SerializeObject(Data);

                HttpResponseMessage response = await LetsGetData.PostData("https://portal.example/api/Occurrence/QuestionAnswers", QuestionsRequest);
                var item = response.Content.ReadAsStringAsync().Result;

                // As with forms, a 2xx status with a body of exactly "[]" is treated as a failure.
                if (response.IsSuccessStatusCode && response.Content.ReadAsStringAsync().Result != "[]")
                {
                    string AuditEntry = Settings.FirstName + " " + Settings.LastName + " just updated some questions " + QuestionsRequest;
                    new Audit().AuditLog(AuditEntry);
                    Loading.Hide();
                    await DisplayAlert("Success", "You have successfully updated these question details", "Ok");
                    // After a successful save the page goes back to the form list: FormID returns
                    // to 0, and GetForms hides QuestionView.
                    FormID = 0;
                    await GetForms();
                }
                else
                {
                    string AuditEntry = Settings.FirstName + " " + Settings.LastName + " failed to update some questions " + QuestionsRequest;
                    new Audit().AuditLog(AuditEntry);
                    Loading.Hide();
                    await DisplayAlert("Failure", "There was an issue whilst updating these questions and the process has failed. Please try again.", "Ok");
                }
            }
            catch (Exception exc)
            {
                string AuditEntry = "There was an error whilst updating questions: " + exc.Message;
                new Audit().AuditLog(AuditEntry);
                Loading.Hide();
                await DisplayAlert("Failure", "There was an issue whilst updating these questions and the process has failed. Please try again.", "Ok");
            }
            Loading.Hide();
            // Clearing Questions after every path keeps the next upload from resending these rows.
            Questions.Clear();
        }

        /// <summary>
        /// This maps the chosen label to a code: Text 0, Date 1, Time 2, Date and Time 3, Yes/No 4,
        /// Tick Box 5, Signature 6, Map 7 and Numeric 8. "Cancel" sets Cancel. A null result
        /// matches no case, which leaves both QuestionTypeInt and Cancel unchanged.
        /// </summary>
        public async Task HandleQuestionType() //Contains a method to handle all the question types
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("HandleQuestionType, FormDefinitions");
            }
            catch
            {
            }

            try
            {
                string Type = await UserDialogs.Instance.ActionSheetAsync("Question Type: ", "Cancel", null, null, "Text", "Date", "Time", "Date and Time", "Yes/No", "Tick Box", "Signature", "Map", "Numeric"); //Question type <> dropdown

                QuestionType = Type; //Save question type

                switch (QuestionType)
                {
                    case "Text":
                        {
                            QuestionTypeInt = 0;
                            break;
                        }
                    case "Date":
                        {
                            QuestionTypeInt = 1;
                            break;
                        }
                    case "Time":
                        {
                            QuestionTypeInt = 2;
                            break;
                        }
                    case "Date and Time":
                        {
                            QuestionTypeInt = 3;
                            break;
                        }
                    case "Yes/No":
                        {
                            QuestionTypeInt = 4;
                            break;
                        }
                    case "Tick Box":
                        {
                            QuestionTypeInt = 5;
                            break;
                        }
                    case "Signature":
                        {
                            QuestionTypeInt = 6;
                            break;
                        }
                    case "Map":
                        {
                            QuestionTypeInt = 7;
                            break;
                        }
                    case "Numeric":
                        {
                            QuestionTypeInt = 8;
                            break;
                        }
                    case "Cancel":
                        {
                            Cancel = true;
                            await DisplayAlert("Alert", "You have cancelled your question changes.", "Ok");
                            break;
                        }
                }
            }
            catch (Exception exc)
            {
                string AuditEntry = "There was an error whilst handling question type (Form Definitions): " + exc.Message;
                new Audit().AuditLog(AuditEntry);
            }
        }

        /// <summary>
        /// Description is used as the prompt's initial text. Accepting blank text alerts the user
        /// and prompts again with the same initial text, recursing until non-blank text is accepted
        /// or the prompt is cancelled.
        /// </summary>
        public async Task HandleQuestionDescription(string Description) //Contains a method to handle all the question descriptions
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("HandleQuestionsDescription, FormDefinitions");
            }
            catch
            {
            }

            try
            {
                PromptResult res1 = await UserDialogs.Instance.PromptAsync(null, "Question Description: ", "Ok", "Cancel", Description, InputType.Default);
                if (res1.Ok == true && res1.Text != "")
                {
                    QuestionDescription = res1.Text;
                    return;
                }
                else if (res1.Text == "" && res1.Ok == true)
                {
                    await DisplayAlert("Alert", "You must input a Description!", "Ok");
                    await HandleQuestionDescription(Description);
                    return;
                }
                else //If cancel
                {
                    Cancel = true;
                    await DisplayAlert("Alert", "You have cancelled your question changes.", "Ok");
                }
            }
            catch (Exception exc)
            {
                string AuditEntry = "There was an error whilst handling question description (Form Definitions): " + exc.Message;
                new Audit().AuditLog(AuditEntry);
            }
        }

        /// <summary>
        /// The MaxLength parameter hides the field of the same name, so this.MaxLength is the value
        /// AddQuestion reads back. Blank text re-prompts with the original number. Non-numeric text
        /// throws, and the exception is audited here, so Cancel stays false.
        /// </summary>
        public async Task HandleQuestionMaxLength(int MaxLength) //Contains a method to handle all the maximum lengths
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("HandleQuestionMaxLength, FormDefinitions");
            }
            catch
            {
            }

            try
            {
                if (QuestionType == "Text")
                {
                    PromptResult res = await UserDialogs.Instance.PromptAsync(null, "Max Length: ", "Ok", "Cancel", Convert.ToString(MaxLength), InputType.Number);
                    if (res.Ok == true && res.Text != "")
                    {
                        this.MaxLength = Convert.ToInt32(res.Text);
                        return;
                    }
                    else if (res.Text == "")
                    {
                        await DisplayAlert("Alert", "You must input a Maximum Length!", "Ok");
                        await HandleQuestionMaxLength(MaxLength);
                        return;
                    }
                    else //If cancel
                    {
                        Cancel = true;
                        await DisplayAlert("Alert", "You have cancelled your question changes.", "Ok");
                    }
                }
            }
            catch (Exception exc)
            {
                string AuditEntry = "There was an error whilst handling question max length (Form Definitions): " + exc.Message;
                new Audit().AuditLog(AuditEntry);
            }
        }

        /// <summary>
        /// The list is hidden while the questions reload for the current FormID and shown again
        /// afterwards.
        /// </summary>
        public async void QuestionsListRefreshing(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("QuestionsListRefreshing, FormDefinitions");
            }
            catch
            {
            }

            try
            {
                QuestionsList.IsVisible = false;
                await GetQuestions();
                QuestionsList.IsVisible = true;
                QuestionsList.IsRefreshing = false;
            }
            catch (Exception exc)
            {
                string AuditEntry = "There was an error whilst refreshing question list (Form Definitions): " + exc.Message;
                new Audit().AuditLog(AuditEntry);
            }
        }

        /// <summary>
        /// Returning true tells the framework that the back press was handled, so the page stays
        /// open.
        /// </summary>
        protected override bool OnBackButtonPressed() //Contains code for when the back button is pressed
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnBackButtonPressed, FormDefinitions");
            }
            catch
            {
            }

            return true; //Back button disabled
        }
    }
}
