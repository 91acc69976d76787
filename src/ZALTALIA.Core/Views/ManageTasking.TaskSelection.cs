/*
 * Handles a tap on a task in the task list and loads that task into the edit form. OnItemSelected
 * shows an action sheet whose choices depend on the quick-tag setting, the area-manager flag, NFC
 * availability and edit permission. Depending on the choice, it either starts an NFC tag write or
 * calls SetUpEditableTask. SetUpEditableTask copies the task into the page's controls and shared
 * fields, turns stored minute counts into day, hour and minute text, and builds a readable
 * recurrence sentence. It then fades in the edit grid and, when GPS is enforced, draws the task's
 * pin and radius circle on the map. IgnoreIndexChanges stays true while the controls are filled
 * and is cleared afterwards, and errors go to the audit log rather than being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ZALTALIA.Core.Helpers;
using Plugin.NFC;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Syncfusion.SfPicker.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using static ZALTALIA.Core.Utils;

namespace ZALTALIA.Core
{
    public partial class ManageTasking : ContentPage
    {

        #region Load Task

        /// <summary>
        /// Async void event handler, so nothing can await it. Any exception inside the main try
        /// block is caught and written to the audit log.
        /// </summary>
        public async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {

            try
            {
                // Records a breadcrumb before the work starts. A failure of the crash-reporting
                // service is swallowed so that it cannot stop the selection from being handled.
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnItemSelected, ManageTasking");
            }
            catch
            { }

            try
            {

                // Setting SelectedItem back to null at the end of this handler raises ItemSelected
                // again with a null item. This guard ends that second call at once.
                if (e.SelectedItem == null)
                {
                    return;
                }
                var shift = ((ListView)sender).SelectedItem as NFCAll;

                // Stays empty when none of the branches below applies, for example with no NFC and
                // no edit permission. Then no sheet is shown, no case in the switch matches, and
                // the selection is simply cleared.
                string a = "";

                // The branches are checked in order, so the first match wins. In quick-tag mode, a
                // user who is not an area manager is only offered writing to a tag, even if they
                // could edit tasks.
                if (Settings.QuickTag != "" && !Settings.AreaManager && CrossNFC.IsSupported && CrossNFC.Current.IsAvailable)
                {
                    a = await UserDialogs.Instance.ActionSheetAsync(shift.TaskDescription, "Cancel", null, null, new string[] {
                "Write to Tag" });
                }
                else if (CrossNFC.IsSupported && CrossNFC.Current.IsAvailable && (Settings.CanEditTasks))
                {
                    a = await UserDialogs.Instance.ActionSheetAsync(shift.TaskDescription, "Cancel", null, null, new string[] {
                "Edit Task Definition", "Write to Tag" });
                }
                else if (CrossNFC.IsSupported && CrossNFC.Current.IsAvailable)
                {
                    a = await UserDialogs.Instance.ActionSheetAsync(shift.TaskDescription, "Cancel", null, null, new string[] {
                "Write to Tag" });
                }
                else if (Settings.CanEditTasks)
                {
                    a = await UserDialogs.Instance.ActionSheetAsync(shift.TaskDescription, "Cancel", null, null, new string[] {
                "Edit Task Definition" });
                }

                // The action sheet returns the text of the pressed button, so the case labels must
                // match the button strings above exactly.
                if (a != null)
                {
                    switch (a)
                    {
                        case "Cancel":
                            break;
                        case "Edit Task Definition":
                            await SetUpEditableTask(shift);
                            break;
                        case "Write to Tag":
                            // In quick-tag mode, the task ID is written straight away and the
                            // method returns early, after clearing the selection itself.
                            if (Settings.QuickTag != "")
                            {
                                new HandleTaskNFC().QuickWriteTag(shift.TaskID);
                                ((ListView)sender).SelectedItem = null;
                                return;
                            }
                            // The task ID is stored as a string in Settings.Tag before listening
                            // starts, so it is already in place when tag listening begins.
                            Settings.Tag = shift.TaskID.ToString();
                            new HandleTaskNFC().StartListeningForTag();
                            ((ListView)sender).SelectedItem = null;
                            break;
                    }
                }
                ((ListView)sender).SelectedItem = null;
            }
            catch (Exception ex)
            {
                // The exception message is appended to a fixed prefix, so the audit log records
                // which screen and action failed.
                string logdetails = "There was an error whilst selecting an item (Manage Tasking): " + ex.Message;
                new Audit().AuditLog(logdetails);
            }
        }

        /// <summary>
        /// Populates the View Controls to show the selected task and enable editing
        /// </summary>
        public async Task SetUpEditableTask(NFCAll task)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("SetUpEditableTask, ManageTasking");
            }
            catch
            { }

            // Shown for the whole load. It is hidden after the edit grid fades in on success, or
            // in the catch block on failure.
            IProgressDialog load = UserDialogs.Instance.Loading("Loading Task", null, null, true, null);

            try
            {

                // Raised while controls are filled from code. It is cleared both in the catch
                // block and after it, so it does not stay set after a failed load.
                IgnoreIndexChanges = true;


                SelectTaskGroup.Text = task.GroupDescription;
                description.Text = task.TaskDescription;
                TextSwitch.IsToggled = task.ResponseTextRequired;
                TimeDateSwitch.IsToggled = task.ResponseDateRequired;
                PhotoSwitch.IsToggled = task.ResponsePhotoRequired;
                NumericSwitch.IsToggled = task.ResponseNumericRequired;
                CurrencySwitch.IsToggled = task.ResponseCurrencyRequired;
                FileUploadSwitch.IsToggled = task.ResponseFileRequired;
                AlertMobNo.Text = task.ResponseFailAlertMobile;
                AlertEmail.Text = task.ResponseFailAlertEmail;
                // The coordinates and radius are kept in page fields because the GPS section below
                // builds the pin, the circle and the labels from these fields, not from the task.
                PinLatitude = task.TaskLat;
                PinLongitude = task.TaskLong;
                PinRadius = task.PositionMargin;
                ChargePerSite.Text = Convert.ToString(task.TaskCharge);
                TaskGroupID = task.TaskGroupID;
                TaskID = task.TaskID;

                // If the task has a failure-alert mobile number or email, the method looks for the
                // first staff entry whose mobile and email both match. If no entry matches,
                // StaffSearch keeps the text it had before.
                if ((task.ResponseFailAlertMobile != null && task.ResponseFailAlertMobile != "") || (task.ResponseFailAlertEmail != null && task.ResponseFailAlertEmail != ""))
                {
                    foreach (Utils.Searchable search in MyStaff)
                    {
                        if (task.ResponseFailAlertMobile == search.MobileNo && task.ResponseFailAlertEmail == search.Email)
                        {
                            StaffSearch.FontSize = 15;
                            StaffSearch.Text = search.Item;
                            break;

                        }
                    }

                }
                else
                {
                    // With no alert contact, the search control is reset. iOS shows the word
                    // "Search" at size 20, and other platforms show the "md-search" icon name at
                    // size 30.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        StaffSearch.FontSize = 20;
                        StaffSearch.Text = "Search";
                    }
                    else
                    {
                        StaffSearch.FontSize = 30;
                        StaffSearch.Text = "md-search";
                    }


                }

                #region Get Sites
                // Venues are loaded and awaited first, so MySites is filled before the
                // charge-client match. If no venue matches, the picker keeps its previous text.
                await LoadVenues();

                foreach (FindVenue site in MySites)
                {
                    if (site.VenueID == task.ChargeClient)
                    {
                        SiteToChargePicker.Text = site.VenueName;
                        break;
                    }

                }

                #endregion
                #region Get Linked form
                // If no form's ID equals LinkedFormID, the switch and the form picker are left
                // unchanged.
                foreach (IncidentForm form in MyForms)
                {
                    if (form.ID == task.LinkedFormID)
                    {
                        IncidentFormSwitch.IsToggled = true;
                        LinkedOccurrenceForm.SelectedItem = form.Title;
                        break;
                    }
                }
                #endregion
                #region Get Oversight User

                // There is no break, so if several users share the ID, the last match sets the
                // picker. The text is shown as "LastName, FirstName".
                foreach (var user in MyUsers)
                {
                    if (user.ID == task.OversightUser)
                    {
                        OversightUser.SelectedItem = user.LastName + ", " + user.FirstName;

                    }
                }
                #endregion

                #region Is task enabled
                // An enabled task is one that is not suspended. iOS shows the words Yes or No,
                // while other platforms get the checkbox icon names.
                if (task.Suspended == false)
                {

                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        TaskEnabledButton.Text = "Yes";
                    }
                    else
                    {
                        TaskEnabledButton.Text = "md-check-box";
                    }
                    TaskEnabled = true;
                }
                else
                {
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        TaskEnabledButton.Text = "No";
                    }
                    else
                    {
                        TaskEnabledButton.Text = "md-check-box-outline-blank";
                    }
                    TaskEnabled = false;
                }
                #endregion
                #region Alert Staff Task
                // A StaffAlertMethod of 11 selects the CDM option. Any other value, including 0,
                // selects email. The two flags are always set to opposite values.
                if (task.StaffAlertMethod == 11)
                {
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        StaffAlertCDMButton.Text = "Yes";
                        StaffAlertEmailButton.Text = "No";
                    }
                    else
                    {
                        StaffAlertCDMButton.Text = "md-check-box";
                        StaffAlertEmailButton.Text = "md-check-box-outline-blank";
                    }
                    StaffAlertCDM = true;
                    StaffAlertEmail = false;
                }
                else
                {
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        StaffAlertCDMButton.Text = "No";
                        StaffAlertEmailButton.Text = "Yes";
                    }
                    else
                    {
                        StaffAlertCDMButton.Text = "md-check-box-outline-blank";
                        StaffAlertEmailButton.Text = "md-check-box";
                    }
                    StaffAlertEmail = true;
                    StaffAlertCDM = false;
                }


                // TimeSpan.ToString() uses the "[d.]hh:mm:ss" form, so a '.' only appears when
                // there is a day part. For example, 1500 minutes gives "1.01:00:00", which shows
                // days "1", hours "01" and minutes "00". 90 minutes gives "01:30:00", which shows
                // hours "01" and minutes "30" and leaves the days field untouched. A value of 0
                // skips this block, so all three fields keep their previous text.
                if (task.StaffAlertMins != 0)
                {
                    var time = TimeSpan.FromMinutes(task.StaffAlertMins);
                    var days = time.ToString().Split('.');
                    if(days.Count() > 1)
                    {
                        var d = days[1].Split(':');
                        AlertStaffMins.Text = d[1];
                        AlertStaffHours.Text = d[0];
                        AlertStaffDays.Text = days[0];
                    }
                    else
                    {
                        var t = time.ToString().Split(':');
                        AlertStaffMins.Text = t[1];
                        AlertStaffHours.Text = t[0];
                    }
                    
                }
                #endregion

                #region Failure Notification
                // Same rule as the staff alert: 11 selects CDM, and every other value selects
                // email.
                if (task.OversightAlertMethod == 11)
                {
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        FailureAlertCDMButton.Text = "Yes";
                        FailureAlertEmailButton.Text = "No";
                    }
                    else
                    {
                        FailureAlertCDMButton.Text = "md-check-box";
                        FailureAlertEmailButton.Text = "md-check-box-outline-blank";
                    }
                    FailureAlertCDM = true;
                    FailureAlertEmail = false;
                }

                else
                {
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        FailureAlertCDMButton.Text = "No";
                        FailureAlertEmailButton.Text = "Yes";
                    }
                    else
                    {
                        FailureAlertCDMButton.Text = "md-check-box-outline-blank";
                        FailureAlertEmailButton.Text = "md-check-box";
                    }
                    FailureAlertCDM = false;
                    FailureAlertEmail = true;
                }

                // The same split as the staff alert time. For example, 2880 minutes gives
                // "2.00:00:00", which shows days "2", hours "00" and minutes "00".
                if (task.OversightAlertMins != 0)
                {
                    var time = TimeSpan.FromMinutes(task.OversightAlertMins);
                    var days = time.ToString().Split('.');
                    if (days.Count() > 1)
                    {
                        var d = days[1].Split(':');
                        FailAlertStaffMins.Text = d[1];
                        FailAlertStaffHours.Text = d[0];
                        FailAlertStaffDays.Text = days[0];
                    }
                    else
                    {
                        var t = time.ToString().Split(':');
                        FailAlertStaffMins.Text = t[1];
                        FailAlertStaffHours.Text = t[0];
                    }
                }


                #endregion
                #region Frequency
                // English ordinal suffix for the day of the first occurrence. Days 1, 21 and 31
                // give "st", 2 and 22 give "nd", 3 and 23 give "rd", and every other day,
                // including 11 to 13, gives "th". Only the monthly, quarterly, annual and
                // bi-annual sentences use it.
                string th = "";

                switch (Convert.ToDateTime(task.FirstOccurance).Day)
                {
                    case 1:
                    case 21:
                    case 31:
                        th = "st";
                        break;
                    case 2:
                    case 22:
                        th = "nd";
                        break;
                    case 3:
                    case 23:
                        th = "rd";
                        break;
                    default:
                        th = "th";
                        break;
                }



                // The shift-based type is used only when it is non-zero and the non-shift type is
                // zero. Otherwise the non-shift type is used, even if it is zero. For example,
                // RecurranceType 8 with nonShiftRecurranceType 0 gives 8, which means no
                // recurrence. If both are 0, the result is 0, which matches no case below, so the
                // picker and the label keep their previous values.
                long recurrenceType = 0;
                if (task.RecurranceType != 0 && task.nonShiftRecurranceType == 0)
                {
                    recurrenceType = task.RecurranceType;
                }
                else
                {
                    recurrenceType = task.nonShiftRecurranceType;
                }

                // Stored types start at 1, so the switch is on the value minus one. Stored values
                // 1 to 10 mean daily, weekly, monthly, quarterly, annually, bi-annually, minutes
                // during shift, no recurrence, once during shift and a set time during shift.
                switch (recurrenceType - 1)
                {
                    case 7: // Not recurring
                        reccurenceType.SelectedItem = "No recurrence:";
                        FrequencyLabel.Text = "This task will never auto occur.";
                        break;
                    case 6: // Minutes during shift
                        reccurenceType.SelectedItem = "Minutes during shift:";
                        FrequencyOfTaskValue = task.MinsDuringShift;
                        // The start and finish offsets come from the Minute part of FirstOccurance
                        // and DateToStop, so each offset comes out between 0 and 59.
                        MinutesaAfterShiftStartValue = Convert.ToDateTime(task.FirstOccurance).Minute;
                        MinutesBeforeShiftFinishValue = Convert.ToDateTime(task.DateToStop).Minute;
                        FrequencyLabel.Text = "This task will occur every " + task.MinsDuringShift + " minutes during shift starting " +
                        Convert.ToDateTime(task.FirstOccurance).Minute + " minutes after shift start and finishing " +
                        Convert.ToDateTime(task.DateToStop).Minute + " minutes before shift end.";

                        break;
                    case 8: // Once during shift

                        reccurenceType.SelectedItem = "Once during shift:";
                        MinutesaAfterShiftStartValue = Convert.ToDateTime(task.FirstOccurance).Minute;
                        // DateToStop is compared as text with "01/01/2000 00:00:00". If they are
                        // equal, the label counts minutes after shift start from FirstOccurance.
                        // Otherwise, it counts minutes before shift end from DateToStop.
                        if (task.DateToStop != "01/01/2000 00:00:00")
                        {
                            FrequencyLabel.Text = "This task will occur " + Convert.ToDateTime(task.DateToStop).Minute + " minutes before the end of the shift.";
                        }
                        else
                        {
                            FrequencyLabel.Text = "This task will occur " + Convert.ToDateTime(task.FirstOccurance).Minute + " minutes after the start of the shift.";
                        }
                        break;
                    case 9: // Specific time during shift	

                        reccurenceType.SelectedItem = "Once during shift at:";
                        // Only the time of day of FirstOccurance is used. The label repeats it to
                        // say which shifts the time falls inside.
                        TimeOfTaskValue = Convert.ToDateTime(task.FirstOccurance).TimeOfDay;
                        FrequencyLabel.Text = "This task will occur at " + Convert.ToDateTime(task.FirstOccurance).TimeOfDay +
                        " for any shift where " + Convert.ToDateTime(task.FirstOccurance).TimeOfDay + " falls between the shift start and shift finish.";
                        break;
                    case 0: //  Daily
                        reccurenceType.SelectedItem = "Daily:";
                        // The calendar-based types take their start date from FirstOccurance and
                        // their time of day from nonShiftTimeDue. Daily is the only one whose
                        // label prints the full start and stop date-times rather than short dates.
                        DateOfTaskValue = Convert.ToDateTime(task.FirstOccurance);
                        TimeOfTaskValue = Convert.ToDateTime(task.nonShiftTimeDue).TimeOfDay;
                        FrequencyLabel.Text = "This task will occur daily at " + Convert.ToDateTime(task.nonShiftTimeDue).ToShortTimeString() + " starting from " +
                         Convert.ToDateTime(task.FirstOccurance) + " and finishing on " + Convert.ToDateTime(task.DateToStop);
                        break;
                    case 1: // Weekly
                        reccurenceType.SelectedItem = "Weekly:";
                        DateOfTaskValue = Convert.ToDateTime(task.FirstOccurance);
                        TimeOfTaskValue = Convert.ToDateTime(task.nonShiftTimeDue).TimeOfDay;
                        FrequencyLabel.Text = "This task will occur weekly on a " + Convert.ToDateTime(task.FirstOccurance).DayOfWeek + " at " +
                        Convert.ToDateTime(task.nonShiftTimeDue).ToShortTimeString() + " starting on " + Convert.ToDateTime(task.FirstOccurance).ToShortDateString() + " and finishing on " + Convert.ToDateTime(task.DateToStop).ToShortDateString() + ".";
                        break;
                    case 2: // Monthly
                        reccurenceType.SelectedItem = "Monthly:";
                        DateOfTaskValue = Convert.ToDateTime(task.FirstOccurance);
                        TimeOfTaskValue = Convert.ToDateTime(task.nonShiftTimeDue).TimeOfDay;
                        FrequencyLabel.Text = "This task will occur monthly on the " + Convert.ToDateTime(task.FirstOccurance).Day + th + " at " +
                        Convert.ToDateTime(task.nonShiftTimeDue).ToShortTimeString() + " starting on " + Convert.ToDateTime(task.FirstOccurance).ToShortDateString() + " and finishing on " + Convert.ToDateTime(task.DateToStop).ToShortDateString() + ".";
                        break;
                    case 3: // Quarterly
                        reccurenceType.SelectedItem = "Quarterly:";
                        DateOfTaskValue = Convert.ToDateTime(task.FirstOccurance);
                        TimeOfTaskValue = Convert.ToDateTime(task.nonShiftTimeDue).TimeOfDay;
                        FrequencyLabel.Text = "This task will occur quarterly on the " + Convert.ToDateTime(task.FirstOccurance).Day + th +
                        " at " + Convert.ToDateTime(task.nonShiftTimeDue).ToShortTimeString() + " starting on " + Convert.ToDateTime(task.FirstOccurance).ToShortDateString() +
                        " and finishing on " + Convert.ToDateTime(task.DateToStop).ToShortDateString() + ".";
                        break;
                    case 4: // Annually
                        reccurenceType.SelectedItem = "Annually:";
                        DateOfTaskValue = Convert.ToDateTime(task.FirstOccurance);
                        TimeOfTaskValue = Convert.ToDateTime(task.nonShiftTimeDue).TimeOfDay;
                        // The month is printed as a number, not a name. For example, a first
                        // occurrence of 5 March gives "on the 5th of 3".
                        FrequencyLabel.Text = "This task will occur Annually on the " + Convert.ToDateTime(task.FirstOccurance).Day + th +
                        " of " + Convert.ToDateTime(task.FirstOccurance).Month + " at " +
                        Convert.ToDateTime(task.nonShiftTimeDue).ToShortTimeString() + " starting on " + Convert.ToDateTime(task.FirstOccurance).ToShortDateString() +
                        " and finishing on " + Convert.ToDateTime(task.DateToStop).ToShortDateString() + ".";
                        break;
                    case 5: // Bi - Annually
                        reccurenceType.SelectedItem = "Bi-Annually:";
                        DateOfTaskValue = Convert.ToDateTime(task.FirstOccurance);
                        TimeOfTaskValue = Convert.ToDateTime(task.nonShiftTimeDue).TimeOfDay;
                        FrequencyLabel.Text = "This task will occur bi-Annually on the " + Convert.ToDateTime(task.FirstOccurance).Day +
                        th + " at " + Convert.ToDateTime(task.nonShiftTimeDue).ToShortTimeString() + " starting on " +
                        Convert.ToDateTime(task.FirstOccurance).ToShortDateString() + " and finishing on " +
                        Convert.ToDateTime(task.DateToStop).ToShortDateString() + ".";
                        break;
                }


                #endregion

                // The list, the task-group grid and the search bar are hidden, and the edit grid
                // is made visible at opacity 0 so that FadeTo can animate it in from transparent.
                TaskGroupGrid.IsVisible = false;
                ViewTasksGrid.IsVisible = false;
                search.IsVisible = false;
                CreateTaskTitle.Text = "Edit Task";
                CreateTaskGrid.Opacity = 0;
                CreateTaskGrid.IsVisible = true;

                #region Animations
                await CreateTaskGrid.FadeTo(1);
                #endregion
                #region GPS/Radius
                // The loading dialog is hidden once the form has faded in, so the map work below
                // runs without it. If GPS is not enforced, the map visibility, the EnforceGPS
                // field and its button are not changed here.
                load.Hide();
                if (task.EnforceGPS)
                {
                    myMap.IsVisible = true;

                    // Waits half a second after showing the map and before the pin and circle are
                    // built and assigned.
                    await Task.Delay(500);
                    CustomPin pin = new CustomPin();
                    CustomCircle circle = new CustomCircle();
                    List<CustomCircle> MyCircle = new List<CustomCircle>();
                    List<CustomPin> MyPin = new List<CustomPin>();
                    EnforceGPS = true;
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        EnforceGpsButton.Text = "Yes";
                    }
                    else
                    {
                        EnforceGpsButton.Text = "md-check-box";
                    }


                    // Latitude and longitude are parsed with CultureDecimal. The pin, both circles
                    // and the map region all use the same parsed position.
                    pin = new CustomPin
                    {
                        Type = PinType.Generic,
                        Position = new Position(Convert.ToDouble(PinLatitude, CultureDecimal), Convert.ToDouble(PinLongitude, CultureDecimal)),
                        Label = "Task Location",
                        MarkerId = "Task",
                        ID = "TaskSmall"
                    };
                    MyPin.Add(pin);



                    circle = new CustomCircle { Position = new Position(Convert.ToDouble(PinLatitude, CultureDecimal), Convert.ToDouble(PinLongitude, CultureDecimal)), Radius = Convert.ToDouble(PinRadius) };
                    MyCircle.Add(circle);


                    // The same centre and radius go both to the single Circle property and,
                    // through MyCircle, to CustomCircleList.
                    myMap.Circle = new CustomCircle
                    { Position = new Position(Convert.ToDouble(PinLatitude, CultureDecimal), Convert.ToDouble(PinLongitude, CultureDecimal)), Radius = Convert.ToDouble(PinRadius) };

                    // Clearing the pins first means the map shows only this task's pin, not one
                    // left from an earlier selection.
                    myMap.Pins.Clear();
                    myMap.Pins.Add(pin);
                    myMap.CustomCircleList = MyCircle;
                    myMap.CustomPins = MyPin;



                    // The view is zoomed to 1.25 times the task radius so the whole circle fits
                    // with a margin. For example, a 100 m radius gives a 125 m view radius. A
                    // radius of 0 falls back to a fixed 250 m view.
                    if (PinRadius != 0)
                    {

                        myMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(Convert.ToDouble(PinLatitude, CultureDecimal), Convert.ToDouble(PinLongitude, CultureDecimal)), Distance.FromMeters(PinRadius * 1.25)));
                    }
                    else
                    {

                        myMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(Convert.ToDouble(PinLatitude, CultureDecimal), Convert.ToDouble(PinLongitude, CultureDecimal)), Distance.FromMeters(250)));
                    }

                    PinLat.Text = "Lat: " + PinLatitude;
                    PinLat.IsVisible = true;
                    PinLong.Text = "Long: " + PinLongitude;
                    PinLong.IsVisible = true;
                    // PinAltitude is not set in this method, so the label shows whatever value the
                    // field already holds.
                    PinAlt.Text = "Alt: " + PinAltitude;
                    PinAlt.IsVisible = true;
                    PinRange.Text = "Range: " + PinRadius;
                    PinRange.IsVisible = true;
                    DropPinButton.IsVisible = true;
                }

                #endregion

            }
            catch (Exception ex)
            {
                // On failure, the flag is cleared and the dialog is hidden here, because the
                // success path that hides the dialog was never reached.
                IgnoreIndexChanges = false;
                string logdetails = "There was an error during the loading of a task to edit (Manage Tasking)" + ex.Message;
                new Audit().AuditLog(logdetails);
                load.Hide();
            }
            // Runs after both the normal path and the catch block, so the flag is always cleared
            // before the method returns.
            IgnoreIndexChanges = false;

        }

        #endregion
    }
}
