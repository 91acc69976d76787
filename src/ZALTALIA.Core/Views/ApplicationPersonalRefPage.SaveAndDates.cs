using System;
using System.Collections.ObjectModel;
using ZALTALIA.Core.Controls;
using Plugin.Media.Abstractions;
using Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core
{
	public partial class ApplicationPersonalRefPage : ContentPage
	{
		/// <summary>
		/// Returning true consumes the hardware back press, so the back button never leaves this
		/// page. A failure to log is ignored.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			try
			{
				DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnBackButtonPressed, ApplicationPersonalRefPage");
			}
			catch
			{

			}
			return true;
		}

		/// <summary>
		/// Only a Button with ClassId "PersonalReferenceHistorySave" saves anything. Any other
		/// sender does nothing, and a sender that is not a Button ends in the catch below.
		/// </summary>
		public async void SaveClicked(System.Object sender, EventArgs e)
		{
			try
			{
				DependencyService.Get<ICrashlytics>().UpdateCrashlytics("SaveClicked, ApplicationPersonalRefPage");
			}
			catch
			{

			}
			try
			{
				//Declare string to check what button was pushed
				string LeButtonName;

				//Get ButtonName based off button push
				LeButtonName = (sender as Button).ClassId;

				//Create new Personal Reference Object
				PersonalReferences CurrentPersonalReferences = new PersonalReferences();

				// Checks to ensure the correct button has been pressed
				if (LeButtonName != null && LeButtonName == "PersonalReferenceHistorySave")
				{

					//Checks to see if we're Adding or Editing
					//If Adding create new object of Personal Reference
					if (WhichID == 0)
					{
						//Gets the relationship from the Picker Item
						if (PersonalRelationshipPicker.SelectedItem != null)
						{
							// A null selection leaves the property unchanged. The index below is
							// stored even when it is -1.
							CurrentPersonalReferences.PersonalRelationship = PersonalRelationshipPicker.SelectedItem.ToString();
						}

						//Gets the relationship Index from the Picker Item
						CurrentPersonalReferences.PersonalRelationshipIndex =
							PersonalRelationshipPicker.SelectedIndex;

						//Gets the county from the Picker Item
						if (CountyPicker.SelectedItem != null)
						{
							CurrentPersonalReferences.County = CountyPicker.SelectedItem.ToString();
						}

						//Gets the county Index from the Picker Item
						CurrentPersonalReferences.CountyIndex = CountyPicker.SelectedIndex;

						//Gets the country from the Picker Item
						if (CountryPicker.SelectedItem != null)
						{
							CurrentPersonalReferences.Country = CountryPicker.SelectedItem.ToString();
						}
						//Gets the country Index from the Picker Item
						CurrentPersonalReferences.CountryIndex = CountryPicker.SelectedIndex;

						//Gets the Start Date picker Item
						if (StartDateInput.Text != null)
						{
							// Parsed with the current culture. The text is always written in long
							// date "D" form, so it must round-trip in that culture. Text that
							// cannot be parsed throws and aborts the save before the reference is
							// added.
							CurrentPersonalReferences.KnownSince = Convert.ToDateTime(StartDateInput.Text);
						}

						//Gets inputs and sets them to the current object
						CurrentPersonalReferences.ReferenceForename = ForenameInput.Text;
						CurrentPersonalReferences.ReferenceSurname = SurenameInput.Text;
						CurrentPersonalReferences.EmailAddress = EmailInput.Text;
						CurrentPersonalReferences.PhoneNo = PhoneNoInput.Text;
						CurrentPersonalReferences.AddressLineOne = AddressOneInput.Text;
						CurrentPersonalReferences.AddressLineTwo = AddressTwoInput.Text;
						CurrentPersonalReferences.Town = TownInput.Text;
						CurrentPersonalReferences.Postcode = PostcodeInput.Text;
						CurrentPersonalReferences.District = DistrictInput.Text;
						CurrentPersonalReferences.HouseNameNo = HouseNameNoInput.Text;

						// Sets the local id and adds the object to the observable collection
						CurrentPersonalReferences.LocalID = LocalID;
						// Post-increment gives each added reference a distinct LocalID, which the
						// edit branch matches against WhichID.
						LocalID++;
						PersonalReferences.Add(CurrentPersonalReferences);


					}
					else
					{

						//Loops each object in the observable collection
						foreach (PersonalReferences item in PersonalReferences)
						{
							//Finds object where the local id is the same as in our object - on add we set this so can be used to find edit
							if (item.LocalID == WhichID)
							{

								//Gets the relationship from the Picker Item
								if (PersonalRelationshipPicker.SelectedItem != null)
								{
									// Every item whose LocalID equals WhichID is updated. If none
									// matches, nothing changes, but the form is still reset below.
									item.PersonalRelationship = PersonalRelationshipPicker.SelectedItem.ToString();
								}

								//Gets the relationship Index from the Picker Item
								item.PersonalRelationshipIndex =
									PersonalRelationshipPicker.SelectedIndex;

								//Gets the county from the Picker Item
								if (CountyPicker.SelectedItem != null)
								{
									item.County = CountyPicker.SelectedItem.ToString();
								}

								//Gets the county Index from the Picker Item
								item.CountyIndex = CountyPicker.SelectedIndex;

								//Gets the country from the Picker Item
								if (CountryPicker.SelectedItem != null)
								{
									item.Country = CountryPicker.SelectedItem.ToString();
								}
								//Gets the country Index from the Picker Item
								item.CountryIndex = CountryPicker.SelectedIndex;

								//Gets the Start Date picker Item
								if (StartDateInput.Text != null)
								{
									item.KnownSince = Convert.ToDateTime(StartDateInput.Text);
								}

								//Gets inputs and sets them to the current object
								item.ReferenceForename = ForenameInput.Text;
								item.ReferenceSurname = SurenameInput.Text;
								item.EmailAddress = EmailInput.Text;
								item.PhoneNo = PhoneNoInput.Text;
								item.AddressLineOne = AddressOneInput.Text;
								item.AddressLineTwo = AddressTwoInput.Text;
								item.Town = TownInput.Text;
								item.Postcode = PostcodeInput.Text;
								item.District = DistrictInput.Text;
								item.HouseNameNo = HouseNameNoInput.Text;

							}
						}
					}

					//Resets what ID was hit
					WhichID = 0;

					//Save to the application memory so it doesnt become a null reference

					if (!Application.Current.Properties.ContainsKey("PersonalReferences"))
					{
						// The empty collection added here is replaced on the next line, so the
						// stored value is always this page's collection.
						Application.Current.Properties.Add("PersonalReferences", new ObservableCollection<PersonalReferences>());
						Application.Current.Properties["PersonalReferences"] = PersonalReferences;
					}
					else
					{
						Application.Current.Properties["PersonalReferences"] = PersonalReferences;
					}
					
					//Reload the Listview source
					PersonalReferencesListView.ItemsSource = null;
					// Clearing the source first forces a rebind, so rows edited in place are
					// redrawn.
					PersonalReferencesListView.ItemsSource = PersonalReferences;

					// Hides The Popup frame
					await PersonalReferenceHistoryframe.FadeTo(0, 250, null);
					// Hidden only after the fade finishes, so the transparent frame does not stay
					// in the layout.
					PersonalReferenceHistoryframe.IsVisible = false;

					// -1 clears the selection so the next add starts blank.
					PersonalRelationshipPicker.SelectedIndex = -1;
					CountyPicker.SelectedIndex = -1;
					CountryPicker.SelectedIndex = -1;

					// Today's date in "D" form, the same format the date picker writes and the
					// save parses.
					StartDateInput.Text = DateTime.Now.ToString("D");
					ForenameInput.Text = "";
					SurenameInput.Text = "";
					EmailInput.Text = "";
					PhoneNoInput.Text = "";
					AddressOneInput.Text = "";
					DistrictInput.Text = "";
					AddressTwoInput.Text = "";
					TownInput.Text = "";
					PostcodeInput.Text = "";
					HouseNameNoInput.Text = "";

				}
			}
			catch (Exception Error)
			{
				// Errors are only audited and never shown to the user. If one occurs, the popup
				// stays open and keeps its values.
				string Message = "There was an error whilst clicking save (Application Personal Refs Page): " + Error.Message;
				var audit = new Audit();
				audit.AuditLog(Message);
			}
		}

		async void StartDateInput_Focused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
		{
			// Unfocus first so the entry can raise Focused again on the next tap.
			StartDateInput.Unfocus();
			ZALTALIA.Core.Controls.DatePicker DateResult = new ZALTALIA.Core.Controls.DatePicker(new DatePickerConfig { HeaderText = "Address From" });
			await DateResult.ShowAsync();
			// A cancelled picker leaves the previous date text unchanged.
			if (DateResult.Ok)
				StartDateInput.Text = DateResult.SelectedDate.ToString("D");
		}
	}
}
