/*
 * Loads the signed-in staff member's scheduled shifts from the rota web service and shows them in
 * ShiftListView on the Schedule page. GetShifts makes one authenticated request built from
 * Settings values and parses each JSON object in the reply into a ListItems row. While doing so it
 * fills the row's display fields and updates shared Settings such as BookedOn, CurrentShiftID and
 * the current venue and site coordinates. It then sends a start or stop message for the background
 * service. Empty replies, server errors, no connection and exceptions each end with a placeholder
 * row or an alert, and the loading dialog is hidden.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ZALTALIA.Core.Helpers;
using ZALTALIA.Core.Messages;
using Newtonsoft.Json.Linq;
using Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace ZALTALIA.Core
{
    public partial class Schedule : ContentPage
    {
        /// <summary>
        /// Runs on the page's UI context, since it sets ShiftListView and shows alerts directly;
        /// each call rebuilds the list from scratch and replaces ItemsSource.
        /// </summary>
        async Task GetShifts()
        {
            /// Let the user know that something is processing

            try
            {
                // Wrapped in an empty catch so that a missing or failing crash-reporting service
                // never stops the shifts from loading.
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("GetShifts, Schedule");
            }
            catch
            {

            }

            // Every exit path below calls progress.Hide(), so any new branch must also hide this
            // dialog or it stays on screen.
            var progress = UserDialogs.Instance.Loading("Loading your Shifts", null, null, true);
            // Fresh collection per load; on success it holds the parsed shifts, otherwise a single
            // placeholder row carrying a message.
            var shifts = new ObservableCollection<ListItems>();

            /// Attempt to get the user's shift list
            try
            {
                /// Check if connected to the internet and get the shifts
                if (Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.Unknown)
                {
                    // Request path is built from the company database and staff identifiers in
                    // Settings, plus two fixed zero segments; NetworkAccess.Unknown is treated as
                    // online, so the request is still attempted.
                    var response = await LetsGetData.GetDataAuth("https://www.rota-service.example/app/rota/GetScheduledShifts/" + Settings.CoDB + "/" + Settings.StaffID + "/" + 0 + "/" + 0);

                    /// Extract JSON response from server and check success
                    var values = response.Content.ReadAsStringAsync().Result;
                    // Successful replies that are not exactly "[]" are parsed as a JSON array; a
                    // body that is not valid array JSON throws and ends in the outer catch.
                    if (response.IsSuccessStatusCode && response.Content.ReadAsStringAsync().Result != "[]")
                    {
                        // Records one entry per shift that has a booked-on time and is not an
                        // absence: true while still on shift, false when booked off. It decides
                        // the service message sent after the loop.
                        var bookedOnOffCheck = new List<bool>();
                        // Only object elements of the array are visited; any other element kind is
                        // skipped.
                        var dataList = JArray.Parse(values).Children<JObject>();

                        // Each shift is parsed inside its own try, so one bad record is logged and
                        // skipped without losing the rest.
                        foreach (JObject o in dataList)
                        {
                            /// Parse out the shift JSON to ListItems
                            try
                            {
                                /// Turn the keyvalue pair into a list item
                                ListItems parsedShift = o.ToObject<ListItems>();

                                /// Combine the venuename with what kind of location it is, eg Main House: Office, or Main House: Clients Home
                                parsedShift.VenueAndLocation = parsedShift.VenueName + ": " + parsedShift.LocationName;

                                /// Default view of unconfirmed is hidden
                                parsedShift.UnconfirmedVisibility = false;

                                // A non-zero share ID overrides whatever status the server sent,
                                // so the switch below treats the shift as case 9, SharedShift.
                                if (parsedShift.ShiftShareID != 0)
                                {
                                    parsedShift.RecStatus = 9;
                                }

                                /// Check booked off
                                if (parsedShift.BookedOnDateTime != "01/01/0001 00:00:00" && parsedShift.BookedOffDateTime == "01/01/0001 00:00:00" && parsedShift.RecStatus != _absenceCode)
                                {
                                    // Currently on a shift
                                    Settings.BookedOn = true;
                                    // Once any open shift is seen, later completed shifts in the
                                    // loop can no longer reset BookedOn or CurrentShiftID, because
                                    // of the Contains(true) check below.
                                    bookedOnOffCheck.Add(true);
                                }
                                else if (parsedShift.BookedOnDateTime != "01/01/0001 00:00:00" && parsedShift.BookedOffDateTime != "01/01/0001 00:00:00" && parsedShift.RecStatus != _absenceCode)
                                {
                                    // Booked On and Off OK
                                    if (!bookedOnOffCheck.Contains(true))
                                    {
                                        // Only reached while no open shift has been seen yet in
                                        // this loop. So with shifts [completed, open], BookedOn
                                        // ends true, and with [completed, completed] it ends
                                        // false.
                                        Settings.BookedOn = false;
                                        // Can also clear an ID that case 4 set for an earlier
                                        // shift in the same loop, if no open shift has been found
                                        // so far.
                                        Settings.CurrentShiftID = 0;
                                    }
                                    // Recorded even when BookedOn was not changed, but only true
                                    // entries affect the later service decision.
                                    bookedOnOffCheck.Add(false);
                                }

                                /// Add geo selfie icon visibility
                                if (parsedShift.SelfieOnAttend == true)
                                {
                                    // Shifts that require a photo on attendance get a visible
                                    // camera icon.
                                    parsedShift.SelfieIconVisibility = true;
                                    parsedShift.SelfieIcon = "camera.png";
                                }
                                else
                                {
                                    // SelfieIcon is left unset here; only the visibility flag
                                    // hides the icon.
                                    parsedShift.SelfieIconVisibility = false;
                                }

                                /// Show the notes if there are any
                                if (parsedShift.Notes != "" && parsedShift.Notes != null)
                                {
                                    // Notes are shown only when the text is neither null nor
                                    // empty.
                                    parsedShift.NotesVisibility = true;
                                }
                                else
                                {
                                    parsedShift.NotesVisibility = false;
                                }

                                // Added before the remaining fields are filled in. If a later step
                                // in this try throws, the row stays in the list with only some of
                                // its labels set.
                                shifts.Add(parsedShift);
                                // Long date heading taken from ShiftStart before any midnight
                                // adjustment below.
                                parsedShift.Date = parsedShift.ShiftStart.ToString("dddd, dd MMMMM yyyy");
                                parsedShift.TimesAllocatedLabel = "Times Allocated";
                                parsedShift.TimesAttendedLabel = "Times Attended";
                                // StartTime and FinishTime hold HH:mm text and are set before
                                // ShiftFinish may be moved forward a day, so the labels keep the
                                // scheduled clock times.
                                parsedShift.StartTime = parsedShift.ShiftStart.ToString("HH:mm");
                                parsedShift.FinishTime = parsedShift.ShiftFinish.ToString("HH:mm");

                                /// Checking to see if the shift has been enabled for On/Off
                                if (Convert.ToString(parsedShift.BookedOnDateTime) != "01/01/0001 00:00:00")
                                {
                                    /// Book on is a valid date
                                    parsedShift.BookOn = Convert.ToString(parsedShift.BookedOnDateTime).Substring(11, 5);

                                    /// Check if booked on is before shift start, if it is go green it's OK, if not, go red
                                    var bookInTime = Convert.ToDateTime(parsedShift.BookOn);

                                    // The stored time string has the same shape as the "01/01/0001
                                    // 00:00:00" sentinel, so Substring(11, 5) takes the HH:mm
                                    // part. Both sides are parsed from HH:mm text onto the same
                                    // day, so only time of day is compared. For example, booked on
                                    // 08:55 against a 09:00 start gives green, and 09:05 gives
                                    // red.
                                    if (bookInTime <= Convert.ToDateTime(parsedShift.StartTime))
                                    {
                                        parsedShift.OnColour = Color.FromHex("#00ff00");
                                    }
                                    else
                                    {
                                        parsedShift.OnColour = Color.FromHex("#990000");
                                    }
                                }
                                else
                                {
                                    /// No book on time, label up as nothing
                                    parsedShift.BookOn = "-";
                                    // No booking yet: a dash and the app's normal control colour.
                                    parsedShift.OnColour = Color.FromHex(Settings.ControlNormal);
                                }

                                /// Checking to see if the shift has been enabled for On/Off
                                if (Convert.ToString(parsedShift.BookedOffDateTime) != "01/01/0001 00:00:00")
                                {
                                    /// Book off is a valid date
                                    parsedShift.BookOff = Convert.ToString(parsedShift.BookedOffDateTime).Substring(11, 5);

                                    /// Check if booked off is before shift finish, if it is go green it's OK, if not, go red
                                    var bookOfftime = Convert.ToDateTime(parsedShift.BookOff);

                                    // Same time-of-day comparison as book-on: booking off at or
                                    // before the scheduled finish is green, later is red.
                                    if (bookOfftime <= Convert.ToDateTime(parsedShift.FinishTime))
                                    {
                                        parsedShift.OffColour = Color.FromHex("#00ff00");
                                    }
                                    else
                                    {
                                        parsedShift.OffColour = Color.FromHex("#990000");
                                    }
                                }
                                else
                                {
                                    /// No book off time, label up as nothing
                                    parsedShift.BookOff = "-";
                                    // No book-off recorded: a dash and the normal control colour.
                                    parsedShift.OffColour = Color.FromHex(Settings.ControlNormal);
                                }

                                // Add 1 day to end time if spans across midnight
                                if (parsedShift.ShiftFinish < parsedShift.ShiftStart)
                                {
                                    // Overnight shift fix. A 22:00 start with a 06:00 finish on
                                    // the same date moves the finish to 06:00 the next day, so
                                    // ShiftFinish is after ShiftStart.
                                    parsedShift.ShiftFinish = parsedShift.ShiftFinish.AddDays(1);
                                }

                                // RecStatus chooses the Option text for the row. Unknown statuses
                                // fall through with Option unset.
                                switch (parsedShift.RecStatus)
                                {
                                    case 0:
                                        parsedShift.Option = "View";
                                        break;
                                    case 1:
                                        parsedShift.Option = "View";
                                        break;
                                    case 2:
                                        // Status 2 marks a shift awaiting the staff member's
                                        // confirmation and shows the unconfirmed banner.
                                        parsedShift.Option = "Confirm";
                                        parsedShift.UnconfirmedVisibility = true;
                                        parsedShift.Unconfirmed = "Unconfirmed Shift";
                                        break;
                                    case 3:
                                        // Status 3 offers booking on only when RecType is 0; any
                                        // other type is view-only.
                                        if (parsedShift.RecType == 0)
                                        {
                                            parsedShift.Option = "On";
                                        }
                                        else
                                        {
                                            parsedShift.Option = "View";
                                        }
                                        break;
                                    case 4:
                                        // Status 4 is the shift currently in progress. Both
                                        // branches record its venue, shift ID and location in
                                        // Settings; only the Option text differs by RecType.
                                        if (parsedShift.RecType == 0)
                                        {
                                            parsedShift.Option = "Off";

                                            Settings.VenueName = parsedShift.VenueName;
                                            Settings.CurrentShiftID = parsedShift.RotaShiftID;
                                            Settings.CurrentVenueID = Convert.ToInt32(parsedShift.LocationID);

                                            // Coordinates are stored only when both are present. A
                                            // value that cannot be parsed with CultureDecimal
                                            // throws and is caught by the per-shift catch after
                                            // Settings were partly updated.
                                            if (parsedShift.SiteLat != null && parsedShift.SiteLong != null)
                                            {
                                                Settings.SiteLat = decimal.Parse(parsedShift.SiteLat, CultureDecimal);
                                                Settings.SiteLong = decimal.Parse(parsedShift.SiteLong, CultureDecimal);
                                            }
                                        }
                                        else
                                        {
                                            parsedShift.Option = "View";

                                            Settings.VenueName = parsedShift.VenueName;
                                            Settings.CurrentShiftID = parsedShift.RotaShiftID;
                                            Settings.CurrentVenueID = Convert.ToInt32(parsedShift.LocationID);

                                            if (parsedShift.SiteLat != null && parsedShift.SiteLong != null)
                                            {
                                                Settings.SiteLat = decimal.Parse(parsedShift.SiteLat, CultureDecimal);
                                                Settings.SiteLong = decimal.Parse(parsedShift.SiteLong, CultureDecimal);
                                            }
                                        }
                                        break;
                                    case 5:
                                        parsedShift.Option = "View";
                                        break;
                                    case 6:
                                        parsedShift.Option = "Leave";
                                        // Leave rows reuse the location and role fields to show
                                        // the leave type and who authorised it.
                                        parsedShift.LocationID = parsedShift.LeaveType;
                                        parsedShift.RoleName = parsedShift.AuthorisedBy;
                                        // For leave, the attendance columns show the scheduled
                                        // times, replacing the dash or booked times set above.
                                        parsedShift.BookOn = parsedShift.StartTime;
                                        parsedShift.BookOff = parsedShift.FinishTime;
                                        break;
                                    case 8:
                                        parsedShift.Option = "Leave";
                                        break;
                                    case 9:
                                        // Reached for any shift with a non-zero ShiftShareID,
                                        // because status 9 was forced above; the banner invites
                                        // the user to accept it.
                                        parsedShift.Option = "SharedShift";
                                        parsedShift.UnconfirmedVisibility = true;
                                        parsedShift.Unconfirmed = "Shared shift, click to accept!";
                                        break;
                                    // _absenceCode is a constant. Because it is a case label, it
                                    // must differ from every other label here (0 to 9).
                                    case _absenceCode:
                                        parsedShift.Option = "Leave";
                                        break;
                                    // Status 7 keeps the row but leaves Option unset.
                                    case 7:
                                        break;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Per-shift failure: logged to the audit log, and the loop moves
                                // on to the next shift.
                                var output = "There was a critical error whilst foreaching shifts (Schedule): " + ex.Message;
                                new Audit().AuditLog(output);
                            }
                        }

                        /// Check if we need to start the service or not
                        if (bookedOnOffCheck.Contains(true))
                        {
                            // Sends "ServiceStarted" on the main thread when at least one shift is
                            // booked on and not booked off. Subscribers must use this same string
                            // key.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                MessagingCenter.Send(new StartServiceMessage(), "ServiceStarted");
                                return;
                            });
                        }
                        else
                        {
                            // Sent when no open shift was found, including when every shift failed
                            // to parse or none had a booked-on time.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                MessagingCenter.Send(new StopServiceMessage(), "ServiceStopped");
                                return;
                            });
                        }

                        // List is shown only after all rows are built; ItemsSource is replaced
                        // rather than updated.
                        ShiftListView.IsVisible = true;

                        /// Pass to listview
                        ShiftListView.ItemsSource = shifts;
                    }
                    else if (response.IsSuccessStatusCode && (response.Content.ReadAsStringAsync().Result == "[]" || response.Content.ReadAsStringAsync().Result == ""))
                    {
                        /// No shifts found
                        ShiftListView.IsVisible = true;
                        // Placeholder row so the list shows an explanation instead of being blank.
                        var noData = new ListItems
                        {
                            Unconfirmed = "No shift data was found for " + Settings.FirstName + " " + Settings.LastName + ".",
                            UnconfirmedVisibility = true,
                        };

                        shifts.Add(noData);
                        ShiftListView.ItemsSource = shifts;
                        // Hidden before the modal alert so the loading dialog does not sit over
                        // it.
                        progress.Hide();

                        // Waits for the user to dismiss the alert before the method finishes.
                        await DisplayAlert("Alert", "No shift data was found for " + Settings.FirstName + " " + Settings.LastName + ".", "Ok");
                    }
                    else
                    {
                        // Non-success status: alert the user, then log the raw response body for
                        // diagnosis.
                        progress.Hide();
                        await DisplayAlert("Alert", "There has been an error whilst gathering your shift data, please try again later", "Ok");

                        var output = "There was a server error whilst gathering shifts: " + response.Content.ReadAsStringAsync().Result;
                        new Audit().AuditLog(output);
                    }
                    // Also runs after the branches above have already hidden the dialog, so the
                    // dialog is hidden on every online path.
                    progress.Hide();
                    response = null;
                }
                else
                {
                    // Offline path: no request is made and no Settings are changed, and a
                    // placeholder row explains that there is no connection.
                    progress.Hide();
                    ShiftListView.IsVisible = true;
                    var noData = new ListItems
                    {
                        Unconfirmed = "No connection to get shifts for " + Settings.FirstName + " " + Settings.LastName + ".",
                        UnconfirmedVisibility = true,
                    };

                    shifts.Add(noData);
                    ShiftListView.ItemsSource = shifts;
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-shift loop, such as the request, reading the
                // body or parsing the array; the list is left as it was before the call.
                progress.Hide();
                await DisplayAlert("Alert", "There has been an error whilst gathering your shift data, please try again later", "Ok");
                var output = "There was a critical error whilst gathering shifts (Schedule): " + ex.Message;
                new Audit().AuditLog(output);
            }
        }
    }
}
