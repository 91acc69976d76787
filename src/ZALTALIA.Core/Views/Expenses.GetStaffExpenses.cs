/*
 * Loads the signed-in staff member's expense claims from the web API, derives a status label and
 * colour for each from its signature and processing dates, and binds them to ExpenseList behind a
 * loading dialog. Results go into the page's shared MyExpenses collection, and failures are
 * written to the audit log rather than thrown.
 */
using Newtonsoft.Json.Linq;
using System;
using Utils;
using Acr.UserDialogs;
using Xamarin.Forms;
using System.Net.Http;
using System.Runtime.CompilerServices;
using ZALTALIA.Core.Helpers;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace ZALTALIA.Core
{
    public partial class Expenses : ContentPage
    {
        public async Task GetStaffExpenses()
        {
            //Crashlytics
            try
            {
                // Any failure resolving or updating the crash reporter is swallowed so it cannot
                // stop the expenses from loading.
                ICrashlytics _crashlytics = DependencyService.Get<ICrashlytics>();
                _crashlytics.UpdateCrashlytics("GetStaffExpenses, Expenses");
            }
            catch
            {
            }

            var progress = UserDialogs.Instance.Loading("Loading Expenses", null, null, true, null);

            try
            {
                // Unbinding first means a failed request leaves the list empty rather than showing
                // stale claims.
                ExpenseList.ItemsSource = null;

                MyExpenses = new ObservableCollection<Utils.Expenses>();
                var response = await LetsGetData.GetDataAuth("https://www.staffapp.example/api/Expense/StaffExpenses/" + ZALTALIA.Core.Helpers.Settings.CoDB + "/" + ZALTALIA.Core.Helpers.Settings.StaffID.ToString());

                // The body is read synchronously and must parse as a JSON array of objects.
                foreach (var itemObj in JArray.Parse(response.Content.ReadAsStringAsync().Result).Children<JObject>())
                {
                    Utils.Expenses expense = itemObj.ToObject<Utils.Expenses>();

                    // Branch order matters: a claim with SignatureDate null but DateProcessed set
                    // becomes Unsigned in red before the next branch could label it Unconfirmed.
                    if (expense.SignatureDate == null && expense.DateProcessed != null)
                    {
                        expense.ClaimStatus = "Unsigned";
                        expense.ClaimColour = Color.FromHex("#990000");
                    }
                    else if (expense.SignatureDate == null)
                    {
                        expense.ClaimStatus = "Unconfirmed";
                        expense.ClaimColour = Color.FromHex("#990000");
                    }
                    else if (expense.SignatureDate != null && expense.DateProcessed == null)
                    {
                        expense.ClaimStatus = "Processing";
                        expense.ClaimColour = Color.FromHex("#FFD800");
                    }
                    else if (expense.SignatureDate != null && expense.DateProcessed != null)
                    {
                        expense.ClaimStatus = "Accepted";
                        expense.ClaimColour = Color.FromHex("#00ff00");
                    }
                    else
                    {
                        expense.ClaimStatus = "Unknown";
                        expense.ClaimColour = Color.FromHex(ZALTALIA.Core.Helpers.Settings.ControlNormal);
                    }

                    // An empty array leaves IsEnabled unchanged and binds an empty collection.
                    ExpenseList.IsEnabled = true;
                    MyExpenses.Add(expense);
                }

                ExpenseList.ItemsSource = MyExpenses;
                progress.Hide();
            }
            catch (Exception ex)
            {
                progress.Hide();
                // On any error the list stays unbound and no exception reaches the caller.
                string body = "There was a critical error gathering incident forms (Expense Types): " + ex.Message;
                var solAudit = new Audit { };
                solAudit.AuditLog(body);
            }
        }
    }
}
