/*
 * Loads the venues shown on the tasking page and builds the cell template for the task group list.
 * LoadVenues fetches venues for the current company database and range, keeps only those with a
 * RotaVenueID of 0, colours each one by whether it is in TaskGroupVenuesSelected, and binds the
 * result to SiteListView. It also wires the search box to filter that list.
 * CreateTaskGroupTemplate makes one button per item, and each button's click goes to
 * EditTaskGroup.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ZALTALIA.Core.Helpers;
using Newtonsoft.Json.Linq;
using Utils;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZALTALIA.Core
{
    public partial class ManageTasking : ContentPage
    {
        
        async Task LoadVenues()
        {
            try
            {
                // Crash reporting breadcrumb; any failure here is swallowed so it can never stop
                // the load.
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics(nameof(LoadVenues) +", "+ nameof(ManageTasking));
            }
            catch { }

            IProgressDialog loadingPopup = UserDialogs.Instance.Loading("Loading Sites");
            try
            {
                // Cleared first so repeated loads don't stack entries; when offline or on error,
                // nothing is added back.
                MySites.Clear();

                // Unknown connectivity is treated as online, so the request is still attempted.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet ||
                    Connectivity.NetworkAccess == NetworkAccess.Unknown)
                {
                    var response = await LetsGetData.GetDataAuth($"https://api.example/app/venue/FindVenues/{Settings.CoDB}/{RangeFrom}/{RangeTo}");
                    // The body is read synchronously through Result, before the status is checked.
                    var jsonResponse = response.Content.ReadAsStringAsync().Result;

                    if (response.IsSuccessStatusCode)
                    {
                        var jarr = JArray.Parse(jsonResponse);
                        var jsonSites = jarr.Children<JObject>();

                        foreach (var jsonSite in jsonSites)
                        {
                            FindVenue jsonSiteInfo = jsonSite.ToObject<FindVenue>();

                            // Venues with a non-zero RotaVenueID are skipped entirely and never
                            // appear in the list.
                            if (jsonSiteInfo.RotaVenueID == 0)
                            {
                                // Highlight is only ever set to true here, by a matching VenueID
                                // in the selection. It is never cleared.
                                foreach (var venue in TaskGroupVenuesSelected)
                                {
                                    if (venue.VenueID == jsonSiteInfo.VenueID)
                                    {
                                        jsonSiteInfo.Highlight = true;
                                    }
                                }

                                // For example, if VenueID 12 is in the selection, it gets the
                                // Accent colour; unselected venues get Primary.
                                if (!jsonSiteInfo.Highlight)
                                {
                                    jsonSiteInfo.ItemColour = Color.FromHex(Settings.Primary);
                                }
                                else
                                {
                                    jsonSiteInfo.ItemColour = Color.FromHex(Settings.Accent);
                                }

                                MySites.Add(jsonSiteInfo);
                            }
                        }

                        SiteListView.ItemsSource = MySites;

                        loadingPopup.Hide();
                    }
                    else
                    {
                        loadingPopup.Hide();

                        await DisplayAlert("Error", "There has been an error gathering site data. Please try again!",
                            "Ok");
                    }
                }
                else
                {
                    loadingPopup.Hide();
                }

                // Filters by substring over the lowercased name, department and area manager plus
                // the VenueID, all concatenated. Typing "12" matches VenueID 12 or any text
                // containing "12". Null text shows nothing.
                SearchSiteItems.TextChanged += (sender, e) =>
                {
                    SiteListView.ItemsSource = MySites.Where(i => e.NewTextValue != null && (i.VenueName.ToLower() + i.Department.ToLower() + i.AreaManager.ToLower() + i.VenueID.ToString()).Contains(e.NewTextValue.ToLower()));
                };
            }
            catch (Exception err)
            {
                // Any exception in the load hides the popup, alerts the user and writes the
                // message to the audit log.
                loadingPopup.Hide();

                await DisplayAlert("Alert", "There was an error whilst getting sites", "Ok");

                var ex = "There was an error whilst finding sites (Manage Tasking): " + err.Message;
                var log = new Audit();
                log.AuditLog(ex);
            }
        }

        DataTemplate CreateTaskGroupTemplate()
        {
            // The factory runs for each cell the list creates, so every cell gets its own button
            // and handler.
            return new DataTemplate(() =>
            {
                var button = new Button
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(2),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    FontSize = 20
                };
                button.SetBinding(Button.TextProperty, "Key");
                // Dynamic resources let theme colour changes reach cells that already exist.
                button.SetDynamicResource(Button.TextColorProperty, "ButtonText");
                button.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryDark");
                // The whole bound item becomes the CommandParameter, so EditTaskGroup can tell
                // which group was tapped from the sending button.
                button.SetBinding(Button.CommandParameterProperty, ".", BindingMode.TwoWay);
                button.Clicked += EditTaskGroup;

                var frame = new Frame
                {
                    Padding = new Thickness(0),
                    Margin = new Thickness(5, 0, 5, 0),
                    HasShadow = true,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Content = button
                };
                frame.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryDark");
                frame.SetDynamicResource(Frame.OutlineColorProperty, "PrimaryDark");

                var layout = new StackLayout();
                layout.Children.Add(frame);

                return new ViewCell { View = layout };
            });
        }
    }
}
