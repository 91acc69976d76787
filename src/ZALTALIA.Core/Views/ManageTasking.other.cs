/*
 * Runs a page's four-tab header (day, venues, agenda, rates) and its after-job rate editing.
 * LorrovoConstructorWiring keeps the screen awake and hooks the top and second navigation events.
 * Each second-nav event first marks its own bar as selected, then calls the matching *_Clicked
 * method. That method sets the visibility and height of the content views and queues an Animate*
 * method on the main thread, which recolours the tab labels and slides the bar details. The
 * collection properties create empty collections on first read and raise property change on set.
 * SetupDayView and SetupAgendaView reset flags and send the assignment request only while
 * LoadedAgendaAssignmentsSuccess is false.
 */
using ZALTALIA.Core.Resources;
using ZALTALIA.Core.Services;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManageTasking : ContentPage
    {
        // Another app's (Lorrovo) constructor wiring, My Day/Venues/Agenda/Rates bars, agenda and rates: moved out of the build.
        void LorrovoConstructorWiring()
        {
            // The screen stays awake from this point on; the close handler below switches it off
            // again before dismissing the popups.
            DeviceDisplay.KeepScreenOn = true;
            
            // Close clears the keep-awake setting first and then pops every popup, so the setting
            // is already off when the page goes away.
            TopNav.CloseClicked += delegate
                {
                    DeviceDisplay.KeepScreenOn = false;
                    ManageTasking_Close();
                };
            // PushAsync is not awaited, so the handler returns at once while the closed-task view
            // is pushed onto the navigation stack.
            TopNav.LogClicked += delegate
            {
                Navigation.PushAsync(new StaffClosedTaskView());
            };
            // Like the log handler, this pushes the message view without awaiting the navigation.
            TopNav.BellClicked += delegate
            {
                Navigation.PushAsync(new MessageView());
            };

            // Each second-nav handler follows the same two steps: update the bar's own selected
            // state, then switch the content views for that tab.
            SecondNav.MyDayClick += delegate
            {
                SecondNav.MyDayBarSelected();
                MyDayBar_Clicked();
            };
            SecondNav.MyVenuesClick += delegate
            {
                SecondNav.MyVenuesBarSelected();
                MyVenuesBar_Clicked();
            };
            SecondNav.MyAgendaClick += delegate
            {
                SecondNav.MyAgendaBarSelected();
                MyAgendaBar_Clicked();
            };
            SecondNav.MyRatesClick += delegate
            {
                SecondNav.MyRatesBarSelected();
                MyRatesBar_Clicked();
            };
           
            // The lists start empty so later code can add to them or query them without null
            // checks; FilteredTypes supplies the titles for the staff-member action sheet in
            // Toggle_Handler, where a null list would throw.
            WeeklyHours = new List<WeeklyHoursClass>();

            StaffDetailTypes = new List<StaffDetailTypeClass>();

            FilteredTypes = new List<StaffDetailTypeClass>();
        }


        //Bar Methods

        private void MyDayBar_Clicked()
        {
            // The rates and agenda views get zero height as well as being hidden, so they take no
            // layout space and only DayView remains; AnimateMyDay is queued on the main thread and
            // not awaited.
            PreviousRatesView.HeightRequest = 0.0;
            PreviousRatesView.IsVisible = false;
            AgendaView.HeightRequest = 0.0;
            AgendaView.IsVisible = false;
            DayView.IsVisible = true;
            NoAgendaView.IsVisible = false;
            Device.InvokeOnMainThreadAsync(AnimateMyDay);
        }

        /// <summary>
        /// Shows the agenda list only when the stored AvailableTaskings text parses as true, for
        /// example "True" or "true". A missing, empty or non-boolean value such as "yes" fails
        /// TryParse and shows NoAgendaView instead. AgendaView is first collapsed and hidden like
        /// the others.
        /// </summary>
        private void MyVenuesBar_Clicked()
        {
            PreviousRatesView.HeightRequest = 0.0;
            PreviousRatesView.IsVisible = false;
            AgendaView.HeightRequest = 0.0;
            AgendaView.IsVisible = false;
            DayView.IsVisible = false;

            NoAgendaView.IsVisible = false;
            var check = Settings.AvailableTaskings;
            if (bool.TryParse(check, out bool available) && available)
            {
                // GetAgendaDays runs before AgendaView is made visible.
                GetAgendaDays();
                AgendaView.IsVisible = true;
            }
            else
            {
                NoAgendaView.IsVisible = true;
            }

            Device.InvokeOnMainThreadAsync(AnimateMyVenues);
        }

        /// <summary>
        /// All four content views are hidden, NoAgendaView included, so none is visible. Only the
        /// label changes in AnimateMyAgenda follow.
        /// </summary>
        private void MyAgendaBar_Clicked()
        {
            PreviousRatesView.HeightRequest = 0.0;
            PreviousRatesView.IsVisible = false;
            AgendaView.HeightRequest = 0.0;
            AgendaView.IsVisible = false;
            DayView.IsVisible = false;
            NoAgendaView.IsVisible = false;
            Device.InvokeOnMainThreadAsync(AnimateMyAgenda);
        }

        private void MyRatesBar_Clicked()
        {
            AgendaView.HeightRequest = 0.0;
            AgendaView.IsVisible = false;
            DayView.IsVisible = false;
            NoAgendaView.IsVisible = false;
            // In Xamarin.Forms a HeightRequest of -1 is the default auto size, which undoes the
            // 0.0 collapse applied by the other bar handlers so the rates view can measure itself
            // again.
            PreviousRatesView.HeightRequest = -1;
            PreviousRatesView.IsVisible = true;
            Device.InvokeOnMainThreadAsync(AnimateMyRates);
        }

        #region Animations

        /// <summary>
        /// The method is marked async but contains no await, so it runs to the end synchronously
        /// and returns a completed task. The TranslateTo calls start animations without waiting for
        /// them to finish.
        /// </summary>
        private async Task AnimateMyDay()
        {
            VenuesBarDetails.TranslateTo(0, 0, 200);
            // The chained assignment first resets all four tab labels to the normal colour, and
            // the next line then picks out the day label, so only one tab ends up highlighted.
            MyDayLabel.TextColor = MyRatesLabel.TextColor = MyAgendaLabel.TextColor = MyVenuesLabel.TextColor = (Color)Application.Current.Resources["NormalFAButton"];
            MyDayLabel.TextColor = ((Color)Application.Current.Resources["LorrovoThemeColour"]);
            DayLabel.TextColor = ((Color)Application.Current.Resources["LorrovoThemeColour"]);

            AgendaLabel.TextColor = (Color)Application.Current.Resources["ControlNormal"];
            AgendaDayNumber.TextColor = (Color)Application.Current.Resources["ControlNormal"];
            AgendaDateLabel.TextColor = (Color)Application.Current.Resources["ControlNormal"];
            AgendaCircleImage.BorderColor = (Color)Application.Current.Resources["Separator"];
            AgendaCircleImage.BackgroundColor = Color.White;

            // The tasking stacks change only while connected; when offline both stacks keep
            // whatever visibility they already had.
            var current0 = ConnectivityCheck.Current.IsConnected;
            if (current0)
            {
                // Only the day of the month is compared. For example, with SelectedDateInt 14 on
                // the 14th, the result of IsOnTask picks the stack; any other value shows
                // NoTaskingStack.
                if(SelectedDateInt == DateTime.Now.Date.Day)
                {
                    var x = IsOnTask();
                    if (x)
                    {
                        // The stack being hidden is also collapsed to zero height so it leaves no
                        // empty gap above the one being shown.
                        NoTaskingStack.HeightRequest = 0.0;
                        NoTaskingStack.IsVisible = false;
                        TaskingStack.IsVisible = true;
                    }
                    else
                    {
                        TaskingStack.HeightRequest = 0.0;
                        TaskingStack.IsVisible = false;
                        NoTaskingStack.IsVisible = true;
                    }
                }
                else
                {
                    TaskingStack.HeightRequest = 0.0;
                    TaskingStack.IsVisible = false;
                    NoTaskingStack.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Highlights the venues label and dims the day labels. The agenda date and circle get
        /// explicit black and grey colours here, while the other Animate* methods take the
        /// "ControlNormal" and "Separator" resource colours.
        /// </summary>
        private async Task AnimateMyVenues()
        {
            AgendaLabel.TextColor = (Color)Application.Current.Resources["NormalFAButton"];
            AgendaDayNumber.TextColor = Color.Black;
            AgendaDateLabel.TextColor = Color.Black;
            AgendaCircleImage.BorderColor = Color.FromRgb(128, 128, 128);
            AgendaCircleImage.BackgroundColor = Color.White;

            VenuesBarDetails.TranslateTo(0, 0, 200);
            MyVenuesLabel.TextColor = ((Color)Application.Current.Resources["LorrovoThemeColour"]);

            MyDayLabel.TextColor = (Color)Application.Current.Resources["ControlNormal"];
            DayLabel.TextColor = (Color)Application.Current.Resources["ControlNormal"];
        }

        /// <summary>
        /// Toggles VenueRateLabel. When it is visible, the details panel slides 200 units right
        /// over 200 ms, the label is hidden and snapped 200 units left with a zero-length move.
        /// When it is hidden, the day label and panel return to x 0 and the label is shown at 0.
        /// Either way AnimateMyAgenda then runs on the main thread.
        /// </summary>
        private void MyAgendaBar_Tapped(object sender, EventArgs e)
        {
            if (VenueRateLabel.IsVisible == true)
            {
                VenuesBarDetails.TranslateTo(200, 0, 200);
                VenueRateLabel.IsVisible = false;
                VenueRateLabel.TranslateTo(-200, 0, 0);
                MyDayLabel.TranslateTo(0, 0, 0);
            }
            else
            {
                MyDayLabel.TranslateTo(0, 0, 100);
                VenuesBarDetails.TranslateTo(0, 0, 200);
                VenueRateLabel.IsVisible = true;
                VenueRateLabel.TranslateTo(0, 0, 0);
            }
            Device.InvokeOnMainThreadAsync(AnimateMyAgenda);
        }

        /// <summary>
        /// Retracts RatesStatusLabel if it is showing and snaps the tab labels back to x 0. It then
        /// highlights only the agenda tab and dims the day, venues and rates labels and the rates
        /// circle. The details panel slides right only when AgendaView is visible at the moment of
        /// the call.
        /// </summary>
        private async Task AnimateMyAgenda()
        {
            if (RatesStatusLabel.IsVisible == true)
            {
                RatesStatusLabel.TranslateTo(-200, 0, 200);
                RatesStatusLabel.IsVisible = false;
                MyVenuesLabel.TranslateTo(0, 0, 0);
                MyAgendaLabel.TranslateTo(0, 0, 0);
                MyRatesLabel.TranslateTo(0, 0, 0);
            }
            MyAgendaLabel.TextColor = ((Color)Application.Current.Resources["LorrovoThemeColour"]);

            MyDayLabel.TextColor = (Color)Application.Current.Resources["ControlNormal"];
            DayLabel.TextColor = (Color)Application.Current.Resources["ControlNormal"];
            MyVenuesLabel.TextColor = ((Color)Application.Current.Resources["ControlNormal"]);
            VenuesLabel.TextColor = ((Color)Application.Current.Resources["ControlNormal"]);

            MyRatesLabel.TextColor = ((Color)Application.Current.Resources["ControlNormal"]);
            RatesDayNumber.TextColor = ((Color)Application.Current.Resources["ControlNormal"]);
            RatesDateLabel.TextColor = ((Color)Application.Current.Resources["ControlNormal"]);
            RatesCircleImage.BorderColor = (Color)Application.Current.Resources["Separator"];
            RatesCircleImage.BackgroundColor = Color.White;

            if (AgendaView.IsVisible == true)
            {
                VenuesBarDetails.TranslateTo(200, 0, 200);
            }
        }

        /// <summary>
        /// Toggles RatesStatusLabel in the same way as MyAgendaBar_Tapped; the zero-length
        /// TranslateTo calls set the label's resting x, -200 when hidden and 0 when shown.
        /// AnimateMyRates then runs on the main thread.
        /// </summary>
        private void MyRatesBar_Tapped(object sender, EventArgs e)
        {
            if (RatesStatusLabel.IsVisible == true)
            {
                RatesStatusLabel.TranslateTo(-200, 200, 200);
                RatesStatusLabel.IsVisible = false;
                RatesStatusLabel.TranslateTo(-200, 0, 0);
                MyAgendaLabel.TranslateTo(0, 0, 0);
            }
            else
            {
                MyAgendaLabel.TranslateTo(0, 0, 100);
                RatesStatusLabel.TranslateTo(-200, 200, 200);
                RatesStatusLabel.IsVisible = true;
                RatesStatusLabel.TranslateTo(0, 0, 0);
            }
            Device.InvokeOnMainThreadAsync(AnimateMyRates);
        }

        /// <summary>
        /// Mirrors AnimateMyAgenda for the rates tab. It retracts VenueRateLabel if shown,
        /// highlights the rates label with black date text and a grey circle border, and resets
        /// every other tab to the resource colours.
        /// </summary>
        private async Task AnimateMyRates()
        {
            if (VenueRateLabel.IsVisible == true)
            {
                VenuesBarDetails.TranslateTo(200, 0, 200);
                VenueRateLabel.IsVisible = false;
                VenueRateLabel.TranslateTo(-200, 0, 0);
                MyVenuesLabel.TranslateTo(0, 0, 0);
                MyDayLabel.TranslateTo(0, 0, 0);
            }
            MyRatesLabel.TextColor = ((Color)Application.Current.Resources["LorrovoThemeColour"]);
            RatesDayNumber.TextColor = Color.Black;
            RatesDateLabel.TextColor = Color.Black;
            RatesCircleImage.BorderColor = Color.FromRgb(128, 128, 128);
            RatesCircleImage.BackgroundColor = Color.White;

            MyDayLabel.TextColor = ((Color)Application.Current.Resources["ControlNormal"]);
            DayLabel.TextColor = ((Color)Application.Current.Resources["ControlNormal"]);
            MyVenuesLabel.TextColor = ((Color)Application.Current.Resources["ControlNormal"]);
            VenuesLabel.TextColor = ((Color)Application.Current.Resources["ControlNormal"]);

            AgendaLabel.TextColor = (Color)Application.Current.Resources["ControlNormal"];
            AgendaDayNumber.TextColor = (Color)Application.Current.Resources["ControlNormal"];
            AgendaDateLabel.TextColor = (Color)Application.Current.Resources["ControlNormal"];
            AgendaCircleImage.BorderColor = (Color)Application.Current.Resources["Separator"];
            AgendaCircleImage.BackgroundColor = Color.White;
        }

        #endregion


        //Details Methods

        private async void ManageTasking_Close()
        {
            // Pops every page on the popup stack. Because the method is async void, callers such
            // as the close handler cannot await it or catch its exceptions.
            await PopupNavigation.Instance.PopAllAsync();
        }


        public bool BreakClockInEnabled { get; set; }
        public bool amInOutEnabled { get; set; }
        public int SelectedVenueDetailsTypeID { get; set; }
        public bool MustChangePasswordSet { get; set; }
        /// <summary>
        /// Guards the assignment request in both Setup* methods. It is set true right after the
        /// request is issued, not when data comes back.
        /// </summary>
        public bool LoadedAgendaAssignmentsSuccess { get; set; }
        public bool PreviousRatesLoaded { get; set; }
        ObservableCollection<DateAssignment> _agendaassignmentslist;
        /// <summary>
        /// The getter creates an empty collection on first read, so callers never receive null. A
        /// null assigned through the setter raises a change, and the next read quietly replaces it
        /// with a fresh empty collection without a second notification.
        /// </summary>
        public ObservableCollection<DateAssignment> agendaAssignmentsList
        {
            get
            {
                if (_agendaassignmentslist == null)
                    _agendaassignmentslist = new ObservableCollection<DateAssignment>();
                return _agendaassignmentslist;
            }
            set
            {
                _agendaassignmentslist = value;
                OnPropertyChanged();
            }
        }
        ObservableCollection<CalendarDays> _calenderDays;
        /// <summary>
        /// Uses the same lazy-create and notify pattern as agendaAssignmentsList.
        /// </summary>
        public ObservableCollection<CalendarDays> CalenderDays
        {
            get
            {
                if (_calenderDays == null)
                    _calenderDays = new ObservableCollection<CalendarDays>();
                return _calenderDays;
            }
            set
            {
                _calenderDays = value;
                OnPropertyChanged();
            }
        }
        List<Date_Assignment> _dateassignments;
        /// <summary>
        /// Uses the same lazy-create pattern, with a List, so later additions raise no collection
        /// notifications.
        /// </summary>
        public List<Date_Assignment> dateAssignments
        {
            get
            {
                if (_dateassignments == null)
                    _dateassignments = new List<Date_Assignment>();
                return _dateassignments;
            }
            set
            {
                _dateassignments = value;
                OnPropertyChanged();
            }
        }

        List<Date_PreviousRates> _datepreviousRates;
        /// <summary>
        /// Unlike the neighbouring lists, this one has no lazy creation: datePreviousRates reads
        /// null until something assigns it.
        /// </summary>
        public List<Date_PreviousRates> datePreviousRates
        {
            get { return _datepreviousRates; }
            set { _datepreviousRates = value; OnPropertyChanged(); }
        }
        List<Date_Venue> _datevenues;
        /// <summary>
        /// Uses the same lazy-create pattern as dateAssignments.
        /// </summary>
        public List<Date_Venue> dateVenues
        {
            get
            {
                if (_datevenues == null)
                    _datevenues = new List<Date_Venue>();
                return _datevenues;
            }
            set
            {
                _datevenues = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Clears the password and clock-in flags, then requests the assignment data once if it has
        /// not been requested yet. The new AssignmentID is stored last, after the request has been
        /// started.
        /// </summary>
        public void SetupDayView(int assignmentID)
        {
            this.MustChangePasswordSet = false;

            this.BreakClockInEnabled = false;
            this.amInOutEnabled = false;

            if (!this.LoadedAgendaAssignmentsSuccess)
            {
                this.GetMyAssignmentDatesAgendaDataFromServer();
                this.LoadedAgendaAssignmentsSuccess = true;
            }

            AssignmentID = assignmentID;
        }
        /// <summary>
        /// Does the same as SetupDayView and also clears PreviousRatesLoaded.
        /// </summary>
        public void SetupAgendaView(int assignmentID)
        {
            this.MustChangePasswordSet = false;

            this.BreakClockInEnabled = false;
            this.amInOutEnabled = false;
            this.PreviousRatesLoaded = false;

            if (!this.LoadedAgendaAssignmentsSuccess)
            {
                this.GetMyAssignmentDatesAgendaDataFromServer();
                this.LoadedAgendaAssignmentsSuccess = true;
            }

            AssignmentID = assignmentID;
        }

        /// <summary>
        /// Posts form fields with the current staff id, region "0" and isAgenda "true" to the
        /// GetMyAssignments endpoint under the services base address.
        /// </summary>
        void GetMyAssignmentDatesAgendaDataFromServer()
        {
            Dictionary<string, string> PostData = new Dictionary<string, string>();
            PostData["staffID"] = UserProfile.StaffID.ToString();
            PostData["regionID"] = "0";
            PostData["isAgenda"] = "true";

            var HttpClient = APIRequest.getMyAssignments(UrlBase.Services.Destination + "GetMyAssignments", PostData);
        }

        #region After Job Rate Methods

        /// <summary>
        /// Switching on shows an action sheet of FilteredTypes titles with a Back button. Switching
        /// off clears the staff-type label for the rate named by title. The title must match a case
        /// label exactly; any other title clears nothing.
        /// </summary>
        public void Toggle_Handler(object sender, ToggledEventArgs e, string title)
        {
            var switchControl = (Switch)sender;
            if (e.Value == true)
            {
                // DisplayActionSheet is awaited inside a main-thread callback, so Toggle_Handler
                // returns before the user picks an entry.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var action = await DisplayActionSheet(ResourceFile.SelectStaffMember, ResourceFile.Back, null, FilteredTypes.Select(i => i.Title).ToArray());
                });
            }
            else
            {
                switch (title)
                {
                    case "Before Breakdown Rate":
                        {
                            StaffTypeBeforeBreakdownRateLabel.Text = "";
                        }
                        ; break;
                    case "After Breakdown Rate":
                        {
                            StaffTypeBreakdownRateAfterLabel.Text = "";
                        }
                        ; break;
                    case "Setup Rate":
                        {
                            StaffTypeSetupRateLabel.Text = "";
                        }
                        ; break;
                    case "After Graduation Rate":
                        {
                            StaffTypeGraduationRateAfterLabel.Text = "";
                        }
                        ; break;
                }
            }
        }
        /// <summary>
        /// Marks the after-job rates as changed and enables the email switch if it was disabled. It
        /// then rewrites each rate entry whose text has at least one character with the
        /// String.Format result, leaving entries with empty text as they are.
        /// </summary>
        void RateEntry_Completed(object sender, EventArgs e)
        {
            this.IsAfterJobRateChanged = true;
            if (this.EmailAssignmentRatesSwitch.IsEnabled == false)
                this.EmailAssignmentRatesSwitch.IsEnabled = true;
            if (this.MinuteRateEntry.Text.Length > 0)
                this.MinuteRateEntry.Text = string.Format("???????0.00"); ;
            if (this.SetupRateEntry.Text.Length > 0)
                this.SetupRateEntry.Text = String.Format("???????0.00"); ;
            if (this.AfterGraduationRateEntry.Text.Length > 0)
                this.AfterGraduationRateEntry.Text = String.Format("???????0.00");
            if (this.BeforeBreakdownRateEntry.Text.Length > 0)
                this.BeforeBreakdownRateEntry.Text = String.Format("???????0.00"); ;
            if (this.AfterBreakdownRateEntry.Text.Length > 0)
                this.AfterBreakdownRateEntry.Text = String.Format("???????0.00"); ;
        }

        /// <summary>
        /// Each Unfocused handler rewrites only its own entry, and only when the text is neither
        /// null nor empty, so a field the user cleared stays blank.
        /// </summary>
        protected void MinuteRateEntry_Unfocused(object sender, FocusEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.MinuteRateEntry.Text))
                this.MinuteRateEntry.Text = String.Format("???????0.00"); ;
        }
        protected void SetupRateEntry_Unfocused(object sender, FocusEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.SetupRateEntry.Text))
                this.SetupRateEntry.Text = String.Format("???????0.00"); ;
        }
        protected void AfterGraduationRateEntry_Unfocused(object sender, FocusEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.AfterGraduationRateEntry.Text))
                this.AfterGraduationRateEntry.Text = String.Format("???????0.00");
        }
        protected void BeforeBreakdownRateEntry_Unfocused(object sender, FocusEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.BeforeBreakdownRateEntry.Text))
                this.BeforeBreakdownRateEntry.Text = String.Format("???????0.00"); ;
        }
        protected void AfterBreakdownRateEntry_Unfocused(object sender, FocusEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.AfterBreakdownRateEntry.Text))
                this.AfterBreakdownRateEntry.Text = String.Format("???????0.00"); ;
        }
        /// <summary>
        /// Sets every rate entry and staff-type label to null and re-enables the email switch. The
        /// password form is reset only when its view exists.
        /// </summary>
        void ClearAfterJobRates()
        {
            this.EmailAssignmentRatesSwitch.IsEnabled = true;
            this.MinuteRateEntry.Text = null;
            this.SetupRateEntry.Text = null;
            this.AfterGraduationRateEntry.Text = null;
            this.StaffTypeGraduationRateAfterLabel.Text = null;
            this.BeforeBreakdownRateEntry.Text = null;
            this.StaffTypeBeforeBreakdownRateLabel.Text = null;
            this.AfterBreakdownRateEntry.Text = null;
            this.StaffTypeBreakdownRateAfterLabel.Text = null;
            this.StaffTypeSetupRateLabel.Text = null;

            if (this.ChangePassswordViewBox != null)
            {
                this.ChangePassswordViewBox.ResetForm();
            }
        }

        #endregion
    }
}
