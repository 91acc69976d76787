/*
 * Reads task tags and takes the staff member through completing the task each tag names.
 * StartListeningForTag puts the phone's NFC reader into one of two modes, chosen by Settings.Tag:
 * a non-empty value writes that task ID to the next tag touched (TagDiscovered), and an empty one
 * reads tags (TagRead). A read tag, or a code passed straight into ReadTag, is posted to the
 * server, and each task that comes back runs through TaskToDo, which asks for the required
 * responses and posts the completion. GetTaskToDo loads a single task by its ID into the same
 * path, and failures are written to the audit log rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.NFC;
using Xamarin.Forms;
using ZALTALIA.Core.Helpers;

namespace ZALTALIA.Core
{
    /// <summary>
    /// Reads and writes the task tags (NFC or QR) and takes the staff member through the task to do.
    /// A tag holds the ID of its task. A scan that can't be sent is kept in Settings.TagBackLog for SyncData.
    /// </summary>
    public class HandleTaskNFC
    {
        public void StartListeningForTag()
        {
            // Crash-report breadcrumb; its own empty catch means a missing or failing crash
            // service never stops the listening that follows.
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("StartListeningForTag, HandleTaskNFC");
            }
            catch
            {
            }

            try
            {
                // Without NFC hardware, or with NFC switched off, the method returns quietly and
                // sets no mode.
                if (!CrossNFC.IsSupported || !CrossNFC.Current.IsAvailable)
                {
                    return;
                }

                // Both handlers are detached first, so a repeated call (as TagDiscovered and
                // QuickWriteTag make) leaves just one handler attached; without this, a second
                // call would add another handler and each tag would be handled twice.
                CrossNFC.Current.OnMessageReceived -= TagRead;
                CrossNFC.Current.OnTagDiscovered -= TagDiscovered;

                if (Settings.Tag != "") //A task is waiting to be written to the next tag
                {
                    // In write mode no read handler is attached, so touching a tag writes to it
                    // instead of sending it, until this method runs again with Settings.Tag
                    // cleared.
                    CrossNFC.Current.OnTagDiscovered += TagDiscovered;
                    CrossNFC.Current.StartPublishing();
                    UserDialogs.Instance.Toast("Hold the tag to the phone to write task " + Settings.Tag + ".");
                }
                else
                {
                    CrossNFC.Current.OnMessageReceived += TagRead;
                    CrossNFC.Current.StartListening();
                }
            }
            catch (Exception ex)
            {
                new Audit().AuditLog("There was an error whilst listening for a tag (HandleTaskNFC): " + ex.Message);
            }
        }

        /// <summary>
        /// Example: TaskID 42 sets Settings.Tag to "42", and the restart below switches to write
        /// mode with a toast asking for a tag to write task 42 to.
        /// </summary>
        public void QuickWriteTag(long TaskID)
        {
            Settings.Tag = TaskID.ToString();
            StartListeningForTag();
        }

        static void TagRead(ITagInfo tagInfo)
        {
            // The first record's text is taken as the task ID; a tag with no records or an empty
            // message falls back to its serial number, so a tag with nothing written on it is
            // still sent by its hardware ID.
            var record = tagInfo?.Records?.FirstOrDefault();
            var text = record != null && !string.IsNullOrEmpty(record.Message) ? record.Message : tagInfo?.SerialNumber;

            if (!string.IsNullOrEmpty(text))
            {
                // A static handler has no instance, so a new one sends the scan.
                new HandleTaskNFC().ReadTag("NFCRead", text);
            }
        }

        static void TagDiscovered(ITagInfo tagInfo, bool format)
        {
            // The write and its dialogs are run on the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // Any records already on the tag are replaced by a single plain-text record
                    // holding Settings.Tag.
                    tagInfo.Records = new[] { new NFCNdefRecord { TypeFormat = NFCNdefTypeFormat.WellKnown, MimeType = "text/plain", Payload = NFCUtils.EncodeToByteArray(Settings.Tag) } };
                    CrossNFC.Current.PublishMessage(tagInfo);
                    // Publishing is stopped and the handler removed straight after one write, so
                    // only the first tag touched receives the ID.
                    CrossNFC.Current.StopPublishing();
                    CrossNFC.Current.OnTagDiscovered -= TagDiscovered;

                    await UserDialogs.Instance.AlertAsync("Task " + Settings.Tag + " has been written to the tag.", "Tag Written", "Ok");
                    // Settings.Tag must be cleared before the restart: StartListeningForTag picks
                    // its mode from it, and with the ID still set it would go back into write
                    // mode.
                    Settings.Tag = "";
                    new HandleTaskNFC().StartListeningForTag(); //Back to reading tags
                }
                catch (Exception ex)
                {
                    // On failure Settings.Tag keeps its value.
                    new Audit().AuditLog("There was an error whilst writing a tag (HandleTaskNFC): " + ex.Message);
                }
            });
        }

        /// <summary>
        /// Sends a scanned tag (NFC, or a QR code when ReadType is "NoNFCRead") and runs the task it returns.
        /// </summary>
        public void ReadTag(string ReadType, string TagID)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The scan records who, which shift, where (the last location held in Settings)
                // and when, as Unix seconds in UTC; the same record is what goes into the backlog.
                var scan = new NFCBackLog
                {
                    CoDB = Settings.CoDB,
                    StaffID = Settings.StaffID,
                    NewShiftID = Settings.CurrentShiftID,
                    Lat = Convert.ToDouble(Settings.Latitude),
                    Long = Convert.ToDouble(Settings.Longitude),
                    Alt = Settings.Altitude,
                    TagID = TagID,
                    UnixTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString()
                };

                string content;
                try
                {
                    var response = await LetsGetData.PostDataAuth("https://api.example/app/Tasking/CompleteTask", JsonConvert.SerializeObject(scan));
                    content = await response.Content.ReadAsStringAsync();

                    // A reply that isn't a success means the server rejected the tag; the scan is
                    // then dropped, not kept in the backlog.
                    if (!response.IsSuccessStatusCode)
                    {
                        await UserDialogs.Instance.AlertAsync("The tag " + TagID + " was not recognised.", "Tag", "Ok");
                        return;
                    }
                }
                catch (Exception ex) //No connection: keep the scan for SyncData
                {
                    // Any exception from the post or from reading the reply lands here. An empty
                    // setting starts a new list; otherwise the saved JSON list is read, the scan
                    // appended and the whole list written back, so earlier offline scans are kept.
                    var backLog = Settings.TagBackLog == string.Empty ? new List<NFCBackLog>() : JsonConvert.DeserializeObject<List<NFCBackLog>>(Settings.TagBackLog);
                    backLog.Add(scan);
                    Settings.TagBackLog = JsonConvert.SerializeObject(backLog);
                    await UserDialogs.Instance.AlertAsync("There is no connection. The tag has been saved and will be uploaded when you sync.", "Offline Tag", "Ok");
                    new Audit().AuditLog("A tag was saved to the backlog (HandleTaskNFC): " + ex.Message);
                    return;
                }

                try
                {
                    // The reply is a JSON array, and each task is awaited in turn, so one task's
                    // dialogs finish before the next begins. A reply that doesn't parse is only
                    // logged.
                    foreach (JObject jsonObject in JArray.Parse(content).Children<JObject>())
                    {
                        await TaskToDo(jsonObject.ToObject<NewTasking>());
                    }
                }
                catch (Exception ex)
                {
                    new Audit().AuditLog("There was an error whilst reading a tag (HandleTaskNFC): " + ex.Message);
                }
            });
        }

        /// <summary>
        /// Loads a task the server has set for this staff member and runs it.
        /// </summary>
        public async void GetTaskToDo(long TaskToDoID)
        {
            // Being async void, this can't be awaited by callers, so every error is caught here. A
            // non-success reply does nothing, and the reply is a single task object, unlike
            // ReadTag's array.
            try
            {
                var response = await LetsGetData.GetDataAuth("https://api.example/app/Tasking/GetTaskToDo/" + Settings.CoDB + "/" + TaskToDoID);
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    await TaskToDo(JsonConvert.DeserializeObject<NewTasking>(content));
                }
            }
            catch (Exception ex)
            {
                new Audit().AuditLog("There was an error whilst loading a task to do (HandleTaskNFC): " + ex.Message);
            }
        }

        /// <summary>
        /// Asks for each response the task requires and completes it.
        /// </summary>
        public async Task TaskToDo(NewTasking task)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("TaskToDo, HandleTaskNFC");
            }
            catch
            {
            }

            try
            {
                // The server's message is shown first, even when the reply has no task to
                // complete.
                if (!string.IsNullOrEmpty(task.ReturnMessage))
                {
                    await UserDialogs.Instance.AlertAsync(task.ReturnMessage, task.Description, "Ok");
                }
                // A RecID of 0 means there is no task to complete.
                if (task.RecID == 0)
                {
                    return;
                }
                // CompletedBy may arrive as the text "(null)", which counts as not completed, just
                // like a real null.
                if (task.CompletedBy != null && task.CompletedBy != "(null)")
                {
                    await UserDialogs.Instance.AlertAsync("This task has already been completed: " + task.CompletedBy + ".", task.Description, "Ok");
                    return;
                }
                if (!await UserDialogs.Instance.ConfirmAsync("Complete this task now?", task.Description, "Yes", "No"))
                {
                    return;
                }

                // The completion time is local time, formatted as "yyyy-MM-dd HH:mm:ss".
                var done = new TasksToDo { RecID = task.RecID, Description = task.Description, LinkedFormID = task.LinkedFormID, DateTimeCompleted = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") };

                // Responses are asked for in this order: text, number, amount, date, then photo.
                // Cancelling any prompt abandons the task without posting anything.
                if (task.ResponseTextRequired)
                {
                    var result = await UserDialogs.Instance.PromptAsync("Enter your response", task.Description, "Ok", "Cancel", null, InputType.Default);
                    if (!result.Ok) return;
                    done.ResponseText = result.Text;
                }
                if (task.ResponseNumericRequired)
                {
                    var result = await UserDialogs.Instance.PromptAsync("Enter the number", task.Description, "Ok", "Cancel", null, InputType.DecimalNumber);
                    if (!result.Ok) return;
                    done.ResponseNumeric = result.Text;
                }
                if (task.ResponseCurrencyRequired)
                {
                    var result = await UserDialogs.Instance.PromptAsync("Enter the amount", task.Description, "Ok", "Cancel", null, InputType.DecimalNumber);
                    if (!result.Ok) return;
                    done.ResponseCurrency = result.Text;
                }
                if (task.ResponseDateRequired)
                {
                    // The date prompt is prefilled with today's date in yyyy-MM-dd, and whatever
                    // is typed is sent as text without checking.
                    var result = await UserDialogs.Instance.PromptAsync("Enter the date", task.Description, "Ok", "Cancel", DateTime.Now.ToString("yyyy-MM-dd"), InputType.Default);
                    if (!result.Ok) return;
                    done.ResponseDate = result.Text;
                }
                if (task.ResponsePhotoRequired || task.ResponseFileRequired)
                {
                    await CrossMedia.Current.Initialize();
                    // One photo serves both responses: when both photo and file are required, the
                    // same bytes go into each as base64. A cancelled camera returns null and ends
                    // the task.
                    MediaFile file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions { PhotoSize = PhotoSize.Small, CompressionQuality = 92, Name = "task.jpg" });
                    if (file == null) return;
                    using (MemoryStream memory = new MemoryStream())
                    {
                        file.GetStream().CopyTo(memory);
                        file.Dispose();
                        if (task.ResponsePhotoRequired) done.ResponsePhoto = Convert.ToBase64String(memory.ToArray());
                        if (task.ResponseFileRequired) done.ResponseFile = Convert.ToBase64String(memory.ToArray());
                    }
                }

                var response = await LetsGetData.PostDataAuth("https://api.example/app/Tasking/CompleteTaskToDo", JsonConvert.SerializeObject(done));
                // Nothing is retried here.
                if (!response.IsSuccessStatusCode)
                {
                    await UserDialogs.Instance.AlertAsync("The task could not be completed. Please try again.", "Failure", "Ok");
                    return;
                }

                if (task.ResponseIncForm) //The task needs an occurrence: open the linked form
                {
                    // These settings carry the task to the page MainMenu opens, set the same way
                    // App.NotificationOpened sets PageNavigation before replacing MainPage. The
                    // return skips the success alert below.
                    Settings.TaskID = task.RecID;
                    Settings.TaskDescription = task.Description;
                    Settings.LinkedFormID = task.LinkedFormID;
                    Settings.PageNavigation = 5;
                    Application.Current.MainPage = new MainMenu();
                    return;
                }

                await UserDialogs.Instance.AlertAsync("The task has been completed.", "Success", "Ok");
            }
            catch (Exception ex)
            {
                // Any failure, including one from a prompt or the camera, is logged and reported
                // with the same message as a rejected post.
                new Audit().AuditLog("There was an error whilst completing a task (HandleTaskNFC): " + ex.Message);
                await UserDialogs.Instance.AlertAsync("The task could not be completed. Please try again.", "Failure", "Ok");
            }
        }
    }
}
