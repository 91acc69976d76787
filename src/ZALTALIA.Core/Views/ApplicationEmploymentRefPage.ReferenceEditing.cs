/*
 * Code-behind handlers for a page where the user lists employment references: tapping a row loads
 * it into an edit frame, the add button opens the same frame empty, and save either appends a new
 * entry or updates the chosen one. The page fields WhichID, LocalID and CurrentlyEmployedHere link
 * these handlers. WhichID is 0 while adding and holds the selected entry's LocalID while editing.
 * LocalID is the ID the next new entry gets. After each save the collection is stored in
 * Application.Current.Properties under "EmploymentReferences" and the ListView is rebound. Each
 * handler first records a breadcrumb through the ICrashlytics dependency service, then logs any
 * failure through Audit rather than letting it escape.
 */
using ZALTALIA.Core.Controls;
using ZALTALIA.Core.Helpers;
using Plugin.Iconize;
using System;
using System.Collections.ObjectModel;
using System.Net.NetworkInformation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core
{
    public partial class ApplicationEmploymentRefPage : ContentPage
    {
        async void EmploymentReferencesListViewSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {

                // The breadcrumb call has its own empty catch, so a missing or failing
                // crash-reporting service never stops the handler from running.
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("EmploymentreferencesListViewSelected, ApplicationEmploymentRefPage");

            }
            catch
            {

            }

            try
            {

                // Clearing SelectedItem at the end of this handler raises the event again with a
                // null item; this return ends that second call.
                if (e.SelectedItem == null)
                {
                    return;
                }

                var item = ((ListView)sender).SelectedItem as Utils.EmploymentReferences;

                // The stored indexes, not the stored text values, restore the pickers, so they
                // must still match the picker item order used when the entry was saved.
                EmploymentStatusPicker.SelectedIndex = item.EmploymentStatusIndex;
                WageFrequencyPicker.SelectedIndex = item.WageFrequencyIndex;
                EmploymentTypePicker.SelectedIndex = item.EmploymentTypeIndex;
                CountyPicker.SelectedIndex = item.CountyIndex;
                CountryPicker.SelectedIndex = item.CountryIndex;

                // Dates are shown in the long date "D" format, which SaveClicked later reads back
                // with DateTime.Parse.
                EndDateInput.Text = item.EmployedTo.ToString("D");
                StartDateInput.Text = item.EmployedSince.ToString("D");

                CompanyNameInput.Text = item.CompanyName;
                ForenameInput.Text = item.ReferenceForename;
                SurnameInput.Text = item.ReferenceSurname;
                EmailInput.Text = item.EmailAddress;
                PhoneNoInput.Text = item.PhoneNo;
                AddressOneInput.Text = item.AddressLineOne;
                AddressTwoInput.Text = item.AddressLineTwo;
                TownInput.Text = item.Town;
                PostcodeInput.Text = item.Postcode;
                JobTitleInput.Text = item.JobTitle;
                FinalWageInput.Text = item.FinalWage;
                QuestionEditor.Text = item.RolesAndResponsibilities;

                // A non-zero WhichID tells SaveClicked to update this entry rather than add a new
                // one.
                WhichID = item.LocalID;
                HouseNameNoInput.Text = item.HouseNameNo;

                // For a current job the stored end date is replaced with today's date and locked,
                // the same state TickBoxClicked produces when ticked.
                if (item.CurrentlyEmployedHere)
                {
                    if (Device.RuntimePlatform == "iOS")
                    {
                        this.TickBoxButton.Text = "Yes";
                    }
                    else
                    {
                        this.TickBoxButton.Text = "md-check-box";
                    }

                    CurrentlyEmployedHere = true;
                    EndDateInput.Text = DateTime.Now.ToString("D");
                    EndDateInput.IsEnabled = false;
                }
                else
                {
                    ResetCurrentlyEmployedTick();
                }
                
                // Deleting is offered to area managers for any entry, and to everyone else only
                // while DateContacted is empty or holds the literal text "(null)".
                if(Settings.AreaManager || (string.IsNullOrEmpty(item.DateContacted) || item.DateContacted == "(null)"))
                {
                    EmploymentRefDelete.IsVisible = true;
                }
                else
                {
                    EmploymentRefDelete.IsVisible = false;
                }

                // Opacity is set to 0 before the frame is shown so it fades in from invisible
                // instead of flashing at full opacity.
                EmploymentReferenceHistoryframe.Opacity = 0;
                EmploymentReferenceHistoryframe.IsVisible = true;
                await EmploymentReferenceHistoryframe.FadeTo(1, 250);

                ((ListView)sender).SelectedItem = null;
            }
            catch (Exception ex)
            {
                var FailMessage = "There was an error whilst selecting an item (Application employment ref Page): " + ex.Message;
                new Audit().AuditLog(FailMessage);
            }
        }

        async void AddEmploymentReferenceClicked(object sender, EventArgs e)
        {
            try
            {

                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("AddEmploymentReferenceClicked, ApplicationEmploymentRefPage");

            }
            catch
            {

            }

            try
            {

                // SaveClicked gives each new entry the current LocalID and then increments it, so
                // LocalID - 1 matches the entry added most recently. If LastDateSince holds a real
                // value (not DateTime's default), the form is pre-filled with that date as the end
                // and one month earlier as the start. AddMonths clamps the day, so day 31 becomes
                // day 30 when the previous month has 30 days.
                foreach (var Emp in EmploymentReferences)
                {
                    if (Emp.LocalID == LocalID - 1 && LastDateSince != Convert.ToDateTime("01/01/0001 00:00:00"))
                    {
                        EndDateInput.Text = LastDateSince.ToString("D");
                        StartDateInput.Text = LastDateSince.AddMonths(-1).ToString("D");
                    }
                }


                // WhichID is not changed here, so it keeps whatever value the last save left,
                // which is 0.
                EmploymentReferenceHistoryframe.Opacity = 0;
                EmploymentReferenceHistoryframe.IsVisible = true;
                
                await EmploymentReferenceHistoryframe.FadeTo(1, 250);


            }
            catch (Exception ex)
            {
                var FailMessage = "There was an error whilst adding employment reference click (Application employement Refs Page): " + ex.Message;
                new Audit().AuditLog(FailMessage);
            }
        }

        public async void SaveClicked(object sender, EventArgs e)
        {
            try
            {

                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("SaveClicked, ApplicationEmploymentRefPage");

            }
            catch
            {

            }

            try
            {

                // ClassId picks which save this is; only "EmploymentReferenceHistorySave" is
                // handled, and any other sender does nothing.
                var Event = (sender as Button).ClassId;


                var temp = new Utils.EmploymentReferences();

                if (Event != null)
                {
                    if (Event == "EmploymentReferenceHistorySave")
                    {
                        // A WhichID of 0 means the frame was opened by the add button, so a new
                        // entry is built.
                        if(WhichID == 0)
                        {
                            // Picker text is copied only when an item is selected, but the index
                            // is always copied, so an unselected picker stores -1 and leaves the
                            // text field unset.
                            if (EmploymentStatusPicker.SelectedItem != null)
                            {
                                temp.EmploymentStatus = EmploymentStatusPicker.SelectedItem.ToString();
                            }
                            temp.EmploymentStatusIndex = EmploymentStatusPicker.SelectedIndex;

                            if (WageFrequencyPicker.SelectedItem != null)
                            {
                                temp.WageFrequency = WageFrequencyPicker.SelectedItem.ToString();
                            }
                            temp.WageFrequencyIndex = WageFrequencyPicker.SelectedIndex;

                            if (EmploymentTypePicker.SelectedItem != null)
                            {
                                temp.EmploymentType = EmploymentTypePicker.SelectedItem.ToString();
                            }
                            temp.EmploymentTypeIndex = EmploymentTypePicker.SelectedIndex;

                            if (CountyPicker.SelectedItem != null)
                            {
                                temp.County = CountyPicker.SelectedItem.ToString();
                            }
                            temp.CountyIndex = CountyPicker.SelectedIndex;

                            if (CountryPicker.SelectedItem != null)
                            {
                                temp.Country = CountryPicker.SelectedItem.ToString();
                            }
                            temp.CountryIndex = CountryPicker.SelectedIndex;

                            // If a date box holds text DateTime.Parse cannot read, the exception
                            // is logged by the catch below, no entry is added and the frame stays
                            // open.
                            temp.EmployedTo = DateTime.Parse(EndDateInput.Text);
                            temp.EmployedSince = DateTime.Parse(StartDateInput.Text);
                            temp.CompanyName = CompanyNameInput.Text;
                            temp.ReferenceForename = ForenameInput.Text;
                            temp.ReferenceSurname = SurnameInput.Text;
                            temp.EmailAddress = EmailInput.Text;
                            temp.PhoneNo = PhoneNoInput.Text;
                            temp.AddressLineOne = AddressOneInput.Text;
                            temp.AddressLineTwo = AddressTwoInput.Text;
                            temp.Town = TownInput.Text;
                            temp.Postcode = PostcodeInput.Text;
                            temp.JobTitle = JobTitleInput.Text;
                            temp.FinalWage = FinalWageInput.Text;
                            temp.RolesAndResponsibilities = QuestionEditor.Text;
                            temp.LocalID = LocalID;
                            temp.HouseNameNo = HouseNameNoInput.Text;
                            temp.CurrentlyEmployedHere = CurrentlyEmployedHere;


                            // Incrementing after the assignment keeps IDs unique among entries
                            // added here, and lets AddEmploymentReferenceClicked find this entry
                            // as LocalID - 1.
                            LocalID = LocalID + 1;


                            EmploymentReferences.Add(temp);
                        }
                        else
                        {

                            // The match is by LocalID, and every entry with that ID is overwritten
                            // with the form values.
                            foreach (var Emp in EmploymentReferences)
                            {
                                if (Emp.LocalID == WhichID)
                                {
                                    if (EmploymentStatusPicker.SelectedItem != null)
                                    {
                                        Emp.EmploymentStatus = EmploymentStatusPicker.SelectedItem.ToString();
                                    }
                                    Emp.EmploymentStatusIndex = EmploymentStatusPicker.SelectedIndex;

                                    if (WageFrequencyPicker.SelectedItem != null)
                                    {
                                        Emp.WageFrequency = WageFrequencyPicker.SelectedItem.ToString();
                                    }
                                    Emp.WageFrequencyIndex = WageFrequencyPicker.SelectedIndex;

                                    if (EmploymentTypePicker.SelectedItem != null)
                                    {
                                        Emp.EmploymentType = EmploymentTypePicker.SelectedItem.ToString();
                                    }
                                    Emp.EmploymentTypeIndex = EmploymentTypePicker.SelectedIndex;

                                    if (CountyPicker.SelectedItem != null)
                                    {
                                        Emp.County = CountyPicker.SelectedItem.ToString();
                                    }
                                    Emp.CountyIndex = CountyPicker.SelectedIndex;

                                    if (CountryPicker.SelectedItem != null)
                                    {
                                        Emp.Country = CountryPicker.SelectedItem.ToString();
                                    }
                                    Emp.CountryIndex = CountryPicker.SelectedIndex;

                                    // A parse failure here stops the update part-way: the picker
                                    // values above are already written to Emp, but the remaining
                                    // fields are not.
                                    Emp.EmployedTo = DateTime.Parse(EndDateInput.Text);
                                    Emp.EmployedSince = DateTime.Parse(StartDateInput.Text);
                                    Emp.CompanyName = CompanyNameInput.Text;
                                    Emp.ReferenceForename = ForenameInput.Text;
                                    Emp.ReferenceSurname = SurnameInput.Text;
                                    Emp.EmailAddress = EmailInput.Text;
                                    Emp.PhoneNo = PhoneNoInput.Text;
                                    Emp.AddressLineOne = AddressOneInput.Text;
                                    Emp.AddressLineTwo = AddressTwoInput.Text;
                                    Emp.Town = TownInput.Text;
                                    Emp.Postcode = PostcodeInput.Text;
                                    Emp.JobTitle = JobTitleInput.Text;
                                    Emp.FinalWage = FinalWageInput.Text;
                                    Emp.RolesAndResponsibilities = QuestionEditor.Text;
                                    Emp.HouseNameNo = HouseNameNoInput.Text;
                                    Emp.CurrentlyEmployedHere = CurrentlyEmployedHere;
                                }
                            }

                        }

                        // Setting WhichID back to 0 makes the next open of the frame an add,
                        // unless a row is selected first.
                        WhichID = 0;

                        // Both branches end with the key holding this page's collection itself;
                        // the empty collection added first is replaced straight away.
                        if (!Application.Current.Properties.ContainsKey("EmploymentReferences"))
                        {
                            Application.Current.Properties.Add("EmploymentReferences", new ObservableCollection<Utils.EmploymentReferences>());
                            Application.Current.Properties["EmploymentReferences"] = EmploymentReferences;
                        }
                        else
                        {
                            Application.Current.Properties["EmploymentReferences"] = EmploymentReferences;
                        }


                        // Setting ItemsSource to null and then back makes the ListView rebind its
                        // rows, so edits made in place to existing entries appear.
                        EmploymentReferencesListView.ItemsSource = null;
                        EmploymentReferencesListView.ItemsSource = EmploymentReferences;



                        // The fade-out runs to completion before the frame is hidden and the
                        // inputs are cleared.
                        await EmploymentReferenceHistoryframe.FadeTo(0, 250);
                        EmploymentReferenceHistoryframe.IsVisible = false;



                        //Clear inputs now, in case we go back in history
                        EmploymentStatusPicker.SelectedIndex = -1;
                        // A SelectedIndex of -1 leaves each picker with no selection, which the
                        // save code above stores as -1.
                        WageFrequencyPicker.SelectedIndex = -1;
                        EmploymentTypePicker.SelectedIndex = -1;
                        CountyPicker.SelectedIndex = -1;
                        CountryPicker.SelectedIndex = -1;
                        CompanyNameInput.Text = "";
                        ForenameInput.Text = "";
                        SurnameInput.Text = "";
                        EmailInput.Text = "";
                        PhoneNoInput.Text = "";
                        AddressOneInput.Text = "";
                        AddressTwoInput.Text = "";
                        TownInput.Text = "";
                        PostcodeInput.Text = "";
                        JobTitleInput.Text = "";
                        FinalWageInput.Text = "";
                        QuestionEditor.Text = "";
                        HouseNameNoInput.Text = "";
                        // The tick box is reset here as well, so a new entry does not inherit
                        // "currently employed" from the previous one.
                        ResetCurrentlyEmployedTick();

                        //Do not clear the Start and End date inputs

                    }
                }

            }
            catch (Exception ex)
            {
                var FailMessage = "There was an error whilst save click (Application employement Refs Page): " + ex.Message;
                new Audit().AuditLog(FailMessage);
            }
        }

        public async void TickBoxClicked(object sender, EventArgs e)
        {
            try
            {

                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("TickBoxClicked, ApplicationEmploymentRefPage");

            }
            catch
            {

            }

            try
            {

                // The page flag is the toggle state; the button text only shows it. On iOS the
                // text is "Yes"/"No", and on other platforms it is an icon name.
                if (CurrentlyEmployedHere == false)
                {
                    if (Device.RuntimePlatform == "iOS")
                    { 
                        this.TickBoxButton.Text = "Yes";
                    }
                    else
                    {
                        this.TickBoxButton.Text = "md-check-box";
                    }
                    CurrentlyEmployedHere = true;

                    // A current job has no end date, so today's date is filled in and the box is
                    // locked, which also blocks the end date picker.
                    EndDateInput.Text = DateTime.Now.ToString("D");
                    EndDateInput.IsEnabled = false;
                }
                else if (CurrentlyEmployedHere == true)
                {
                    // Unticking re-enables the end date but leaves today's date in it until the
                    // user picks another.
                    ResetCurrentlyEmployedTick();
                }
                
            }
            catch (Exception ex)
            {
                // Unlike the other handlers, this one also shows an alert after logging, so the
                // user knows the tick may not have changed.
                var FailMessage = "There was an error whilst ticking legally entitled to drive (Application Page): " + ex.Message;
                new Audit().AuditLog(FailMessage);

                await DisplayAlert("Alert", "There was an error whilst changing your selection.", "Ok");
            }
        }

        /// <summary>
        /// ResetCurrentlyEmployedTick is shared by row selection, save and unticking, so the button
        /// text, the flag and the end date lock always change together.
        /// </summary>
        private void ResetCurrentlyEmployedTick()
        {
            this.TickBoxButton.Text = Device.RuntimePlatform == "iOS" ? "No" : "md-check-box-outline-blank";
            CurrentlyEmployedHere = false;
            EndDateInput.IsEnabled = true;
        }

        protected override bool OnBackButtonPressed()
        {
            //Custom event, return true tells the OS to ignore it, false for default handling
            try
            {

                // The breadcrumb is the only thing done here; the result does not depend on it.
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnBackButtonPressed, ApplicationEmploymentRefPage");

            }
            catch
            {

            }

            // Returning true on every press means the hardware back button never leaves this page.
            return true;
        }

        async void StartDateInput_Focused(object sender, FocusEventArgs e)
        {
            // Unfocusing at once keeps the keyboard from opening, so the box can be filled only
            // through the date picker dialog.
            StartDateInput.Unfocus();

            Controls.DatePicker DateResult = new Controls.DatePicker(new DatePickerConfig { HeaderText = "Start Date" });
            // ShowAsync is awaited until the dialog closes; Ok is false when it was dismissed, and
            // the existing text is then kept.
            await DateResult.ShowAsync();
            if (!DateResult.Ok)
            {
                return;
            }

            // The "D" format matches the one SaveClicked parses and the one used when an entry is
            // loaded.
            StartDateInput.Text = DateResult.SelectedDate.ToString("D");

        }

        async void EndDateInput_Focused(object sender, FocusEventArgs e)
        {
            // As with the start date, focus is dropped so that typing is replaced by the dialog;
            // when the box is disabled for a current job, this handler is not reached.
            EndDateInput.Unfocus();

            Controls.DatePicker DateResult = new Controls.DatePicker(new DatePickerConfig { HeaderText = "End Date" });
            await DateResult.ShowAsync();
            if (!DateResult.Ok)
            {
                return;
            }

            // A cancelled dialog returns above and keeps the end date, including a date pre-filled
            // by AddEmploymentReferenceClicked.
            EndDateInput.Text = DateResult.SelectedDate.ToString("D");

        }
    }

}
