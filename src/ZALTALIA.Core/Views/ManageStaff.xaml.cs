/*
 * The page gives each of its list views a row or group-header template, and it narrows the staff
 * allocation list as search text changes. It also has a runtime path that loads the page's XAML
 * and fills each named element field by looking up its x:Name. The constructor sets every template
 * only after InitializeComponent, because the list view fields it writes to are the ones bound
 * from the loaded XAML. Every list row is built from a factory delegate or a prepared
 * DataTemplate, so each realized cell gets its own view tree.
 */
using System;
using System.Net.Http;
using System.Linq;
using Xamarin.Forms;
using Utils;
using Plugin.Media;
using Xamarin.Essentials;
using ModernHttpClient;
using Plugin.AudioRecorder;
using Plugin.Geolocator;
using Plugin.Media.Abstractions;
using Syncfusion.SfPicker.XForms;
using System.ComponentModel;
using Plugin.Settings.Abstractions;
using Plugin.Settings;
using SignaturePad.Forms;
using Plugin.NFC;
using Plugin.Iconize;
using ZXing.Net.Mobile.Forms;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using Microsoft.AppCenter.Crashes;
using Button = Xamarin.Forms.Button;

namespace ZALTALIA.Core
{
    public partial class ManageStaff : ContentPage
    {
        /// <summary>
        /// Sets up the page by pairing each list view with the DataTemplate that builds its cells
        /// or group headers, after the visual tree exists.
        /// </summary>
        public ManageStaff() {
            // Must stay first: the ListView fields used below are bound from the XAML, and setting
            // ItemTemplate on one that is still null throws a NullReferenceException.
            InitializeComponent();

            // A DataTemplate built from a Func runs the factory once per realized header, so each
            // header gets a fresh ButtonCellTemplate rather than sharing one view.
            listView.GroupHeaderTemplate = new DataTemplate(() => new ButtonCellTemplate().LoadDataTemplate());
            // Each shift cell gets a new ShiftCellTemplate whose root is set to this page before
            // LoadDataTemplate runs, so every cell holds a reference back to the same page
            // instance.
            EventListView.ItemTemplate = new DataTemplate(() => new ShiftCellTemplate { root = this }.LoadDataTemplate());
            // CreateKeyItemTemplate is called once here, and its returned DataTemplate is shared
            // by all group headers of EventListView.
            EventListView.GroupHeaderTemplate = CreateKeyItemTemplate();
            // Passing the method group makes CreateShiftsPerDayCell the per-cell factory, so it is
            // called again for every row that is realized, not once.
            SingleEventListView.ItemTemplate = new DataTemplate(CreateShiftsPerDayCell);
            // demoTemplate is assigned as an existing instance, so its state is whatever it holds
            // when the constructor reaches this line.
            SiteListView.ItemTemplate = demoTemplate;
            VenueListView.ItemTemplate = new DataTemplate(CreateRotaCell);
            // Called between the template assignments, so SelectedStaffTemplate on the next line
            // is read only after this call has returned.
            LoadDataTemplate();
            // SelectedStaffTemplate is read as it stands at this point in construction; a null
            // value here would leave the list without a row template.
            SelectedStaffListView.ItemTemplate = SelectedStaffTemplate;
            // Each task row is built from a new ms instance, so nothing in ms is shared across
            // rows.
            TasksToDoListView.ItemTemplate = new DataTemplate(() => new ms().LoadDataTemplate());
            HistoricalOccurrencesListView.ItemTemplate = CreateStaffItemTemplate();
            WelfareListView.ItemTemplate = new DataTemplate(CreateNotificationCell);
            // Two welfare lists use different builders: WelfareListView uses the page's
            // CreateNotificationCell, and StaffWelfareListView a new NotificationTemplate per
            // cell.
            StaffWelfareListView.ItemTemplate = new DataTemplate(() => new NotificationTemplate().LoadDataTemplate());
        }

        /// <summary>
        /// Filters MyStaffToAllocate by matching the typed text against the lower-cased staff name
        /// and department joined with no separator. For example, name "Ann Lee" and department
        /// "Security" give "ann leesecurity", so "leesec" matches even though it spans both fields.
        /// Empty text matches every item, because Contains("") is true. Null text matches nothing
        /// and empties the list. An item with a null StaffName or Department throws on ToLower when
        /// the query is enumerated. ToLower uses the current culture.
        /// </summary>
        private void btd(object sender, TextChangedEventArgs e) {
            var items = MyStaffToAllocate.
            Where(i => e.NewTextValue != null && $"{i.StaffName.ToLower()}{i.Department.ToLower()}".Contains(e.NewTextValue.ToLower()));
            // The Where query is deferred, so StaffListView runs it when it enumerates the source,
            // and it sees MyStaffToAllocate as it is at that moment, not as it was when the text
            // changed.
            StaffListView.ItemsSource = items;
        }

        /// <summary>
        /// Both attributes only mark the method as tool-generated and silence the make-static
        /// analyzer hint; they have no effect at runtime.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification="Generated code.")]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "16.2.0.27015")]
        private void __InitComponentRuntime() {
            // Parses the XAML tied to ManageStaff and builds the element tree onto this page. The
            // names in that XAML are registered in the page's name scope during this load, so it
            // must come before every FindByName below.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(ManageStaff));
            // Each FindByName looks up an x:Name in this page's name scope and casts the result to
            // the declared element type. A name absent from the XAML leaves the field null. An
            // element of a different type makes the cast throw.
            ManagmentView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "ManagmentView");
            search = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.SearchBar>(this, "search");
            ViewPicker = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Picker>(this, "ViewPicker");
            // listView is the field whose GroupHeaderTemplate the constructor sets from
            // ButtonCellTemplate.
            listView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>(this, "listView");
            // Broadcast panel: a Frame holding the message editor, the range entry and the contact
            // buttons below.
            BroadcastGrid = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "BroadcastGrid");
            BroadcastTitle = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "BroadcastTitle");
            MessageInput = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Editor>(this, "MessageInput");
            RangeEntry = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "RangeEntry");
            // IconButton comes from Plugin.Iconize, so these fields are typed to that control
            // rather than to the Xamarin.Forms Button used for CDMButton and the others.
            SIAButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Plugin.Iconize.IconButton>(this, "SIAButton");
            AddBroadcastStaff = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Plugin.Iconize.IconButton>(this, "AddBroadcastStaff");
            CDMButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>(this, "CDMButton");
            EmailButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>(this, "EmailButton");
            CallButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>(this, "CallButton");
            // SelectedStaffListView receives SelectedStaffTemplate in the constructor.
            SelectedStaffListView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>(this, "SelectedStaffListView");
            // Event editing panel: a Frame with start and finish date entries, site selection and
            // confirm or cancel buttons.
            EventGridView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "EventGridView");
            DateStartInput = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "DateStartInput");
            DateFinishInput = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "DateFinishInput");
            SiteButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>(this, "SiteButton");
            ShiftsPerDay = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "ShiftsPerDay");
            AddSiteToEventButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Plugin.Iconize.IconButton>(this, "AddSiteToEventButton");
            // EventListView gets both its ShiftCellTemplate rows and its key group headers in the
            // constructor.
            EventListView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>(this, "EventListView");
            EventConfirmButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>(this, "EventConfirmButton");
            EventCancelButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>(this, "EventCancelButton");
            // Site picker overlay, whose list uses demoTemplate for its rows.
            SitePickerView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "SitePickerView");
            SiteSearch = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.SearchBar>(this, "SiteSearch");
            SearchableViewClose = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Plugin.Iconize.IconButton>(this, "SearchableViewClose");
            SiteListView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>(this, "SiteListView");
            // Single event panel, with the venue label, the location, role and notes inputs and
            // the start and finish time pickers.
            SingleEventView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "SingleEventView");
            VenueLocationName = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "VenueLocationName");
            EventLocationEntry = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "EventLocationEntry");
            EventRolePicker = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Picker>(this, "EventRolePicker");
            EventNotesEntry = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "EventNotesEntry");
            EventAllStart = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.TimePicker>(this, "EventAllStart");
            EventAllFin = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.TimePicker>(this, "EventAllFin");
            // SingleEventListView's rows come from CreateShiftsPerDayCell, which is called once
            // per realized row.
            SingleEventListView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>(this, "SingleEventListView");
            EventApplyButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>(this, "EventApplyButton");
            // Add shift panel, whose VenueListView rows are built by CreateRotaCell.
            AddShiftView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "AddShiftView");
            VenueSearch = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.SearchBar>(this, "VenueSearch");
            VenueListView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>(this, "VenueListView");
            // Notes panel, with separate editors for operational and account notes and a save
            // button.
            NotesStackLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "NotesStackLayout");
            NotesTitle = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "NotesTitle");
            notesLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "notesLabel");
            NotesSave = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Plugin.Iconize.IconButton>(this, "NotesSave");
            operationalInput = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Editor>(this, "operationalInput");
            accountNotesLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "accountNotesLabel");
            accountInput = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Editor>(this, "accountInput");
            // Staff allocation panel, with a role picker, a search bar and the staff list.
            AllocateStaffView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "AllocateStaffView");
            RolePicker = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Picker>(this, "RolePicker");
            AllocateCancel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Plugin.Iconize.IconButton>(this, "AllocateCancel");
            searchStaff = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.SearchBar>(this, "searchStaff");
            // StaffListView is the list whose ItemsSource btd replaces on each text change, using
            // the filtered MyStaffToAllocate query.
            StaffListView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>(this, "StaffListView");
            // Tasks panel, whose rows come from a new ms per cell.
            TasksToDoGrid = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "TasksToDoGrid");
            TaskToDoClose = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Plugin.Iconize.IconButton>(this, "TaskToDoClose");
            searchTasksToDo = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.SearchBar>(this, "searchTasksToDo");
            TasksToDoListView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>(this, "TasksToDoListView");
            // Notification settings panel, with one Switch each for app, call, SMS and email, and
            // save or cancel buttons.
            NotifyStackLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "NotifyStackLayout");
            NotifySave = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Plugin.Iconize.IconButton>(this, "NotifySave");
            NotifyCancel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Plugin.Iconize.IconButton>(this, "NotifyCancel");
            AppSwitch = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Switch>(this, "AppSwitch");
            CallSwitch = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Switch>(this, "CallSwitch");
            SMSSwitch = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Switch>(this, "SMSSwitch");
            EmailSwitch = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Switch>(this, "EmailSwitch");
            // Occurrence history panel, whose rows use the template from CreateStaffItemTemplate.
            OccurrenceFrame = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "OccurrenceFrame");
            OccurrenceTitleText = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "OccurrenceTitleText");
            HistoricalOccurrencesSearch = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.SearchBar>(this, "HistoricalOccurrencesSearch");
            HistoricalOccurrencesListView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>(this, "HistoricalOccurrencesListView");
            // Child occurrence detail panel, with date, ID, status, title and description fields
            // and its own list view.
            ChildOccurrenceFrame = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "ChildOccurrenceFrame");
            SubOccurrenceTitleText = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "SubOccurrenceTitleText");
            ChildOccurrenceDate = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "ChildOccurrenceDate");
            ChildOccurrenceID = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "ChildOccurrenceID");
            ChildOccurrenceStatus = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>(this, "ChildOccurrenceStatus");
            ChildOccurrenceTitle = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "ChildOccurrenceTitle");
            ChildOccurrenceDescription = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "ChildOccurrenceDescription");
            ChildOccurrencesListView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>(this, "ChildOccurrencesListView");
            // Welfare panel, holding both notification lists from the constructor and a label for
            // when there are no notifications.
            WelfareFrame = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "WelfareFrame");
            NotificationsTitle = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "NotificationsTitle");
            WelfareListView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>(this, "WelfareListView");
            WelfareCancel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Plugin.Iconize.IconButton>(this, "WelfareCancel");
            StaffWelfareListView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>(this, "StaffWelfareListView");
            NoNotificationsLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "NoNotificationsLabel");
            // Photo panel with two Image fields, BookOnURI and BookOffURI.
            PhotoFrame = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "PhotoFrame");
            PhotoLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "PhotoLabel");
            BookOnURI = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "BookOnURI");
            BookOffURI = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "BookOffURI");
            MapFrame = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "MapFrame");
            MapLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "MapLabel");
            // CustomMap is looked up by its fully qualified ZALTALIA.Core type, so the XAML
            // element named myMap must be that type or the cast throws.
            myMap = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::ZALTALIA.Core.CustomMap>(this, "myMap");
        }
    }
}
