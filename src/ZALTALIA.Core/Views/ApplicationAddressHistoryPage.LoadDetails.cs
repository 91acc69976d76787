/*
 * Fills an address-history page: it waits for the country and county name lists to appear in
 * Settings, binds them to two pickers, then, if a staff or inspected staff ID is set, fetches that
 * person's address history and shows it in a list. Each fetched address gets a local ID and picker
 * indices found by matching its county and country names against the loaded lists, so both lists
 * must load first. CloseClicked either clears the edit form or toggles the pending-delete mark on
 * the address whose LocalID equals WhichID, then rebinds the list and hides the edit frame. Errors
 * go to the audit log instead of the user.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ZALTALIA.Core.Helpers;
using Com.OneSignal;
using Newtonsoft.Json.Linq;
using Plugin.Iconize;
using Rg.Plugins.Popup.Extensions;
using Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core
{
	public partial class ApplicationAddressHistoryPage
	{
		/// <summary>
		/// Runs as async void, so callers cannot await it; each stage catches its own exceptions.
		/// </summary>
		async void LoadDetails()
		{
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("LoadDetails, ApplicationAddressHistoryPage");
            }
            catch { }

			var Counties = new List<string>();
			var Countries = new List<string>();

			try
			{
				// Polls every 250 ms until Settings.Countries is non-empty; while it stays empty
				// the method goes no further.
				while(Settings.Countries == "")
				{
					await Task.Delay(250);
				}
			
				// Only each item's Name is kept, and its position here becomes the picker index
				// used for matching below.
				foreach (JObject item in JArray.Parse(Settings.Countries).Children()) {
                    Utils.FixedList ourCountries = item.ToObject<Utils.FixedList>();
					Countries.Add(ourCountries.Name);
    			}

				CountryPicker.ItemsSource = Countries;
			}
			catch(Exception ex)
			{
				string errorMsg = "There was an error whilst loading countries (Application Address History Page): " + ex.Message;
				Audit whatHappened = new Audit();
				whatHappened.AuditLog(errorMsg);
			}

			// Kept in its own try so a country failure still lets counties load.
			try{
				while(Settings.Counties == "")
				{
					await Task.Delay(250);
				}
			
				foreach (JObject item in JArray.Parse(Settings.Counties).Children()) {
                    Utils.FixedList ourCounties = item.ToObject<Utils.FixedList>();
					Counties.Add(ourCounties.Name);
    			}

				CountyPicker.ItemsSource = Counties;
			}
			catch(Exception ex)
			{
				string errorMsg = "There was an error whilst loading counties (Application Address History Page): " + ex.Message;
				Audit whatHappened = new Audit();
				whatHappened.AuditLog(errorMsg);
			}

			if(Settings.StaffID != 0 || Settings.InspectStaffID != 0)
			{
				NavigationPage.SetHasNavigationBar(this, false);

				HistoricalAddresses = new ObservableCollection<Address>();
				try
				{
					var AccessURI = "https://api.portal.example/service/Application/GetAddressHistory/" + Settings.CoDB + "/" + Settings.StaffID;

					// An inspected staff ID takes precedence over the user's own StaffID.
					if(Settings.InspectStaffID != 0)
						AccessURI = "https://api.portal.example/service/Application/GetAddressHistory/" + Settings.CoDB + "/" + Settings.InspectStaffID;

					HttpResponseMessage Res = await LetsGetData.GetDataAuth(AccessURI);
					var Data = await Res.Content.ReadAsStringAsync();
					// On a non-success status nothing is added and the list's ItemsSource is left
					// unchanged.
					if (Res.IsSuccessStatusCode) {
						// Local IDs start at 1, so a WhichID of 0 matches no address.
						int adrsLocalID = 1;
						var pos = 0;
						foreach (JObject item in JArray.Parse(Data).Children()) {
                            Utils.Address Adrs = item.ToObject<Utils.Address>();
							Adrs.LocalID = adrsLocalID;
							// -1 stays when no name matches. For Counties ["A","B","C"] and County
							// "B" the loop sets 1; it does not stop early, so with duplicate names
							// the last match wins.
							Adrs.CountyIndex = -1;
							Adrs.CountryIndex = -1;

							pos = 0;
							foreach(string ourCounty in Counties)
							{
								if(Adrs.County == ourCounty)
									Adrs.CountyIndex = pos;

								pos++;
							}

							pos = 0;
							foreach(string ourCountry in Countries)
							{
								if(Adrs.Country == ourCountry)
									Adrs.CountryIndex = pos;

								pos++;
							}

							Adrs.BackgroundColour = Color.FromHex(Settings.Primary);
							Adrs.ToDelete = false;
                            HistoricalAddresses.Add(Adrs);

							adrsLocalID++;

							// After the loop this holds the AddressSince of the last address in
							// response order.
							LastDateSince = Adrs.AddressSince;
    			        }
						// Next free local ID: three addresses leave LocalID at 4.
						LocalID = adrsLocalID;

						// Publishes the collection under "AddressHistory" in the application
						// properties, replacing any earlier value.
						if(!Application.Current.Properties.ContainsKey("AddressHistory"))
			            {
			                Application.Current.Properties.Add("AddressHistory", new ObservableCollection<Address>());
			                Application.Current.Properties["AddressHistory"] = HistoricalAddresses;
			            }else{
			                Application.Current.Properties["AddressHistory"] = HistoricalAddresses;
			            }

						// Setting null first makes the list rebind to the new collection.
						AddressHistoryListView.ItemsSource = null;
                        AddressHistoryListView.ItemsSource = HistoricalAddresses;
					}
				}
				catch(Exception ex)
				{
					string errorMsg = "There was an error whilst loading user history (Application Address History Page): " + ex.Message;
					Audit whatHappened = new Audit();
					whatHappened.AuditLog(errorMsg);
				}
			}
        }
        async void CloseClicked(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("CloseClicked, ApplicationAddressHistoryPage");
            }
            catch { }

            try{
                // A sender that is not an IconButton gives null here, and the exception is logged
                // below.
                String classId = (sender as IconButton).ClassId;

                AddressHistoryListView.ItemsSource = null;

                switch (classId)
                {
                    case "AddressHistoryClose":
						WhichID = 0;
						ResidenceTypePicker.SelectedIndex = -1;
						AddressOneInput.Text = "";
						HouseNameNoInput.Text = "";
						PostcodeInput.Text = "";
						AddressTwoInput.Text = "";
						CountyPicker.SelectedIndex = -1;
						TownInput.Text = "";
						CountryPicker.SelectedIndex = -1;
						DistrictInput.Text = "";
                        break;
                    case "AddressHistoryDelete":
                        // An unmarked match is marked with the Accent colour after the user
                        // confirms; an already marked match is unmarked without asking.
                        foreach (Address adrs in HistoricalAddresses) {
							if(!adrs.ToDelete && adrs.LocalID == WhichID)
							{
								var Confirmed = await UserDialogs.Instance.ConfirmAsync("Are you sure you wish to remove this reference? You have to finish your changes to finalise this deletion.", "Delete Reference", "Yes", "No");
								// WhichID is checked again because it can change while the dialog
								// is awaited.
								if(Confirmed && adrs.LocalID == WhichID)
								{
									adrs.ToDelete = true;
									adrs.BackgroundColour = Color.FromHex(Settings.Accent);
									break;
								}
							}else{

								if(adrs.LocalID == WhichID)
								{
									adrs.ToDelete = false;
									adrs.BackgroundColour = Color.FromHex(Settings.Primary);
									break;
								}
							}
                        }
						
						break;
                }

                // Rebinding after the null above redraws rows whose colours changed.
                AddressHistoryListView.ItemsSource = HistoricalAddresses;

                // Fades the frame out before hiding it, then re-enables adding an address.
                await AddressHistoryframe.FadeTo(0, 250);
                AddressHistoryframe.IsVisible = false;
                AddAddressButton.IsEnabled = true;
            } catch (Exception ex) {
                string errorMsg = "There was an error whilst close click (Application Address History Page): " + ex.Message;
                Audit whatHappened = new Audit();
                whatHappened.AuditLog(errorMsg);
            }
        }
    }
}
