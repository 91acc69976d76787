/*
 * Backs the task management page with four event handlers that share page state. The recurrence
 * handler reads the chosen recurrence text, prompts the user for that type's values, stores them
 * in page fields and writes a readable summary to FrequencyLabel. The search handler filters
 * GroupedTasks against the typed text and rebinds the regrouped result to ViewTasksGrid. The site
 * and staff handlers load MySites or MyStaff only when they are empty, set a flag saying which
 * overlay is in use, and fade the shared overlay views in. Each handler first reports its own name
 * to the crash reporting service and ignores any failure there.
 */
using Acr.UserDialogs;
using ZALTALIA.Core.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Utils;
using Xamarin.Forms;
using DatePicker = ZALTALIA.Core.Controls.DatePicker;
using TimePicker = ZALTALIA.Core.Controls.TimePicker;

namespace ZALTALIA.Core
{
    public partial class ManageTasking : ContentPage
    {
        // event to handle the recurrence type selection
        private async void ReccurenceType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // update crashlytics
            try
            {
                // The handler name is sent to crash reporting; the empty catch means a reporting
                // failure never stops the recurrence prompts from running.
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("ReccurenceType_SelectedIndexChanged, ManageTasking");
            }
            catch
            {

            }

            // A sender that is not a Picker gives null here, and the dereference below then throws
            // inside the try, so it reaches the audit log rather than escaping the handler.
            var picker = sender as Picker;
            // The monthly, quarterly, annual and bi-annual cases share this variable for the
            // ordinal ending of the chosen day, which each of them sets fresh.
            String suffix = "";

            try
            {
                // While IgnoreIndexChanges is true the handler shows no prompts and leaves every
                // stored value as it is, so other code can change the selected index without
                // opening dialogs.
                if (IgnoreIndexChanges == false)
                {
                    // The item text must match a case label exactly, trailing colon included. Any
                    // other text falls to the default case, which changes nothing.
                    switch (picker.SelectedItem as string)
                    {
                        case "No recurrence:":
                            // Only the label changes here; frequency, date and time values kept
                            // from earlier selections stay in their fields.
                            FrequencyLabel.Text = "This task will never auto occur.";
                            break;

                        case "Minutes during shift:":
                            // Three prompts run in order. Cancelling any one blanks the label and
                            // returns, but values from prompts already confirmed stay stored. For
                            // example, confirming the frequency and then cancelling the start
                            // prompt updates FrequencyOfTaskValue while the label is empty.
                            var FrequencyOfTask = await UserDialogs.Instance.PromptAsync("Input frequency of task in minutes:", "Frequency of Task", "Ok", "Cancel", "Every x minutes", InputType.DecimalNumber);

                            if (!FrequencyOfTask.Ok)
                            {
                                FrequencyLabel.Text = "";

                                return;
                            }

                            FrequencyOfTaskValue = Convert.ToDouble(FrequencyOfTask.Value);

                            var MinutesAfterShiftStart = await UserDialogs.Instance.PromptAsync("Input when you wish the task to begin after shift start in minutes:", "Task Start", "Ok", "Cancel", "Starting x minutes after shift start", InputType.DecimalNumber);

                            if (!MinutesAfterShiftStart.Ok)
                            {
                                FrequencyLabel.Text = "";

                                return;
                            }

                            // The two shift offsets are stored as decimal, unlike the frequency,
                            // which is a double.
                            MinutesaAfterShiftStartValue = Convert.ToDecimal(MinutesAfterShiftStart.Value);

                            var MinutesBeforeShiftFinish = await UserDialogs.Instance.PromptAsync("Input when you wish the task to end before shift finish:", "Task Finish", "Ok", "Cancel", "Finishing x minutes before shift finish", InputType.DecimalNumber);

                            if (!MinutesBeforeShiftFinish.Ok)
                            {
                                FrequencyLabel.Text = "";

                                return;
                            }

                            MinutesBeforeShiftFinishValue = Convert.ToDecimal(MinutesBeforeShiftFinish.Value);

                            // The summary uses the raw typed text, not the parsed numbers. Inputs
                            // "15", "30" and "10" give "every 15 minutes during shift starting 30
                            // minutes after shift start and finishing 10 minutes before shift
                            // end."
                            FrequencyLabel.Text = "This task will occur every " + FrequencyOfTask.Value + " minutes during shift starting " + MinutesAfterShiftStart.Value + " minutes after shift start and finishing " + MinutesBeforeShiftFinish.Value + " minutes before shift end.";
                            break;

                        case "Once during shift:":
                            // This reuses the FrequencyOfTask variable declared in the previous
                            // case, because all sections of a switch share one scope. It is
                            // assigned here before use, so nothing carries over from that case.
                            FrequencyOfTask = await UserDialogs.Instance.PromptAsync("Input frequency of task in minutes:", "Frequency of Task", "Ok", "Cancel", "Every x minutes", InputType.DecimalNumber);

                            if (!FrequencyOfTask.Ok)
                            {
                                FrequencyLabel.Text = "";

                                return;
                            }

                            FrequencyOfTaskValue = Convert.ToDouble(FrequencyOfTask.Value);

                            var beforeOrAfter = "";

                            // The returned text is stored in BeforeAfterValue before being
                            // checked, so a cancel leaves that field holding the cancel button's
                            // text "Cancel".
                            string action = await UserDialogs.Instance.ActionSheetAsync("At which point of the shift do you want the task to trigger?", "Cancel", null, null, new string[] { "before the end of the shift", "after the start of the shift" });

                            beforeOrAfter = action;
                            BeforeAfterValue = beforeOrAfter;

                            // The comparison is with the cancel text passed to the action sheet
                            // above; changing one string without the other would let a cancel
                            // through as a position.
                            if (BeforeAfterValue == "Cancel")
                            {
                                FrequencyLabel.Text = "";

                                return;
                            }

                            // A frequency of "20" with "after the start of the shift" gives "This
                            // task will occur 20 minutes after the start of the shift."
                            FrequencyLabel.Text = "This task will occur " + FrequencyOfTask.Value + " minutes " + BeforeAfterValue + ".";
                            break;

                        case "Once during shift at:":
                            // The picker opens as a dialog. ShowAsync is awaited until it closes,
                            // and Ok then tells a confirmed choice from a dismissal.
                            var timePicker = new TimePicker(new TimePickerConfig()
                            {
                                HeaderText = "Task Time",
                                PickerMode = Syncfusion.SfPicker.XForms.PickerMode.Dialog
                            });
                            await timePicker.ShowAsync();

                            if (!timePicker.Ok)
                            {
                                FrequencyLabel.Text = "";

                                return;
                            }

                            // Only the time is stored for this type; DateOfTaskValue keeps any
                            // earlier value.
                            TimeOfTaskValue = timePicker.SelectedTime;

                            // The label repeats the same time twice: once as the trigger time and
                            // once as the condition the shift must cover.
                            FrequencyLabel.Text = "This task will occur at " + TimeOfTaskValue.ToString() + " for any shift where " + TimeOfTaskValue.ToString() + " falls between the shift start and shift finish.";
                            break;

                        case "Daily:":
                            // Daily asks for a start date and then a time. The date is stored, but
                            // the summary below shows only the time.
                            var dailyDatePicker = new DatePicker(new DatePickerConfig()
                            {
                                HeaderText = "Task Start Date",
                                PickerMode = Syncfusion.SfPicker.XForms.PickerMode.Dialog
                            });
                            // Dismissing the date dialog returns before the time dialog opens, so
                            // TimeOfTaskValue stays as it was.
                            await dailyDatePicker.ShowAsync();

                            if (!dailyDatePicker.Ok)
                            {
                                FrequencyLabel.Text = "";

                                return;
                            }

                            DateOfTaskValue = dailyDatePicker.SelectedDate;

                            var dailyTimePicker = new TimePicker(new TimePickerConfig()
                            {
                                HeaderText = "Task Time",
                                PickerMode = Syncfusion.SfPicker.XForms.PickerMode.Dialog
                            });
                            // A second picker for the time; cancelling it leaves the new
                            // DateOfTaskValue already stored.
                            await dailyTimePicker.ShowAsync();

                            if (!dailyTimePicker.Ok)
                            {
                                FrequencyLabel.Text = "";

                                return;
                            }

                            TimeOfTaskValue = dailyTimePicker.SelectedTime;

                            FrequencyLabel.Text = "This task will occur daily at " + TimeOfTaskValue.ToString() + " for any shift where " + TimeOfTaskValue.ToString() + " falls between the shift start and shift finish.";
                            break;

                        case "Weekly:":
                            // For weekly recurrence, only the weekday of the chosen start date is
                            // used in the summary.
                            var weeklyDatePicker = new DatePicker(new DatePickerConfig()
                            {
                                HeaderText = "Task Start Date",
                                PickerMode = Syncfusion.SfPicker.XForms.PickerMode.Dialog
                            });
                            await weeklyDatePicker.ShowAsync();

                            if (!weeklyDatePicker.Ok)
                            {
                                FrequencyLabel.Text = "";

                                return;
                            }

                            DateOfTaskValue = weeklyDatePicker.SelectedDate;

                            if (!weeklyDatePicker.Ok)
                            {
                                FrequencyLabel.Text = "";

                                return;
                            }

                            DateOfTaskValue = weeklyDatePicker.SelectedDate;

                            var weeklyTimePicker = new TimePicker(new TimePickerConfig()
                            {
                                HeaderText = "Task Time",
                                PickerMode = Syncfusion.SfPicker.XForms.PickerMode.Dialog
                            });
                            await weeklyTimePicker.ShowAsync();

                            if (!weeklyTimePicker.Ok)
                            {
                                FrequencyLabel.Text = "";

                                return;
                            }

                            TimeOfTaskValue = weeklyTimePicker.SelectedTime;

                            // The weekday comes from DateOfTaskValue.DayOfWeek. A Tuesday gives
                            // "weekly on a Tuesday at …" with the chosen time in both places.
                            FrequencyLabel.Text = "This task will occur weekly on a " + DateOfTaskValue.DayOfWeek.ToString() + " at " + TimeOfTaskValue.ToString() + " for any shift that starts before and finishes after " + TimeOfTaskValue.ToString() + " on a " + DateOfTaskValue.DayOfWeek.ToString() + ".";
                            break;

                        case "Monthly:":
                            // Monthly follows the same date-then-time order as daily, and
                            // cancelling either step blanks the label.
                            var monthlyDatePicker = new DatePicker(new DatePickerConfig()
                            {
                                HeaderText = "Task Start Date",
                                PickerMode = Syncfusion.SfPicker.XForms.PickerMode.Dialog
                            });
                            await monthlyDatePicker.ShowAsync();

                            if (!monthlyDatePicker.Ok)
                            {
                                FrequencyLabel.Text = "";

                                return;
                            }

                            DateOfTaskValue = monthlyDatePicker.SelectedDate;

                            var monthlyTimePicker = new TimePicker(new TimePickerConfig()
                            {
                                HeaderText = "Task Time",
                                PickerMode = Syncfusion.SfPicker.XForms.PickerMode.Dialog
                            });
                            await monthlyTimePicker.ShowAsync();

                            if (!monthlyTimePicker.Ok)
                            {
                                FrequencyLabel.Text = "";

                                return;
                            }

                            TimeOfTaskValue = monthlyTimePicker.SelectedTime;

                            suffix = "";

                            // Chooses the ordinal ending for the day of the month. Days 1, 21 and
                            // 31 take "st", 2 and 22 take "nd", 3 and 23 take "rd", and every
                            // other day takes "th". So 22 gives "22nd" and 11, 12 and 13 give
                            // "11th", "12th" and "13th".
                            switch (DateOfTaskValue.Day)
                            {
                                case 1:
                                case 21:
                                case 31:
                                    suffix = "st";
                                    break;

                                case 2:
                                case 22:
                                    suffix = "nd";
                                    break;

                                case 3:
                                case 23:
                                    suffix = "rd";
                                    break;

                                default:
                                    suffix = "th";
                                    break;
                            }

                            // A date on the 3rd gives "monthly on the 3rd at … on the 3rd."
                            FrequencyLabel.Text = "This task will occur monthly on the " + DateOfTaskValue.Day.ToString() + suffix + " at " + TimeOfTaskValue.ToString() + " for any shift that starts and finishes after " + TimeOfTaskValue.ToString() + " on the " + DateOfTaskValue.Day.ToString() + suffix + ".";
                            break;

                        case "Quarterly:":
                            // Quarterly uses the same prompts as monthly; only the summary wording
                            // differs.
                            var quarterlyDatePicker = new DatePicker(new DatePickerConfig()
                            {
                                HeaderText = "Task Start Date",
                                PickerMode = Syncfusion.SfPicker.XForms.PickerMode.Dialog
                            });
                            await quarterlyDatePicker.ShowAsync();

                            if (!quarterlyDatePicker.Ok)
                            {
                                FrequencyLabel.Text = "";

                                return;
                            }

                            DateOfTaskValue = quarterlyDatePicker.SelectedDate;

                            var quarterlyTimePicker = new TimePicker(new TimePickerConfig()
                            {
                                HeaderText = "Task Time",
                                PickerMode = Syncfusion.SfPicker.XForms.PickerMode.Dialog
                            });
                            await quarterlyTimePicker.ShowAsync();

                            if (!quarterlyTimePicker.Ok)
                            {
                                FrequencyLabel.Text = "";

                                return;
                            }

                            TimeOfTaskValue = quarterlyTimePicker.SelectedTime;

                            suffix = "";

                            // The same ordinal table as the monthly case, applied to the quarterly
                            // start day.
                            switch (DateOfTaskValue.Day)
                            {
                                case 1:
                                case 21:
                                case 31:
                                    suffix = "st";
                                    break;

                                case 2:
                                case 22:
                                    suffix = "nd";
                                    break;

                                case 3:
                                case 23:
                                    suffix = "rd";
                                    break;

                                default:
                                    suffix = "th";
                                    break;
                            }

                            // The summary names only the day of the month plus "every quarter";
                            // the month of the start date is stored but not shown.
                            FrequencyLabel.Text = "This task will occur quarterly on the " + DateOfTaskValue.Day.ToString() + suffix + " at " + TimeOfTaskValue.ToString() + " for any shift that starts and finishes after " + TimeOfTaskValue.ToString() + " on the " + DateOfTaskValue.Day.ToString() + suffix + " every quarter.";
                            break;

                        case "Annually:":
                            // Annual recurrence also stores the month, and the summary shows it.
                            var annualDatePicker = new DatePicker(new DatePickerConfig()
                            {
                                HeaderText = "Task Start Date",
                                PickerMode = Syncfusion.SfPicker.XForms.PickerMode.Dialog
                            });
                            await annualDatePicker.ShowAsync();

                            if (!annualDatePicker.Ok)
                            {
                                FrequencyLabel.Text = "";

                                return;
                            }

                            DateOfTaskValue = annualDatePicker.SelectedDate;

                            var annualTimePicker = new TimePicker(new TimePickerConfig()
                            {
                                HeaderText = "Task Time",
                                PickerMode = Syncfusion.SfPicker.XForms.PickerMode.Dialog
                            });
                            await annualTimePicker.ShowAsync();

                            if (!annualTimePicker.Ok)
                            {
                                FrequencyLabel.Text = "";

                                return;
                            }

                            TimeOfTaskValue = annualTimePicker.SelectedTime;

                            suffix = "";

                            // The same ordinal table again, for the annual start day.
                            switch (DateOfTaskValue.Day)
                            {
                                case 1:
                                case 21:
                                case 31:
                                    suffix = "st";
                                    break;

                                case 2:
                                case 22:
                                    suffix = "nd";
                                    break;

                                case 3:
                                case 23:
                                    suffix = "rd";
                                    break;

                                default:
                                    suffix = "th";
                                    break;
                            }

                            // The month is shown as its number, not its name, so a start date of 5
                            // March reads "on the 5th of 3".
                            FrequencyLabel.Text = "This task will occur Annually on the " + DateOfTaskValue.Day.ToString() + suffix + " of " + DateOfTaskValue.Month.ToString() + " at " + TimeOfTaskValue.ToString() + " for any shift that starts and finishes after " + TimeOfTaskValue.ToString() + " on the " + DateOfTaskValue.Day.ToString() + suffix + " of " + DateOfTaskValue.Month.ToString() + " Annually.";
                            break;

                        case "Bi-Annually:":
                            // Bi-annual uses the same date and time prompts as annual, with the
                            // month shown as a number as well.
                            var biannualDatePicker = new DatePicker(new DatePickerConfig()
                            {
                                HeaderText = "Task Start Date",
                                PickerMode = Syncfusion.SfPicker.XForms.PickerMode.Dialog
                            });
                            await biannualDatePicker.ShowAsync();

                            if (!biannualDatePicker.Ok)
                            {
                                FrequencyLabel.Text = "";

                                return;
                            }

                            DateOfTaskValue = biannualDatePicker.SelectedDate;

                            var biannualTimePicker = new TimePicker(new TimePickerConfig()
                            {
                                HeaderText = "Task Time",
                                PickerMode = Syncfusion.SfPicker.XForms.PickerMode.Dialog
                            });
                            await biannualTimePicker.ShowAsync();

                            if (!biannualTimePicker.Ok)
                            {
                                FrequencyLabel.Text = "";

                                return;
                            }

                            TimeOfTaskValue = biannualTimePicker.SelectedTime;

                            suffix = "";

                            // The same ordinal table, for the bi-annual start day.
                            switch (DateOfTaskValue.Day)
                            {
                                case 1:
                                case 21:
                                case 31:
                                    suffix = "st";
                                    break;

                                case 2:
                                case 22:
                                    suffix = "nd";
                                    break;

                                case 3:
                                case 23:
                                    suffix = "rd";
                                    break;

                                default:
                                    suffix = "th";
                                    break;
                            }

                            // The summary names one day and month. How the second yearly
                            // occurrence is placed is not decided here.
                            FrequencyLabel.Text = "This task will occur bi-annually on the " + DateOfTaskValue.Day.ToString() + suffix + " of " + DateOfTaskValue.Month.ToString() + " at " + TimeOfTaskValue.ToString() + " for any shift that starts and finishes after " + TimeOfTaskValue.ToString() + " on the " + DateOfTaskValue.Day.ToString() + suffix + " of " + DateOfTaskValue.Month.ToString() + " bi-annually.";
                            break;

                        // An unrecognised item text changes neither the stored values nor the
                        // label.
                        default:
                            break;
                    }

                }
            }
            catch (Exception ex)
            {
                // Any exception from the prompts or the parsing is prefixed with the handler
                // context and written to the audit log. The label stays as it was when the failure
                // happened.
                var errmsg = "There was an error whilst selecting a recurrence type (Manage Tasking): " + ex.Message;
                new Audit().AuditLog(errmsg); return;
            }
        }

        // event to filter the tasks list
        public void TaskSearch_OnTextChanged(Object sender, TextChangedEventArgs e)
        {
            // update crashlytics
            try
            {
                // The search handler reports itself to crash reporting in the same way, ignoring
                // failures.
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("taskSearch_OnTextChanged, ManageTasking");
            }
            catch
            {

            }

            // move iterate trough tasks, grouped by task type (security, cleaning, etc), test task description using lowered
            // text new value, if the text is in any of the task names then add it to the tasks list
            var tasks = new List<NFCAll>();

            // Filtering always starts from the full GroupedTasks set rather than the list
            // currently shown, so deleting characters widens the results again.
            foreach (Grouping<string, NFCAll> taskGroup in GroupedTasks)
            {
                foreach (NFCAll task in taskGroup)
                {
                    // The lowercased description and group text are joined before matching, so a
                    // query can span the join. A null NewTextValue matches nothing and gives an
                    // empty list. An empty string is contained in every text, so it shows all
                    // tasks.
                    if ((e.NewTextValue != null) && (task.TaskDescription.ToLower() + task.GroupDescription.ToLower()).Contains(e.NewTextValue.ToLower()))
                    {
                        // Matches are collected in GroupedTasks order. The query below regroups
                        // them by GroupDescription, with groups in the order they are first met
                        // and keys typed as object.
                        tasks.Add(task);
                    }
                }
            }

            // set the observable collection datasource to the listview
            var grouped = new ObservableCollection<Grouping<object, NFCAll>>(
                from task in tasks
                group task by task.GroupDescription into taskGroup
                select new Grouping<object, NFCAll>(taskGroup.Key, taskGroup)
            );

            // bind listview
            ViewTasksGrid.ItemsSource = grouped;
        }

        // event to handle the charge to site selection
        private async void SiteToCharge_Focused(object sender, EventArgs e)
        {
            // update crashlytics
            try
            {
                // The site handler reports itself to crash reporting, ignoring failures.
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("SiteToCharge_Focused, ManageTasking");
            }
            catch
            {

            }

            // reset the sie listview as it will contain the staff member list from when searching for staff
            SiteListView.ItemsSource = null;

            // Focus is dropped straight away, so the picker is not left focused while the site
            // overlay takes over the selection.
            SiteToChargePicker.Unfocus();
            // Venues load only while MySites is empty. If a load leaves it empty, the next focus
            // tries again.
            if (MySites.Count == 0)
                await LoadVenues();
            // The list is bound only after any load has finished. IsSiteToCharge marks that the
            // overlay is choosing the site to charge, as opposed to a staff search.
            SiteListView.ItemsSource = MySites;
            IsSiteToCharge = true;
            // Opacity is set to 0 before the view is made visible, so it appears through a 250 ms
            // fade from fully transparent rather than flashing in.
            SiteView.Opacity = 0;
            SiteView.IsVisible = true;
            await SiteView.FadeTo(1, 250);
        }

        // event to handle search of staff
        private async void StaffSearch_Clicked(object sender, EventArgs e)
        {
            // update crashlytics
            try
            {
                // The staff search handler reports itself to crash reporting, ignoring failures.
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("StaffSearch_Clicked, ManageTasking");
            }
            catch
            {

            }

            // Declared before the try so the catch can reach it. It stays null if the failure
            // happens before the loading dialog is created, which is why the catch uses a
            // null-conditional call.
            IProgressDialog load = null;

            try
            {
                // The search box and MyItems are cleared first, so earlier search text or leftover
                // entries do not filter or mix with the staff list.
                SearchPickableItems.Text = "";
                MyItems.Clear();

                load = UserDialogs.Instance.Loading("Getting Staff", null, null, true, null);

                // Staff are fetched only while MyStaff is empty; later searches reuse the list
                // already loaded.
                if (MyStaff.Count == 0)
                {
                    await GetStaff();
                }

                // Copies every staff entry into MyItems, the collection the searchable overlay is
                // bound to, while MyStaff itself stays as loaded.
                MyStaff.ForEach(x =>
                {
                    MyItems.Add(x);
                });

                // The loading dialog is hidden before the overlay appears. If an earlier step
                // throws, the catch hides it instead.
                load.Hide();

                // IsStaffSearch marks the shared searchable overlay as being used for a staff
                // search.
                IsStaffSearch = true;

                SearchableListView.ItemsSource = MyItems;

                // The same hide, show and fade sequence as the site overlay, so the view fades in
                // from transparent over 250 ms.
                SearchableView.Opacity = 0;
                SearchableView.IsVisible = true;
                await SearchableView.FadeTo(1, 250);
            }
            catch
            {
                // On any failure only the loading dialog is hidden. No message is shown and the
                // overlay keeps its earlier state.
                load?.Hide();
            }
        }
    }
}
