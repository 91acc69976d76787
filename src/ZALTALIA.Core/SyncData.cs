using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.Licensing;
using Syncfusion.XForms.Picker;
using SignaturePad.Forms;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;

namespace ZALTALIA.Core
{
    /// <summary>
    /// Uploads the offline backlogs kept as JSON strings in Settings. Each method returns true only
    /// when nothing is left to send.
    /// </summary>
    internal class SyncData
    {
        public async static Task<bool> SyncOccurrences()
        {
            //Define objects
            var OccurrenceBackLog = new ObservableCollection<Utils.IncidentUploadNew>();
            
            // An empty string means no backlog. Any other value must parse as a JSON array, and a
            // parse error is thrown before the try block.
            if (Helpers.Settings.OccurrenceBackLog != string.Empty) //If backload items exist
            {
                //Deserialise the task backlog
                var deserialisedOccurrences = JArray.Parse(Helpers.Settings.OccurrenceBackLog);
                
                foreach (JObject result3 in deserialisedOccurrences.Children<JObject>())
                {
                    var occurrence = result3.ToObject<Utils.IncidentUploadNew>();
                    OccurrenceBackLog.Add(occurrence); //Add the loaded task to backlog
                }
            }
            
            try
            {
                // Iterates a copy so uploaded items can be removed. A failed status keeps the item
                // and moves on, but an exception stops the loop.
                foreach (var LoggedOccurrence in OccurrenceBackLog.ToList()) //For each occurrence to sync
                {
                    var serialisedData = JsonConvert.SerializeObject(LoggedOccurrence); //Serialise object
                    var response = await LetsGetData.PostDataAuth(url: "https://api.example/app/Occurrence/BackLogOccurrenceReturnID/",
                                                                  data: serialisedData);
                    if (response.IsSuccessStatusCode) //If request succeeds
                    {
                        OccurrenceBackLog.Remove(LoggedOccurrence); //Remove the sync item from backlog
                    }
                }
                
                // A backlog that was empty from the start also counts as uploaded and shows the
                // success alert.
                if (OccurrenceBackLog.Count == 0) //If nothing left in the backlog
                {
                    await UserDialogs.Instance.AlertAsync(message: "The backlog of occurrences has been uploaded.",
                                                          title: "Offline Occurrences",
                                                          okText: "Ok"); //Notify user of success
                    Helpers.Settings.OccurrenceBackLog = string.Empty; //Remove the backlog items
                    return true;
                }
                else //If some items still remain
                {
                    Helpers.Settings.OccurrenceBackLog = JsonConvert.SerializeObject(OccurrenceBackLog); //Set the remaining occurrences to backlog
                    await UserDialogs.Instance.AlertAsync(message: "Not all of your occurrence backload has uploaded. Please try again.",
                                                          title: "Offline Occurrences",
                                                          okText: "Ok"); //Notify user of error
                    return false;
                }
            }
            catch (Exception e)
            {
                // Items removed before the exception are not written back, so they won't be sent
                // twice.
                Helpers.Settings.OccurrenceBackLog = JsonConvert.SerializeObject(OccurrenceBackLog); //Keep only the occurrences not yet uploaded
                var auditMessage = "There was en error whilst uploading a occurrence (Main Menu): " + e.Message + ".";
                var audit = new Audit(); //Add to audit file
                audit.AuditLog(auditMessage);
                return false;
            }
        }
        
        /// <summary>
        /// Same steps as SyncOccurrences, for the scans saved by HandleTaskNFC.ReadTag.
        /// </summary>
        public async static Task<bool> SyncTags()
        {
            //Define objects
            var TagBackLog = new ObservableCollection<Utils.NFCBackLog>();
            
            if (Helpers.Settings.TagBackLog != string.Empty) //If backload items exist
            {
                //Deserialise the task backlog
                var deserialisedTasks = JArray.Parse(Helpers.Settings.TagBackLog);
                
                foreach (JObject result3 in deserialisedTasks.Children<JObject>())
                {
                    var tag = result3.ToObject<Utils.NFCBackLog>();
                    TagBackLog.Add(tag); //Add the loaded task to backlog
                }
            }
            
            try
            {
                foreach (var LoggedTag in TagBackLog.ToList()) //For each tag to sync
                {
                    var serialisedData = JsonConvert.SerializeObject(LoggedTag); //Serialise object
                    var response = await LetsGetData.PostDataAuth(url: "https://api.example/app/Tasking/CompleteTask",
                                                                  data: serialisedData);
                    var result = response.Content.ReadAsStringAsync().Result;
                    
                    // Only a success status removes a scan. Unlike a live scan, a rejected reply
                    // keeps it for the next sync.
                    if (response.IsSuccessStatusCode) //If request succeeds
                    {
                        TagBackLog.Remove(LoggedTag); //Remove the sync item from backlog
                    }
                }
                
                if (TagBackLog.Count == 0) //If nothing left in the backlog
                {
                    await UserDialogs.Instance.AlertAsync(message: "The backlog of NFC tags has been uploaded.",
                                                          title: "Offline Tags",
                                                          okText: "Ok"); //Notify user of success
                    Helpers.Settings.TagBackLog = string.Empty; //Remove the backlog items
                    return true;
                }
                else //If some items still remain
                {
                    Helpers.Settings.TagBackLog = JsonConvert.SerializeObject(TagBackLog); //Set the remaining tags to backlog
                    await UserDialogs.Instance.AlertAsync(message: "Not all of your tag backload has uploaded. Please try again.",
                                                          title: "Offline Tags",
                                                          okText: "Ok"); //Notify user of error
                    return false;
                }
            }
            catch (Exception e)
            {
                Helpers.Settings.TagBackLog = JsonConvert.SerializeObject(TagBackLog); //Keep only the tags not yet uploaded
                var auditMessage = "There was en error whilst uploading a tag (Main Menu): " + e.Message + ".";
                var audit = new Audit(); //Add to audit file
                audit.AuditLog(auditMessage);
                return false;
            }
        }
    }
}
