/*
 * Builds a page on which an applicant lists personal references and edits one at a time in an
 * overlay frame. The constructor sets the list's item template and then starts LoadApplicationForm
 * without waiting for it. Field visibility and required-field asterisks are therefore applied
 * later, once a JSON application profile appears in settings. Choosing a list row copies that
 * reference's stored values into the shared input controls and fades the edit frame in; the add
 * button fades in the same frame. The constructor and both event handlers record a Crashlytics
 * breadcrumb first and write any caught exception's message to the audit log rather than letting
 * it escape.
 */
using System;
using System.Collections.ObjectModel;
using Newtonsoft.Json.Linq;
using Syncfusion.SfPicker.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class ApplicationPersonalRefPage : ContentPage
	{
        ObservableCollection<PersonalReferences> PersonalReferences = new ObservableCollection<PersonalReferences>();
        /// <summary>
        /// WhichID starts at 0 and is set to the LocalID of the row chosen in
        /// PersonalReferencesListViewSelected; only LocalID gets an explicit initial value here, 1.
        /// </summary>
        int WhichID, LocalID = 1;
        /// <summary>
        /// These three defaults of 3 stay in force until LoadApplicationForm copies PerRefCount,
        /// PerReqCountDisplay and PerReqYears from the profile; if the profile array holds no
        /// objects they remain 3.
        /// </summary>
        int ReferenceCount = 3;
        int ReferenceYears = 3;
        int ReferenceCountDisplay = 3;

		public ApplicationPersonalRefPage ()
		{
            // The breadcrumb call is wrapped in its own empty catch so that a failure to record it
            // cannot stop the page from being built.
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("ApplicationPersonalRefPage, ApplicationPersonalRefPage"); } catch { }

            try
            {
                InitializeComponent ();
                // The template is set before any loading so that every row the list creates is
                // produced by LoadReferenceTemplate.
                PersonalReferencesListView.ItemTemplate = new DataTemplate(LoadReferenceTemplate);
                // Not awaited: as an async void method it returns at its first await, so
                // LoadDetails and the button setup below run before the profile is applied, and
                // exceptions thrown after that await are not caught by this try block.
                LoadApplicationForm();
                LoadDetails();
                // One flag drives both buttons together, so a read-only application hides adding
                // and saving alike.
                if(Helpers.Settings.CanEditApplication == true)
                {
                    AddPersonalReferencesButton.IsVisible = true;
                    PersonalRefSaveButton.IsVisible = true;
                }
                else
                {
                    AddPersonalReferencesButton.IsVisible = false;
                    PersonalRefSaveButton.IsVisible = false;
                }
            }
            catch(Exception ex)
            {
                // Only the exception message is logged, prefixed with the page name; the stack
                // trace is not included.
                string exc = "There was an error whilst setting up (Application Personal Refs Page): " + ex.Message;
                new Audit().AuditLog(exc);
            }
		}

        //Loads the application form from the settings
        public async void LoadApplicationForm()
        {
            // Waits for the application profile JSON in settings, then shows, hides or marks as
            // required each reference field and sets the reference rules text from the profile's
            // counts.
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("LoadApplicatonForm, ApplicationPersonalRefPage"); } catch { }

            // Polls every 200 ms until the setting holds any text, with no upper limit on the
            // wait; the await hands the UI thread back between checks so the page can render
            // meanwhile.
            while (Helpers.Settings.ApplicationProfile == "")
                await System.Threading.Tasks.Task.Delay(200);

            // The setting must hold a JSON array; JArray.Parse throws on other text, and this
            // method has no catch of its own.
            JArray FormArray = JArray.Parse(Helpers.Settings.ApplicationProfile);

            // Each object is applied in turn, so with several objects hiding is cumulative and an
            // asterisk is appended once per object. For example, two objects that both have
            // PerForename 2 leave the label ending in "**". The counts read at the end of the loop
            // come from the last object.
            foreach (JObject value in FormArray.Children<JObject>())
            {
                ApplicationProfile AppProf = value.ToObject<ApplicationProfile>();

                // The same code pattern is used for the six single-field switches: 0 hides both
                // label and input, 2 marks the field required by appending "*" to the label, and
                // any other value (for example 1) leaves the control as the XAML defined it.
                switch (AppProf.PerForename)
                {
                    case 0:
                        {
                            ForenameLabel.IsVisible = false;
                            ForenameInput.IsVisible = false;
                            break;
                        }
                    case 2:
                        {
                            // The asterisk is appended to the existing text rather than replacing
                            // it, so a second run of this method adds a second one.
                            ForenameLabel.Text += "*";
                            break;
                        }
                    default:
                        break;
                }

                switch (AppProf.PerSurname)
                {
                    case 0:
                        {
                            SurenameLabel.IsVisible = false;
                            SurenameInput.IsVisible = false;
                            break;
                        }
                    case 2:
                        {
                            SurenameLabel.Text += "*";
                            break;
                        }
                    default:
                        break;
                }

                switch (AppProf.PerTelNo)
                {
                    case 0:
                        {
                            PhoneNoLabel.IsVisible = false;
                            PhoneNoInput.IsVisible = false;
                            break;
                        }
                    case 2:
                        {
                            PhoneNoLabel.Text += "*";
                            break;
                        }
                    default:
                        break;
                }

                switch (AppProf.PerEmail)
                {
                    case 0:
                        {
                            EmailLabel.IsVisible = false;
                            EmailInput.IsVisible = false;
                            break;
                        }
                    case 2:
                        {
                            EmailLabel.Text += "*";
                            break;
                        }
                    default:
                        break;
                }

                // The known-since setting pairs SinceDateLabel with StartDateInput, whose names
                // differ from the field name.
                switch (AppProf.PerKnownSince)
                {
                    case 0:
                        {
                            SinceDateLabel.IsVisible = false;
                            StartDateInput.IsVisible = false;
                            break;
                        }
                    case 2:
                        {
                            SinceDateLabel.Text += "*";
                            break;
                        }
                    default:
                        break;
                }

                switch (AppProf.PerRelationship)
                {
                    case 0:
                        {
                            PersonalRelationshipLabel.IsVisible = false;
                            PersonalRelationshipPicker.IsVisible = false;
                            break;
                        }
                    case 2:
                        {
                            PersonalRelationshipLabel.Text += "*";
                            break;
                        }
                    default:
                        break;
                }

                // Each address code from 0 to 6 sets the visibility of all eight address
                // label/control pairs, overriding the XAML defaults; any other value leaves them
                // untouched. Code 0 hides the whole address block.
                switch (AppProf.PerAddressState)
                {
                    case 0:
                        {
                            HouseNameNoLabel.IsVisible = false;
                            HouseNameNoInput.IsVisible = false;
                            AddressOneLabel.IsVisible = false;
                            AddressOneInput.IsVisible = false;
                            AddressTwoLabel.IsVisible = false;
                            AddressTwoInput.IsVisible = false;
                            TownLabel.IsVisible = false;
                            TownInput.IsVisible = false;
                            PostcodeLabel.IsVisible = false;
                            PostcodeInput.IsVisible = false;
                            DistrictLabel.IsVisible = false;
                            DistrictInput.IsVisible = false;
                            CountyLabel.IsVisible = false;
                            CountyPicker.IsVisible = false;
                            CountryLabel.IsVisible = false;
                            CountryPicker.IsVisible = false;
                            break;
                        }
                    // Code 1 shows house name or number, first address line, postcode and country,
                    // and marks none of them required.
                    case 1:
                        {
                            HouseNameNoLabel.IsVisible = true;
                            HouseNameNoInput.IsVisible = true;
                            AddressOneLabel.IsVisible = true;
                            AddressOneInput.IsVisible = true;
                            AddressTwoLabel.IsVisible = false;
                            AddressTwoInput.IsVisible = false;
                            TownLabel.IsVisible = false;
                            TownInput.IsVisible = false;
                            PostcodeLabel.IsVisible = true;
                            PostcodeInput.IsVisible = true;
                            DistrictLabel.IsVisible = false;
                            DistrictInput.IsVisible = false;
                            CountyLabel.IsVisible = false;
                            CountyPicker.IsVisible = false;
                            CountryLabel.IsVisible = true;
                            CountryPicker.IsVisible = true;
                            break;
                        }
                    // Code 2 shows house name or number, postcode and country only, and marks
                    // house and country required; the first address line is hidden here.
                    case 2:
                        {
                            HouseNameNoLabel.IsVisible = true;
                            HouseNameNoInput.IsVisible = true;
                            HouseNameNoLabel.Text += "*";
                            AddressOneLabel.IsVisible = false;
                            AddressOneInput.IsVisible = false;
                            AddressTwoLabel.IsVisible = false;
                            AddressTwoInput.IsVisible = false;
                            TownLabel.IsVisible = false;
                            TownInput.IsVisible = false;
                            PostcodeLabel.IsVisible = true;
                            PostcodeInput.IsVisible = true;
                            DistrictLabel.IsVisible = false;
                            DistrictInput.IsVisible = false;
                            CountyLabel.IsVisible = false;
                            CountyPicker.IsVisible = false;
                            CountryLabel.IsVisible = true;
                            CountryPicker.IsVisible = true;
                            CountryLabel.Text += "*";
                            break;
                        }
                    // Code 3 shows every address field with no required markers.
                    case 3:
                        {
                            HouseNameNoLabel.IsVisible = true;
                            HouseNameNoInput.IsVisible = true;
                            AddressOneLabel.IsVisible = true;
                            AddressOneInput.IsVisible = true;
                            AddressTwoLabel.IsVisible = true;
                            AddressTwoInput.IsVisible = true;
                            TownLabel.IsVisible = true;
                            TownInput.IsVisible = true;
                            PostcodeLabel.IsVisible = true;
                            PostcodeInput.IsVisible = true;
                            DistrictLabel.IsVisible = true;
                            DistrictInput.IsVisible = true;
                            CountyLabel.IsVisible = true;
                            CountyPicker.IsVisible = true;
                            CountryLabel.IsVisible = true;
                            CountryPicker.IsVisible = true;
                            break;
                        }
                    // Code 4 shows every field and marks house, first line, town and county
                    // required.
                    case 4:
                        {
                            HouseNameNoLabel.IsVisible = true;
                            HouseNameNoInput.IsVisible = true;
                            HouseNameNoLabel.Text += "*";
                            AddressOneLabel.IsVisible = true;
                            AddressOneInput.IsVisible = true;
                            AddressOneLabel.Text += "*";
                            AddressTwoLabel.IsVisible = true;
                            AddressTwoInput.IsVisible = true;
                            TownLabel.IsVisible = true;
                            TownInput.IsVisible = true;
                            TownLabel.Text += "*";
                            PostcodeLabel.IsVisible = true;
                            PostcodeInput.IsVisible = true;
                            DistrictLabel.IsVisible = true;
                            DistrictInput.IsVisible = true;
                            CountyLabel.IsVisible = true;
                            CountyPicker.IsVisible = true;
                            CountyLabel.Text += "*";
                            CountryLabel.IsVisible = true;
                            CountryPicker.IsVisible = true;
                            break;
                        }
                    // Code 5 matches code 4 except that town is not marked required.
                    case 5:
                        {
                            HouseNameNoLabel.IsVisible = true;
                            HouseNameNoInput.IsVisible = true;
                            HouseNameNoLabel.Text += "*";
                            AddressOneLabel.IsVisible = true;
                            AddressOneInput.IsVisible = true;
                            AddressOneLabel.Text += "*";
                            AddressTwoLabel.IsVisible = true;
                            AddressTwoInput.IsVisible = true;
                            TownLabel.IsVisible = true;
                            TownInput.IsVisible = true;
                            PostcodeLabel.IsVisible = true;
                            PostcodeInput.IsVisible = true;
                            DistrictLabel.IsVisible = true;
                            DistrictInput.IsVisible = true;
                            CountyLabel.IsVisible = true;
                            CountyPicker.IsVisible = true;
                            CountyLabel.Text += "*";
                            CountryLabel.IsVisible = true;
                            CountryPicker.IsVisible = true;
                            break;
                        }
                    // Code 6 shows every field and marks house, first line, town, postcode and
                    // country required; county is not marked, unlike codes 4 and 5.
                    case 6:
                        {
                            HouseNameNoLabel.IsVisible = true;
                            HouseNameNoInput.IsVisible = true;
                            HouseNameNoLabel.Text += "*";
                            AddressOneLabel.IsVisible = true;
                            AddressOneInput.IsVisible = true;
                            AddressOneLabel.Text += "*";
                            AddressTwoLabel.IsVisible = true;
                            AddressTwoInput.IsVisible = true;
                            TownLabel.IsVisible = true;
                            TownInput.IsVisible = true;
                            TownLabel.Text += "*";
                            PostcodeLabel.IsVisible = true;
                            PostcodeInput.IsVisible = true;
                            PostcodeLabel.Text += "*";
                            DistrictLabel.IsVisible = true;
                            DistrictInput.IsVisible = true;
                            CountyLabel.IsVisible = true;
                            CountyPicker.IsVisible = true;
                            CountryLabel.IsVisible = true;
                            CountryPicker.IsVisible = true;
                            CountryLabel.Text += "*";
                            break;
                        }
                    default:
                        break;
                }

                // These are overwritten on every pass of the loop, so only the last profile
                // object's values reach the label text below.
                ReferenceCount = AppProf.PerRefCount;
                ReferenceCountDisplay = AppProf.PerReqCountDisplay;
                ReferenceYears = AppProf.PerReqYears;
            }

            // Built after the loop from the final values. With PerReqYears 5 and PerRefCount 2 it
            // reads "...at least 5 years ... Minimum of 2 reference required." PerReqCountDisplay
            // does not feed this text.
            PersonalReferencesLabel.Text = "A personal reference must have known you for at least " + ReferenceYears.ToString() + " years and not be a family member, previous employer or someone who lives with you. Minimum of " + ReferenceCount.ToString() + " reference required.";

        }

        /// <summary>
        /// Loads the tapped reference into the shared edit controls, decides whether it may be
        /// deleted, and fades the edit frame in.
        /// </summary>
        private async void PersonalReferencesListViewSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("PersonalReferencesListViewSelected, ApplicationPersonalRefPage"); } catch { }

            try
            {
                // Clearing SelectedItem at the end of this handler raises the event again with a
                // null item, and this early return ends that second call.
                if (e.SelectedItem == null)
                {
                    return;
                }

                // The as-cast gives null for an item of another type; the next line would then
                // throw and the catch below would log it.
                var SelectedReferenceItem = ((ListView)sender).SelectedItem as PersonalReferences;

                // Picker positions are restored from indexes stored on the entry rather than from
                // the text values.
                PersonalRelationshipPicker.SelectedIndex = SelectedReferenceItem.PersonalRelationshipIndex;
                CountyPicker.SelectedIndex = SelectedReferenceItem.CountyIndex;
                CountryPicker.SelectedIndex = SelectedReferenceItem.CountryIndex;
                // Both a missing date and DateTime.MinValue count as "no date" and clear the
                // input. Otherwise the "D" format writes the long date pattern of the current
                // culture.
                if (SelectedReferenceItem.KnownSince != null && SelectedReferenceItem.KnownSince != DateTime.MinValue) StartDateInput.Text = SelectedReferenceItem.KnownSince?.ToString("D"); else StartDateInput.Text = "";
                ForenameInput.Text = SelectedReferenceItem.ReferenceForename;
                SurenameInput.Text = SelectedReferenceItem.ReferenceSurname;
                EmailInput.Text = SelectedReferenceItem.EmailAddress;
                PhoneNoInput.Text = SelectedReferenceItem.PhoneNo;
                AddressOneInput.Text = SelectedReferenceItem.AddressLineOne;
                AddressTwoInput.Text = SelectedReferenceItem.AddressLineTwo;
                TownInput.Text = SelectedReferenceItem.Town;
                PostcodeInput.Text = SelectedReferenceItem.Postcode;
                DistrictInput.Text = SelectedReferenceItem.District;
                HouseNameNoInput.Text = SelectedReferenceItem.HouseNameNo;

                // Deletion is offered to an area manager for any entry, and to other users only
                // while DateContacted is empty, null or the literal text "(null)".
                if (Helpers.Settings.AreaManager == true || (SelectedReferenceItem.DateContacted == "" || SelectedReferenceItem.DateContacted == null || SelectedReferenceItem.DateContacted == "(null)"))
                    PersonalRefDelete.IsVisible = true;
                else
                    PersonalRefDelete.IsVisible = false;

                // Records which entry the form is now showing by its LocalID.
                WhichID = SelectedReferenceItem.LocalID;

                // Opacity is zeroed before the frame becomes visible so it does not appear at full
                // strength before the 250 ms fade-in.
                PersonalReferenceHistoryframe.Opacity = 0;
                PersonalReferenceHistoryframe.IsVisible = true;
                // After the fade finishes, the selection is cleared so that tapping the same row
                // again raises the event again.
                await PersonalReferenceHistoryframe.FadeTo(1, 250);

                ((ListView)sender).SelectedItem = null;
            }
            catch (Exception ex)
            {
                // The message names the page so that audit entries can be traced to this handler.
                string exc = "There was an error whilst selecting an item (Personal Ref Page): " + ex.Message;
                new Audit().AuditLog(exc);
            }
        }

        /// <summary>
        /// Shows the edit frame with the same zero-opacity-then-fade sequence used on selection; it
        /// does not load any values or change WhichID.
        /// </summary>
        private async void AddPersonalReferenceClicked(object sender, EventArgs e)
        {
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("AddPersonalReferenceClicked, ApplicationPersonalRefPage"); } catch { }

            try
            {
                PersonalReferenceHistoryframe.Opacity = 0;
                PersonalReferenceHistoryframe.IsVisible = true;
                await PersonalReferenceHistoryframe.FadeTo(1, 250);
            }
            catch (Exception ex)
            {
                // Failures of the fade are logged with the page name rather than propagated out of
                // the click handler.
                string exc = "There was an error whilst clicking to add a personal ref (Application Personal Refs Page): " + ex.Message;
                new Audit().AuditLog(exc);
            }
        }
	}
}
