using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Syncfusion.SfPicker.XForms;
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZALTALIA.Core.Controls
{
    /// <summary>
    /// The configurable options for the date picker
    /// </summary>
    public class DatePickerConfig
    {
        /// <summary>
        /// Gets or sets the header text.
        /// </summary>
        public string HeaderText { get; set; }
        public string OkText { get; set; }
        public string CancelText { get; set; }

        /// <summary>
        /// Gets or sets the selected date.
        /// </summary>
        public DateTime? SelectedDate { get; set; }

        /// <summary>
        /// Gets or sets the minimum date.
        /// </summary>
        public DateTime? MinimumDate { get; set; }

        /// <summary>
        /// Gets or sets the maximum date.
        /// </summary>
        public DateTime? MaximumDate { get; set; }

        /// <summary>
        /// Gets or sets the mode of picker.
        /// </summary>
        public PickerMode PickerMode { get; set; }
    }

    /// <summary>
    /// A custom Date picker class: day, month and year columns
    /// </summary>
    internal class DatePicker : SfPicker
    {
        private readonly TaskCompletionSource<bool> _closed = new TaskCompletionSource<bool>();

        public ObservableCollection<string> Headers { get; set; }

        public ObservableCollection<object> Date { get; set; }

        internal ObservableCollection<object> Day { get; set; }

        internal ObservableCollection<object> Month { get; set; }

        internal ObservableCollection<object> Year { get; set; }

        internal ObservableCollection<object> Hour { get; set; }

        internal ObservableCollection<object> Minute { get; set; }

        /// <summary>
        /// Gets or sets the selected date.
        /// </summary>
        public DateTime SelectedDate { get; set; }

        public bool Ok { get; set; }
        public bool Cancelled { get; set; }

        public DateTime MinimumDate { get; set; }

        public DateTime MaximumDate { get; set; }

        public ObservableCollection<object> StartValue { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatePicker"/> class.
        /// </summary>
        /// <param name="config">The configure.</param>
        public DatePicker(DatePickerConfig config) : this(config, false)
        {
        }

        protected DatePicker(DatePickerConfig config, bool withTime)
        {
            Ok = false;
            Cancelled = false;
            MinimumDate = config.MinimumDate ?? new DateTime(1900, 1, 1);
            MaximumDate = config.MaximumDate ?? DateTime.Now.AddYears(20);
            Day = new ObservableCollection<object>();
            Month = new ObservableCollection<object>();
            Year = new ObservableCollection<object>();
            Date = new ObservableCollection<object>();
            Headers = new ObservableCollection<string> { "Day", "Month", "Year" };
            PopulateDateCollection();

            if (withTime)
            {
                Hour = new ObservableCollection<object>();
                Minute = new ObservableCollection<object>();
                for (int i = 0; i < 24; i++) Hour.Add(i.ToString("00"));
                for (int i = 0; i < 60; i++) Minute.Add(i.ToString("00"));
                Date.Add(Hour);
                Date.Add(Minute);
                Headers.Add("Hour");
                Headers.Add("Min");
            }

            HeaderText = config.HeaderText ?? (withTime ? "Select a Date and Time" : "Select a Date");
            ColumnHeaderText = Headers;
            ItemsSource = Date;
            SetDate(config.SelectedDate ?? DateTime.Now);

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
        /// Show the dialog and wait until it is answered
        /// </summary>
        public async Task<DateTime> ShowAsync()
        {
            var popup = new TransparentPopup();

            popup.Content = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                Children =
                        {
                            this
                        },
                VerticalOptions = LayoutOptions.Center
            };

            await Navigation.PushPopupAsync(popup);

            await _closed.Task;
            return SelectedDate;
        }

        private void CustomDatePicker_OnClose(object sender, EventArgs e)
        {
            if (Ok || Cancelled)
            {
                return;
            }
            PopupNavigation.Instance.PopAsync();

            Cancelled = true;
            _closed.TrySetResult(false);
        }

        private void CustomDatePicker_OkButtonClicked(object sender, SelectionChangedEventArgs e)
        {
            // Assign the selected date to the bound property
            SelectDate();
            Ok = true;

            // Dismiss the dialog
            PopupNavigation.Instance.PopAsync();

            _closed.TrySetResult(true);
        }

        /// <summary>
        /// Sets the selected items to a date.
        /// </summary>
        public void SetDate(DateTime dateToSet)
        {
            dateToSet = Clamp(dateToSet);
            StartValue = new ObservableCollection<object>
            {
                dateToSet.Day.ToString("00"),
                CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(dateToSet.Month),
                dateToSet.Year.ToString()
            };
            if (Hour != null)
            {
                StartValue.Add(dateToSet.Hour.ToString("00"));
                StartValue.Add(dateToSet.Minute.ToString("00"));
            }

            SelectedDate = dateToSet;
            SelectedItem = StartValue;
        }

        /// <summary>
        /// Reads the selected date from the selected items (a day past the month's end becomes its last day).
        /// </summary>
        public void SelectDate()
        {
            IList innerData = SelectedItem as IList;

            int year = Convert.ToInt32(innerData[2]);
            int month = Month.IndexOf(innerData[1]) + 1;
            int day = Math.Min(Convert.ToInt32(innerData[0]), DateTime.DaysInMonth(year, month));
            DateTime date = new DateTime(year, month, day);
            if (Hour != null)
            {
                date = date.AddHours(Convert.ToInt32(innerData[3])).AddMinutes(Convert.ToInt32(innerData[4]));
            }

            SelectedDate = Clamp(date);
        }

        private DateTime Clamp(DateTime date)
        {
            if (date < MinimumDate) return Hour == null ? MinimumDate.Date : MinimumDate;
            if (date > MaximumDate) return Hour == null ? MaximumDate.Date : MaximumDate;
            return Hour == null ? date.Date : date;
        }

        private void PopulateDateCollection()
        {
            for (int i = 1; i <= 31; i++)
            {
                Day.Add(i.ToString("00"));
            }
            for (int i = 1; i <= 12; i++)
            {
                Month.Add(CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(i));
            }
            for (int i = MinimumDate.Year; i <= MaximumDate.Year; i++)
            {
                Year.Add(i.ToString());
            }

            Date.Add(Day);
            Date.Add(Month);
            Date.Add(Year);
        }
    }

    /// <summary>
    /// The configurable options for the date and time picker
    /// </summary>
    public class DateTimePromptConfig : DatePickerConfig
    {
    }

    /// <summary>
    /// A custom Date and Time picker class: day, month, year, hour and minute columns
    /// </summary>
    internal class DateTimePicker : DatePicker
    {
        public DateTimePicker(DateTimePromptConfig config) : base(config, true)
        {
        }
    }
}
