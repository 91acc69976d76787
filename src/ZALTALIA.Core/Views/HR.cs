/*
 * Shows the company's staff list and lets the user act on one staff member: call them, call their
 * next of kin or manager, regenerate their pin, open their details or vetting documents, or
 * photograph and upload an outstanding vetting document. For users with the absence-approval
 * permission, a toolbar item reveals a holiday panel. There the user picks a start and end date,
 * the matching holiday requests are fetched, and each one can be accepted, declined or deleted,
 * after which the list is fetched again. OnAppearing fills MyItems through GatherStaffAsync, and
 * SelectDates sets RangeFrom and RangeTo before it calls GatherHolidayRequestsAsync. TakePhoto
 * hands its result back to UploadVettingDocs through the shared PhotoUrl field. Nearly every
 * method first records a breadcrumb through ICrashlytics and ignores any failure there, and errors
 * are written to the Audit log rather than thrown to the caller.
 */
using Acr.UserDialogs;
using ZALTALIA.Core.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HR : ContentPage
    {
		/// <summary>
		/// Holds the most recent formatted start or end string from SelectDates just before it is
		/// converted to a DateTime.
		/// </summary>
		private string TempDateTime;
		/// <summary>
		/// Start of the chosen holiday range as "yyyy-MM-dd", with no time part, so it converts to
		/// midnight.
		/// </summary>
		private string StartDate;
		/// <summary>
		/// End of the chosen range, always formatted with a fixed 23:59:00 time so the range covers
		/// most of the last day.
		/// </summary>
		private string EndDate;
		/// <summary>
		/// Base64 text of the last captured photo, or null. TakePhoto sets it, and
		/// UploadVettingDocs clears it before each capture.
		/// </summary>
		private string PhotoUrl;

		/// <summary>
		/// Start and end of the range as local DateTimes, used to work out the Unix-second bounds
		/// and the end picker's minimum date.
		/// </summary>
		private DateTime PassedTimeStart;
		private DateTime PassedTimeEnd;

		private DateTime DOB;
		private DateTime SIA;

		/// <summary>
		/// Today's date as "dd-MM-yyyy", captured once when the page is built rather than when a
		/// picker is shown; SelectDates falls back to it when a picker is not confirmed.
		/// </summary>
		private string TempStartDate = DateTime.Now.ToString("dd-MM-yyyy");
		private string TempEndDate = DateTime.Now.ToString("dd-MM-yyyy");

		/// <summary>
		/// Backing collection for listView. It is cleared and refilled on every staff fetch.
		/// </summary>
		private ObservableCollection<HRDetails> MyItems = new ObservableCollection<HRDetails>();
		/// <summary>
		/// Backing collection for HolidayListView. The field shares its name with its item type, so
		/// inside this class the bare name refers to this collection.
		/// </summary>
		private ObservableCollection<HolidayRequests> HolidayRequests = new ObservableCollection<HolidayRequests>();
		private DateTime FocusedDateTime;
		/// <summary>
		/// Action sheet entries of the form "DocumentName ¬ ID" for documents with no received
		/// date; the ID part is parsed back out after the user picks one.
		/// </summary>
		private List<string> OutstandingDocuments = new List<string>();

		/// <summary>
		/// Inclusive range bounds in whole seconds since the Unix epoch, set by SelectDates and
		/// passed to GetHolidayRequests.
		/// </summary>
		private long RangeFrom;
		private long RangeTo;

		private long ViewedStaffID;

		private bool CanDrive;

		/// <summary>
		/// Result of splitting the chosen document entry on '¬': index 0 is the document name and
		/// index 1 is its ID text.
		/// </summary>
		private string[] Strings;

		/// <summary>
		/// Builds the page and, only for users allowed to approve absences, adds the toolbar item
		/// that toggles the holiday panel.
		/// </summary>
		public HR ()
		{
			try
			{
				// The breadcrumb call is wrapped on its own, so a missing or failing crash service
				// cannot stop the page from being built.
				DependencyService.Get<ICrashlytics>().UpdateCrashlytics("HR, HR");
			}
			catch
			{
				//We need to not do anything but catch!
			}
			// Creates the XAML controls such as listView, HolidayListView, HolidayFrame and
			// HolidayTitle that every other method touches.
			InitializeComponent ();

			try
			{
				// Without this permission no toolbar item is added, so the holiday panel can only
				// be opened from some other control.
				if (Settings.CanApproveAbsences == true)
				{
					this.ToolbarItems.Add(new ToolbarItem("Holiday Requests", "holidayrequests.png", async () =>
					{
						// The toolbar item toggles the panel. If the panel is showing, it fades
						// out over 250 ms and is hidden only after the fade completes.
						if (HolidayFrame.IsVisible)
						{
							await HolidayFrame.FadeTo(0, 250);
							HolidayFrame.IsVisible = false;
						}
						else
						{
							// Opacity is reset to 0 before the panel is made visible, so the
							// fade-in starts from transparent instead of flashing fully drawn.
							HolidayFrame.Opacity = 0;
							HolidayFrame.IsVisible = true;

							await HolidayFrame.FadeTo(1, 250);

							// The date pickers open only after the fade-in finishes, and choosing
							// dates is what loads the holiday list.
							await SelectDates();
						}
					}, ToolbarItemOrder.Default, 0));
				}
			}
			catch (Exception ex)
			{
				string Error = "There was an error whilst setting up HR (HR): " + ex.Message;
				Audit _audit = new Audit();
				_audit.AuditLog(Error);
			}
		}
		/// <summary>
		/// Reloads the staff list every time the page comes into view, including on return from
		/// another page, so edits made elsewhere show up.
		/// </summary>
		protected override async void OnAppearing()
		{
			await GatherStaffAsync();
		}

		//This can be used to refresh the list
		public async void StaffRefresh(object sender, EventArgs e)
		{
			try
			{
				DependencyService.Get<ICrashlytics>().UpdateCrashlytics("StaffRefresh, HR");
			}
			catch
			{
				//We need to not do anything but catch!
			}
			try
			{
				// Both lists are hidden while reloading. GatherStaffAsync shows only the staff
				// list again, so the holiday list stays hidden until dates are picked again.
				listView.IsVisible = false;
				HolidayListView.IsVisible = false;
				await GatherStaffAsync();
				// Turns off the pull-to-refresh spinner once the reload has finished, whatever its
				// outcome.
				listView.IsRefreshing = false;
			}
			catch (Exception ex)
			{
				string Error = "There was an error whilst refreshing staff (HR): " + ex.Message;
				Audit _audit = new Audit();
				_audit.AuditLog(Error);
			}
		}

		//This can gather our staff from the server
		public async Task GatherStaffAsync()
		{
			try
			{
				DependencyService.Get<ICrashlytics>().UpdateCrashlytics("GatherStaff, HR");
			}
			catch
			{
				//We need to not do anything but catch!
			}
			//Run a list gathering command
			IProgressDialog Loading = UserDialogs.Instance.Loading("Loading Staff", null, null, true, null);
			try
			{
				// Clearing first makes a reload replace the list instead of appending to it. If
				// the fetch then fails, the list is left empty.
				MyItems.Clear();

				FetchStaffData FetchList = new FetchStaffData();
				HttpResponseMessage Response = await FetchList.GetReturnDataAsync();

				// The body is read synchronously through Result here, and read again for the empty
				// check below.
				var HRDetailsJson = Response.Content.ReadAsStringAsync().Result;

				if (Response.IsSuccessStatusCode)
				{
					// An exact "[]" body means the server returned an empty array, which shows an
					// alert instead of an empty list; any other text is parsed as a JSON array.
					if (Response.Content.ReadAsStringAsync().Result != "[]")
					{
						// Each array element is deserialised to HRDetails and then copied field by
						// field into a new instance before it is added to MyItems.
						foreach (JObject content in JArray.Parse(HRDetailsJson).Children<JObject>())
						{
							HRDetails JsonResult = content.ToObject<HRDetails>();
							
							MyItems.Add(new HRDetails()
							{
								StaffID = JsonResult.StaffID,
								StaffName = JsonResult.StaffName,
								SortOrder = JsonResult.SortOrder,
								ContractedHours = JsonResult.ContractedHours,
								AreaManager = JsonResult.AreaManager,
								DepartmentName = JsonResult.DepartmentName,
								SiteName = JsonResult.SiteName,
								MobileNo = JsonResult.MobileNo,
								HREmail = JsonResult.HREmail,
								RoadTrafficNo = JsonResult.RoadTrafficNo,
								PermanentArea = JsonResult.PermanentArea,
								StaffLevel = JsonResult.StaffLevel,
								LineManager = JsonResult.LineManager,
								AreaManagerContact = JsonResult.AreaManagerContact,
								AreaManagerEmail = JsonResult.AreaManagerEmail,
								NextOfKin = JsonResult.NextOfKin,
								NextOfKinAddress = JsonResult.NextOfKinAddress,
								NextOfKinContact = JsonResult.NextOfKinContact,
								NextOfKinEmail = JsonResult.NextOfKinEmail,
								Mileage = JsonResult.Mileage,
								PaymentMethod = JsonResult.PaymentMethod,
								Manager = JsonResult.Manager,
								DateOfBirth = JsonResult.DateOfBirth,
								AddedBy = JsonResult.AddedBy,
								AddDate = JsonResult.AddDate,
								Active = JsonResult.Active,
								HolidayAllowance = JsonResult.HolidayAllowance,
								Photo = JsonResult.Photo,
								Landline = JsonResult.Landline,
								BankAccount = JsonResult.BankAccount,
								BankSortcode = JsonResult.BankSortcode,
								IBAN = JsonResult.IBAN,
								SWIFT = JsonResult.SWIFT,
								Currency = JsonResult.Currency,
								SIANumber = JsonResult.SIANumber,
								SIAExpiryDate = JsonResult.SIAExpiryDate,
								DBS = JsonResult.DBS,
								DBSExpiryDate = JsonResult.DBSExpiryDate,
								NameAndID = JsonResult.NameAndID,
								District = JsonResult.District,
								OutStandingDocs = JsonResult.OutStandingDocs
							});
						}

						// The list is rebound and shown only when at least one staff member came
						// back.
						listView.ItemsSource = MyItems;
						listView.IsVisible = true;
						Loading.Hide();
					}
					else
					{
						Loading.Hide();
						await DisplayAlert("Alert", "There is no staff for this company. Please go to staff dashboard and add staff", "Ok");
					}
				}
				else
				{
					Loading.Hide();
					await DisplayAlert("Alert", "There was an error whilst gathering staff. Please contact support or try again later.", "Ok");
				}
			}
			catch (Exception ex)
			{
				// On an exception the loading dialog is closed and an alert is shown before the
				// audit entry is written.
				Loading.Hide();
				await DisplayAlert("Alert", "There was an error whilst gathering staff when trying to use stuff in useless (HR Page). Please contact support", "Ok");
				string Error = "There was an error whilst gathering staff (HR): " + ex.Message;
				Audit _audit = new Audit();
				_audit.AuditLog(Error);
			}
			// This final Hide runs on every path, so the dialog is closed even if a branch above
			// returned early from its own Hide.
			Loading.Hide();
		}

		//This method deals with the list when an item is selected in it
		public async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			try
			{
				DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnItemSelected, HR");
			}
			catch
			{
				//We need to not do anything but catch!
			}
			//If the row tapped is nothing, end
			if (e.SelectedItem == null)
			{
				// Setting SelectedItem to null at the end of this handler raises the event again
				// with a null item, and this early return absorbs that second call.
				return;
			}

			try
			{
				//Fetch our currently selected object
				var SelectedMenu = sender as ListView;

				// The staff member is read from the ListView that raised the event, not from the
				// event arguments.
				var Staff = SelectedMenu.SelectedItem as HRDetails;

				//Bring up our action sheet
				string answer = "";
					// The sheet's options depend on permissions. With both flags set the user sees
					// seven actions, with only CanManageStaff five, and otherwise just the three
					// call options.
					if (Settings.CanManageStaff == true && Settings.CanViewUploadedDocuments == true)
					{
						answer = await DisplayActionSheet("Staff Member: " + Staff.StaffName, "Cancel", null, "Regenerate " + Staff.StaffName + "'s Pin", "Call " + Staff.StaffName, "Call " + Staff.StaffName + "'s Next of Kin", "Call " + Staff.StaffName + "'s Manager", "View Staff Details", "View vetting documents for " + Staff.StaffName + ".", "Upload vetting documents for " + Staff.StaffName + ".");
					}
					else if (Settings.CanManageStaff == true)
					{
						answer = await DisplayActionSheet("Staff Member: " + Staff.StaffName, "Cancel", null, "Regenerate " + Staff.StaffName + "'s Pin", "Call " + Staff.StaffName, "Call " + Staff.StaffName + "'s Next of Kin", "Call " + Staff.StaffName + "'s Manager", "View Staff Details");
					}
					else
					{
						answer = await DisplayActionSheet("Staff Member: " + Staff.StaffName, "Cancel", null ,"Call " + Staff.StaffName, "Call " + Staff.StaffName + "'s Next of Kin", "Call " + Staff.StaffName + "'s Manager");
					}
				// Answers are matched against strings built the same way as the sheet's options,
				// so option text and comparison text must change together. Cancel or a dismissed
				// sheet matches nothing and drops through to the deselect.
				if (answer == "Regenerate " + Staff.StaffName + "'s Pin")
				{
					// RegeneratePin is async void and is not awaited, so the row is deselected
					// while the request is still running.
					RegeneratePin(Staff);
				}
				else if (answer == "Call " + Staff.StaffName)
				{
					// Only when the user ID is 1 and the super admin flag is set does the call go
					// through SuperAdminCall, which logs it before dialling.
					if (Settings.UserID == 1 && Settings.SuperAdmin == true)
					{
						await SuperAdminCall(Staff, Staff.MobileNo);
						SelectedMenu.SelectedItem = null;
					}
					else
					{
						// A tel: URI hands the number to the device dialer; the call is not
						// recorded in the audit log.
						await Launcher.OpenAsync(new Uri(string.Format("tel:{0}", Staff.MobileNo)));
					}
				}
				else if (answer == "Call " + Staff.StaffName + "'s Next of Kin")
				{
					if (Settings.UserID == 1 && Settings.SuperAdmin == true)
					{
						await SuperAdminCall(Staff, Staff.NextOfKinContact);
						SelectedMenu.SelectedItem = null;
					}
					else
					{
						await Launcher.OpenAsync(new Uri(string.Format("tel:{0}", Staff.NextOfKinContact)));
					}
				}
				else if (answer == "Call " + Staff.StaffName + "'s Manager")
				{
					if (Settings.UserID == 1 && Settings.SuperAdmin == true)
					{
						await SuperAdminCall(Staff, Staff.AreaManagerContact);
						SelectedMenu.SelectedItem = null;
					}
					else
					{
						await Launcher.OpenAsync(new Uri(string.Format("tel:{0}", Staff.AreaManagerContact)));
					}
				}
				else if (answer == "View Staff Details")
				{
					try
					{
						//Update our crashlytics
						DependencyService.Get<ICrashlytics>().UpdateCrashlytics("EditMoreButton_Clicked, HR");
					}
					catch
					{
						//We need to not do anything but catch!
					}
					//Assign our settings values
					Settings.InspectStaffID = Staff.StaffID;
					// Settings carries the chosen staff ID and name to the next page, and
					// PageNavigation is set to 7 before the menu is rebuilt.
					Settings.StaffName = Staff.StaffName;

					Settings.PageNavigation = 7;

					// Replaces the application's root page with a new MainMenu and then pops this
					// page from its navigation stack.
					Application.Current.MainPage = new MainMenu();
					//Navigate to the next page!
					await Navigation.PopAsync();
				}
				else if (answer == "View vetting documents for " + Staff.StaffName + ".")
				{
					Settings.InspectStaffID = Staff.StaffID;
					// Same navigation as the details option, but with OpenVettingDoc set as well.
					Settings.OpenVettingDoc = true;
					Settings.PageNavigation = 7;

					Application.Current.MainPage = new MainMenu();
					//Navigate to the next page!
					await Navigation.PopAsync();
				}
				else if (answer == "Upload vetting documents for " + Staff.StaffName + ".")
				{
					// Not awaited: the upload flow runs on its own while this handler deselects
					// the row.
					UploadVettingDocs(Staff);
				}
				//Deselect the selected ListViewItem
				SelectedMenu.SelectedItem = null;
			}
			catch (Exception ex)
			{
				string Error = "There was an error whilst selecting an item (HR): " + ex.Message;
				Audit _audit = new Audit();
				_audit.AuditLog(Error);
			}
		}

		//This can be used to regenerate a staffs pin
		public async void RegeneratePin(HRDetails Staff)
		{
			try
			{
				DependencyService.Get<ICrashlytics>().UpdateCrashlytics("RegeneratePin, HR");
			}
			catch
			{
				//We need to not do anything but catch!
			}
			// The loading dialog stays up until one of the result branches hides it.
			IProgressDialog Loading = UserDialogs.Instance.Loading("Regenerating Pin", null, null, true, null);
			try
			{
				//Serialise our values to be pushed over the API
				string MyData = JsonConvert.SerializeObject(new RegenPin()
				{
					CoDB = Settings.CoDB,
					StaffID = Staff.StaffID
				});

				// Posts the company database key and staff ID as JSON; the response body is read
				// but not otherwise used.
				HttpResponseMessage Response = await LetsGetData.PostData("https://www.staffhub.example/api/login/RegenPin", MyData);

				string result = Response.Content.ReadAsStringAsync().Result;

				if (Response.IsSuccessStatusCode)
				{
					// A successful regeneration is written to the audit log with the acting user's
					// name and the staff name and ID.
					string Success = Settings.FirstName + " " + Settings.LastName + " regenerated pin for " + Staff.StaffName + " id " + Staff.StaffID.ToString() + ".";
					Audit _audit = new Audit();
					_audit.AuditLog(Success);
					//Display a message to state the pin has been regenerated
					Loading.Hide();
					await DisplayAlert("Success", "You have successfully regenerated " + Staff.StaffName + "'s pin.", "Ok");
				}
				else
				{
					Loading.Hide();
					await DisplayAlert("Failure", "There has been an unknown error during the regeneration process and " + Staff.StaffName + " has not had their pin regenerated. Please try again later or contact DORRERIA for support", "Ok");
				}
			}
			catch (Exception ex)
			{
				string Error = "There was an error regenerating a staff members pin (HR): " + ex.Message;
				Audit _audit = new Audit();
				_audit.AuditLog(Error);
				Loading.Hide();
			}
			// Hides the dialog again after every path, including the catch, which shows no alert
			// to the user.
			Loading.Hide();
		}
		/// <summary>
		/// Fetches the staff member's vetting documents, lists those with no received date, lets
		/// the user pick one, takes a photo and posts it against the chosen document's ID.
		/// </summary>
		public async void UploadVettingDocs(HRDetails Staff)
		{
			try
			{
				DependencyService.Get<ICrashlytics>().UpdateCrashlytics("UploadVettingDocs, HR");
			}
			catch
			{
				//We need to not do anything but catch!
			}
			IProgressDialog load = Acr.UserDialogs.UserDialogs.Instance.Loading("Loading Required Documents", null, null, true, null);
			try
			{
				// Documents are requested by company database key and staff ID through the
				// authenticated GET helper.
				HttpResponseMessage Response = await LetsGetData.GetDataAuth("https://www.staffhub.example/api/Document/VettingDocs/" + Settings.CoDB + "/" + Staff.StaffID.ToString());
				
				var Documents = Response.Content.ReadAsStringAsync().Result;

				if (Response.IsSuccessStatusCode)
				{
					if (Response.Content.ReadAsStringAsync().Result != "[]")
					{
						// Cleared before filling so entries from an earlier staff member or an
						// earlier call are not shown again.
						OutstandingDocuments.Clear();
						foreach (JObject content in JArray.Parse(Documents).Children<JObject>())
						{
							Utils.VettingDocuments JsonResult = content.ToObject<Utils.VettingDocuments>();

							// A null DateReceived marks the document as still outstanding.
							// Documents already received are left out of the sheet.
							if (JsonResult.DateReceived == null)
							{
								// Example: a document named Passport with ID 12 becomes "Passport
								// ¬ 12". Splitting on '¬' gives "Passport " and " 12", and
								// Convert.ToInt32 accepts the surrounding spaces and returns 12.
								OutstandingDocuments.Add(JsonResult.DocumentName + " ¬ " + JsonResult.ID.ToString());
							}
						}
						load.Hide();
						// If every document has been received, the sheet offers only Cancel.
						string action = await UserDialogs.Instance.ActionSheetAsync("Select outstanding document to upload :", "Cancel", null, null, OutstandingDocuments.ToArray());

						// Anything other than the literal "Cancel" is treated as a document choice
						// and split into name and ID.
						if (action != "Cancel")
						{
							Strings = action.Split('¬');

							// Cleared before capture so that, if the camera is unavailable or the
							// photo is cancelled, an earlier photo is not uploaded in its place.
							PhotoUrl = null;
							await TakePhoto();
							// TakePhoto only sets PhotoUrl on success, so an empty value means no
							// photo and the upload is abandoned without a message.
							if (string.IsNullOrEmpty(PhotoUrl))
							{
								load.Hide();
								return;
							}
							try
							{
								// The photo is sent in the Signature field as a PNG data URI, with
								// the document ID taken from the chosen entry and the local time
								// as DateRead.
								string MyData = JsonConvert.SerializeObject(new Utils.Documents()
								{
									CoDB = Settings.CoDB,
									StaffID = Staff.StaffID,
									Signature = "data:image/png;base64," + PhotoUrl,
									ID = Convert.ToInt32(Strings[1]),
									DateRead = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
								});
								// Posts the upload through the authenticated helper. The success
								// and failure alerts quote the document name with its trailing
								// space from the split.
								HttpResponseMessage ResponseMessage = await LetsGetData.PostDataAuth("https://www.staffhub.example/api/Document/UpdateVettingDocs", MyData);
								var ResultMessage = ResponseMessage.Content.ReadAsStringAsync().Result;
								if (ResponseMessage.IsSuccessStatusCode)
								{
									string Success = Settings.FirstName + " " + Settings.LastName + " uploaded vetting document " + Strings[0] + " for " + Staff.StaffName + " id " + Staff.StaffID.ToString() + ".";
									Audit _audit = new Audit();
									_audit.AuditLog(Success);
									load.Hide();
									await DisplayAlert("Success", "You have successfully uploaded vetting document " + Strings[0] + " for " + Staff.StaffName + ".", "Ok");
								}
								else
								{
									load.Hide();
									await DisplayAlert("Failure", "There has been an unknown error during the upload process and " + Staff.StaffName + " has not had their " + Strings[0] + " uploaded. Please try again later or contact DORRERIA for support", "Ok");
								}
							}
							catch
							{
								// A failure here is only audited. No alert is shown, so the user
								// sees the dialog close without any message.
								string Crash = "There was a server error uploadeding " + Strings[0] + " for " + Staff.StaffName + " by " + Settings.FirstName + " " + Settings.LastName + ".";
								Audit _audit = new Audit();
								_audit.AuditLog(Crash);
								load.Hide();
							}
						}
						load.Hide();
					}
					else
					{
						load.Hide();
						await DisplayAlert("Alert", "There is no vetting doc data to display here. Please ensure the staff have outstanding docs.", "Ok");
					}
				}
				else
				{
					load.Hide();
					await DisplayAlert("Alert", "There was an error whilst gathering vetting doc data. Please contact support or try again later.", "Ok");
				}
			}
			catch (Exception ex)
			{
				load.Hide();
				await DisplayAlert("Alert", "There has been an unknown error. Please contact support", "Ok");
				string Error = "There was a server error getting vetting docs (HR): " + ex.Message;
				Audit _audit = new Audit();
				_audit.AuditLog(Error);
			}
		}
		/// <summary>
		/// Shows a start picker and then an end picker, turns both dates into Unix-second bounds
		/// and, when both are non-zero, loads the holiday requests for that range.
		/// </summary>
		public async Task SelectDates()
		{
			try
			{
				DependencyService.Get<ICrashlytics>().UpdateCrashlytics("SelectedDates, HR");
			}
			catch
			{
				//We need to not do anything but catch!
			}
			try
			{
				// The start picker has no minimum date, so any start date can be chosen.
				ZALTALIA.Core.Controls.DatePicker DateResult = new ZALTALIA.Core.Controls.DatePicker(new ZALTALIA.Core.Controls.DatePickerConfig() { HeaderText = "Start Date"});
				await DateResult.ShowAsync();

				//Display date picker
				if (DateResult.Ok != true)
				{
					// When the picker is not confirmed, today's date from TempStartDate is
					// converted from "dd-MM-yyyy" to "yyyy-MM-dd".
					StartDate = DateTime.ParseExact(TempStartDate, "dd-MM-yyyy", CultureInfo.InvariantCulture).ToString("yyyy-MM-dd");
				}
				else
				{
					StartDate = DateResult.SelectedDate.ToString("yyyy-MM-dd");
				}
				TempDateTime = StartDate;

				// Convert.ToDateTime parses with the current culture, and the DateTime has an
				// unspecified kind, so ToUniversalTime below treats it as local time.
				PassedTimeStart = Convert.ToDateTime(TempDateTime);
				DateTime NullCheckDateFrom = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
				// Seconds from the UTC epoch to the local midnight. On a device one hour ahead of
				// UTC the result is 3600 less than the count for the same midnight in UTC.
				RangeFrom = Convert.ToInt32((PassedTimeStart.ToUniversalTime() - NullCheckDateFrom).TotalSeconds);

				// Setting MinimumDate to the start date stops the end picker from offering a day
				// earlier than the start.
				DateResult = new ZALTALIA.Core.Controls.DatePicker(new ZALTALIA.Core.Controls.DatePickerConfig() { MinimumDate = PassedTimeStart, HeaderText = "End Date"});
				await DateResult.ShowAsync();
				if (DateResult.Ok != true)
				{
					// The fixed 23:59:00 time includes the end day. If the same day is picked for
					// both, RangeTo minus RangeFrom is 86340 seconds (23 h 59 min).
					EndDate = DateTime.ParseExact(TempEndDate, "dd-MM-yyyy", CultureInfo.InvariantCulture).ToString("yyyy-MM-dd 23:59:00");
				}
				else
				{
					EndDate = DateResult.SelectedDate.ToString("yyyy-MM-dd 23:59:00");
				}

				TempDateTime = EndDate;

				PassedTimeEnd = Convert.ToDateTime(TempDateTime);
				DateTime NullCheckDateTo = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
				RangeTo = Convert.ToInt32((PassedTimeEnd.ToUniversalTime() - NullCheckDateTo).TotalSeconds);

				// Both bounds must be non-zero before the fetch runs; otherwise an alert asks for
				// a full range.
				if (RangeTo != 0 && RangeFrom != 0)
				{
					// The panel title shows the range as "dd/MM/yy-dd/MM/yy", parsed back from the
					// stored strings.
					HolidayTitle.Text = "Requests: " + Convert.ToDateTime(StartDate).ToString("dd/MM/yy") + "-" + Convert.ToDateTime(EndDate).ToString("dd/MM/yy");
					await GatherHolidayRequestsAsync();
				}
				else
				{
					await DisplayAlert("Alert", "You must have a range from and a range to selected", "Ok");
				}

			}
			catch (Exception ex)
			{
				string Error = "There was an error whilst selecting dates (HR): " + ex.Message;
				Audit _audit = new Audit();
				_audit.AuditLog(Error);
			}
		}

		//This can be used to refresh the list
		public async void HolidayRefresh(object sender, EventArgs e)
		{
			try
			{
				DependencyService.Get<ICrashlytics>().UpdateCrashlytics("HolidayRefresh, HR");
			}
			catch
			{
				//We need to not do anything but catch!
			}
			try
			{
				// Hides the holiday list while new dates are chosen. SelectDates reloads the list
				// and shows it again on success.
				HolidayListView.IsVisible = false;


				await SelectDates();

				// Stops the pull-to-refresh spinner after both pickers and the fetch have
				// completed.
				HolidayListView.IsRefreshing = false;
			}
			catch (Exception ex)
			{
				string Error = "There was an error whilst refreshing HR (HR): " + ex.Message;
				Audit _audit = new Audit();
				_audit.AuditLog(Error);
			}
		}
		//This can gather our holiday requests from the server
		public async Task GatherHolidayRequestsAsync()
		{
			try
			{
				DependencyService.Get<ICrashlytics>().UpdateCrashlytics("GatherHolidayRequests, HR");
			}
			catch
			{
				//We need to not do anything but catch!
			}
			//Run a list gathering command
			IProgressDialog Loading = UserDialogs.Instance.Loading("Loading Staff", null, null, true, null);
			try
			{
				// Cleared first so the list only holds requests for the newly chosen range.
				HolidayRequests.Clear();

				// The range is passed in epoch seconds, the same values SelectDates just computed.
				IReturnDataFilter FetchList = new GetHolidayRequests(RangeFrom, RangeTo);
				HttpResponseMessage Response = await FetchList.GetReturnDataAsync();
				
				var Requests = Response.Content.ReadAsStringAsync().Result;
				if (Response.IsSuccessStatusCode)
				{
					// An exact "[]" body produces an alert, and the list stays hidden because of
					// the earlier clear.
					if (Response.Content.ReadAsStringAsync().Result != "[]")
					{
						foreach (JObject content in JArray.Parse(Requests).Children<JObject>())
						{
							HolidayRequests JsonResult = content.ToObject<HolidayRequests>();

							HolidayRequests.Add(new HolidayRequests()
							{
								StaffID = JsonResult.StaffID,
								StaffName = JsonResult.StaffName,
								AbsenceID = JsonResult.AbsenceID,
								AbsenceHours = JsonResult.AbsenceHours,
								AbsentFrom = JsonResult.AbsentFrom,
								AbsentFromShort = JsonResult.AbsentFromShort,
								AbsentTo = JsonResult.AbsentTo,
								AbsentToShort = JsonResult.AbsentToShort,
								AbsenceType = JsonResult.AbsenceType,
								Description = JsonResult.Description,
								AbsenceStatus = JsonResult.AbsenceStatus,
								LeaveDates = JsonResult.LeaveDates
							});
						}
						// Rebinds and shows the holiday list only when at least one request came
						// back.
						HolidayListView.ItemsSource = HolidayRequests;
						HolidayListView.IsVisible = true;
						Loading.Hide();
					}
					else
					{
						Loading.Hide();
						await DisplayAlert("Alert", "There is no holiday requests for this company.", "Ok");
					}
				}
				else
				{
					Loading.Hide();

					await DisplayAlert("Alert", "There was an error whilst gathering holiday requests. Please contact support or try again later.", "Ok");
				}
			}
			catch (Exception ex)
			{
				Loading.Hide();
				await DisplayAlert("Alert", "There was an error whilst gathering holiday requests. Please contact support", "Ok");
				string Error = "There was an error whilst gathering holiday requests (HR): " + ex.Message;
				Audit _audit = new Audit();
				_audit.AuditLog(Error);
			}
			// Hides the dialog on every path, including after an exception.
			Loading.Hide();
		}

		//This method deals with the list when an item is selected in it
		public async void OnHolidaySelected(object sender, SelectedItemChangedEventArgs e)
		{
			try
			{
				DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnHolidaySelected, HR");
			}
			catch
			{
				//We need to not do anything but catch!
			}
			//If the row tapped is nothing, end
			if (e.SelectedItem == null)
			{
				// Absorbs the repeat event raised when this handler sets SelectedItem to null.
				return;
			}

			try
			{
				//Fetch our currently selected object
				var SelectedMenu = sender as ListView;

				var Holiday = SelectedMenu.SelectedItem as HolidayRequests;

				//Bring up our action sheet
				string answer = await UserDialogs.Instance.ActionSheetAsync("Respond to request:", "Cancel", null, null, "Accept", "Decline", "Delete");

				// Cancel deselects and returns at once, so no request is sent.
				if (answer == "Cancel")
				{
					SelectedMenu.SelectedItem = null;
					return;
				}
				else
				{
					// The action chosen is turned into the server's response code: Accept sends 2
					// and Decline sends 1.
					int AbsenceResponse = 0;

					if (answer == "Accept")
					{
						AbsenceResponse = 2;
						await AcceptDeclineAbsence(Holiday, AbsenceResponse);

					}
					else if (answer == "Decline")
					{
						AbsenceResponse = 1;
						await AcceptDeclineAbsence(Holiday, AbsenceResponse);
					}
					else if (answer == "Delete")
					{
						// Deleting asks for a second confirmation, and nothing is sent unless the
						// user taps Ok.
						var ResultAns = await UserDialogs.Instance.ConfirmAsync("Are you sure you want to delete this absence, this is permanent!", "Are you sure?", "Ok", "Cancel");

						if (ResultAns == true)
						{
							await DeleteAbsence(Holiday);
						}
					}
				}
				//Deselect the selected ListViewItem
				SelectedMenu.SelectedItem = null;
			}
			catch (Exception ex)
			{
				string Error = "There was an error whilst selecting holiday (HR): " + ex.Message;
				Audit _audit = new Audit();
				_audit.AuditLog(Error);
			}
		}

		/// <summary>
		/// Posts an accept or decline for one absence, reports the result with an alert and an
		/// audit entry, then reloads the holiday list.
		/// </summary>
		public async Task AcceptDeclineAbsence(HolidayRequests Holiday, int AbsenceResponse)
		{
			try
			{
				DependencyService.Get<ICrashlytics>().UpdateCrashlytics("AcceptDeclineAbsence, HR");
			}
			catch
			{
				//We need to not do anything but catch!
			}
			IProgressDialog Loading = UserDialogs.Instance.Loading("Responding to Absence Request", null, null, true, null);
			try
			{
				// The payload identifies the absence, the acting user's staff ID, the requester's
				// staff ID and the absence start, together with the response code.
				string MyData = JsonConvert.SerializeObject(new Utils.HolidayRequests()
				{
					CoDB = Settings.CoDB,
					AbsenceID = Holiday.AbsenceID,
					UserStaffID = Settings.StaffID,
					StaffID = Holiday.StaffID,
					AbsentFrom = Holiday.AbsentFrom,
					AbsenceResponse = AbsenceResponse
				});
				HttpResponseMessage ResponseMessage = await LetsGetData.PostDataAuth("https://www.staffhub.example/api/rota/AbsenceResponse", MyData);
				var ResultMessage = ResponseMessage.Content.ReadAsStringAsync().Result;

				if (ResponseMessage.IsSuccessStatusCode)
				{
					// Even with a success status, a body of exactly "-99" is handled the same way
					// as a failed request: a failure alert and a failure audit entry.
					if (ResponseMessage.Content.ReadAsStringAsync().Result != "-99")
					{
						if (AbsenceResponse == 2)
						{
							string Success = Settings.FirstName + " " + Settings.LastName + " has accepted " + Holiday.StaffName + "'s absence request ID: " + Holiday.AbsenceID.ToString();
							Audit _audit = new Audit();
							_audit.AuditLog(Success);
							await DisplayAlert("Success", "You have successfull approved " + Holiday.StaffName + "'s absence request.", "Ok");
						}
						else if (AbsenceResponse == 1)
						{
							string Success = Settings.FirstName + " " + Settings.LastName + " has declined " + Holiday.StaffName + "'s absence request ID: " + Holiday.AbsenceID.ToString();

							Audit _audit = new Audit();
							_audit.AuditLog(Success);
							await DisplayAlert("Success", "You have successfull declined " + Holiday.StaffName + "'s absence request.", "Ok");
						}
					}
					else
					{
						if (AbsenceResponse == 2)
						{
							string Success = Settings.FirstName + " " + Settings.LastName + " has failed to accept " + Holiday.StaffName + "'s absence request. This may be because they do not have a linked staffID. Absence request ID: " + Holiday.AbsenceID.ToString();
							Audit _audit = new Audit();
							_audit.AuditLog(Success);
							await DisplayAlert("Failure", "You have failed to approve " + Holiday.StaffName + "'s absence request. This may be because you do not have a user account associated with your Staff ID.", "Ok");
						}
						else if (AbsenceResponse == 1)
						{
							string Success = Settings.FirstName + " " + Settings.LastName + " has failed to reject " + Holiday.StaffName + "'s absence request. This may be because they do not have a linked staffID. Absence request ID: " + Holiday.AbsenceID.ToString();

							Audit _audit = new Audit();
							_audit.AuditLog(Success);
							await DisplayAlert("Failure", "You have failed to reject " + Holiday.StaffName + "'s absence request. This may be because you do not have a user account associated with your Staff ID.", "Ok");
						}
					}
				}
				else
				{
					if (AbsenceResponse == 2)
					{
						string Success = Settings.FirstName + " " + Settings.LastName + " has failed to accept " + Holiday.StaffName + "'s absence request. This may be because they do not have a linked staffID. Absence request ID: " + Holiday.AbsenceID.ToString();
						Audit _audit = new Audit();
						_audit.AuditLog(Success);
						await DisplayAlert("Failure", "You have failed to approve " + Holiday.StaffName + "'s absence request. This may be because you do not have a user account associated with your Staff ID.", "Ok");
					}
					else if (AbsenceResponse == 1)
					{
						string Success = Settings.FirstName + " " + Settings.LastName + " has failed to reject " + Holiday.StaffName + "'s absence request. This may be because they do not have a linked staffID. Absence request ID: " + Holiday.AbsenceID.ToString();

						Audit _audit = new Audit();
						_audit.AuditLog(Success);
						await DisplayAlert("Failure", "You have failed to reject " + Holiday.StaffName + "'s absence request. This may be because you do not have a user account associated with your Staff ID.", "Ok");
					}
				}
				// The dialog is hidden before the reload, because GatherHolidayRequestsAsync opens
				// its own loading dialog.
				Loading.Hide();

				// The list is reloaded after every outcome that does not throw, so a changed
				// status appears straight away.
				await GatherHolidayRequestsAsync();
			}
			catch (Exception ex)
			{
				Loading.Hide();
				string Error = "There was an error whilst responding to an absence (HR): " + ex.Message; ;
				Audit _audit = new Audit();
				_audit.AuditLog(Error);
			}
			Loading.Hide();
		}
		/// <summary>
		/// Posts a delete for one absence, reports the outcome, then reloads the holiday list.
		/// </summary>
		public async Task DeleteAbsence(HolidayRequests Holiday)
		{
			try
			{
				DependencyService.Get<ICrashlytics>().UpdateCrashlytics("DeleteAbsence, HR");
			}
			catch
			{
				//We need to not do anything but catch!
			}
			IProgressDialog Loading = UserDialogs.Instance.Loading("Responding to Absence Request", null, null, true, null);
			try
			{
				// Only the company key, absence ID and acting user's staff ID are sent; the
				// requester's staff ID and dates are not included.
				string MyData = JsonConvert.SerializeObject(new Utils.HolidayRequests()
				{
					CoDB = Settings.CoDB,
					AbsenceID = Holiday.AbsenceID,
					UserStaffID = Settings.StaffID,
				});
				HttpResponseMessage ResponseMessage = await LetsGetData.PostDataAuth("https://www.staffhub.example/api/rota/DeleteAbsence", MyData);
				var ResultMessage = ResponseMessage.Content.ReadAsStringAsync().Result;
				if (ResponseMessage.IsSuccessStatusCode)
				{
					string Success = Settings.FirstName + " " + Settings.LastName + " has accepted " + Holiday.StaffName + "'s absence request ID: " + Holiday.AbsenceID.ToString();
					Audit _audit = new Audit();
					_audit.AuditLog(Success);
					await DisplayAlert("Success", "You have successfull deleted " + Holiday.StaffName + "'s absence request ID: " + Holiday.AbsenceID.ToString(), "Ok");
				}
				else
				{
					string Success = Settings.FirstName + " " + Settings.LastName + " has failed to accept " + Holiday.StaffName + "'s absence request. This may be because they do not have a linked staffID. Absence request ID: " + Holiday.AbsenceID.ToString();
					Audit _audit = new Audit();
					_audit.AuditLog(Success);
					await DisplayAlert("Failure", "You have failed to delete " + Holiday.StaffName + "'s absence request. This may be because you do not have a user account associated with your Staff ID.", "Ok");
				}
				Loading.Hide();
			}
			catch (Exception ex)
			{
				Loading.Hide();
				string Error = "There was an error whilst deleting an absence (HR)" + ex.Message; ;
				Audit _audit = new Audit();
				_audit.AuditLog(Error);
			}
			Loading.Hide();
			// Sits outside the try, so the list is reloaded after success, after failure and after
			// an exception alike.
			await GatherHolidayRequestsAsync();
		}

		public async void CloseClicked(object sender, EventArgs e)
		{
			try
			{
				DependencyService.Get<ICrashlytics>().UpdateCrashlytics("CloseClicked, HR");
			}
			catch
			{
				//We need to not do anything but catch!
			}
			// Fades the panel out over 250 ms and hides it only if it is showing; otherwise the
			// button does nothing.
			if (HolidayFrame.IsVisible)
			{
				await HolidayFrame.FadeTo(0, 250);
				HolidayFrame.IsVisible = false;
			}
		}

		//This method is used to take a photo for the HR
		public async Task TakePhoto()
		{
			try
			{
				DependencyService.Get<ICrashlytics>().UpdateCrashlytics("TakePhoto, HR");
			}
			catch
			{
				//We need to not do anything but catch!
			}
			try
			{
				// The media plugin is initialised before every capture, and the camera check below
				// depends on it.
				await Plugin.Media.CrossMedia.Current.Initialize();

				// If there is no camera or photo capture is unsupported, an alert is shown and
				// PhotoUrl is left untouched.
				if (!Plugin.Media.CrossMedia.Current.IsCameraAvailable || !Plugin.Media.CrossMedia.Current.IsTakePhotoSupported)
				{
					await DisplayAlert("No Camera", "No camera available.", "Ok");
					return;
				}

				// Takes a small photo with the rear camera and saves it under a fixed file name,
				// so each capture reuses the same name.
				var PhotoBeforeFile = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
				{
					DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear,
					PhotoSize = Plugin.Media.Abstractions.PhotoSize.Small,
					Directory = "DORRERIA",
					Name = "Incident.jpg"
				});

				// A null file means the user backed out of the camera; an alert is shown and no
				// photo is passed back.
				if (PhotoBeforeFile == null)
				{
					await DisplayAlert("No file found!", "No image was found to upload. Please take another photo to upload", "Ok");
					return;
				}
				byte[] imageBytes;
				using (var memoryStream = new MemoryStream())
				{
					// The photo stream is copied into memory and the media file is disposed before
					// the bytes are taken out.
					PhotoBeforeFile.GetStream().CopyTo(memoryStream);
					PhotoBeforeFile.Dispose();
					imageBytes = memoryStream.ToArray();
				}
				// Convert byte[] to Base64 String
				string base64String = Convert.ToBase64String(imageBytes);
				// PhotoUrl is set only here, at the end of a successful capture, and that is how
				// the caller learns a photo exists.
				PhotoUrl = base64String;
			}
			catch (Exception ex)
			{
				string Error = "Failure whilst taking a photo (HR): " + ex.Message + ".";
				Audit _audit = new Audit();
				_audit.AuditLog(Error);
			}
		}

		//Calls a number for a super admin, logging the call to the super admin audit first
		public async Task SuperAdminCall(HRDetails Staff, string NumberToCall)
		{
			// The super admin audit entry is written before the dialer opens, so the call attempt
			// is logged even if opening the dialer fails.
			new Audit().DOHLog("", Settings.FirstName + " " + Settings.LastName + " called " + NumberToCall + " for " + Staff.StaffName + " id " + Staff.StaffID.ToString() + ".");
			await Launcher.OpenAsync(new Uri(string.Format("tel:{0}", NumberToCall)));
		}

		/// <summary>
		/// Returning true marks the hardware back press as handled, so the back button does not
		/// leave this page.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			try
			{
				DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnBackButtonPressed, HR");
			}
			catch
			{
				//We need to not do anything but catch!
			}
			return true;
		}
	}
}
