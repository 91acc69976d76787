/*
 * Filters the wage slips as the search text changes. It flattens the groups in GroupedShifts,
 * keeps slips whose lowercased venue name joined with the period contains the lowercased text,
 * then regroups them by header for WageSlipListView.
 */
using Com.OneSignal;
using PCLCrypto;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace ZALTALIA.Core
{
    public partial class PaymentAdvice : ContentPage
    {
        public void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Any failure in the crash log call is swallowed, so it cannot stop the search.
            try { DependencyService.Get<ICrashlytics>().UpdateCrashlytics("SearchBar_OnTextChanged, ManageStaff"); } catch { };
            List<WageSlipContent> FilteredList = new List<WageSlipContent>();
            foreach (var groupedShifts in GroupedShifts)
            {
                foreach (var items in groupedShifts)
                {
                    // Null text matches nothing, so the list is shown empty.
                    if (e.NewTextValue != null && (items.VenueName.ToLower() + items.Period).Contains(e.NewTextValue.ToLower()))
                    {
                        FilteredList.Add(items);
                    }
                }
            }
            // Groups are rebuilt by HeaderContent, so headers with no matching slips disappear.
            var GroupFilteredShifts = new ObservableCollection<Grouping<object, WageSlipContent>>(
     FilteredList.GroupBy(WageContents => WageContents.HeaderContent).Select(GroupedShifts => new Grouping<object, WageSlipContent>(GroupedShifts.Key, GroupedShifts)));

            WageSlipListView.ItemsSource = GroupFilteredShifts;
        }
    }
}
