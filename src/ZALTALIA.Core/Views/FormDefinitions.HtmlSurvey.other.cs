/*
 * These handlers open HTML pages for a chosen form or question. OnFormSelected takes the "link"
 * field of the selected JSON item and gets HTML from HTMLTD.GetOffLineHTML, which is then passed
 * through ProcessTD1. It pushes an HTML view and then a MainSurvey page bound to the same item.
 * OnQuestionSelected builds HTML for either a question or an answer option and pushes one HTML
 * view.
 */
using System;
using Xamarin.Forms;
using Plugin.Settings;
using ZALTALIA.Core;

using Newtonsoft.Json.Linq;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.Iconize;
using iOSSpecific = Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace ZALTALIA.Core {
    // Another app's handlers (HTMLTD, HTMLViewTD, MainSurvey, CommonMethod, QuestionsDS): moved out of the build.
    public partial class FormDefinitions : ContentPage
    {
        async void OnFormSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var items = e.SelectedItem as JToken;

            // Setting SelectedItem to null further down raises this event again with a null item;
            // that call is recorded and returns here.
            if (e.SelectedItem == null)
            { CommonMethod.RecordCrashWithAppCenter("OnFormSeleted:"+"Null","OnFormSelected", "Sucess"); return; }
            var resLink = items["link"].ToString();
            var htmlSource = new HtmlWebViewSource();
            string sHTML = HTMLTD.GetOffLineHTML(resLink, HTMLTD.CurrentDeviceQuestionIDs, HTMLTD.HIPAAData);
            htmlSource.Html = HTMLTD.ProcessTD1(sHTML);

            ((ListView)sender).SelectedItem = null;
            // IsRefreshing is read by reflection. While the list is refreshing, the HTML is still
            // built, but no page is pushed.
            if ((bool)sender.GetType().GetProperty("IsRefreshing").GetValue(sender))
            {
                return;
            }
           
            // The two pushes run in order, so MainSurvey ends on top and the HTML view lies
            // beneath it.
            await Navigation.PushAsync(new HTMLViewTD() { BindingContext = htmlSource }, true);
            await Navigation.PushAsync(new MainSurvey() { BindingContext = items }, true);


        }

        public async void OnQuestionSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var items = e.SelectedItem as QuestionsDS;
            if (e.SelectedItem == null)
            {
                CommonMethod.RecordCrashWithAppCenter("Question null", "OnQuestionSelected", "Sucess");
                return;
            }
            var resQLink = items.QuestionLink;
            var htmlSource = new HtmlWebViewSource();
            string sHTML = "";
            // The flag is reset before each selection, so a question chosen after a photo-enabled
            // option does not keep the option's setting.
            HTMLTD.CurrentDeviceAllowPostPhoto = false;
            // A null AllowPostPhoto marks the item as a question, and its Type picks the HTML. Any
            // other value marks an option, whose flag is copied to HTMLTD.
            if (items.AllowPostPhoto == null)//If it is a quetion 
            {
                string sQType = items.Type;
                sHTML = HTMLTD.GetOffLineHTMLOM(resQLink, sQType);
            } else//Treated as a option of a quetion.
            {
                sHTML = HTMLTD.GetOffLineHTML(resQLink, "635","", string.Empty);
                HTMLTD.CurrentDeviceAllowPostPhoto = items.AllowPostPhoto;
            }
            htmlSource.Html = sHTML;

            ((ListView)sender).SelectedItem = null;

            await Navigation.PushAsync(new HTMLViewTD() { BindingContext = htmlSource }, true);
        }
    }
}
