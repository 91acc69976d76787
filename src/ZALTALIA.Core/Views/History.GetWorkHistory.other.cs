// A second copy of History.GetWorkHistory (POST staff/work_history); the build uses the one in VELREZA.Core/Views/History.xaml.cs.
using System;
using System.Net.Http;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using ZALTALIA.Core.Helpers;

namespace ZALTALIA.Core
{
    public partial class History : ContentPage
    {
        /// <summary>
        /// Posts the company database and staff ID from Settings to the work history endpoint and
        /// binds the returned logs to WorkListView, newest first. Each row gets a display start
        /// time and a worked total in hours:minutes.
        /// </summary>
        async Task GetWorkHistory()
        {
            try
            {
                DependencyService.Get<ICrashlytics>().UpdateCrashlytics("GetWorkHistory, History");
            }
            catch { }
            try
            {
                // Both values are converted with ToString, so the JSON body carries them as
                // strings.
                string cmd = Settings.CoDB.ToString();
                string StaffID = Settings.StaffID.ToString();
                var request = new
                {
                    CoDB = cmd,
                    StaffID = StaffID
                };

                string json = JsonConvert.SerializeObject(request);

                HttpResponseMessage responseMessage =
                await LetsGetData.PostDataAuth("https://www.dorreria.example/dorreria/staff/work_history", json);

                string content = responseMessage.Content.ReadAsStringAsync().Result;
                // If the body does not deserialise into a HistoryResponse with a Logs list, the
                // Count access below throws, and the catch shows the alert.
                var responseItems = JsonConvert.DeserializeObject<HistoryResponse>(content);

                // An empty log list shows a single placeholder row and returns before any date
                // handling.
                if (responseItems.Logs.Count == 0)
                {
                    ObservableCollection<ListItems> NewItems = new ObservableCollection<ListItems> { };
                    NewItems.Add(new ListItems(" ", "No work history recorded"));
                    WorkListView.ItemsSource = NewItems;
                    return;
                }

                for(int i=0; i<responseItems.Logs.Count; i++)
                {
                    var testTime = responseItems.Logs[i].DateUpdated.Substring(11, TimeStampLength(responseItems.Logs[i].DateUpdated));
                    // DateUpdated is read as year-first text (yyyy-MM-dd, then a time from index
                    // 11) and reordered into dd/MM/yyyy followed by the time. TimeStampLength sets
                    // how many time characters are kept.
                    responseItems.Logs[i].DateStaffTime = responseItems.Logs[i].DateUpdated.Substring(8, 2) + "/" + responseItems.Logs[i].DateUpdated.Substring(5, 2) + "/" + responseItems.Logs[i].DateUpdated.Substring(0, 4) + " " + responseItems.Logs[i].DateUpdated.Substring(11, TimeStampLength(responseItems.Logs[i].DateUpdated));

                    // An empty end time is treated as a shift still running, so it is measured up
                    // to DateTime.Now. The start is parsed with en-GB so that the day comes first.
                    if(responseItems.Logs[i].DateStaffEndTime=="")
                    {
                        double hours = (DateTime.Now - Convert.ToDateTime(responseItems.Logs[i].DateStaffTime, new CultureInfo("en-GB"))).TotalHours;
                        // Converts decimal hours into h:mm. For 1.25 hours the text is "1.25", the
                        // minutes part is 25, and 25*60/10000 = 0.15, so the hours become 1.15 and
                        // the result is "1:15". A whole value such as 3 is padded to "3.00", and a
                        // single digit, as in 2.5, is padded to "50", which gives "2:30".
                        string[] num = Convert.ToString(Math.Round(hours, 2)).Split('.');
                        if (num.Count() == 1)
                            num = Convert.ToString(Math.Round(hours, 2) + ".00").Split('.');
                        else if (num[1].Length == 1)
                            num[1] = num[1] + "0";
                        double minutes = Convert.ToDouble(num[1]);
                        double minHours = minutes * 60 / 10000;
                        hours = Math.Truncate(Convert.ToDouble(num[0])) + minHours;
                        num = Convert.ToString(Math.Round(hours, 2)).Split('.');
                        if (num.Count() == 1)
                            num = Convert.ToString(Math.Round(hours, 2) + ".00").Split('.');
                        else if (num[1].Length == 1)
                            num[1] = num[1] + "0";
                        responseItems.Logs[i].Total = num[0] + ":" + num[1];
                    }
                    else
                    {
                        // A closed shift takes the difference between its end and start times,
                        // then formats the hours exactly as above.
                        double hours = (Convert.ToDateTime(responseItems.Logs[i].DateStaffEndTime)-Convert.ToDateTime(responseItems.Logs[i].DateStaffTime, new CultureInfo("en-GB"))).TotalHours;
                        string[] num = Convert.ToString(Math.Round(hours, 2)).Split('.');
                        if (num.Count() == 1)
                            num = Convert.ToString(Math.Round(hours, 2) + ".00").Split('.');
                        else if (num[1].Length == 1)
                            num[1] = num[1] + "0";
                        double minutes = Convert.ToDouble(num[1]);
                        double minHours = minutes * 60 / 10000;
                        hours = Math.Truncate(Convert.ToDouble(num[0])) + minHours;
                        num = Convert.ToString(Math.Round(hours, 2)).Split('.');
                        if (num.Count() == 1)
                            num = Convert.ToString(Math.Round(hours, 2) + ".00").Split('.');
                        else if (num[1].Length == 1)
                            num[1] = num[1] + "0";
                        responseItems.Logs[i].Total = num[0] + ":" + num[1];
                    }
                    // DateStaffEndTime is overwritten only after the total is computed, because
                    // the total reads the original end time. From here on it holds the reformatted
                    // DateUpdated.
                    responseItems.Logs[i].DateStaffEndTime = responseItems.Logs[i].DateUpdated.Substring(8, 2) + "/" + responseItems.Logs[i].DateUpdated.Substring(5, 2) + "/" + responseItems.Logs[i].DateUpdated.Substring(0, 4) + " " + responseItems.Logs[i].DateUpdated.Substring(11, TimeStampLength(responseItems.Logs[i].DateUpdated));
                }

                // The sort uses the raw DateUpdated text, which follows time order only while it
                // stays year-first.
                var items = (from it in responseItems.Logs
                            orderby it.DateUpdated descending
                            select it).ToList();
             
                ObservableCollection<ListItems> Items = new ObservableCollection<ListItems> { };

                for (int i = 0; i < items.Count; i++)
                {
                    // Each ListItems row gets the reformatted start time plus the service user,
                    // role, status, notes and order number.
                    Items.Add(new ListItems(items[i].DateStaffTime, items[i].ServiceUserName, items[i].RoleName, items[i].RoleID, items[i].ServiceUserID, items[i].Status, items[i].Notes, items[i].OrderNo));
                }
                WorkListView.ItemsSource = Items;
            }
            catch (Exception ex)
            {
                // Any failure, from the request, parsing or substring offsets, shows this alert
                // and then writes the exception message to the audit log.
                await DisplayAlert("No work history", "There was no work history available", "OK");
                string er = "There was an error whilst getting work history (History): " + ex.Message.ToString();
                Audit audit = new Audit();
                audit.AuditLog(er);
            }
        }
    }
}
