/*
 * Drives the app through a scripted Session to test how staff report occurrences and how managers
 * edit forms and questions, then checks what the backend stored. Staff() and Manager() each return
 * a logged-in session already on the right page. Saved waits for the dialog that a background save
 * ends with. Last and Answer read the newest stored occurrence and its answer to one question ID.
 * ReportAndReopen and OpenFromSchedule chain submit-then-reopen for the update and child-form
 * tests.
 */
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using Xamarin.Essentials;
using Xamarin.Forms.Headless;
using Xunit;
using ZALTALIA.Server;

namespace ZALTALIA.Tests
{
    // Staff report occurrences on forms (OccurrencesForms); managers define the forms and their questions (FormDefinitions).
    public class OccurrencesTests
    {
        static Session Staff()
        {
            var s = new Session();
            // The location is set before log in because the map answer saved in the Incident
            // Report test must start with these coordinates.
            s.Run("gps 51.5074 -0.1278");
            LogInTests.LogIn(s, LogInTests.Priya, LogInTests.PriyaPin);
            s.Dismiss();
            s.Run("menu Occurrences");
            return s;
        }

        // The app saves in the background and waits a second before it posts (Save): the user waits for its message.
        static string Saved(Session s, params string[] commands)
        {
            s.Run(commands);
            // Polls up to 40 times at 250 ms (about ten seconds), refreshing the screen until a
            // dialog shows. The screen is returned even on timeout, so a slow save surfaces as a
            // failed text assertion, not an exception.
            for (int i = 0; i < 40 && Dialogs.Current == null; i++)
            {
                Thread.Sleep(250);
                s.Run("screen");
            }
            return s.Screen;
        }

        static JsonObject Last(Session s) => s.Data.Items("Occurrences").Last();
        static string Answer(JsonObject occurrence, long question) =>
            (string)((JsonArray)occurrence["Answers"]).FirstOrDefault(a => Store.L(a["QuestionID"]) == question)?["Answer"];

        // An incident report with a text answer, a chosen option and a photo, opened again from the shift's occurrences.
        static JsonObject ReportAndReopen(Session s)
        {
            // Answering No to the prompt after Save posts straight away, whereas Yes opens the
            // notes editor, as the first test shows.
            Saved(s, "pick FormPicker 1, Incident Report", "select FormOptionList 0", "type QuestionEditor A van hit the gate", "tap EditorSaveButton",
                "select FormOptionList 1", "select RadioButtonList 1", "tap Camera", "answer Take Photo", "tap Save", "answer No");
            OpenFromSchedule(s, "select HistoricalOccurrencesListView 0");
            return Last(s);
        }

        // After the "Submitted" alert: the shift's occurrences on the schedule, then the given rows.
        static void OpenFromSchedule(Session s, params string[] rows)
        {
            // "answer Ok" closes the submitted alert that Saved waited for, before moving to the
            // schedule.
            s.Run("answer Ok", "menu Schedule");
            s.Dismiss();
            s.Run("select ShiftListView 0", "answer View Occurrences");
            s.Run(rows);
        }

        [Fact]
        public void IncidentReportIsAnsweredQuestionByQuestionAndSavedWithNotesAndPhoto()
        {
            using var s = Staff();
            // Five questions are answered in order, and their stored answers sit under IDs 11 to
            // 15. The date 2026-12-09 21:15 is shown as 09-12-2026 21:15 but stored as "2026-12-09
            // 21:15:00".
            s.Run("pick FormPicker 1, Incident Report", "select FormOptionList 0", "type QuestionEditor A van hit the gate", "tap EditorSaveButton",
                "select FormOptionList 1", "select RadioButtonList 0", "select FormOptionList 2", "date Select a Date 2026-12-09", "time Select a Time 21:15",
                "select FormOptionList 3", "tap MapSaveButton", "select FormOptionList 4", "sign PadView", "tap SigSaveButton", "tap Camera", "answer Take Photo");
            Assert.Contains("When did it happen? | md-check | 09-12-2026 21:15", s.Screen);
            Assert.Contains("Reporter's signature | md-check | Signature Taken", s.Screen);
            // Yes opens the notes editor, and saving the notes is what starts the post, so Saved
            // wraps that tap.
            s.Run("tap Save", "answer Yes", "type QuestionEditor Gate damaged");
            Saved(s, "tap EditorSaveButton");
            JsonObject o = Last(s);
            Assert.Contains("Your report has been submitted under occurrence ID: " + o["IncidentID"], s.Screen);
            Assert.Equal(new[] { "A van hit the gate", "Yes", "2026-12-09 21:15:00" }, new[] { Answer(o, 11), Answer(o, 12), Answer(o, 13) });
            Assert.StartsWith("51.5074 , -0.1278", Answer(o, 14));
            Assert.StartsWith("data:image/png;base64,", Answer(o, 15));
            // FormID 1 matches the "1, Incident Report" picker entry, and one photo comes from the
            // single Take Photo.
            Assert.Equal(("Gate damaged", 1, 1L), ((string)o["Notes"], ((JsonArray)o["Photos"]).Count, Store.L(o["FormID"])));
        }

        [Fact]
        public void PatrolCheckIsRefusedUntilItsRequiredQuestionIsAnswered()
        {
            using var s = Staff();
            // Every question from option 2 on is answered but option 0 is left blank, so Save is
            // refused and nothing is stored.
            s.Run("pick FormPicker 2, Patrol Check", "select FormOptionList 2", "tap TickBoxTickBox", "tap TickBoxSaveButton",
                "select FormOptionList 3", "date Select a Date 2026-12-09", "select FormOptionList 4", "time Select a Time 22:30",
                "select FormOptionList 5", "type QuestionEditor 3", "tap EditorSaveButton", "tap Save");
            Assert.Contains("You must complete all required questions", s.Screen);
            Assert.Empty(s.Data.Items("Occurrences"));
            // Answering option 0 with No is enough to pass, since option 1 (question 22) stays
            // unanswered and stores no answer.
            Saved(s, "answer Ok", "select FormOptionList 0", "tap No", "tap Save", "answer No");
            Assert.Contains("submitted under occurrence ID", s.Screen);
            JsonObject o = Last(s);
            // Questions 21 to 26 in order: the tick box stores "1" and the time gains seconds,
            // "22:30:00".
            Assert.Equal(new[] { "No", null, "1", "2026-12-09", "22:30:00", "3" }, Enumerable.Range(21, 6).Select(q => Answer(o, q)));
        }

        [Fact]
        public void RecordedAudioIsSavedAsAnOccurrence()
        {
            using var s = Staff();
            s.Run("pick FormPicker 2, Patrol Check", "tap Microphone");
            // Recording starts with a 05:00 countdown; Stop then No submits without notes, and
            // Notes becomes "Audio Only".
            Assert.Contains("Label Timer \"05:00\"", s.Screen);
            Saved(s, "tap Stop", "answer No");
            Assert.Contains("submitted under occurrence ID", s.Screen);
            Assert.NotNull(Last(s)["AudioFile"]);
            Assert.Equal("Audio Only", (string)Last(s)["Notes"]);
        }

        [Fact]
        public void ExistingOccurrenceOpensWithItsAnswersAndPhotoAndIsUpdated()
        {
            using var s = Staff();
            JsonObject o = ReportAndReopen(s);
            Assert.StartsWith("[OccurrencesForms]", s.Screen);
            Assert.Contains("What happened? | md-check-box | A van hit the gate", s.Screen);
            Assert.Contains("Occurrence Photo | md-check | One photo saved", s.Screen);
            // Changing question 12 through radio row 0 gives "Yes". Saving reports an update to
            // the same IncidentID, and Single confirms no second occurrence was added.
            Saved(s, "select FormOptionList 1", "select RadioButtonList 0", "tap Save", "answer No");
            Assert.Contains("You have successfully updated occurrence: " + o["IncidentID"], s.Screen);
            Assert.Single(s.Data.Items("Occurrences"));
            Assert.Equal("Yes", Answer(o, 12));
        }

        [Fact]
        public void ChildFormStartsASubOccurrenceThatOpensAgainUnderItsParent()
        {
            using var s = Staff();
            JsonObject parent = ReportAndReopen(s);
            // Picking a child form from a reopened occurrence first shows a notice, which "answer
            // Ok" closes, before the child form opens.
            s.Run("pick ChildFormPicker 3, Witness Statement");
            Assert.Contains("as a sub occurrence of occurrence", s.Screen);
            s.Run("answer Ok", "select FormOptionList 0", "type QuestionEditor Ann Lee", "tap EditorSaveButton");
            Saved(s, "tap Save", "answer No");
            JsonObject child = Last(s);
            // The child stores FormID 3, the parent's IncidentID as ParentID, and answer 31.
            Assert.Equal((3L, Store.L(parent["IncidentID"]), "Ann Lee"), (Store.L(child["FormID"]), Store.L(child["ParentID"]), Answer(child, 31)));
            // Reopening walks parent row, then child row. "answer Cancel" closes the dialog that
            // choosing the child row raises.
            OpenFromSchedule(s, "select HistoricalOccurrencesListView 0", "select ChildOccurrencesListView 0", "answer Cancel");
            Assert.Contains("Witness name | md-check-box | Ann Lee", s.Screen);
            Saved(s, "select FormOptionList 0", "type QuestionEditor Ann Leigh", "tap EditorSaveButton", "tap Save", "answer No");
            Assert.Contains("You have successfully updated occurrence: " + child["IncidentID"], s.Screen);
            // Editing the child updates it in place: two occurrences in all, and the parent's
            // answer is untouched.
            Assert.Equal(("Ann Leigh", 2, "A van hit the gate"), (Answer(child, 31), s.Data.Items("Occurrences").Count(), Answer(parent, 11)));
        }

        [Fact]
        public void OfflineOccurrenceIsBackloggedThenSyncedFromTheMenu()
        {
            using var s = Staff();
            try
            {
                // Cutting network access makes the post fail and raises the poor-connectivity
                // prompt. The finally block restores access even if an assertion fails, so later
                // tests are not left offline.
                Connectivity.SetNetworkAccess(NetworkAccess.None);
                Saved(s, "pick FormPicker 2, Patrol Check", "select FormOptionList 0", "tap Yes", "tap Save", "answer No");
                Assert.Contains("You appear to have poor connectivity", s.Screen);
                s.Run("answer Backlog");
            }
            finally { Connectivity.SetNetworkAccess(NetworkAccess.Internet); }
            // Backlog keeps the occurrence on the phone; the backend holds none until the menu's
            // sync uploads it.
            Assert.Empty(s.Data.Items("Occurrences"));
            s.Run("menu", "tap SyncButton");
            Assert.Contains("The backlog of occurrences has been uploaded.", s.Screen);
            Assert.Equal("Yes", Answer(Last(s), 21));
        }

        static Session Manager()
        {
            var s = new Session();
            LogInTests.LogIn(s, LogInTests.Dan, LogInTests.DanPin);
            s.Dismiss();
            s.Run("menu Form Definitions");
            return s;
        }

        /// <summary>
        /// Single throws if no form, or more than one form, has the title, so each call also checks
        /// that titles are unique.
        /// </summary>
        static JsonObject Form(Session s, string title) => s.Data.Items("IncidentForms").Single(f => (string)f["Title"] == title);

        [Fact]
        public void ManagerSearchesAddsEditsAndDeletesForms()
        {
            using var s = Manager();
            // The third prompt chooses the form type; Cancel there drops the whole new form.
            s.Run("tap Add", "answer Lost Property", "answer Items handed in", "answer Cancel");
            Assert.Contains("You have cancelled your form changes.", s.Screen);
            Assert.DoesNotContain(s.Data.Items("IncidentForms"), f => (string)f["Title"] == "Lost Property");
            s.Run("answer Ok", "tap Add", "answer Lost Property", "answer Items handed in", "answer Site Report");
            Assert.Contains("You have successfully updated these forms details", s.Screen);
            // Choosing "Site Report" stores the type as "2".
            Assert.Equal(("Items handed in", "2"), ((string)Form(s, "Lost Property")["Description"], (string)Form(s, "Lost Property")["Type"]));
            // Row 1 is renamed and given a new description. Row 2 is deleted, which only sets
            // Deleted to 1 and hides it from the list.
            s.Run("answer Ok", "select FormsList 1", "answer Edit Form Description/Type", "answer Patrol Log", "answer Two-hourly patrol",
                "select FormsList 2", "answer Delete Form", "tap Save", "answer Ok");
            Assert.Equal("Two-hourly patrol", (string)Form(s, "Patrol Log")["Description"]);
            Assert.Equal(1, Store.L(Form(s, "Witness Statement")["Deleted"]));
            Assert.DoesNotContain("Witness Statement", s.Screen);
            // Lower-case "patrol" finds "Patrol Log", and the filtered list numbers from [0].
            s.Run("type SearchForms patrol");
            Assert.Contains("[0] Patrol Log", s.Screen);
            Assert.DoesNotContain("Incident Report", s.Screen);
        }

        [Fact]
        public void ManagerAddsEditsAndDeletesQuestionsOfAForm()
        {
            using var s = Manager();
            s.Run("select FormsList 1", "answer Edit Form Questions", "type SearchQuestions patrol");
            Assert.Contains("[1] Patrol time", s.Screen);
            Assert.DoesNotContain("Notes", s.Screen);
            s.Run("tap QuestionCancel");
            Assert.Contains("List FormsList", s.Screen);
            // The form in row 1 gets a new 50-character text question. Question row 1 (ID 22) is
            // deleted, and row 0 (ID 21) becomes a Tick Box whose toggle clears Required.
            s.Run("select FormsList 1", "answer Edit Form Questions", "tap Add", "answer Text", "answer Keys returned?", "answer 50", "select QuestionsList 1", "answer Delete Question",
                "select QuestionsList 0", "answer Edit Question", "answer Tick Box", "answer All doors locked?", "toggle QuestionsList 0", "tap Save");
            Assert.Contains("You have successfully updated these question details", s.Screen);
            s.Run("answer Ok");
            Assert.Contains("[0] Incident Report", s.Screen);
            s.Run("refresh FormsList");
            Assert.Contains("[0] Incident Report", s.Screen);
            JsonObject added = s.Data.Items("IncidentQuestions").Single(q => (string)q["Description"] == "Keys returned?");
            // Text is stored as QuestionType 0 and Tick Box as 5, as the next check shows.
            Assert.Equal((2L, 0L, 50L), (Store.L(added["FormID"]), Store.L(added["QuestionType"]), Store.L(added["MaxLength"])));
            // old[0] and old[1] are taken as IDs 21 and 22 in store order.
            JsonObject[] old = s.Data.Items("IncidentQuestions").Where(q => Store.L(q["ID"]) == 21 || Store.L(q["ID"]) == 22).ToArray();
            Assert.Equal(("All doors locked?", 5L, 0L, 1L), ((string)old[0]["Description"], Store.L(old[0]["QuestionType"]), Store.L(old[0]["Required"]), Store.L(old[1]["Deleted"])));
        }
    }
}
