using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Syncfusion.SfPicker.XForms;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZALTALIA.Core.Controls
{
    /// <summary>
    /// The configurable options for the time picker
    /// </summary>
    public class TimePickerConfig
    {
        /// <summary>
        /// Gets or sets the header text.
        /// </summary>
        /// <value>The header text.</value>
        public string HeaderText { get; set; }
        public string OkText { get; set; }
        public string CancelText { get; set; }
        /// <summary>
        /// Gets or sets the selected time.
        /// </summary>
        /// <value>The selected time.</value>
        public TimeSpan? SelectedTime { get; set; }

        /// <summary>
        /// Gets or sets the minimum time.
        /// </summary>
        /// <value>The minimum time.</value>
        public TimeSpan? MinimumTime { get; set; }

        /// <summary>
        /// Gets or sets the maximum time.
        /// </summary>
        /// <value>The maximum time.</value>
        public TimeSpan? MaximumTime { get; set; }

        /// <summary>
        /// Gets or sets the mode of picker.
        /// </summary>
        public PickerMode PickerMode { get; set; }
    }

    /// <summary>
    /// A custom Time picker class
    /// </summary>
    internal class TimePicker : SfPicker
    {
        #region currentPage

        private Page _currentPage;

        #endregion

        /// <summary>
        /// Gets or sets the headers.
        /// </summary>
        /// <value>
        /// The headers.
        /// </value>
        public ObservableCollection<string> Headers { get; set; }

        public ObservableCollection<object> Time { get; set; }

        internal ObservableCollection<object> Hour { get; set; }

        internal ObservableCollection<object> Minute { get; set; }

        /// <summary>
        /// Gets or sets the selected time.
        /// </summary>
        /// <value>The selected time.</value>
        public TimeSpan SelectedTime { get; set; }

        public bool Ok { get; set; }
        public bool Cancelled { get; set; }

        /// <summary>
        /// Gets or sets the minimum time.
        /// </summary>
        /// <value>The minimum time.</value>
        public TimeSpan MinimumTime { get; set; }


        public ObservableCollection<object> StartValue { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="TimePicker"/> class.
        /// </summary>
        /// <param name="config">The configure.</param>
        public TimePicker(TimePickerConfig config)
        {
            Ok = false;
            Cancelled = false;
            Hour = new ObservableCollection<object>();
            Minute = new ObservableCollection<object>();
            Time = new ObservableCollection<object>();
            PopulateTimeCollection();

            Headers = new ObservableCollection<string> {  "Hour", "Min" };

            HeaderText = config.HeaderText ?? "Select a Time";
            ColumnHeaderText = Headers;
            ItemsSource = Time;
            SetTime(config.SelectedTime ?? DateTime.Now.TimeOfDay);

            SelectionChanged += CustomDatePicker_SelectionChanged;
            OkButtonClicked += CustomDatePicker_OkButtonClicked;
            CancelButtonClicked += CustomDatePicker_OnClose;
            Closing += CustomDatePicker_OnClose;

            ShowFooter = true;
            ShowHeader = true;
            ShowColumnHeader = true;
            // Show the picker
            IsOpen = true;
        }

        /// <summary>
        /// Show the dialog
        /// </summary>
        /// <returns></returns>
        public async Task<TimeSpan> ShowAsync()
        {
            // Show the dialog
            var popup = new TransparentPopup();

            popup.BackgroundColor = new Color(Color.Black.R, Color.Black.G, Color.Black.B, 0.4);

            StackLayout stackChatScreen = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                Children =
                        {
                            this
                        },
                VerticalOptions = LayoutOptions.Center
            };

            popup.Content = stackChatScreen;

            await Navigation.PushPopupAsync(popup);


            while (!Ok && !Cancelled)
            {
                await Task.Delay(25);
            }
            return SelectedTime;
        }

        /// <summary>
        /// Dismiss the dialog
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void CustomDatePicker_OnClose(object sender, EventArgs e)
        {
            PopupNavigation.Instance.PopAsync();

            if (!Ok)
            {
                Cancelled = true;
            }
        }

        /// <summary>
        /// Handles the OkButtonClicked event of the CustomDatePicker control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void CustomDatePicker_OkButtonClicked(object sender, SelectionChangedEventArgs e)
        {
            // Assign the selected time to the bound properties
            SelectTime(e);

            // Dismiss the dialog
            PopupNavigation.Instance.PopAsync();

            Ok = true;
        }

        /// <summary>
        /// Sets the time.
        /// </summary>
        /// <param name="timeToSet">The time to set.</param>
        public void SetTime(TimeSpan timeToSet)
        {
            StartValue = new ObservableCollection<object>();
            string startHour = timeToSet.ToString("hh");
            string startMin = timeToSet.ToString("mm");

            StartValue.Add(startHour);
            StartValue.Add(startMin);

            SelectedItem = StartValue;
        }

        /// <summary>
        /// Selects the time.
        /// </summary>
        /// <param name="e">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
        public void SelectTime(SelectionChangedEventArgs e)
        {
            ObservableCollection<object> innerData = SelectedItem as ObservableCollection<object>;

            object selHour = innerData[0];
            object selMin = innerData[1];

            SelectedTime = TimeSpan.Parse(string.Format("{0}:{1}:00", selHour, selMin));
        }

        /// <summary>
        /// Handles the SelectionChanged event of the CustomDatePicker control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void CustomDatePicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Update the time if there are changes
            UpdateTime(Time, e);
        }

        /// <summary>
        /// Update the time bsed on the selection changed event
        /// </summary>
        /// <param name="time">The time.</param>
        /// <param name="e">Event arguements</param>
        public void UpdateTime(ObservableCollection<object> time, SelectionChangedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                System.Console.WriteLine("Time Changed");
            });
        }

        private void PopulateTimeCollection()
        {
            for (int i = 0; i < 24; i++)
            {
                if (i < 10)
                {
                    Hour.Add("0" + i.ToString());
                }
                else
                {
                    Hour.Add(i.ToString());
                }
            }
            for (int i = 0; i < 60; i++)
            {
                if (i < 10)
                {
                    Minute.Add("0" + i.ToString());
                }
                else
                {
                    Minute.Add(i.ToString());
                }
            }

            Time.Add(Hour);
            Time.Add(Minute);
        }

    }

    internal class TransparentPopup : PopupPage
    {
        public TransparentPopup()
        {
            BackgroundColor = new Color(Color.Black.R, Color.Black.G, Color.Black.B, 0.4);
        }
    }
}
