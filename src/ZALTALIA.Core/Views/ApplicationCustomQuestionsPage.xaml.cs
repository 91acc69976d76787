/*
 * Shows custom application questions grouped by page, lets users with edit rights answer them, and
 * shares the answers with the rest of the app. The constructor starts LoadCustomQuestions. That
 * method waits for the question JSON in settings, sets each question's visibility, enabled state
 * and answer format by field type, stores the flat list under the "CustomQuestions" application
 * property, and binds a grouped copy to the list view. The selection and checkbox handlers change
 * those same question objects and then rebuild the grouping so the list redraws. The hardware back
 * button is consumed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Utils;
using Newtonsoft.Json.Linq;
using Plugin.Iconize;
using ZALTALIA.Core.Controls;
using Acr.UserDialogs;

#pragma warning disable CS0618 // Type or member is obsolete
#pragma warning disable RECS0045
#pragma warning disable RECS0029

namespace ZALTALIA.Core
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ApplicationCustomQuestionsPage : ContentPage
	{
		/// <summary>
		/// Flat list of parsed questions. The same instance is stored in
		/// Application.Current.Properties["CustomQuestions"], so answers edited here can be read
		/// through that key.
		/// </summary>
		ObservableCollection<Utils.ApplicationQuestions> QuestionAnswerCollection = new ObservableCollection<ApplicationQuestions>();
		/// <summary>
		/// Grouped view of QuestionAnswerCollection, replaced with a fresh grouping after every
		/// change.
		/// </summary>
		ObservableCollection<Grouping<string, ApplicationQuestions>> GroupedQuestions = new ObservableCollection<Grouping<string, ApplicationQuestions>>();

		private int SelectedQuestionID;
		private bool _dateTextUpdated;

		public ApplicationCustomQuestionsPage()
		{
      // Crashlytics breadcrumb; any failure is swallowed so tracking cannot stop the page from
      // being built.
      try
      {
        DependencyService.Get<ICrashlytics>().UpdateCrashlytics("ApplicationCustomQuestionsPage, ApplicationCustomQuestionsPage");
      }
      catch { }

      // Setup errors go to the audit log instead of propagating, so the page is still created.
      try
			{
				InitializeComponent();
				Title = Helpers.Settings.CompanyName;
        // Not awaited because it is async void; the list is bound later, once the question data is
        // available.
        LoadCustomQuestions();
      }
      catch(Exception ex)
			{
				string Message = "There was an error whilst setting up (Application Custom Questions Page): " + ex.Message;
				new Audit().AuditLog(Message);
			}
		}

		public async void LoadCustomQuestions()
		{
      try
      {
        DependencyService.Get<ICrashlytics>().UpdateCrashlytics("LoadCustomQuestions, ApplicationCustomQuestionsPage");
      }
      catch { }

      try
      {
        // Polls every 200 ms for as long as the stored question JSON is an empty string.
        while (Helpers.Settings.ApplicationQuestions == "")
        {
          await Task.Delay(200);
        }

        // The navigation bar is hidden whenever either a staff ID or an inspect staff ID is set.
        if (Helpers.Settings.StaffID != 0 || Helpers.Settings.InspectStaffID != 0)
        {
          NavigationPage.SetHasNavigationBar(this, false);
        }

        string QuestionsData = Helpers.Settings.ApplicationQuestions;
        // When inspecting another staff member, that member's questions are fetched from the
        // remote endpoint, keyed by company database and inspect staff ID, and replace the stored
        // JSON.
        if (Helpers.Settings.InspectStaffID != 0)
          QuestionsData = await (await LetsGetData.GetData("https://www.workforce.example/api/Application/GetApplicationQuestionsApp/" + Helpers.Settings.CoDB + "/" + Helpers.Settings.InspectStaffID)).Content.ReadAsStringAsync();

        foreach (JObject QuestionsObject in JArray.Parse(QuestionsData).Children<JObject>())
        {
          ApplicationQuestions Questions = QuestionsObject.ToObject<ApplicationQuestions>();

          // Field types: 1 text, 2 checkbox, 3 date, 4 yes/no. Any other value is still added, but
          // with no input flags set by this switch.
          switch (Questions.TypeOfField)
          {
            case 1:
              {
                Questions.TextInputVisible = true;

                if (Helpers.Settings.CanEditApplication)
                {
                  Questions.TextInputEnabled = true;
                }
                else
                {
                  Questions.TextInputEnabled = false;
                }

                // Required questions get "*" appended to their description, so "Email" becomes
                // "Email*".
                if (Questions.Required)
                {
                  Questions.Description = Questions.Description + "*";
                }
              }
              break;

            case 2:
              {
                Questions.TextInputVisible = false;
                Questions.CheckBoxInputVisible = true;

                if (Helpers.Settings.CanEditApplication)
                {
                  Questions.CheckBoxInputEnabled = true;
                }
                else
                {
                  Questions.CheckBoxInputEnabled = false;
                }

                if (Questions.Required)
                {
                  Questions.Description = Questions.Description + "*";
                }

                // Checkbox answers are the strings "true" and "false"; null or any other value is
                // normalised to "false" so the toggle handler's comparison behaves predictably.
                if (Questions.Answer != null && Questions.Answer == "true")
                {
                  Questions.CheckBoxSource = "md-check-box";
                }
                else
                {
                  Questions.CheckBoxSource = "md-check-box-outline-blank";
                  Questions.Answer = "false";
                }
              }
              break;

            case 3:
              {
                Questions.LabelVisible = true;
                
                if (Helpers.Settings.CanEditApplication)
                {
                  Questions.LabelEnabled = true;
                }
                else
                {
                  Questions.LabelEnabled = false;
                }

                if (Questions.Required)
                {
                  Questions.Description = Questions.Description + "*";
                }

                // A non-empty answer that parses as a date under the current culture is rewritten
                // as dd/MM/yyyy, the same format the date picker saves.
                if (Questions.Answer != "" && Questions.Answer != null && DateTime.TryParse(Questions.Answer, out DateTime DOB))
                {
                  Questions.Answer = DOB.ToString("dd/MM/yyyy");
                }
              }
              break;

            case 4:
              {
                Questions.LabelVisible = true;
                
                if (Helpers.Settings.CanEditApplication)
                {
                  Questions.LabelEnabled = true;
                }
                else
                {
                  Questions.LabelEnabled = false;
                }

                if (Questions.Required)
                {
                  Questions.Description = Questions.Description + "*";
                }

                // Maps the answer to a picker index: "Yes" gives 1, "No" gives 0, and a numeric
                // string such as "1" is used directly. Anything else leaves the index as it was.
                if (Questions.Answer != null && Questions.Answer == "Yes")
                {
                  Questions.YesNoPickerIndex = 1;
                }
                else if(Questions.Answer != null && Questions.Answer == "No")
                {
                  Questions.YesNoPickerIndex = 0;
                }
                else if(Questions.Answer != null && int.TryParse(Questions.Answer, out int YesNoIndex))
                {
                  Questions.YesNoPickerIndex = YesNoIndex;
                }
              }
              break;
          }

          QuestionAnswerCollection.Add(Questions);
        }

        // Either branch leaves the key pointing at QuestionAnswerCollection; the empty collection
        // added first is overwritten right away.
        if (!Application.Current.Properties.ContainsKey("CustomQuestions"))
        {
          Application.Current.Properties.Add("CustomQuestions", new ObservableCollection<ApplicationQuestions>());
          Application.Current.Properties["CustomQuestions"] = QuestionAnswerCollection;
        }
        else
        {
          Application.Current.Properties["CustomQuestions"] = QuestionAnswerCollection;
        }

        // Groups questions by PageDescription; LINQ grouping keeps groups, and the questions
        // within them, in order of first appearance.
        var SortedQuestions = (from Questions in QuestionAnswerCollection
                               group Questions by Questions.PageDescription into GroupedQuestions
                               select new Grouping<string, ApplicationQuestions>(GroupedQuestions.Key, GroupedQuestions));
        this.GroupedQuestions = new ObservableCollection<Grouping<string, ApplicationQuestions>>(SortedQuestions);

        CustomQuestionsList.IsVisible = true;
        CustomQuestionsList.ItemsSource = GroupedQuestions;
      }
      catch (Exception ex)
      {
        string Message = "There was an error whilst load custom questions (Application Custom Questions Page): " + ex.Message;
        new Audit().AuditLog(Message);
      }
		}

		private async void CustomQuestionsList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
      try
      {
        DependencyService.Get<ICrashlytics>().UpdateCrashlytics("CustomQuestionsList_ItemSelected, ApplicationCustomQuestionsPage");
      }
      catch { }

      // Clearing the selection at the end of this handler raises it again with a null item; this
      // return ends that second call.
      if (e.SelectedItem == null) return;

			ApplicationQuestions Question = ((ListView)sender).SelectedItem as ApplicationQuestions;

			// Users without edit rights skip every prompt and only have the selection cleared.
			if (Helpers.Settings.CanEditApplication)
			{
				try
				{
          switch (Question.TypeOfField)
          {
            case 3:
              // DatePickerAlt is made visible at zero opacity and faded in over 250 ms before the
              // date dialog opens.
              DatePickerAlt.Opacity = 0;
              DatePickerAlt.IsVisible = true;

              await DatePickerAlt.FadeTo(1, 250);
              SelectedQuestionID = Question.ID;

              var DateConfig = new Controls.DatePickerConfig()
              {
                HeaderText = "Select Date"
              };

              Controls.DatePicker DateResult = new Controls.DatePicker(DateConfig);

              await DateResult.ShowAsync();

              // On cancel the method returns at once, leaving the answer unchanged and also
              // skipping the deselection at the end of the handler.
              if (!DateResult.Ok)
              {
                return;
              }

              // The chosen date is shown in DatePickerAlt and saved as the answer in dd/MM/yyyy.
              DatePickerAlt.Text = DateResult.SelectedDate.ToString("dd/MM/yyyy");
              Question.Answer = DatePickerAlt.Text;
              break;

            case 4:
              var List = new List<string>
              {
                "Yes",
                "No"
              };

              // Cancel is passed as the cancel button, so a cancelled sheet returns "Cancel" and
              // the answer stays unchanged.
              var Result = await DisplayActionSheet(Question.Description, "Cancel", null, List.ToArray());

              if (Result != "Cancel")
              {
                // The answer is saved as the text "Yes" or "No", which LoadCustomQuestions maps
                // back to a picker index.
                Question.Answer = Result;
              }
              break;
          }
          
					// The answer was changed on a shared object, so the grouping is rebuilt and
					// ItemsSource reassigned to make the list show the new value.
					var SortedQuestions = (from Questions in QuestionAnswerCollection
																 group Questions by Questions.PageDescription into GroupedQuestions
																 select new Grouping<string, ApplicationQuestions>(GroupedQuestions.Key, GroupedQuestions));
					this.GroupedQuestions = new ObservableCollection<Grouping<string, ApplicationQuestions>>(SortedQuestions);

					CustomQuestionsList.IsVisible = true;
					CustomQuestionsList.ItemsSource = GroupedQuestions;
				}
				catch (Exception ex)
				{
					string Message = "There was an error whilst selecting item (Application Custom Questions Page): " + ex.Message;
					new Audit().AuditLog(Message);
				}
			}
			
			((ListView)sender).SelectedItem = null;
		}

    private void CheckBoxInput_Clicked(object sender, EventArgs e)
    {
      try
      {
        DependencyService.Get<ICrashlytics>().UpdateCrashlytics("CheckBoxInput_Clicked, ApplicationCustomQuestionsPage");
      }
      catch { }

      if (Helpers.Settings.CanEditApplication)
      {
        try
        {
          // The button's CommandParameter carries the bound question row.
          var Answers = (sender as IconButton).CommandParameter as ApplicationQuestions;

          // Only an exact "false" switches the box on; every other value switches it off. Because
          // loading normalises answers to "true" or "false", each click alternates between them.
          if (Answers.Answer == "false")
          {
            Answers.CheckBoxSource = "md-check-box";
            Answers.Answer = "true";
          }
          else
          {
            Answers.CheckBoxSource = "md-check-box-outline-blank";
            Answers.Answer = "false";
          }

          // Rebuilds the grouped source so the new icon and answer appear in the list.
          var SortedQuestions = (from Questions in QuestionAnswerCollection
                                 group Questions by Questions.PageDescription into GroupedQuestions
                                 select new Grouping<string, ApplicationQuestions>(GroupedQuestions.Key, GroupedQuestions));
          this.GroupedQuestions = new ObservableCollection<Grouping<string, ApplicationQuestions>>(SortedQuestions);

          CustomQuestionsList.IsVisible = true;
          CustomQuestionsList.ItemsSource = GroupedQuestions;
        }
        catch (Exception ex)
        {
          string Message = "Toggle CheckBox (Application Custom Questions): " + ex.Message;
          new Audit().AuditLog(Message);
        }
      }
    }

    protected override bool OnBackButtonPressed()
    {
      try
      {
        DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnBackButtonPressed, ApplicationCustomQuestionsPage");
      }
      catch { }

      // Returning true consumes the hardware back press, so the page cannot be left that way.
      return true;
    }
  }
}
