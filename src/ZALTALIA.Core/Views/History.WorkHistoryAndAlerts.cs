/*
 * Loads two lists for the History page from authenticated web calls keyed on the stored company
 * database and staff ID, and binds them to the page's list views. GetWorkHistory turns each JSON
 * record into a display row, setting dates, times, labels and colours so that leave entries and
 * worked shifts read differently. GetAlerts does the same for past notifications, colouring
 * highlighted ones with the accent colour and prompting the user when any exist. Each method opens
 * a loading dialog before its request and hides it on each exit path, and reports failures with an
 * alert plus an audit log entry.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Utils;

namespace ZALTALIA.Core
{
    public partial class History : ContentPage
    {
        /// <summary>
        /// Fetches the staff member's work history and fills WorkListView; exceptions from the
        /// request and the row formatting are caught below and shown as an alert.
        /// </summary>
        private async Task GetWorkHistory()
        {
            // The crash-reporting breadcrumb sits in an empty catch so that a missing or failing
            // dependency service cannot stop the history from loading.
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("GetWorkHistory, History");
            }
            catch
            {

            }


            // A pending verification flag triggers one login check before the data call, then is
            // cleared so later loads skip it.
            if (Helpers.Settings.VerifyUser == true)
            {
                await VerifyIndividual.VerifyLogIn();
                Helpers.Settings.VerifyUser = false;
            }
            // The loading dialog is opened before the try so that the catch block can hide it as
            // well.
            var parentProgress = UserDialogs.Instance.Loading("Loading your work history");
            var theWorkHistory = new ObservableCollection<ListItems>();
            try
            {

                // An unknown network state is treated as connected, so the call is still tried
                // when the platform cannot tell; only a known lack of internet shows the offline
                // message.
                if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet || Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Unknown)
                {

                    // The path ends with the company database and staff ID from settings, so both
                    // must be set before this runs.
                    var theWorkCall = await LetsGetData.GetDataAuth("https://www.rotaservice.example/api/rota/WorkHistory/" + Helpers.Settings.CoDB + "/" + Helpers.Settings.StaffID);

                    var theDataResult = theWorkCall.Content.ReadAsStringAsync().Result;

                    // A successful body of exactly "[]" means no records and falls to the next
                    // branch; any other successful body must parse as a JSON array of objects, or
                    // the parse throws into the catch.
                    if (theWorkCall.IsSuccessStatusCode && theWorkCall.Content.ReadAsStringAsync().Result != "[]")
                    {
                        foreach (JObject record in JArray.Parse(theDataResult).Children<JObject>())
                        {
                            var item = record.ToObject<ListItems>();
                            // The combined venue text is set here for every record and rebuilt
                            // below for leave rows once VenueName has been replaced.
                            item.VenueAndLocation = item.VenueName + ": " + item.LocationName;
                            theWorkHistory.Add(item);


                            // Records with RecStatus 99 are shown as leave: the start and finish
                            // go into LeaveDates and the time labels are renamed, while the shift
                            // branch below fills booking times instead.
                            if (item.RecStatus == 99)
                            {
                                item.VenueName = "LEAVE TYPE";
                                item.VenueAndLocation = item.VenueName + ": " + item.LocationName;
                                // Both ends print as day/month/year with 24-hour time, so a leave
                                // spanning several days shows its whole range.
                                item.LeaveDates = item.ShiftStart.ToString("dd/MM/yyyy HH:mm") + " - " + item.ShiftFinish.ToString("dd/MM/yyyy HH:mm");
                                item.Date = "Leave";
                                item.TimesAllocatedLabel = "Leave Start";
                                item.TimesAttendedLabel = "Leave Finish";

                                // For leave rows RoleName holds the approval state: "Approved"
                                // colours green, "Refused" dark red, anything else white.
                                if (item.RoleName == "Approved")
                                {
                                    item.RoleColour = Color.FromHex("#00ff00");
                                }
                                else if (item.RoleName == "Refused")
                                {
                                    item.RoleColour = Color.FromHex("#990000");
                                }
                                else
                                {
                                    item.RoleColour = Color.FromHex("#FFFFFF");
                                }

                            }
                            else
                            {
                                item.RoleColour = Color.FromHex("#FFFFFF");

                                // Builds a long date with an English ordinal suffix; days ending
                                // in 1, 2 or 3 get st, nd or rd except 11, 12 and 13, which fall
                                // through to th. For day 22, 22 % 10 is 2 and the day is not 12,
                                // so the text reads like "Monday 22nd" followed by month and year.
                                item.Date = string.Format("{0:dddd d}{1} {0:MMMM yyyy}", item.ShiftStart, item.ShiftStart.Day % 10 == 1 && item.ShiftStart.Day != 11
                                                                                    ? "st"
                                                                                    : item.ShiftStart.Day % 10 == 2 && item.ShiftStart.Day != 12
                                                                                    ? "nd"
                                                                                    : item.ShiftStart.Day % 10 == 3 && item.ShiftStart.Day != 13
                                                                                    ? "rd"
                                                                                    : "th");
                                item.TimesAllocatedLabel = "Times Allocated";
                                item.TimesAttendedLabel = "Times Attended";
                                item.StartTime = item.ShiftStart.ToString("HH:mm");
                                item.FinishTime = item.ShiftFinish.ToString("HH:mm");

                                // An unset DateTime converts to its minimum value, which this
                                // string matches in a day/month/year culture; such rows show "-"
                                // with the normal control colour instead of a time.
                                if (Convert.ToString(item.BookedOnDateTime) != "01/01/0001 00:00:00")
                                {
                                    // In that layout characters 11 to 15 are the HH:mm part, so a
                                    // book-on at 08:55:00 yields "08:55".
                                    item.BookOn = Convert.ToString(item.BookedOnDateTime).Substring(11, 5);
                                    // Both strings are bare times, so Convert.ToDateTime places
                                    // them on the same day and only clock times are compared:
                                    // booking on at 08:55 for a 09:00 start shows green, 09:05
                                    // shows dark red.
                                    if (Convert.ToDateTime(item.BookOn) <= Convert.ToDateTime(item.StartTime))
                                    {
                                        item.OnColour = Color.FromHex("#00ff00");
                                    }
                                    else
                                    {
                                        item.OnColour = Color.FromHex("#990000");
                                    }
                                }
                                else
                                {
                                    item.BookOn = "-";
                                    item.OnColour = Color.FromHex(Helpers.Settings.ControlNormal);
                                }
                                // Book-off follows the same rules against the scheduled finish:
                                // leaving at or before FinishTime is green, after it dark red.
                                if (Convert.ToString(item.BookedOffDateTime) != "01/01/0001 00:00:00")
                                {
                                    item.BookOff = Convert.ToString(item.BookedOffDateTime).Substring(11, 5);
                                    if (Convert.ToDateTime(item.BookOff) <= Convert.ToDateTime(item.FinishTime))
                                    {
                                        item.OffColour = Color.FromHex("#00ff00");
                                    }
                                    else
                                    {
                                        item.OffColour = Color.FromHex("#990000");
                                    }
                                }
                                else
                                {
                                    item.BookOff = "-";
                                    item.OffColour = Color.FromHex(Helpers.Settings.ControlNormal);
                                }


                                // A finish earlier than the start means the shift ran past
                                // midnight, e.g. 22:00 to 06:00, so the finish moves to the next
                                // day; StartTime and FinishTime were already taken as strings, so
                                // the shown times stay the same.
                                if (item.ShiftFinish < item.ShiftStart)
                                {
                                    item.ShiftFinish = item.ShiftFinish.AddDays(1);
                                }
                            }
                            
                        }

                        // The list is made visible only when records exist; the empty branch hides
                        // it.
                        WorkListView.IsVisible = true;
                        WorkListView.ItemsSource = theWorkHistory;
                    }
                    else if (theWorkCall.IsSuccessStatusCode && theWorkCall.Content.ReadAsStringAsync().Result == "[]")
                    {
                        // The dialog is hidden before awaiting the alert so it does not sit over
                        // it; the message names the user from settings.
                        WorkListView.IsVisible = false;
                        parentProgress.Hide();
                        await DisplayAlert("Alert", "No work history data was found for " + Helpers.Settings.FirstName + " " + Helpers.Settings.LastName + ".", "Ok");
                    }
                    else
                    {
                        parentProgress.Hide();
                        await DisplayAlert("Alert", "There has been an error whilst gathering your work history data, please try again later", "Ok");
                    }

                    // Covers the filled-list path, where no earlier Hide ran; the other branches
                    // have already hidden the dialog before their alerts.
                    parentProgress.Hide();
                }
                else
                {
                    // When offline no request is made and the user is asked to connect.
                    parentProgress.Hide();
                    await DisplayAlert("Alert", "You do not appear to be connected to the internet. Please ensure you are connected to the internet!", "Ok");
                }

            }
            catch (Exception eN)
            {
                // Failures from the request, the parse or formatting a row, such as a booking
                // string too short for Substring, land here; the exception text goes only to the
                // audit log while the user sees a generic message.
                parentProgress.Hide();
                await DisplayAlert("Alert", "There has been an error whilst gathering your work history data, please try again later", "Ok");
                var App = "There was a critical error whilst getting work history (Work History): " + eN.Message;
                new Audit().AuditLog(App);
            }
        }

        /// <summary>
        /// Fetches the staff member's past notifications and fills NotificationListView, with the
        /// same connectivity, empty-result and error handling as the work history load.
        /// </summary>
        private async Task GetAlerts()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("GetNotificationHistory, History");
            }
            catch
            {

            }

            // Unlike the work history load, no login verification runs before this request.
            var parentProgress = UserDialogs.Instance.Loading("Loading your notification history");

            var theAlerts = new ObservableCollection<Alert>();
            try
            {
                if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet || Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Unknown)
                {
                    // Uses the same company database and staff ID path pattern as the work history
                    // call.
                    var theAlertsCall = await LetsGetData.GetDataAuth("https://www.rotaservice.example/api/Message/GetHistoricalNotifications/" + Helpers.Settings.CoDB + "/" + Helpers.Settings.StaffID);

                    var theDataResult = theAlertsCall.Content.ReadAsStringAsync().Result;

                    // Set when any record is highlighted, so one reminder can follow the bound
                    // list instead of one per record.
                    bool theHighlight = false;

                    if (theAlertsCall.IsSuccessStatusCode && theAlertsCall.Content.ReadAsStringAsync().Result != "[]")
                    {
                        var theJObjectcount = JArray.Parse(theDataResult).Children<JObject>();

                        foreach (JObject record in theJObjectcount)
                        {


                            var item = record.ToObject<Alert>();

                            var theDT = item.DateTimeToPost;

                            // The posting time is stored as a preformatted string for display,
                            // weekday first.
                            item.DateTimePostedString = theDT.ToString("dddd, dd MMMMM yyyy");
                           
                            // Highlighted notifications take the accent colour and set the
                            // reminder flag; others use the primary colour, so both settings are
                            // read as hex colour strings.
                            if (item.Highlight == true)
                            {
                                item.NotificationColour = Color.FromHex(Helpers.Settings.Accent);
                                theHighlight = true;
                            }
                            else
                            {
                                item.NotificationColour = Color.FromHex(Helpers.Settings.Primary);
                            }

                            theAlerts.Add(item);
                        };

                        // Binding happens after the loop so the view receives the complete
                        // collection.
                        NotificationListView.IsVisible = true;
                        NotificationListView.ItemsSource = theAlerts;

                        


                    }
                    else if (theAlertsCall.IsSuccessStatusCode && theAlertsCall.Content.ReadAsStringAsync().Result == "[]")
                    {
                        // An empty array hides the list and names the user in the message, as for
                        // work history.
                        NotificationListView.IsVisible = false;
                        parentProgress.Hide();
                        await DisplayAlert("Alert", "No notification history data was found for " + Helpers.Settings.FirstName + " " + Helpers.Settings.LastName + ".", "Ok");
                    }
                    else
                    {
                        // A failed status code is audited here without an exception message, since
                        // none was thrown.
                        parentProgress.Hide();
                        await DisplayAlert("Alert", "There has been an error whilst gathering your notification history data, please try again later", "Ok");
                        var theAudit = "There was a critical error whilst getting notification history (History): ";
                        new Audit().AuditLog(theAudit);
                    }


                    // The flag can be true only after the list branch ran, because the other
                    // branches never set it.
                    parentProgress.Hide();
                    // The reminder is shown after binding, so the highlighted rows are already on
                    // screen behind it.
                    if (theHighlight == true)
                    {
                        parentProgress.Hide();
                        await DisplayAlert("Unseen Notifications", "Please ensure you have seen all of the highlighted notifications.", "Ok");
                    }
                }
                else
                {
                    parentProgress.Hide();
                    await DisplayAlert("Alert", "You do not appear to be connected to the internet. Please ensure you are connected to the internet!", "Ok");
                }
            }
            catch (Exception eR)
            {

                // Exceptions from the call or from converting a record end here, and the audit
                // entry carries the exception text.
                parentProgress.Hide();
                await DisplayAlert("Alert", "There has been an error whilst gathering your notification history data, please try again later", "Ok");
                var App = "There was a critical error whilst getting notifiction history (History): " + eR.Message;
                new Audit().AuditLog(App);
            }

        }
    }
}
