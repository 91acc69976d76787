/*
 * Saves the address entry form into the in-memory address history list, either appending a new
 * entry or updating the entry whose LocalID equals WhichID. It then stores that list under the
 * "AddressHistory" key of the application property dictionary, rebinds the list view, and hides
 * and clears the form. The two date fields are filled by modal date pickers opened on focus, which
 * write long date text that SaveClicked later reads back with DateTime.Parse. WhichID is the
 * shared mode flag: zero means a new address, any other value selects an existing one, and each
 * completed save resets it to zero.
 */
using System;
using System.Collections.ObjectModel;
using ZALTALIA.Core.Controls;
using Utils;
using Xamarin.Forms;

namespace ZALTALIA.Core
{
    public partial class ApplicationAddressHistoryPage : ContentPage
    {
        /// <summary>
        /// Acts only when the sender's ClassId is "AddressHistorySave"; any other sender does
        /// nothing. Any exception, including a date that cannot be parsed, is written to the audit
        /// log and shown as an alert, and the form then stays open with its entries intact.
        /// </summary>
        public async void SaveClicked(object sender, EventArgs e)
        {
            //save for address history
            try
            {
                //for server to track crashes
                try
                {
                    // A failure to reach crash reporting is ignored so that it never blocks the
                    // save.
                    DependencyService.Get<ICrashlytics>().UpdateCrashlytics("SaveClicked, ApplicationAddressHistoryPage");
                }
                catch
                {
                    // ignored
                }

                var name = (sender as Button).ClassId;
                var ahObject = new Address();

                //using the class Name Of The Button
                if (name == "AddressHistorySave")
                {
                    //new address
                    if (WhichID == 0)
                    {
                        if (ResidenceTypePicker.SelectedItem != null)
                        {
                            ahObject.ResidenceType = ResidenceTypePicker.SelectedItem.ToString();
                        }

                        ahObject.AddressLineOne = AddressOneInput.Text;
                        // DateTime.Parse throws if the field is empty or unreadable, for example
                        // when no "Address Until" date was picked, so the new object is never
                        // added to the list.
                        ahObject.AddressTo = DateTime.Parse(DateToInput.Text);
                        ahObject.HouseNameNo = HouseNameNoInput.Text;
                        ahObject.Postcode = PostcodeInput.Text;
                        ahObject.AddressLineTwo = AddressTwoInput.Text;
                        ahObject.AddressSince = DateTime.Parse(DateSinceInput.Text);
                        // Keeps the From date of the address saved most recently.
                        LastDateSince = DateTime.Parse(DateSinceInput.Text);

                        if (CountyPicker.SelectedItem != null)
                        {
                            ahObject.County = CountyPicker.SelectedItem.ToString();
                        }

                        ahObject.Town = TownInput.Text;

                        if (CountryPicker.SelectedItem != null)
                        {
                            ahObject.Country = CountryPicker.SelectedItem.ToString();
                        }

                        ahObject.District = DistrictInput.Text;

                        // SelectedIndex is -1 when nothing is picked, and it is stored even then,
                        // while the matching text property is left unset.
                        ahObject.CountryIndex = CountryPicker.SelectedIndex;
                        ahObject.CountyIndex = CountyPicker.SelectedIndex;
                        ahObject.ResidenceIndex = ResidenceTypePicker.SelectedIndex;
                        // The new address takes the current counter value, and the counter then
                        // moves up so the next new address gets a different id.
                        ahObject.LocalID = LocalID;
                        LocalID++;

                        HistoricalAddresses.Add(ahObject);
                    }
                    else
                    {
                        // Updates in place every entry whose LocalID matches WhichID; if none
                        // matches, nothing changes but the form still closes. If a date parse
                        // throws here, the fields already assigned on that entry keep their new
                        // values.
                        foreach (var address in HistoricalAddresses)
                        {
                            if (address.LocalID == WhichID)
                            {
                                if (ResidenceTypePicker.SelectedItem != null)
                                {
                                    address.ResidenceType = ResidenceTypePicker.SelectedItem.ToString();
                                }

                                address.AddressLineOne = AddressOneInput.Text;
                                address.AddressTo = DateTime.Parse(DateToInput.Text);
                                address.HouseNameNo = HouseNameNoInput.Text;
                                address.Postcode = PostcodeInput.Text;
                                address.AddressLineTwo = AddressTwoInput.Text;
                                address.AddressSince = DateTime.Parse(DateSinceInput.Text);
                                LastDateSince = DateTime.Parse(DateSinceInput.Text);

                                if (CountyPicker.SelectedItem != null)
                                {
                                    address.County = CountyPicker.SelectedItem.ToString();
                                }

                                address.Town = TownInput.Text;

                                address.CountryIndex = CountryPicker.SelectedIndex;

                                if (CountryPicker.SelectedItem != null)
                                {
                                    address.Country = CountryPicker.SelectedItem.ToString();
                                }

                                address.District = DistrictInput.Text;

                                address.ResidenceIndex = ResidenceTypePicker.SelectedIndex;

                                address.CountyIndex = CountyPicker.SelectedIndex;
                            }
                        }
                    }

                    // Resets to add mode so that the next time the form opens it creates a new
                    // address.
                    WhichID = 0;

                    // Both branches end with the key holding the HistoricalAddresses collection
                    // itself; on the first save the key is added first and then overwritten.
                    if (!Application.Current.Properties.ContainsKey("AddressHistory"))
                    {
                        Application.Current.Properties.Add("AddressHistory", new ObservableCollection<Address>());
                        Application.Current.Properties["AddressHistory"] = HistoricalAddresses;
                    }
                    else
                    {
                        Application.Current.Properties["AddressHistory"] = HistoricalAddresses;
                    }

                    // Clearing ItemsSource first makes the ListView read the collection again, so
                    // in-place edits to an existing entry are shown.
                    AddressHistoryListView.ItemsSource = null;
                    AddressHistoryListView.ItemsSource = HistoricalAddresses;

                    // The fade is awaited so the frame is hidden only after the animation ends.
                    await AddressHistoryframe.FadeTo(0);
                    AddressHistoryframe.IsVisible = false;
                    AddAddressButton.IsEnabled = true;
                    ResidenceTypePicker.SelectedIndex = -1;

                    // The two date fields are not cleared, so they keep their last values for the
                    // next entry.
                    AddressOneInput.Text = "";
                    HouseNameNoInput.Text = "";
                    PostcodeInput.Text = "";
                    AddressTwoInput.Text = "";
                    CountyPicker.SelectedIndex = -1;
                    TownInput.Text = "";
                    CountryPicker.SelectedIndex = -1;
                    DistrictInput.Text = "";
                }
            }
            catch (Exception ex)
            {
                string message =
                    "There was an error whilst save click (Application Address History Page): " + ex.Message;
                var audit = new Audit();
                audit.AuditLog(message);
                await DisplayAlert("Error", "The address could not be saved. Please check the dates entered and try again.", "OK");
            }
        }

        /// <summary>
        /// Returning true cancels the default back navigation, so the hardware back button does
        /// nothing on this page apart from the crash-tracking call.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                //for server to track crashes
                try
                {
                    DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnBackButtonPressed, ApplicationAddressHistory");
                }
                catch
                {
                    // ignored
                }
            }
            catch
            {
                // ignored
            }

            return true;
        }
        
        private async void DateSinceInput_Focused(object sender, FocusEventArgs e)
        {
            // Unfocusing at once stops the user from typing into the field, so its text only comes
            // from the picker.
            DateSinceInput.Unfocus();
            
            var content = new Controls.DatePicker(new DatePickerConfig() {HeaderText = "Address From"});

            await content.ShowAsync();

            // If the picker is cancelled, the field keeps its previous text.
            if (!content.Ok) return;
            
            // "D" gives the culture's long date pattern, and DateTime.Parse in SaveClicked reads
            // it back under the same culture.
            DateSinceInput.Text = content.SelectedDate.ToString("D");     
        }
    
        private async void DateToInput_Focused(object sender, FocusEventArgs e)
        {
            DateToInput.Unfocus();
            
            var content = new Controls.DatePicker(new DatePickerConfig() {HeaderText = "Address Until"});

            await content.ShowAsync();

            if (!content.Ok) return;
            
            // Same flow as the From field: on Ok the chosen date is written as long date text, and
            // on cancel the field is left unchanged.
            DateToInput.Text = content.SelectedDate.ToString("D");     
        }
    }
}
