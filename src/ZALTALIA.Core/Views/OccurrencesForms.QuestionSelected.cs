/*
 * Handles a tap on a question row by opening the answer input that matches the question's type and
 * writing the result back onto the tapped IncidentQuestions item. Date and time questions use
 * modal pickers and store the answer straight away. Text, yes/no, tick box, signature, map,
 * numeric and hidden editor, and photo questions instead record the question's ID and type in page
 * fields, fade in an overlay frame and disable the question list. After a change, the list's
 * ItemsSource is detached and reattached so that rows show the new answer and icon. Any exception
 * is written to the audit log and reported to the user in an alert.
 */
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using SignaturePad.Forms;
using Newtonsoft.Json;
using Utils;
using ZALTALIA.Core.Controls;
using ZALTALIA.Core.Helpers;
using Xamarin.Essentials;
using DatePicker = ZALTALIA.Core.Controls.DatePicker;
using TimePicker = ZALTALIA.Core.Controls.TimePicker;

namespace ZALTALIA.Core
{
    public partial class OccurrencesForms : ContentPage
    {
        /// <summary>
        /// Runs on every selection change of the question list, including the change this method
        /// causes itself when it clears SelectedItem at the end. That second call arrives with a
        /// null SelectedItem and does nothing.
        /// </summary>
        async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The crash-reporting breadcrumb has its own empty catch, so a missing or failing
            // ICrashlytics service cannot stop the question from opening.
            try
            {
                Xamarin.Forms.DependencyService.Get<ICrashlytics>().UpdateCrashlytics("OnItemSelected, OccurrencesForms");
            }
            catch
            {
            }

            try
            {
                // SelectedItem is null when the selection has just been cleared, for example by
                // the reset at the end of this method, so no question is opened then.
                if (e.SelectedItem != null)
                {
                    // Because of the "as" cast, a row that is not an IncidentQuestions gives a
                    // null item. Reading item.QuestionType then throws, and the outer catch logs
                    // the error and shows an alert.
                    var item = ((ListView)sender).SelectedItem as IncidentQuestions;

                    // QuestionType is stored as an int and compared against the enum values. A
                    // type with no matching case opens nothing, but still reaches the rebind and
                    // selection reset after the switch.
                    switch (item.QuestionType)
                    {
                        case (int)QuestionType.Text:
                            // The open question's ID and type are stored in page-level fields
                            // before its overlay is shown, so the overlay has a question to act
                            // on.
                            IncidentQuestionID = item.ID;
                            IncidentQuestionType = item.QuestionType;
                            // A fresh collection is created on every opening, so radio options
                            // from a previously opened question cannot carry over.
                            RadioListCollec = new ObservableCollection<RadioList>();

                            // An empty Answers string means free text is expected. Otherwise
                            // Answers holds the fixed options that are shown as a radio list.
                            if (string.IsNullOrEmpty(item.Answers))
                            {
                                EditorTitle.Text = item.Description;
                                QuestionEditor.Text = item.Answer;
                                QuestionEditor.Keyboard = Keyboard.Default;

                                // A MaxLength of 0 is taken as "not set" and gives a cap of 5000
                                // characters. Any other value is used as it stands.
                                if (item.MaxLength != 0)
                                    QuestionEditor.MaxLength = item.MaxLength;
                                else
                                    QuestionEditor.MaxLength = 5000;

                                // Opacity is set to 0 before the box is made visible, so the 250
                                // ms fade starts from transparent instead of flashing fully
                                // opaque.
                                EditorBox.Opacity = 0;
                                EditorBox.IsVisible = true;

                                await EditorBox.FadeTo(1, 250);

                                // The list is disabled only after the fade completes, so other
                                // rows can no longer be tapped while the editor is open.
                                FormOptionList.IsEnabled = false;
                            }
                            else
                            {
                                // The split does not trim spaces. "Red, Blue" gives "Red" and "
                                // Blue", so a saved answer must match an option exactly, including
                                // leading spaces, to be highlighted.
                                string[] values = item.Answers.Split(',');

                                foreach (string value in new ObservableCollection<string>(values))
                                {
                                    RadioList custom_radio = new RadioList();

                                    custom_radio.IndividualAnswer = value;

                                    // Only the option equal to the saved answer gets the Accent
                                    // colour. Every other option, and every option when there is
                                    // no answer yet, gets Primary.
                                    if (custom_radio.IndividualAnswer == item.Answer && item.Answer != null)
                                    {
                                        custom_radio.AnswerColour = Color.FromHex(Settings.Accent);
                                    }
                                    else
                                    {
                                        custom_radio.AnswerColour = Color.FromHex(Settings.Primary);
                                    }

                                    RadioListCollec.Add(custom_radio);
                                }

                                RadioButtonList.ItemsSource = RadioListCollec;

                                RadioFrame.Opacity = 0;
                                RadioFrame.IsVisible = true;

                                await RadioFrame.FadeTo(1, 250);

                                FormOptionList.IsEnabled = false;
                            }

                            break;
                        case (int)QuestionType.Date:
                            // Switch sections share one scope, so this datePicker variable, and
                            // the timePicker variable declared in the Time case, are also the ones
                            // assigned and used by the DateTime and DateBetween cases.
                            DatePicker datePicker;

                            // Both null and "-" mean "no answer yet" and open the picker with its
                            // defaults. Any other text must be parseable by Convert.ToDateTime, or
                            // the outer catch takes over.
                            if (item.Answer != null && item.Answer != "-")
                            {
                                DatePickerConfig datepickerconfig = new DatePickerConfig
                                {
                                    SelectedDate = Convert.ToDateTime(item.Answer)
                                };

                                datePicker = new DatePicker(datepickerconfig);
                            }
                            else
                            {
                                datePicker = new DatePicker(new DatePickerConfig { });
                            }

                            // When the picker is dismissed without Ok, the item is left unchanged.
                            await datePicker.ShowAsync();

                            if (datePicker.Ok)
                            {
                                // Detaching and then reattaching FormQuestions makes the list
                                // rebuild its rows, so the new answer and icon are drawn.
                                FormOptionList.ItemsSource = null;

                                // Two formats are kept. DisplayAnswer is day-month-year for the
                                // row, while Answer is year-month-day, the text that
                                // Convert.ToDateTime parses when the question is opened again.
                                item.DisplayAnswer = datePicker.SelectedDate.ToString("dd-MM-yyyy");
                                item.Answer = datePicker.SelectedDate.ToString("yyyy-MM-dd");

                                // Icon update: an unanswered required question (outline box)
                                // becomes a checked box and Required is cleared to 0. A question
                                // with no icon gets a plain check mark. Any other icon is left as
                                // it is. The same rule is repeated for every picker-based type.
                                if (item.Icon == "md-check-box-outline-blank")
                                {
                                    item.Icon = "md-check-box";
                                    item.Required = 0;
                                }
                                else if (item.Icon == null || item.Icon == "")
                                {
                                    item.Icon = "md-check";
                                }

                                FormOptionList.ItemsSource = FormQuestions;
                            }

                            break;
                        case (int)QuestionType.Time:
                            TimePicker timePicker;

                            // A saved time such as "14:30:00" is parsed by Convert.ToDateTime as
                            // that time on the current day, and TimeOfDay takes back only the
                            // 14:30:00 part to seed the picker.
                            if (item.Answer != null && item.Answer != "-")
                            {
                                Controls.TimePickerConfig timepickerconfig = new Controls.TimePickerConfig
                                {
                                    SelectedTime = Convert.ToDateTime(item.Answer).TimeOfDay
                                };

                                timePicker = new TimePicker(timepickerconfig);

                            }
                            else
                            {
                                timePicker = new TimePicker(new Controls.TimePickerConfig { });
                            }

                            await timePicker.ShowAsync();

                            if (timePicker.Ok)
                            {
                                FormOptionList.ItemsSource = null;

                                // Converting the TimeSpan to a string gives hh:mm:ss, so picking
                                // 14:30 stores and displays "14:30:00".
                                item.Answer = Convert.ToString(timePicker.SelectedTime);
                                item.DisplayAnswer = Convert.ToString(timePicker.SelectedTime);

                                if (item.Icon == "md-check-box-outline-blank")
                                {
                                    item.Icon = "md-check-box";
                                    item.Required = 0;
                                }
                                else if (item.Icon == null || item.Icon == "")
                                {
                                    item.Icon = "md-check";
                                }

                                FormOptionList.ItemsSource = FormQuestions;
                            }
                            break;
                        case (int)QuestionType.DateTime:
                            // Both pickers are seeded from the same stored text, which has the
                            // form "yyyy-MM-dd hh:mm:ss". Convert.ToDateTime yields both the date
                            // and the time of day from it.
                            if (item.Answer != null && item.Answer != "-")
                            {
                                DatePickerConfig datepickerconfig = new DatePickerConfig
                                {
                                    SelectedDate = Convert.ToDateTime(item.Answer)
                                };

                                datePicker = new DatePicker(datepickerconfig);
                            }
                            else
                            {
                                datePicker = new DatePicker(new DatePickerConfig { });
                            }

                            await datePicker.ShowAsync();

                            if (datePicker.Ok)
                            {
                                if (item.Answer != null && item.Answer != "-")
                                {
                                    Controls.TimePickerConfig timepickerconfig = new Controls.TimePickerConfig
                                    {
                                        SelectedTime = Convert.ToDateTime(item.Answer).TimeOfDay
                                    };

                                    timePicker = new TimePicker(timepickerconfig);
                                }
                                else
                                {
                                    timePicker = new TimePicker(new Controls.TimePickerConfig { });
                                }
                            }
                            else
                            {
                                // Cancelling the date picker returns from the whole handler, so
                                // the time picker is never shown and the rebind and selection
                                // reset after the switch are skipped.
                                return;
                            }

                            // The time picker is shown only after the date has been confirmed.
                            // Cancelling it also leaves the item unchanged.
                            await timePicker.ShowAsync();

                            if (!timePicker.Ok)
                            {
                                return;
                            }

                            if (timePicker != null && datePicker != null)
                            {
                                FormOptionList.ItemsSource = null;

                                // Both date strings are 10 characters long for a four-digit year,
                                // so Substring(0, 10) keeps the whole date. The time is then
                                // appended after a space, giving for example "dd-MM-yyyy 09:15:00"
                                // for display and "yyyy-MM-dd 09:15:00" as the answer.
                                item.DisplayAnswer = datePicker.SelectedDate.ToString("dd-MM-yyyy").Substring(0, 10) + " " + timePicker.SelectedTime.ToString();
                                item.Answer = datePicker.SelectedDate.ToString("yyyy-MM-dd").Substring(0, 10) + " " + timePicker.SelectedTime.ToString();

                                if (item.Icon == "md-check-box-outline-blank")
                                {
                                    item.Icon = "md-check-box";
                                    item.Required = 0;
                                }
                                else if (item.Icon == null || item.Icon == "")
                                {
                                    item.Icon = "md-check";
                                }

                                FormOptionList.ItemsSource = FormQuestions;
                            }
                            break;
                        case (int)QuestionType.YesNo:
                            // The list is detached while the item's answer may be rewritten below,
                            // and is reattached once the buttons reflect it.
                            FormOptionList.ItemsSource = null;

                            IncidentQuestionID = item.ID;
                            IncidentQuestionType = item.QuestionType;

                            YesNoLabel.Text = item.Description;

                            // Answers stored as "1" or "0" are rewritten to "Yes" or "No" on the
                            // item as soon as the question is opened, before the user has chosen
                            // anything.
                            if (item.Answer == "1")
                            {
                                item.Answer = "Yes";
                                item.DisplayAnswer = "Yes";
                            }
                            else if (item.Answer == "0")
                            {
                                item.Answer = "No";
                                item.DisplayAnswer = "No";
                            }

                            // The chosen button is painted Accent and the other PrimaryDark. A
                            // null answer, or any value other than "Yes" or "No", leaves both
                            // buttons PrimaryDark.
                            if (item.Answer != null)
                            {
                                switch (item.Answer)
                                {
                                    case "Yes":
                                        NoButton.BackgroundColor = Color.FromHex(Settings.PrimaryDark);
                                        YesButton.BackgroundColor = Color.FromHex(Settings.Accent);
                                        break;
                                    case "No":
                                        string prim = Settings.PrimaryDark;
                                        YesButton.BackgroundColor = Color.FromHex(Settings.PrimaryDark);
                                        string accen = Settings.Accent;
                                        NoButton.BackgroundColor = Color.FromHex(Settings.Accent);
                                        break;
                                    default:
                                        YesButton.BackgroundColor = Color.FromHex(Settings.PrimaryDark);
                                        NoButton.BackgroundColor = Color.FromHex(Settings.PrimaryDark);
                                        break;
                                }
                            }
                            else
                            {
                                YesButton.BackgroundColor = Color.FromHex(Settings.PrimaryDark);
                                NoButton.BackgroundColor = Color.FromHex(Settings.PrimaryDark);
                            }

                            FormOptionList.ItemsSource = FormQuestions;

                            YesNoFrame.Opacity = 0;
                            YesNoFrame.IsVisible = true;

                            await YesNoFrame.FadeTo(1, 250);
                            FormOptionList.IsEnabled = false;

                            break;
                        case (int)QuestionType.TickBox:
                            FormOptionList.ItemsSource = null;

                            IncidentQuestionID = item.ID;
                            IncidentQuestionType = item.QuestionType;

                            TickBoxLabel.Text = item.Description;

                            // Only an answer of exactly "1" counts as ticked, and TickBoxSelection
                            // becomes 1. Any other value, null included, shows the box as unticked
                            // with a selection of 0.
                            if (item.Answer == "1")
                            {
                                //default checked (Tick)
                                if (Device.RuntimePlatform == Device.iOS)
                                {
                                    TickBoxTickBox.Text = "Yes";
                                    TickBoxSelection = Convert.ToInt32(item.Answer);
                                }
                                else
                                {
                                    TickBoxTickBox.Text = "md-check-box";
                                    TickBoxSelection = Convert.ToInt32(item.Answer);
                                }
                            }
                            else
                            {
                                //not checked
                                if (Device.RuntimePlatform == Device.iOS)
                                {
                                    TickBoxTickBox.Text = "No";
                                    TickBoxSelection = 0;
                                }
                                else
                                {
                                    TickBoxTickBox.Text = "md-check-box-outline-blank";
                                    TickBoxSelection = 0;
                                }
                            }

                            FormOptionList.ItemsSource = FormQuestions;

                            TickBoxFrame.Opacity = 0;
                            TickBoxFrame.IsVisible = true;

                            await TickBoxFrame.FadeTo(1, 250);

                            FormOptionList.IsEnabled = false;
                            break;
                        case (int)QuestionType.Signature:
                            // The stored signature is cleared as soon as the pad is opened, so the
                            // question holds no signature until something sets its Answer again.
                            item.Answer = null;

                            IncidentQuestionID = item.ID;
                            IncidentQuestionType = item.QuestionType;

                            // The signature and map questions share these overlay elements. Here
                            // the pad is shown and the map and pin overlay are hidden, and the Map
                            // case does the reverse.
                            FormOptionList.IsEnabled = false;
                            myMap.IsVisible = false;
                            PinOverlay.IsVisible = false;
                            PadView.IsVisible = true;

                            SigFrame.Opacity = 0;
                            SigFrame.IsVisible = true;

                            await SigFrame.FadeTo(1, 250);
                            break;
                        case (int)QuestionType.Map:
                            // The map frame is faded in before it is moved, so the map is visible
                            // when it is centred on a region.
                            IncidentQuestionType = item.QuestionType;
                            IncidentQuestionID = item.ID;

                            FormOptionList.IsEnabled = false;
                            PadView.IsVisible = false;
                            myMap.IsVisible = true;
                            PinOverlay.IsVisible = true;

                            MapFrame.Opacity = 0;
                            MapFrame.IsVisible = true;

                            await MapFrame.FadeTo(1, 250);

                            // A saved location is "latitude,longitude" parsed with CultureDecimal.
                            // For example, "12.5,-3.25" centres the map there with a half-mile
                            // radius and sets DisplayAnswer to "Latitude: 12.5, Longitude: -3.25".
                            if (item.Answer != null)
                            {
                                string[] location = item.Answer.Split(',');

                                myMap.MoveToRegion(MapSpan.FromCenterAndRadius(
                                    new Position(Convert.ToDouble(location[0], CultureDecimal), Convert.ToDouble(location[1], CultureDecimal)), Distance.FromMiles(0.5)));

                                item.DisplayAnswer = "Latitude: " + location[0] + ", Longitude: " + location[1];
                            }
                            else
                            {
                                // With no saved answer, the map is centred on the device position
                                // held in the page's position field, rounded to 6 decimal places.
                                if (position != null)
                                {
                                    myMap.MoveToRegion(MapSpan.FromCenterAndRadius(
                                        new Position(Convert.ToDouble(Math.Round(position.Latitude, 6), CultureDecimal), Convert.ToDouble(Math.Round(position.Longitude, 6), CultureDecimal)), Distance.FromMiles(0.5)));
                                }
                                else
                                {
                                    // Without a known position, the map is not moved. Only an
                                    // alert is shown, and the frame stays open.
                                    await DisplayAlert("Location not permitted", "You have not given location permission, without this some aspect of the app will not working including moving the map to your location!" + Environment.NewLine + Environment.NewLine +
                                                            "A note has been made of this.", "Ok");
                                }
                            }

                            break;
                        // The Editor type reuses the text editor box with a numeric keyboard. It
                        // does not set MaxLength, so the editor keeps the limit from the last Text
                        // question that was opened.
                        case (int)QuestionType.Editor:
                            IncidentQuestionID = item.ID;
                            IncidentQuestionType = item.QuestionType;

                            EditorTitle.Text = item.Description;
                            QuestionEditor.Text = item.Answer;

                            QuestionEditor.Keyboard = Keyboard.Numeric;
                            EditorBox.Opacity = 0;
                            EditorBox.IsVisible = true;

                            await EditorBox.FadeTo(1, 250);

                            FormOptionList.IsEnabled = false;
                            break;

                        // DateBetween limits the date to between 365 days ago and tomorrow,
                        // counted from DateTime.Now when the question opens. Both pickers must be
                        // confirmed, and cancelling either one returns without changing the item.
                        case (int)QuestionType.DateBetween:

                            if (item.Answer != null)
                            {
                                // The date picker is seeded from the saved answer, and the time
                                // picker below is seeded from the same text.
                                Controls.DatePickerConfig datepickerconfig = new Controls.DatePickerConfig
                                {
                                    SelectedDate = Convert.ToDateTime(item.Answer),
                                    MinimumDate = DateTime.Now.AddDays(-365),
                                    MaximumDate = DateTime.Now.AddDays(1)
                                };

                                datePicker = new DatePicker(datepickerconfig);

                                await datePicker.ShowAsync();

                                if (!datePicker.Ok)
                                    return;

                                Controls.TimePickerConfig timepickerconfig = new Controls.TimePickerConfig
                                {
                                    SelectedTime = Convert.ToDateTime(item.Answer).TimeOfDay
                                };

                                timePicker = new TimePicker(timepickerconfig);

                                await timePicker.ShowAsync();

                                if (!timePicker.Ok)
                                {
                                    return;
                                }
                            }
                            else
                            {
                                Controls.DatePickerConfig datepickerconfig = new Controls.DatePickerConfig
                                {
                                    MinimumDate = DateTime.Now.AddDays(-365),
                                    MaximumDate = DateTime.Now.AddDays(1)
                                };

                                datePicker = new DatePicker(datepickerconfig);

                                await datePicker.ShowAsync();

                                if (!datePicker.Ok)
                                    return;

                                // With no saved answer, the time picker opens with its default
                                // time after the date has been confirmed.
                                timePicker = new TimePicker(new Controls.TimePickerConfig { });

                                await timePicker.ShowAsync();

                                if (!timePicker.Ok)
                                    return;
                            }

                            if (timePicker != null && datePicker != null)
                            {
                                FormOptionList.ItemsSource = null;


                                // The answer is built exactly as in the DateTime case, with the
                                // same two date formats and the time appended after a space.
                                item.DisplayAnswer = datePicker.SelectedDate.ToString("dd-MM-yyyy").Substring(0, 10) + " " + timePicker.SelectedTime.ToString();
                                item.Answer = datePicker.SelectedDate.ToString("yyyy-MM-dd").Substring(0, 10) + " " + timePicker.SelectedTime.ToString();

                                if (item.Icon == "md-check-box-outline-blank")
                                {
                                    item.Icon = "md-check-box";
                                    item.Required = 0;
                                }
                                else if (item.Icon == null || item.Icon == "")
                                {
                                    item.Icon = "md-check";
                                }

                                FormOptionList.ItemsSource = FormQuestions;
                            }

                            break;

                        case (int)QuestionType.Photos:

                            // The collection is cleared first so images from a previously opened
                            // photo question are not shown again.
                            PhotoSelection.Clear();
                            // The stored answer holds base64 images joined by '~', with any ".jpg"
                            // text removed. A null answer becomes an empty string and produces no
                            // photos.
                            string[] strArray = (item.Answer ?? "").Replace(".jpg", "")
                                                    .Split(new char[] { '~' });
                            foreach (string Base64String in strArray)
                            {
                                // Empty pieces, such as the one after a trailing '~', are skipped
                                // rather than decoded.
                                if (Base64String != "")
                                {
                                    try
                                    {
                                        var imageBytes = Convert.FromBase64String(Base64String);

                                        var stream = new MemoryStream(imageBytes, 0, imageBytes.Length);

                                        // The factory creates a new MemoryStream over the decoded
                                        // bytes on each call, so the image can be loaded more than
                                        // once.
                                        ImageSource inter = ImageSource.FromStream(() => new MemoryStream(imageBytes));

                                        PhotoSelection.Add(inter);
                                    }
                                    catch (Exception x)
                                    {
                                        await DisplayAlert("Alert", "There was an issue whilst displaying one or more of the photos, this may be due to corrupted image data.", "Ok");

                                        string error = "There was an error whilst displaying images (Occurrences Forms): " + x.Message;

                                        Audit audit = new Audit();
                                        audit.AuditLog(error);
                                    }
                                }
                            }

                            PhotoList.ItemsSource = PhotoSelection;

                            PhotoFrame.Opacity = 0;
                            PhotoFrame.IsVisible = true;

                            await PhotoFrame.FadeTo(1, 250);
                            FormOptionList.IsEnabled = false;

                            break;

                        // HiddenEditor opens the same editor box with the default keyboard. Like
                        // Editor, it leaves MaxLength at its last value.
                        case (int)QuestionType.HiddenEditor:
                            IncidentQuestionID = item.ID;
                            IncidentQuestionType = item.QuestionType;

                            EditorTitle.Text = item.Description;
                            QuestionEditor.Text = item.Answer;

                            QuestionEditor.Keyboard = Keyboard.Default;
                            EditorBox.Opacity = 0;
                            EditorBox.IsVisible = true;

                            await EditorBox.FadeTo(1, 250);

                            FormOptionList.IsEnabled = false;
                            break;

                    }

                    // Unless a case returned early, the list is reattached and the selection
                    // cleared, so the same row can be tapped again. The clearing raises this event
                    // once more with a null item, which the check above ignores.
                    FormOptionList.ItemsSource = FormQuestions;
                    ((ListView)sender).SelectedItem = null;

                }
            }
            catch (Exception x)
            {
                // A case may have failed after setting ItemsSource to null, so the list is
                // reattached here so the questions do not disappear.
                FormOptionList.ItemsSource = FormQuestions;

                // The audit entry carries only the exception's message, and the user sees a
                // generic alert instead.
                string error = "There was an error whilst selecting an item (Occurrences Forms): " + x.Message;

                Audit audit = new Audit();
                audit.AuditLog(error);

                await DisplayAlert("Alert", "There was an error when displaying this question, there may be something wrong with the data. Please try again or contact support for help.", "Ok");
            }
        }
    }
}
