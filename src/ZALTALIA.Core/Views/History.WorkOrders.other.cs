// Another app's members (a work-order app) found in ZALTALIA.Core/Views/History.InitializeComponent.cs: kept here, left out of the build.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Plugin.Settings;
using System.Collections.Generic;
using System.Linq;
using Com.OneSignal;
using Newtonsoft.Json;
using iOSSpecific = Xamarin.Forms.PlatformConfiguration.iOSSpecific;


namespace ZALTALIA.Core
{
	public partial class History : ContentPage
	{

		//Sets default version number to display
		private int _currentVersion = -1;

		//This part of the code will run after the page is completed loading
		protected override void OnAppearing()
		{
			// Every appearance refills both lists from PrimaryWorkOrderView. Work orders and work
			// sites are both added here, without the address check used by the refresh and parse
			// paths.
			base.OnAppearing();

			// Handling for Primary Work Order section

			//Take all work orders from OnHold and corresponding adjacent worksites and add them to WorkOrderCollection
			WorkOrderCollection.Clear();
			foreach (var workOrderData in StaticVariables.PrimaryWorkOrderView.MyWorkOrders)
			{
				WorkOrderCollection.Add(workOrderData);
			}

			//Take all worksites from OnHold worksites and add them to WorkOrderCollection
			foreach (var workSiteData in StaticVariables.PrimaryWorkOrderView.MyWorkSites)
			{
				WorkOrderCollection.Add(workSiteData);
			}

			// End Handling for Primary Work Order section
			
			// Start Handling for Notification section

			// Take all Notifications from Notification view and add them to NotificationCollection
			NotificationCollection.Clear();
			foreach (var notificationData in StaticVariables.PrimaryWorkOrderView.MyNotifications)
			{
				NotificationCollection.Add(notificationData);
			}

			// End Handling for Notification section

			if (_currentVersion != StaticVariables.Version)
			{
				// _currentVersion starts at -1, so the first appearance parses unless Version is
				// itself -1. Later appearances parse only after Version changes. The version is
				// recorded before parsing, so a failed parse is not retried on the next
				// appearance.
				_currentVersion = StaticVariables.Version;
				// ParseWorkOrders is async void, so OnAppearing returns before its background step
				// ends. The list is refilled again when that step completes.
				ParseWorkOrders();
				ParseNotifications();
			}

		}

		//When person refreshes page, we will parse OnHold Worksites and OnHold Work Orders to get current ones
		private async void OnRefresh(object sender, EventArgs e)
		{

			// Flow: post the cached work orders and sites, store the returned view as the new
			// primary view and cache, then rebuild the list. Every exit hides the dialog and stops
			// the refresh spinner.
			string workOrders;
			string postalCode;

			//Display the loading Dialog
			IProgressDialog loadingDialog = StaticVariables.GetLoadingDialog("");

			loadingDialog.Show();

			// Check to ensure we can access API
			var access = Connectivity.NetworkAccess;

			// If no internet, display error message. Refresh Spinner still stops spinning after message is thrown
			if (access == NetworkAccess.Internet)
			{
				// Generate message to be sent in body to determine where to send
				workOrders = "{\"WorkOrders\": " + CrossSettings.Current.GetValueOrDefault("WorkOrders", "") + "," +
							 "\"WorkSites\": " + CrossSettings.Current.GetValueOrDefault("WorkSites", "") + "}";

				//We dont always have access to a cell service for the qr code postal code, if we don't it will be null
				postalCode = CrossSettings.Current.GetValueOrDefault("PostalCode", "");

				//Prepare to send POST request to API
				var client = new HttpClient();

				// The cached WorkOrders and WorkSites settings are pasted raw into the body, so
				// they must already hold JSON, e.g. {"WorkOrders": [...],"WorkSites": [...]}.
				// StringContent sends it as text/plain.
				var data = new StringContent(workOrders);

				// Connection over HTTP.
				HttpResponseMessage response;
				try
				{
					// Only the send is guarded here. An empty PostalCode is sent as an empty query
					// value.
					response = await client.PostAsync(Constants.GetParsedWorkOrdersApi + "?PostalCode=" + postalCode, data);
				}
				catch
				{
					//If the request failed, still hide dialog, display error, and stop refresh
					loadingDialog.Hide();
					// On this path the page keeps its previous lists and cache.
					WorkListView.IsRefreshing = false;
					await DisplayAlert("Error Fetching Work", "Please try again", "Ok");
					return;
				}


				//If return is success, update local worksites and local OnHold Worksites
				if (response.IsSuccessStatusCode == true)
				{   //parse responses to worksites and workorders to be passed into CheckFinishWorkCache and SetupDisplay
					var workOrdersData = new PrimaryWorkOrderView();

					string responseResult = response.Content.ReadAsStringAsync().Result;

					// Using this method now, instead of DeserializeString from Utils
					workOrdersData = JsonConvert.DeserializeObject<PrimaryWorkOrderView>(responseResult);

					// Check if there are work orders/sites from finish work that do not exist in DB and set Unknowns to proper values
					if (workOrdersData.MyWorkOrders != null && workOrdersData.MyWorkSites != null)
					{
						// Runs only when both lists came back non-null; otherwise the response
						// goes to SetupForDisplay as received.
						workOrdersData = StaticVariables.CheckFinishWorkCache(workOrdersData);
					}

					//Download files for return workOrders
					StaticVariables.SetupForDisplay(ref workOrdersData);


					//Get WorkSite objects but in ListItem view model
					var viewWorkSitesTest = from workSites in workOrdersData.MyWorkSites
											select StaticVariables.ConvertWorksiteToViewItem(workSites);

					// ToList runs the conversion once, so the cached sites and the loop below see
					// the same items.
					var viewWorkSites = viewWorkSitesTest.ToList();


					//Reset persistent cache variables to match refresh
				    CrossSettings.Current.AddOrUpdateValue("OnHoldWorkSites", JsonConvert.SerializeObject(viewWorkSites));
				    

					//Save work orders in cache as well
					StaticVariables.SaveWorkOrders(workOrdersData);

					//Need to reset view to Primary work order
					StaticVariables.PrimaryWorkOrderView = workOrdersData;


					//Get all work orders from updated onHold WorkSites
					ObservableCollection<Utils.ListItems> workOrdersCombined = new ObservableCollection<Utils.ListItems> { };
					// ToList never returns null, so this check always passes. workOrdersCombined
					// collects the orders nested in the converted sites.
					if (viewWorkSites != null)
					{
						foreach (var workOrder in viewWorkSites)
						{
							foreach (var finalWork in workOrder.WorkOrders)
								workOrdersCombined.Add(finalWork);
						}
					}

					//If TODAY's version of UpdateMyWorkOrders has work orders but its empty in parsed worksites, we need to add the worksites back
					if (workOrdersCombined.Count == 0 && ( StaticVariables.PrimaryWorkOrderView.MyWorkOrders.Count > 0 || StaticVariables.PrimaryWorkOrderView.MyWorkSites.Count > 0))
					{
						// The stored value becomes the WorkOrders part of the next refresh's
						// request body.
						workOrders = Utils.SerializeWorkOrders(ref StaticVariables.PrimaryWorkOrderView, cache: true);

						CrossSettings.Current.AddOrUpdateValue("WorkOrders", workOrders);
					}
					else //Save combined work orders to WorkOrders session variable
					{
						//Save updated orders to session
						workOrders = Utils.SerializeWorkOrders(ref StaticVariables.PrimaryWorkOrderView, cache: true);
						CrossSettings.Current.AddOrUpdateValue("WorkOrders", workOrders);
					}

					//Dismiss the progress dialog after all processing has finished
					loadingDialog.Hide();

					// Handling for Primary Work Order
					WorkOrderCollection.Clear();
                  
					// Add Only work orders if Work Site List is
					//Null, Empty, or doesn't have enough Info (i.e. Address) for some reason
					foreach (var workOrderData in StaticVariables.PrimaryWorkOrderView.MyWorkOrders)
					{
						// Checked in this order so a null or empty site list is never indexed.
						// Only the first site's Address is tested: orders are listed on their own
						// only when sites are missing or lack an address.
						if(StaticVariables.PrimaryWorkOrderView.MyWorkSites == null ||
						   StaticVariables.PrimaryWorkOrderView.MyWorkSites.Count == 0 ||
						   StaticVariables.PrimaryWorkOrderView.MyWorkSites[0].Address == null){

							WorkOrderCollection.Add(workOrderData);

						}

					}

					//Add work sites if available
					foreach (var workSiteData in StaticVariables.PrimaryWorkOrderView.MyWorkSites)
					{
						// Sites are added after any standalone orders, so orders come first in the
						// list.
						WorkOrderCollection.Add(workSiteData);
					}


					//Refresh is done, stop loading icon spin
					WorkListView.IsRefreshing = false;

				}
				else
				{
					//If the api call wasn't successful, still hide dialog, display error, and stop refresh
					loadingDialog.Hide();
					await DisplayAlert("Error Fetching Work", "Please try again", "Ok");

					//Stop the refresh spinner
					WorkListView.IsRefreshing = false;
				}


			}
			else
			{
				//If there is no internet, hide dialog, display error, and stop refresh
				loadingDialog.Hide();

				await DisplayAlert("No internet", "Please try again", "Ok");

				//Stop the refresh spinner
				WorkListView.IsRefreshing = false;
			}
		}

		/// <summary>
		///  This is refreshing the notification list
		/// </summary>
		private async void OnNotificationRefresh(object sender, EventArgs e)
		{
		    // Starts null so the catch can hide it with ?. when the failure happens before it is
		    // created.
		    IProgressDialog loadingDialog = null;
		    try
		    {
		        // Check to ensure we can access API
		        var access = Connectivity.NetworkAccess;

		        // If no internet, we are unable to refresh
		        if (access != NetworkAccess.Internet)
		        {
		            // Only Internet counts here; Unknown is treated as offline, unlike the history
		            // loaders.
		            await DisplayAlert("No internet", "Please try again", "Ok");

		            // Stop the refresh spinner
		            NotificationListView.IsRefreshing = false;

		            // End refresh
		            return;
		        }

		        // Display the loading Dialog
		        loadingDialog = StaticVariables.GetLoadingDialog("");

                // Shown only after the connectivity check, so the offline path has no dialog to
                // hide.
                loadingDialog.Show();

                // Start refreshing
                var notifications = await StaticVariables.ProcessNotifications();

                // Update the current view with the parsed view
                StaticVariables.PrimaryWorkOrderView.MyNotifications = notifications;

                // Cache notifications
                CacheUtils.CacheDeviceData(); 

                // Dismiss the progress dialog after all processing has finished
                loadingDialog.Hide();

                // Handling for Notification section
                NotificationCollection.Clear();
                
                // Refilled from the shared view after caching, so the list matches what was
                // cached.
                foreach (var notificationData in StaticVariables.PrimaryWorkOrderView.MyNotifications)
                {
                    NotificationCollection.Add(notificationData);
                }

                // Refresh is done, stop loading icon spin
                NotificationListView.IsRefreshing = false;
            }
		    catch
		    {
		        // Hide dialog, stop the refresh spinner and display error
		        loadingDialog?.Hide();
		        // Any failure in processing or caching ends here, with the list left as it was.
		        NotificationListView.IsRefreshing = false;
		        await DisplayAlert("Error Fetching Notifications", "Please try again", "Ok");
		    }
		}


		//On selection of work order or work site, navigate to page
		private async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			// CountWorkOrders separates the two row kinds: it is null for a work order and set for
			// a work site.
			if (e.SelectedItem != null && e.SelectedItem is Utils.ListItems step)
			{
				if (step.CountWorkOrders == null)
				{
					//This is a work order so process correctly
					switch (step.WorkOrderStatusId)
					{
						// Status 0 opens the detail page by id with the "Assigned" label.
						case 0:
							//Go to download files to user with updated render
							await Navigation.PushAsync(new WorkOrderDetail(step.WorkOrderId, "Assigned"));
							break;
						case 1:
							// Status 1 opens the cached WorkOrder with the same id. Every match
							// pushes a page, and no match does nothing.
							if (StaticVariables.PrimaryWorkOrderView.MyWorkOrders != null)
							{

								            foreach (WorkOrder wo in StaticVariables.PrimaryWorkOrderView.MyWorkOrders)
								            {
									            if (wo.WorkOrderId == step.WorkOrderId)
									            {
										            //Go to download files to user with updated render
										            await Navigation.PushAsync(new WorkOrderDetails(wo));
									            }


								            }

							}


					
							break;
						// Other statuses do not navigate.
						default:

							//If other work orders like cancelled finished etc, go to Assigned
							break;

					}
               

				}
				else
				{
					//This is a work site so we need to take the user to the lists page

					//Go to device lists with proper parameters
					await Navigation.PushAsync(new WorkOrderDetail(step.WorkSiteId, step.WorkSiteName, step.WorkSite, step.WorkOrders, 1));
     

				}   



			}
		}

		/// <summary>
		/// This is the on selected method for the notification list
		/// </summary>
		/// <param name="sender">Notification list</param>
		/// <param name="e"></param>
		public void OnNotificationSelected(object sender, SelectedItemChangedEventArgs e)
		{
		    // Any exception is swallowed, so a bad notification leaves the page as it was. Cached
		    // notifications, or those without a URL, are shown in the in-app dialog. Others set
		    // RedirectUrl and are parsed on the thread pool. That parse is not awaited, so this
		    // catch covers only the setup before it.
		    try
		    {
		        // If current notification is null, do nothing
		        if (e.SelectedItem == null || !(e.SelectedItem is Notification notification))
		        {
		            // Return
		            return;
		        }

		        // If notification is cached or url is null, mark for view
		        if (notification.IsCached || notification.NotificationUrl == null)
		        {
		            // Add notification to be viewed
		            StaticVariables.AddNotificationToViewSet(notification);

		            // Display the notification dialog 
		            StaticVariables.DisplayNotifications();

		            // Return
		            return;
		        }

		        // Set redirect url primary
		        StaticVariables.RedirectUrl = notification.NotificationUrl;

		        // Create main notification shell
		        StaticVariables.MainShell?.OnNavigateTaskStart();

		        // Start parsing for redirect url
		        System.Threading.Tasks.Task.Run(() => StaticVariables.ParseNotificationUrl(StaticVariables.RedirectUrl));
		    }
		    catch
		    {
		        // Nothing
		    }
		}


		/// <summary>
		/// This parses the work orders, adding the buffer information and
        /// combining them to the current work orders if any.
		/// </summary>
		private async void ParseWorkOrders()
		{
			// Dictionary of Updated Values
			var updatedValues = StaticVariables.HandleResumedWorkOrdersGetUpdatedValues();

		    // Parse the work orders and add them to the current work orders
            await System.Threading.Tasks.Task.Run(() => StaticVariables.HandleResumedWorkOrders(updatedValues));

            // Cached variables updated at this point, can update local if any string sending is mismatched

            // Saving into Cache is handled in ForegroundParseWorkOrders method, Save Notifications in Cache
            CacheUtils.CachePrimaryWorkOrderData();

            // Clear the data for the list
            WorkOrderCollection.Clear();
                

            // Add Only work orders if Work Site List is
            // Null, Empty, or doesn't have enough Info (i.e. Address) for some reason
            if (StaticVariables.PrimaryWorkOrderView.MyWorkSites == null
                || StaticVariables.PrimaryWorkOrderView.MyWorkSites.Count == 0
                || StaticVariables.PrimaryWorkOrderView.MyWorkSites[0].Address == null)
            {
                // Go through and add work orders
                foreach (var workOrderData in StaticVariables.PrimaryWorkOrderView.MyWorkOrders)
                {
                    // Runs after HandleResumedWorkOrders has finished and the result has been
                    // cached, so the list shows the cached state. Standalone orders are listed
                    // only when sites are missing, empty, or the first has no address. The null
                    // and count checks come before the index.
                    WorkOrderCollection.Add(workOrderData);
                }
            }

            // Add work sites if available
            foreach (var workSiteData in StaticVariables.PrimaryWorkOrderView.MyWorkSites)
            {
                // Sites follow any standalone orders.
                WorkOrderCollection.Add(workSiteData);
            }
		}


		/// <summary>
		/// This parses the notifications, adding the buffer information
		/// combining them to the current notifications if any.
		/// </summary>
		private async void ParseNotifications()
		{
		    // Process notifications through HandleResumeNotifications
		    var processedNotifications = StaticVariables.HandleResumedNotifications();

		    // Save the current notifications
		    StaticVariables.PrimaryWorkOrderView.MyNotifications = processedNotifications;

            // Cache notifications
		    CacheUtils.CacheDeviceData(); 

            // Add notifications to History.xaml notification list
            NotificationCollection.Clear();
            // Refilled after assignment and caching, so the list and the cache hold the same
            // notifications.
            foreach (var notificationData in StaticVariables.PrimaryWorkOrderView.MyNotifications)
            {
                NotificationCollection.Add(notificationData);
            }

        }


		//Constructor for this form
		public History()
		{
			// Must run first. WorkListView and NotificationListView exist only after it, and both
			// templates below are set on them.
			InitializeComponent();

			// The factory runs for every cell the list creates. Binding paths are looked up by
			// name on each item, so a path the item lacks leaves that label empty without an
			// error.
			var cell = new DataTemplate(() =>
			{
				if (Device.RuntimePlatform == Device.iOS)
				{
					//Creating work order label
					var label = new Label
					{
						TextColor = (Color)Application.Current.Resources["White"]

					};

					//Creating status label colors, color of image changes too, at very bottom
					//grey = OnHold, yellow = Unassigned, teal = assigned
					var statusLabel = new Label
					{
						TextColor = (Color)Application.Current.Resources["Accent"]
					};

					           // This binding replaces the Accent colour set just above, so the
					           // status text takes each item's Color.
					           statusLabel.SetBinding(Label.TextColorProperty, "Color");

					//Add "Work Order #" to top of Label
					var workOrder = new Label { Text = "Work Order #", TextColor = (Color)Application.Current.Resources["Accent"] };

					//Setup work order text
					label.SetBinding(Label.TextProperty, "WorkOrderNumber");

					//Made label bold
					label.FontAttributes = FontAttributes.Bold;

					              //Setup status text for OnHold, Unassigned, or Assigned
					              statusLabel.SetBinding(Label.TextProperty, "Status");
					              statusLabel.FontAttributes = FontAttributes.Italic;


					//Creating work site name label
					var label2 = new Label
					{
						TextColor = (Color)Application.Current.Resources["White"]
					};

					           label2.SetBinding(Label.TextProperty, "WorkSiteName");



					//Creating address/Business Name Label
					var label3 = new Label
					{
						TextColor = (Color)Application.Current.Resources["White"]
					};
					           label3.SetBinding(Label.TextProperty, "AddressBusinessName");


					//Creating final cell box to throw labels in
					var viewCell = new ViewCell
					{
						View = new StackLayout
						{
							Padding = new Thickness(0, 10),
							Orientation = StackOrientation.Vertical,

							Children =
					   {
						   workOrder,
						   statusLabel,
						   //Putting labels into a horizontal stack 
						   new StackLayout
						   {
							   Padding = new Thickness(20, 0, 10, 0),
							   Orientation = StackOrientation.Horizontal,

							   					   Children =
													{
														  new StackLayout
														  {
															  // The iOS inner stack has 1 unit of horizontal
															  // padding; the Android one below has none.
															  Padding = new Thickness(1, 1),
															  Orientation = StackOrientation.Vertical,

															  Children =
															  {
																  label2,
																  label,
																  label3
															  }
														  }
													  }
						   }
					   }
						}
					};


					return (viewCell);
				}
				else
				{
					var label = new Label
					{
						TextColor = (Color)Application.Current.Resources["White"]

					};

					//Make label status
					var statusLabel = new Label
					{
						TextColor = (Color)Application.Current.Resources["Accent"]
					};

					           // Same override of the initial Accent colour as on iOS.
					           statusLabel.SetBinding(Label.TextColorProperty, "Color");


					//Setup Work Order Label
					var workOrder = new Label { Text = "Work Order #", TextColor = (Color)Application.Current.Resources["Accent"] };

					label.SetBinding(Label.TextProperty, "WorkOrderNumber");
					label.FontAttributes = FontAttributes.Bold;

					              //Setup status text for OnHold, Unassigned, or Assigned
					              statusLabel.SetBinding(Label.TextProperty, "Status");
					              statusLabel.FontAttributes = FontAttributes.Italic;

					//Make white label work site name
					var label2 = new Label
					{
						TextColor = (Color)Application.Current.Resources["White"]
					};

					           label2.SetBinding(Label.TextProperty, "WorkSiteName");


					//Make white label for address/business name
					var label3 = new Label
					{
						TextColor = (Color)Application.Current.Resources["White"]
					};
					           label3.SetBinding(Label.TextProperty, "AddressBusinessName");


					//Cell to add to labels into to fit all the information in one page
					var viewCell = new ViewCell
					{
						View = new StackLayout
						{
							Padding = new Thickness(0, 10),
							Orientation = StackOrientation.Vertical,

							Children =
					   {
						   workOrder,
						   statusLabel,
						   //This is the horizontal layout with status circle as spacer and then the words separate
						   new StackLayout
						   {
							   Padding = new Thickness(20, 0, 10, 0),
							   Orientation = StackOrientation.Horizontal,

							   					   Children =
													{

														  new StackLayout
														  {
															  Padding = new Thickness(0, 1),
															  Orientation = StackOrientation.Vertical,

															  Children =
															  {
																  label2,
																  label,
																  label3
															  }
														  }
													  }
						   }
					   }
						}
					};


					return (viewCell);


				}

			});

			//Add template to cell
			WorkListView.SetValue(ListView.ItemTemplateProperty, cell);


			// Notification cells: iOS shows a "Notification" header above the text. Other
			// platforms show the text first, with no header.
			var cell2 = new DataTemplate(() =>
			{
				if (Device.RuntimePlatform == Device.iOS)
				{
					//Creating notification text label
					var label = new Label
					{
						TextColor = (Color)Application.Current.Resources["White"]

					};

					//Creating status label
					var statusLabel = new Label
					{
						TextColor = StaticVariables.MainColor
					};

					//Add "Notification" to top of Label
					var workOrder = new Label { Text = "Notification", TextColor = (Color)Application.Current.Resources["Accent"] };

					//Setup notification text
					label.SetBinding(Label.TextProperty, "Display");

					//Creating final cell box to throw labels in
					var viewCell = new ViewCell
					{
						View = new StackLayout
						{
							Padding = new Thickness(0, 10),
							Orientation = StackOrientation.Vertical,

							Children =
					   {
						   workOrder,
						   statusLabel,
						   label
					   }
						}
					};

					return viewCell;
				}
				else
				{
					var label = new Label
					{
						TextColor = (Color)Application.Current.Resources["White"]

					};

					//Make label status
					var statusLabel = new Label
					{
						TextColor = (Color)Application.Current.Resources["Accent"]
					};

					//Setup notification text
					label.SetBinding(Label.TextProperty, "Display");

					//Cell to add to labels into to fit all the information in one page
					var cell3 = new ViewCell
					{
						View = new StackLayout
						{
							Padding = new Thickness(0, 10),
							Orientation = StackOrientation.Vertical,

							Children =
					   {
						   label,
						   statusLabel
					   }
						}
					};

					return cell3;
				}

			});

			//Add template to cell
			NotificationListView.SetValue(ListView.ItemTemplateProperty, cell2);
        }
	}
}
