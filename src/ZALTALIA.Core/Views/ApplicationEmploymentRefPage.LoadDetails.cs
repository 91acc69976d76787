/*
 * Fills the country and county pickers from JSON lists held in Settings. Then, when a staff or
 * inspected-staff ID is set, it downloads that person's employment history and turns each entry
 * into an EmploymentReferences item. Each item gets a sequential local ID, picker indices and
 * status text, and the collection is bound to the list view and stored in application properties.
 * CloseClicked runs when the edit frame is closed. It either clears the form or toggles the
 * deletion mark on the entry whose LocalID equals WhichID, then rebinds the list and hides the
 * frame.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using Acr.UserDialogs;
using Utils;
using Newtonsoft.Json.Linq;
using ZALTALIA.Core.Helpers;
using Rg.Plugins.Popup.Extensions;
using Plugin.Iconize;

namespace ZALTALIA.Core
{
    public partial class ApplicationEmploymentRefPage : ContentPage
    {
        private async void LoadDetails()
        {
            // Any failure in the crash-reporting call is swallowed, so reporting problems cannot
            // stop the page from loading.
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("LoadDetails, ApplicationEmploymentRefPage"); } catch { }
            List<string> CountyList = new List<string>();
            List<string> CountryList = new List<string>();
            // Polls every 250 ms and goes no further until the countries JSON has been stored in
            // Settings. The county list below is awaited the same way.
            while (Settings.Countries == "")
                await Task.Delay(250);
            // A parse failure is only logged. CountryList may then be partly filled and the picker
            // left unset, and the history loop below still matches against whatever names were
            // added.
            try
            {
                foreach (var Country in JArray.Parse(Settings.Countries).Children<JObject>())
                {
                    FixedList CountryDetails = Country.ToObject<FixedList>();
                    CountryList.Add(CountryDetails.Name);
                }
                CountryPicker.ItemsSource = CountryList;
            }
            catch (Exception ex)
            {
                string text = "There was an error whilst selecting country (Application employement Refs Page): " + ex.Message;
                new Audit().AuditLog(text);
            }

            while (Settings.Counties == "")
                await Task.Delay(250);
            try
            {
                foreach (var County in JArray.Parse(Settings.Counties).Children<JObject>())
                {
                    FixedList CDetails = County.ToObject<FixedList>();
                    CountyList.Add(CDetails.Name);
                }
                CountyPicker.ItemsSource = CountyList;
            }
            catch (Exception ex)
            {
                string text = "There was an error whilst selecting county (Application employement Refs Page): " + ex.Message;
                new Audit().AuditLog(text);
            }
            // History is only fetched when a staff ID or an inspected-staff ID is non-zero.
            // Otherwise the navigation bar stays visible and the collection is not replaced.
            if (Settings.StaffID != 0 || Settings.InspectStaffID != 0)
            {
                NavigationPage.SetHasNavigationBar(this, false);
                EmploymentReferences = new ObservableCollection<EmploymentReferences>();
                try
                {
                    string url = "https://www.portal.example/app/Application/GetEmploymentHistory/" + Settings.CoDB + "/" + Settings.StaffID;
                    // A non-zero InspectStaffID takes precedence over StaffID, so the inspected
                    // person's history is requested instead.
                    if (Settings.InspectStaffID != 0)
                        url = "https://www.portal.example/app/Application/GetEmploymentHistory/" + Settings.CoDB + "/" + Settings.InspectStaffID;
                    var Response = await LetsGetData.GetDataAuth(url);
                    var Data = await Response.Content.ReadAsStringAsync();
                    // A non-success response leaves the list view and stored collection untouched,
                    // and nothing is logged.
                    if (Response.IsSuccessStatusCode)
                    {
                        // Local IDs start at 1, which leaves WhichID 0 free to mean that no entry
                        // is selected.
                        int count = 1;
                        int repeat;
                        foreach (var HS in JArray.Parse(Data).Children<JObject>())
                        {
                            repeat = 0;
                            EmploymentReferences History = HS.ToObject<EmploymentReferences>();
                            History.LocalID = count;
                            // Converts the county name into its picker position. For example, with
                            // CountyList A, B, C and County B, CountyIndex becomes 1. If a name
                            // appears twice, the last position wins. With no match, the index
                            // keeps its deserialized value.
                            foreach (string value in CountyList)
                            {
                                if (History.County == value)
                                    History.CountyIndex = repeat;
                                repeat++;
                            }
                            repeat = 0;
                            foreach (string value in CountryList)
                            {
                                if (History.Country == value)
                                    History.CountryIndex = repeat;
                                repeat++;
                            }
                            // Maps the numeric status to its display text. Values outside 0 to 10
                            // leave EmploymentStatus as it came from the JSON.
                            switch (History.EmploymentStatusIndex)
                            {
                                case 0: History.EmploymentStatus = "Employed"; break;
                                case 1: History.EmploymentStatus = "Self Employed"; break;
                                case 2: History.EmploymentStatus = "Apprenticeship"; break;
                                case 3: History.EmploymentStatus = "Student"; break;
                                case 4: History.EmploymentStatus = "Internship"; break;
                                case 5: History.EmploymentStatus = "Agency Worker"; break;
                                case 6: History.EmploymentStatus = "Unemployed - DWP Benefits"; break;
                                case 7: History.EmploymentStatus = "Unemployed - No Benefit Claims"; break;
                                case 8: History.EmploymentStatus = "Unpaid Carer or Parent"; break;
                                case 9: History.EmploymentStatus = "Travelling Abroad"; break;
                                case 10: History.EmploymentStatus = "Volunteering"; break;
                            }
                            // The primary colour marks an entry that is not flagged for deletion.
                            // CloseClicked swaps this for the accent colour when an entry is
                            // flagged.
                            History.BackgroundColour = Color.FromHex(Settings.Primary);
                            History.ToDelete = false;
                            EmploymentReferences.Add(History);
                            count++;
                            // After the loop this holds the EmployedSince of the last entry in
                            // server order, not necessarily the latest date.
                            LastDateSince = History.EmployedSince;
                        }
                        // LocalID ends one past the highest ID assigned. Three entries get IDs 1,
                        // 2 and 3 and leave LocalID at 4; an empty array leaves it at 1.
                        LocalID = count;
                        // In both branches the key ends up referring to this page's collection.
                        // The empty collection added first is replaced at once.
                        if(!Application.Current.Properties.ContainsKey("EmploymentReferences"))
                        {
                            Application.Current.Properties.Add("EmploymentReferences", new ObservableCollection<EmploymentReferences>());
                            Application.Current.Properties["EmploymentReferences"] = EmploymentReferences;
                        }
                        else
                        {
                            Application.Current.Properties["EmploymentReferences"] = EmploymentReferences;
                        }
                        // Clearing ItemsSource before assigning it again forces the list view to
                        // rebind to the collection.
                        EmploymentReferencesListView.ItemsSource = null;
                        EmploymentReferencesListView.ItemsSource = EmploymentReferences;
                    }
                    Response = null;
                }
                catch (Exception ex)
                {
                    string text = "There was an error whilst loading employment history (Application employement Refs Page): " + ex.Message;
                    new Audit().AuditLog(text);
                }
            }
        }
        private async void CloseClicked(object sender, EventArgs e)
        {
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("CloseClicked, ApplicationEmploymentRefPage"); } catch { }
            try
            {
                // If the sender is not an IconButton, the cast yields null and reading ClassId
                // throws. That exception is caught and logged below.
                var text = (sender as IconButton).ClassId;
                // The list is unbound here and rebound after the switch, so colour changes made to
                // entries are redrawn.
                EmploymentReferencesListView.ItemsSource = null;
                switch (text)
                {
                    case "EmploymentReferenceClose":
                        // Setting WhichID to 0 deselects the entry, since no loaded entry has
                        // LocalID 0. The picker and text resets that follow leave the form blank
                        // for its next use.
                        WhichID = 0;
                        EmploymentStatusPicker.SelectedIndex = -1;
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
                        DistrictInput.Text = "";
                        break;
                    // Toggles the mark on the selected entry. Marking it needs confirmation;
                    // unmarking an already-marked entry does not. The entry stays in the
                    // collection either way, only flagged.
                    case "EmploymentReferenceDelete":
                        foreach (EmploymentReferences History in EmploymentReferences)
                        {
                            // Declining the confirmation leaves the entry unchanged, and the loop
                            // moves on without touching any other entry.
                            if (!History.ToDelete && History.LocalID == WhichID)
                            {
                                var confirmDelete = await UserDialogs.Instance.ConfirmAsync("Are you sure you wish to remove this reference? You have to finish your changes to finalise this deletion.", "Delete Reference", "Yes", "No");
                                if (confirmDelete)
                                {
                                    if (History.LocalID == WhichID)
                                    {
                                        History.ToDelete = true;
                                        History.BackgroundColour = Color.FromHex(Settings.Accent);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // Reached for non-matching entries and for the matching entry when
                                // it is already flagged. The ID check limits the change to the
                                // latter, which is cleared and given back its primary colour.
                                if (History.LocalID == WhichID)
                                {
                                    History.ToDelete = false;
                                    History.BackgroundColour = Color.FromHex(Settings.Primary);
                                    break;
                                }
                            }
                        }
                        break;
                }
                EmploymentReferencesListView.ItemsSource = EmploymentReferences;
                // The frame fades out over 250 ms and is then hidden, for every ClassId including
                // ones not handled above.
                await EmploymentReferenceHistoryframe.FadeTo(0, 250);
                EmploymentReferenceHistoryframe.IsVisible = false;
            }
            catch (Exception ex)
            {
                string text1 = "There was an error whilst close clicked (Application employement Refs Page): " + ex.Message;
                new Audit().AuditLog(text1);
            }
        }
    }
}
