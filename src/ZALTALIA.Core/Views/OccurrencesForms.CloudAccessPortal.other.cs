/*
 * Code-behind for a Xamarin.Forms page that saves an occurrence. Saving uploads the captured
 * images one by one, posts the occurrence form through CloudAccessPortal (and a child occurrence
 * when child entries exist), then hides the loading dialog and replaces the main page with
 * MainMenu on the UI thread. OccurrencesFormsSave validates first and runs on the caller's
 * context, while SaveOccurrencesForm skips validation and does the same work on a thread-pool
 * thread. Each failure is written as a MetaData record whose Name starts with a letter tag, so a
 * log entry shows which catch produced it. The picker handlers switch between the form picker and
 * the child form picker.
 */
using Acr.UserDialogs;
using ZALTALIA.Core.Helpers;
using System;
using System.Linq;
using Syncfusion.SfPicker.XForms;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Threading;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OccurrencesForms : ContentPage
    {
        /// <summary>
        /// If InitializeComponent throws, the error is logged and an alert is queued on the current
        /// main page, but the constructor still returns a page object.
        /// </summary>
        public OccurrencesForms()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                // The "A" tag marks a failure during construction; every record in this file uses
                // MetaDataID 15 and the file name as Keycol, and the full exception text goes in
                // Name.
                MetaData xMetaData = new MetaData { MetaDataID = 15, Keycol = "OccurrenceForms.xaml.cs", Name = "A - OccurrenceForms.xaml.cs: " + ex.ToString(), Description = "" };
                CloudAccessPortal.MetaDataAdd(xMetaData);
                // The alert is posted to the main thread because a constructor cannot await it; it
                // shows on whatever page is current, not on this one.
                Device.BeginInvokeOnMainThread(async () => await App.Current.MainPage.DisplayAlert("ERROR:", ex.ToString(), "RETRY"));
                return;
            }
        }

        /// <summary>
        /// Validated save: checks the inputs, uploads images, submits the form or forms, then
        /// navigates to MainMenu. It is async void, so callers cannot await it, and exceptions are
        /// handled by the outer catch rather than passed back.
        /// </summary>
        private async void OccurrencesFormsSave(bool IgnoreBlank)
        {
            try
            {
                // All three checks run, even after one fails, so each empty field reports its own
                // problem. A true result from TextBoxEmptyCheck marks the form invalid, whereas
                // the picker checks mark it invalid by returning false.
                bool IsValid = true;
                if (Validation.TextBoxEmptyCheck(TxtLocation))
                    IsValid = false;
                if (Validation.FormPickerEmptyCheck(FormPicker, "Please Select A Form", SearchingFormDisplay.Location) == false)
                    IsValid = false;
                if (Validation.FormPickerEmptyCheck(OccurrenceDetailPicker, "Please Select Occurrence", SearchingFormDisplay.Location) == false)
                    IsValid = false;
                if (IsValid == false)
                {
                    return;
                }


                // The returned handle must be hidden on the paths below; they do this with
                // Saving.Hide inside main-thread callbacks.
                var Saving = Acr.UserDialogs.UserDialogs.Instance.Loading("Saving Occurrence", null, null, true, MaskType.Black);

                try
                {
                    // ApplicationType is set before the loop because it is passed to each
                    // SubmitFormImage call.
                    ApplicationType = AppType.IOTV2;
                }
                catch { }


                // Only the first PictureIndex entries of Images.ImageArray are sent, with a 500 ms
                // pause before each. For example, PictureIndex 3 adds at least 1.5 seconds before
                // the form is submitted.
                for (int i = 0; i < PictureIndex; i++)
                {
                    await Task.Delay(new TimeSpan(0,0,0,0,500));
                    try
                    {
                        // The cast to byte[] throws if ImageBytes holds another type; the catch
                        // below logs it and the loop moves on to the next image.
                        byte[] imagebytes = (byte[])Images.ImageArray[i].ImageBytes;
                        FormStatus imageresult = FormSubmit.SubmitFormImage(Images.ImageArray[i].ImageID, imagebytes, false, ApplicationType, false);
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            // Tag "C1" marks a failed image upload here; a failed image does not
                            // stop the occurrence itself from being saved.
                            MetaData xMetaData = new MetaData { MetaDataID = 15, Keycol = "OccurrenceForms.xaml.cs", Name = "C1 - OccurrenceForms.xaml.cs: " + ex.ToString(), Description = "" };
                            CloudAccessPortal.MetaDataAdd(xMetaData);
                        }
                        catch { }
                    }
                }

                // PageNavigation is set to 13 or 1 before MainMenu is created below.
                if (NavigateBackToManagement == true)
                {
                    ZALTALIA.Core.Helpers.Settings.PageNavigation = 13;
                }
                else
                {
                    ZALTALIA.Core.Helpers.Settings.PageNavigation = 1;
                }

                try
                {
                    // If TxtLocation.Text is null, ToString throws and the "B1" catch below
                    // handles it. The device coordinates are read from LocationHelper at save
                    // time.
                    OccurrenceForm.Location = TxtLocation.Text.ToString();
                    OccurrenceForm.Lat = LocationHelper.Lat;
                    OccurrenceForm.Lng = LocationHelper.Lng;

                    // When child entries exist, both the parent and the child occurrence are sent,
                    // each followed by its own main-thread callback.
                    if (ChildIDAndTitle.Count() > 0)
                    {
                        var response1 = CloudAccessPortal.SetFormOccurrence(OccurrenceForm);
                        // This callback and the one after the child save both hide the dialog and
                        // set MainMenu, ignoring StayOnOccurrences in this branch.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                Saving.Hide();
                                Application.Current.MainPage = new MainMenu();
                            }
                            catch { }
                        });
                        var response2 = CloudAccessPortal.SetChildFormOccurrence(ChildOccurrenceForm);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                Saving.Hide();
                                Application.Current.MainPage = new MainMenu();
                                return;
                            }
                            catch { }
                        });
                    }
                    else
                    {
                        // Without child entries, only the parent form is sent, and
                        // StayOnOccurrences decides whether the page is left.
                        var response1 = CloudAccessPortal.SetFormOccurrence(OccurrenceForm);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                Saving.Hide();
                                // StayOnOccurrences is reset to false after use, so a true value
                                // keeps the user on this page for one save only.
                                if (StayOnOccurrences == false)
                                {
                                    Application.Current.MainPage = new MainMenu();
                                }
                                StayOnOccurrences = false;
                                return;
                            }
                            catch { }
                        });
                    }
                }
                catch (Exception ex)
                {
                    try
                    {
                        // Tag "B1" marks a failure while filling or submitting the form, after the
                        // images were processed.
                        MetaData xMetaData = new MetaData { MetaDataID = 15, Keycol = "OccurrenceForms.xaml.cs", Name = "B1 - OccurrenceForms.xaml.cs: " + ex.ToString(), Description = "" };
                        CloudAccessPortal.MetaDataAdd(xMetaData);
                    }
                    catch { }
                    // After the user dismisses the alert, MainMenu replaces the page, so this path
                    // leaves the page even when StayOnOccurrences is set.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            Saving.Hide();
                            await App.Current.MainPage.DisplayAlert("ERROR:", ex.ToString(), "RETRY");
                            Application.Current.MainPage = new MainMenu();
                        }
                        catch { }

                    });
                }
            }
            catch (Exception ex)
            {
                // Tag "B" covers failures outside the inner blocks, such as showing the loading
                // dialog; the alert is awaited before the navigation value is set and MainMenu is
                // shown.
                MetaData xMetaData = new MetaData { MetaDataID = 15, Keycol = "OccurrenceForms.xaml.cs", Name = "B - OccurrenceForms.xaml.cs: " + ex.ToString(), Description = "" };
                CloudAccessPortal.MetaDataAdd(xMetaData);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await App.Current.MainPage.DisplayAlert("ERROR:", ex.ToString(), "RETRY");
                    try
                    {
                        if (NavigateBackToManagement == true)
                        {
                            ZALTALIA.Core.Helpers.Settings.PageNavigation = 13;
                        }
                        else
                        {
                            ZALTALIA.Core.Helpers.Settings.PageNavigation = 1;
                        }
                    }
                    catch { }
                    try
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                Application.Current.MainPage = new MainMenu();
                            }
                            catch { }

                        });
                    }
                    catch { }
                });
            }

        }

        /// <summary>
        /// Returns true when the geocode endpoint returns at least one result for the address. Any
        /// exception, such as a network error, an unparsable body or a missing results field, gives
        /// false.
        /// </summary>
        public async Task<bool> ValidateAddressAndShowMap(string Address)
        {
            try
            {
                HttpClient client = new HttpClient();


                client.CancelPendingRequests();
                // targetUri below is absolute, so GetAsync uses it directly and BaseAddress does
                // not change the request.
                client.BaseAddress = new Uri("https://maps.googleapis.com/maps");
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                var baseUri = new Uri("https://maps.googleapis.com/maps/api/geocode/json?address=");
                // Spaces become '+' here; EscapeDataString then encodes '+' as %2B, and the
                // Replace turns it back. For example, "Main St, Town" becomes "Main+St%2C+Town".
                Address = Address.Replace(" ", "+");
                var targetUri = new Uri(baseUri.AbsoluteUri + Uri.EscapeDataString(Address).Replace("%2B", "+"));

                var response = await client.GetAsync(targetUri);
                string result = response.Content.ReadAsStringAsync().Result;

                dynamic resultObject = Newtonsoft.Json.JsonConvert.DeserializeObject(result);

                // results is read from the dynamic JSON object, so a body without a results array
                // throws and ends up in the catch.
                if (resultObject.results.Count <= 0)
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Choosing a form hides and clears the child picker and re-enables the form picker, so
        /// each form choice starts with no child selected.
        /// </summary>
        private void FormPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ChildFormPicker.IsVisible = false;
                ChildFormPicker.SelectedIndex = -1;
                FormPicker.IsEnabled = true;
            }
            catch { }
        }

        /// <summary>
        /// A child selection locks the form picker while child entries exist, so the parent cannot
        /// change under a chosen child.
        /// </summary>
        private void ChildFormPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (ChildIDAndTitle.Count() > 0)
                {
                    ChildFormPicker.IsVisible = true;
                    FormPicker.IsEnabled = false;
                }

                // The index is reset to -1 on every change, whether or not child entries exist.
                ChildFormPicker.SelectedIndex = -1;
            }
            catch { }
        }

        /// <summary>
        /// Unvalidated save that queues the work on the thread pool and returns at once;
        /// IgnoreBlank defaults to false.
        /// </summary>
        private void SaveOccurrencesForm(bool IgnoreBlank = false)
        {
            try
            {
                var Saving = Acr.UserDialogs.UserDialogs.Instance.Loading("Saving Occurrence", null, null, true, MaskType.Black);

                try
                {
                    ApplicationType = AppType.IOTV2;
                }
                catch { }



                // The async lambda runs on a pool thread, so every UI change inside it is sent
                // through Device.BeginInvokeOnMainThread.
                ThreadPool.QueueUserWorkItem(async o =>
                {
                    for (int i = 0; i < PictureIndex; i++)
                    {
                        await Task.Delay(new TimeSpan(0,0,0,0,500));
                        try
                        {
                            byte[] imagebytes = (byte[])Images.ImageArray[i].ImageBytes;
                            // Tag "C" marks an image upload failure on this path; as in the
                            // validated save, the loop continues with the next image.
                            FormStatus imageresult = FormSubmit.SubmitFormImage(Images.ImageArray[i].ImageID, imagebytes, false, ApplicationType, false);
                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                MetaData xMetaData = new MetaData { MetaDataID = 15, Keycol = "OccurrenceForms.xaml.cs", Name = "C - OccurrenceForms.xaml.cs: " + ex.ToString(), Description = "" };
                                CloudAccessPortal.MetaDataAdd(xMetaData);
                            }
                            catch { }
                        }
                    }

                    // Unlike the validated save, neither flag being set leaves PageNavigation at
                    // its previous value.
                    if (NavigateBackToManagement == true)
                    {
                        ZALTALIA.Core.Helpers.Settings.PageNavigation = 13;
                    }
                    else if (NavigateBackToSchedule == true)
                    {
                        ZALTALIA.Core.Helpers.Settings.PageNavigation = 1;
                    }


                    try
                    {
                        OccurrenceForm.Location = TxtLocation.Text.ToString();
                        OccurrenceForm.Lat = LocationHelper.Lat;
                        OccurrenceForm.Lng = LocationHelper.Lng;
                        // In this version the first callback honours StayOnOccurrences, but the
                        // callback queued after the child save always shows MainMenu.
                        if (ChildIDAndTitle.Count() > 0)
                        {
                            var response1 = CloudAccessPortal.SetFormOccurrence(OccurrenceForm);
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                try
                                {
                                    Saving.Hide();
                                    if (StayOnOccurrences == false)
                                    {
                                        Application.Current.MainPage = new MainMenu();
                                    }
                                    StayOnOccurrences = false;
                                }
                                catch { }
                            });
                            var response2 = CloudAccessPortal.SetChildFormOccurrence(ChildOccurrenceForm);
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                try
                                {
                                    Saving.Hide();
                                    Application.Current.MainPage = new MainMenu();
                                    return;
                                }
                                catch { }
                            });
                        }
                        else
                        {
                            var response1 = CloudAccessPortal.SetFormOccurrence(OccurrenceForm);
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                try
                                {
                                    Saving.Hide();
                                    if (StayOnOccurrences == false)
                                    {
                                        Application.Current.MainPage = new MainMenu();
                                    }
                                    StayOnOccurrences = false;
                                }
                                catch { }

                            });
                        }
                    }
                    catch
                    {
                        // Failures here are not logged; the dialog is hidden and MainMenu is shown
                        // without an alert.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                Saving.Hide();
                                Application.Current.MainPage = new MainMenu();
                            }
                            catch { }

                        });
                    }
                });
            }
            catch (Exception ex)
            {
                // Tag "D" only covers exceptions thrown before the work is queued, such as showing
                // the loading dialog; failures inside the queued work never reach this catch.
                MetaData xMetaData = new MetaData { MetaDataID = 15, Keycol = "OccurrenceForms.xaml.cs", Name = "D - OccurrenceForms.xaml.cs: " + ex.ToString(), Description = "" };
                CloudAccessPortal.MetaDataAdd(xMetaData);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await App.Current.MainPage.DisplayAlert("ERROR:", ex.ToString(), "RETRY");

                    try
                    {
                        // The same navigation rule as the queued work applies: 13 for management,
                        // 1 for schedule, otherwise unchanged.
                        if (NavigateBackToManagement == true)
                        {
                            ZALTALIA.Core.Helpers.Settings.PageNavigation = 13;
                        }
                        else if (NavigateBackToSchedule == true)
                        {
                            ZALTALIA.Core.Helpers.Settings.PageNavigation = 1;
                        }
                    }
                    catch { }

                    try
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                Application.Current.MainPage = new MainMenu();
                            }
                            catch { }
                        });
                    }
                    catch { }
                });
            }
        }
    }
}
