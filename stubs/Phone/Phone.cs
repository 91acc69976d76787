// Stands in for the phone and its OS: starts App as Xamarin's platform host does, runs its main thread, shows the
// screen as text and is the touch, the keyboard and the device's inputs (see README.md for the commands).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Headless;

namespace ZALTALIA.Phone
{
    public class Phone
    {
        public Exception Crash => MainThread.Crash;

        // The phone's language and region: ZALTALIA_CULTURE, else a UK phone, as the app's users have.
        public Phone(string platform = "Android")
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo(Environment.GetEnvironmentVariable("ZALTALIA_CULTURE") ?? "en-GB");
            MainThread.Reset();
            Dialogs.Reset();
            DeviceState.Reset();
            Plugin.Settings.CrossSettings.Reset();
            Xamarin.Essentials.SecureStorage.Reset();
            Xamarin.Essentials.Preferences.Reset();
            Xamarin.Essentials.Launcher.Reset();
            Rg.Plugins.Popup.Services.PopupNavigation.Reset();
            Device.RuntimePlatform = platform;
            // a fresh start of the app's process: its statics as they begin
            ZALTALIA.Core.MainMenu.OutstandingDocumentsChecked = false;
            var client = (System.Net.Http.HttpClient)typeof(ZALTALIA.Core.LetsGetData).GetField("httpClient", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            client.DefaultRequestHeaders.Clear();
            MainThread.Post(() => new ZALTALIA.Core.App().SendStart());
            Settle();
        }

        // One command line: runs it, lets the app settle, and returns the screen (or what went wrong).
        public string Run(string line)
        {
            string error = null;
            int opened = Xamarin.Essentials.Launcher.Opened.Count;
            MainThread.Post(() =>
            {
                try { Execute(line.Trim()); }
                catch (PhoneException e) { error = e.Message; }
            });
            Settle();
            string screen = Crash != null ? "CRASH: " + Crash : Screen();
            foreach (var uri in Xamarin.Essentials.Launcher.Opened.Skip(opened)) screen += "\nopened: " + uri;
            return error == null ? screen : "? " + error + "\n" + screen;
        }

        // Runs the main thread until nothing is in flight and the screen has stayed the same for a while.
        void Settle()
        {
            var end = DateTime.UtcNow.AddSeconds(30);
            string last = null;
            var stableSince = DateTime.UtcNow;
            while (DateTime.UtcNow < end && Crash == null)
            {
                while (MainThread.RunOne() && Crash == null) { }
                if (Crash != null) break;
                if (MainThread.PendingWork > 0) { last = null; Thread.Sleep(5); continue; }
                string now = null;
                SynchronizationContext previous = SynchronizationContext.Current;
                SynchronizationContext.SetSynchronizationContext(MainThread.Context);
                try { now = Render(); } catch (Exception e) { now = e.Message; }
                finally { SynchronizationContext.SetSynchronizationContext(previous); }
                if (now != last) { last = now; stableSince = DateTime.UtcNow; }
                else if (DateTime.UtcNow - stableSince > TimeSpan.FromMilliseconds(650)) break;
                Thread.Sleep(20);
            }
        }

        public string Screen()
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(MainThread.Context);
            try { return Render(); }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }

        // The page on top: a popup, a modal page, else the main page down through navigation, master-detail and tabs.
        Page TopPage(out MasterDetailPage drawer)
        {
            drawer = null;
            var popups = Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack;
            if (popups.Count > 0) return popups[popups.Count - 1];
            Page page = Application.Current?.MainPage;
            if (page == null) return null;
            if (page.Navigation.ModalStack.Count > 0) page = page.Navigation.ModalStack.Last();
            while (true)
            {
                if (page is NavigationPage nav && nav.CurrentPage != null)
                {
                    if (nav.Navigation.ModalStack.Count > 0) { page = nav.Navigation.ModalStack.Last(); continue; }
                    page = nav.CurrentPage;
                }
                else if (page is MasterDetailPage md)
                {
                    drawer = md;
                    page = md.IsPresented ? md.Master : md.Detail;
                }
                else if (page is TabbedPage tabs && tabs.CurrentPage != null) { page = tabs.CurrentPage; }
                else return page;
            }
        }

        string Render()
        {
            var text = new StringBuilder();
            Page top = TopPage(out MasterDetailPage drawer);
            if (top == null) return "(no page)";
            Page shown = top.Parent is TabbedPage host ? host : top;
            text.Append("[" + shown.GetType().Name + "] " + shown.Title);
            if (drawer != null) text.Append(drawer.IsPresented ? "  (menu open)" : "  (menu: closed)");
            text.AppendLine();
            if (top.Parent is TabbedPage tp)
                text.AppendLine("tabs: " + string.Join(" | ", tp.Children.Select(c => c == tp.CurrentPage ? "*" + c.Title + "*" : c.Title)));
            var tools = ToolbarItems(top).Where(t => t.IsEnabled).Select(t => t.Text).ToList();
            if (tools.Count > 0) text.AppendLine("toolbar: " + string.Join(" | ", tools));
            foreach (var element in Visible(top.Content()))
            {
                string line = Describe(element);
                if (line != null) text.AppendLine("  " + line);
            }
            if (Dialogs.Loading != null) text.AppendLine("loading: " + Dialogs.Loading);
            foreach (var dialog in Dialogs.Open) text.AppendLine("dialog: " + dialog);
            return text.ToString().TrimEnd();
        }

        static IEnumerable<ToolbarItem> ToolbarItems(Page page)
        {
            for (Element e = page; e != null; e = e.Parent)
                if (e is Page p) foreach (var item in p.ToolbarItems) yield return item;
        }

        // Visible elements under a view, depth first (the children of a hidden element are hidden too).
        static IEnumerable<Element> Visible(Element root)
        {
            if (root == null) yield break;
            if (root is VisualElement v && !v.IsVisible) yield break;
            if (root is ListView list)
            {
                // Only the list's Header is written into the screen text and its Footer is not,
                // whereas a Xamarin.Forms ListView also shows a Footer below its rows.
                foreach (var e in Visible(list.Header as Element)) yield return e;
                yield return root;
                yield break;
            }
            yield return root;
            foreach (var child in Children(root))
                foreach (var e in Visible(child)) yield return e;
        }

        static IEnumerable<Element> Children(Element e)
        {
            switch (e)
            {
                case ContentPage p: return One(p.Content);
                case ScrollView s: return One(s.Content);
                case ContentView c: return One(c.Content);
                case AbsoluteLayout a: return Uncovered(a.Children);
                case Layout<View> l: return l.Children;
                default: return Enumerable.Empty<Element>();
            }
        }

        // A visible child laid over the whole of an absolute layout covers the children before it.
        static IEnumerable<Element> Uncovered(IList<View> children)
        {
            int last = 0;
            for (int i = 0; i < children.Count; i++)
                if (children[i].IsVisible && AbsoluteLayout.GetLayoutFlags(children[i]) == AbsoluteLayoutFlags.All
                    && AbsoluteLayout.GetLayoutBounds(children[i]).Equals(new Rectangle(0, 0, 1, 1))) last = i;
            return children.Skip(last);
        }

        static IEnumerable<Element> One(Element e) => e == null ? Enumerable.Empty<Element>() : new[] { e };

        string Describe(Element e)
        {
            string name = NameOf(e);
            string label = name == null ? "" : " " + name;
            switch (e)
            {
                case Button b: return "Button" + label + " \"" + b.Text + "\"" + (b.IsEnabled ? "" : " (disabled)");
                case Label l: return string.IsNullOrEmpty(l.Text) ? null : "Label" + label + " \"" + l.Text + "\"";
                case Entry en: return "Entry" + label + " = \"" + (en.IsPassword && !string.IsNullOrEmpty(en.Text) ? new string('*', en.Text.Length) : en.Text) + "\"" + (string.IsNullOrEmpty(en.Placeholder) ? "" : " (" + en.Placeholder + ")");
                case Editor ed: return "Editor" + label + " = \"" + ed.Text + "\"";
                case SearchBar sb: return "SearchBar" + label + " = \"" + sb.Text + "\"";
                case Switch sw: return "Switch" + label + (sw.IsToggled ? " on" : " off");
                case CheckBox cb: return "CheckBox" + label + (cb.IsChecked ? " checked" : " unchecked");
                case Picker p: return "Picker" + label + " = \"" + (p.SelectedIndex >= 0 && p.SelectedIndex < PickerItems(p).Count ? PickerItems(p)[p.SelectedIndex] : "") + "\" of [" + string.Join(", ", PickerItems(p)) + "]";
                // The date is always written as yyyy-MM-dd, whatever the picker's Format says,
                // whereas a Xamarin.Forms DatePicker shows its date in its Format, which is the
                // culture's short date by default.
                case Xamarin.Forms.DatePicker d: return "DatePicker" + label + " = " + d.Date.ToString("yyyy-MM-dd");
                // The time is always written as hh:mm, whatever the picker's Format says, whereas
                // a Xamarin.Forms TimePicker shows its time in its Format, which is the culture's
                // short time by default.
                case Xamarin.Forms.TimePicker t: return "TimePicker" + label + " = " + t.Time.ToString(@"hh\:mm");
                case ListView lv: return DescribeList(lv, label);
                case WebView w: return "WebView" + label + " " + WebAddress(w);
                case SignaturePad.Forms.SignaturePadView pad: return "SignaturePad" + label + (pad.IsBlank ? " (blank)" : " (signed)");
                case Syncfusion.SfPicker.XForms.SfPicker sf: return "Picker" + label + " \"" + sf.HeaderText + "\"";
                case Image i: return name == null ? null : "Image" + label;
                case Xamarin.Forms.Maps.Map m: return "Map" + label + " " + m.VisibleRegion + " pins: " + string.Join("; ", m.Pins.Select(p => p.Label));
                default: return null;
            }
        }

        static string WebAddress(WebView w)
        {
            var uri = w.GetType().GetProperty("Uri")?.GetValue(w) as string;
            if (uri != null) return uri;
            return w.Source is UrlWebViewSource u ? u.Url : w.Source is HtmlWebViewSource h ? "(html)" : "";
        }

        static List<string> PickerItems(Picker p)
        {
            // Both branches of the ItemDisplayBinding test use the item's ToString, so the binding
            // is ignored here, whereas a Xamarin.Forms Picker shows the value its
            // ItemDisplayBinding gives for each item.
            if (p.ItemsSource != null) return p.ItemsSource.Cast<object>().Select(o => p.ItemDisplayBinding == null ? o?.ToString() : o?.ToString()).ToList();
            return p.Items.ToList();
        }

        string DescribeList(ListView list, string label)
        {
            var text = new StringBuilder("List" + label + (list.IsRefreshing ? " (refreshing)" : ""));
            int index = 0;
            foreach (var row in list.Rows)
                text.Append(row.IsGroupHeader ? "\n    -- " + CellText(row.Cell) : "\n    [" + index++ + "] " + CellText(row.Cell));
            return text.ToString();
        }

        static List<object> Rows(ListView list) => list.ItemRows.Select(r => r.Item).ToList();

        string CellText(Cell cell)
        {
            switch (cell)
            {
                case TextCell t: return (t.Text + " " + t.Detail).Trim();
                case ViewCell v:
                    var parts = Visible(v.View).Select(e => e is Label l ? l.Text : e is Button b ? "[" + b.Text + "]" : e is Entry en ? en.Text : e is Switch s ? (s.IsToggled ? "(on)" : "(off)") : e is Image i && i.Source is FileImageSource f ? f.File : null)
                        .Where(s => !string.IsNullOrEmpty(s));
                    return string.Join(" | ", parts);
                default: return cell?.BindingContext?.ToString();
            }
        }

        // An element's name: its x:Name, else the field of a page that holds it, else its ClassId.
        string NameOf(Element e)
        {
            if (!string.IsNullOrEmpty(e.StyleId)) return e.StyleId;
            for (Element p = e.Parent; p != null; p = p.Parent)
            {
                if (!(p is Page)) continue;
                foreach (var f in p.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (f.GetValue(p) == e) return f.Name;
            }
            return string.IsNullOrEmpty(e.ClassId) ? null : e.ClassId;
        }

        // --- the touch ---

        void Execute(string line)
        {
            string[] words = line.Split(' ', 2);
            string verb = words[0].ToLowerInvariant();
            string rest = words.Length > 1 ? words[1].Trim() : "";
            (string first, string second) = Split(rest);
            if (Dialogs.Current != null && !new[] { "screen", "answer", "scan", "gps", "nfc" }.Contains(verb))
                throw new PhoneException("a dialog is open: answer it first (" + Dialogs.Current + ")");
            switch (verb)
            {
                case "screen": break;
                case "tap": Tap(rest); break;
                case "type": Set<InputView>(first, v => Xamarin.Forms.Headless.Screen.Type(v, second)); break;
                case "pick": Pick(first, second); break;
                // The switch or check box is flipped even when IsEnabled is false, whereas on a
                // device a disabled Xamarin.Forms Switch or CheckBox ignores the touch.
                case "toggle": { var v = FindInRow(rest) ?? Find(rest); if (v is Switch s) s.IsToggled = !s.IsToggled; else if (v is CheckBox c) c.IsChecked = !c.IsChecked; else throw new PhoneException(rest + " can't be toggled"); } break;
                case "date": PickDate(Head(rest), Parse(() => DateTime.ParseExact(Last(rest), "yyyy-MM-dd", CultureInfo.InvariantCulture))); break;
                case "time": PickTime(Head(rest), Parse(() => TimeSpan.ParseExact(Last(rest), @"hh\:mm", CultureInfo.InvariantCulture))); break;
                case "select": Set<ListView>(first, l => SelectRow(l, Parse(() => int.Parse(second)))); break;
                case "refresh": Set<ListView>(first, l => l.BeginRefresh()); break;
                case "answer": Answer(rest); break;
                case "menu": Menu(rest); break;
                case "back": Back(); break;
                case "gps":
                    DeviceState.Latitude = Parse(() => double.Parse(first, CultureInfo.InvariantCulture));
                    DeviceState.Longitude = Parse(() => double.Parse(second, CultureInfo.InvariantCulture));
                    break;
                case "scan":
                    var scanner = Dialogs.Open.FirstOrDefault(d => d.Kind == DialogKind.Scan) ?? throw new PhoneException("no scanner is open");
                    scanner.Answer(rest);
                    break;
                case "nfc": DeviceState.RaiseNfc(rest); break;
                case "sign": Set<SignaturePad.Forms.SignaturePadView>(first, p => p.AddStroke()); break;
                case "push": if (!Com.OneSignal.OneSignal.TapNewest()) throw new PhoneException("no notification"); break;
                default: throw new PhoneException("unknown command: " + verb);
            }
        }

        static T Parse<T>(Func<T> parse)
        {
            try { return parse(); }
            catch (FormatException e) { throw new PhoneException(e.Message); }
        }

        static string Last(string rest) => rest.Substring(rest.LastIndexOf(' ') + 1);
        static string Head(string rest) => rest.LastIndexOf(' ') < 0 ? rest : rest.Substring(0, rest.LastIndexOf(' '));

        static (string, string) Split(string rest)
        {
            string[] parts = rest.Split(' ', 2);
            return (parts[0], parts.Length > 1 ? parts[1] : "");
        }

        IEnumerable<Element> OnScreen()
        {
            Page top = TopPage(out _);
            return top == null ? Enumerable.Empty<Element>() : Visible(top.Content());
        }

        Element Find(string key)
        {
            var all = OnScreen().ToList();
            return all.FirstOrDefault(e => NameOf(e) == key)
                ?? all.FirstOrDefault(e => TextOf(e) == key)
                ?? all.FirstOrDefault(e => string.Equals(TextOf(e), key, StringComparison.OrdinalIgnoreCase))
                ?? all.OfType<ListView>().SelectMany(l => l.Rows.Where(r => r.IsGroupHeader).Select(r => r.Cell).OfType<ViewCell>()).SelectMany(c => Visible(c.View)).FirstOrDefault(e => TextOf(e) == key) // a group header's button
                ?? throw new PhoneException("nothing called \"" + key + "\" on screen");
        }

        // "TEXT ROW": the element called TEXT in that row of a list on screen (when nothing outside the lists is called "TEXT ROW"); "LIST ROW": that row's switch or check box.
        Element FindInRow(string key)
        {
            int space = key.LastIndexOf(' ');
            if (space < 0 || !int.TryParse(key.Substring(space + 1), out int row)) return null;
            var all = OnScreen().ToList();
            if (all.Any(e => NameOf(e) == key || TextOf(e) == key)) return null;
            string name = key.Substring(0, space);
            foreach (var list in all.OfType<ListView>())
            {
                var rows = list.ItemRows;
                if (row < 0 || row >= rows.Count || !(rows[row].Cell is ViewCell cell)) continue;
                var found = Visible(cell.View).FirstOrDefault(e => e.StyleId == name || TextOf(e) == name || e.ClassId == name || NameOf(list) == name && (e is Switch || e is CheckBox));
                if (found != null) return found;
            }
            throw new PhoneException("nothing called \"" + name + "\" in row " + row);
        }

        static string TextOf(Element e) => e is Button b ? b.Text : e is Label l ? l.Text : e is Entry en ? en.Placeholder : e is Syncfusion.SfPicker.XForms.SfPicker sf ? sf.HeaderText : null;

        void Set<T>(string key, Action<T> act) where T : class
        {
            var element = Find(key) as T ?? throw new PhoneException(key + " is not a " + typeof(T).Name);
            act(element);
        }

        void Tap(string key)
        {
            Page top = TopPage(out _);
            var tool = top == null ? null : ToolbarItems(top).FirstOrDefault(t => t.Text == key);
            if (tool != null) { tool.Activate(); return; }
            if (top?.Parent is TabbedPage tabs && tabs.Children.FirstOrDefault(c => c.Title == key) is Page tab) { tabs.CurrentPage = tab; return; }
            var element = FindInRow(key) ?? Find(key);
            switch (element)
            {
                case Button b:
                    // A disabled button makes the command fail with a message here, whereas on a
                    // device a disabled Xamarin.Forms Button just ignores the touch.
                    if (!b.IsEnabled) throw new PhoneException(key + " is disabled");
                    b.SendClicked();
                    return;
                case InputView input: input.Focus(); return;
                case View v when v.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    // Each tap recognizer on the view fires on one tap, whatever its
                    // NumberOfTapsRequired is, whereas on a device a Xamarin.Forms recognizer that
                    // needs two taps fires only on a double tap.
                    foreach (var g in v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) g.SendTapped(v);
                    return;
                default:
                    if (!Xamarin.Forms.Headless.Screen.Tap(element)) throw new PhoneException(key + " can't be tapped");
                    return;
            }
        }

        void Pick(string key, string choice)
        {
            var element = Find(key);
            if (element is Picker p)
            {
                var items = PickerItems(p);
                p.SelectedIndex = items.IndexOf(choice) >= 0 ? items.IndexOf(choice) : int.TryParse(choice, out int i) ? i : throw new PhoneException("no item " + choice);
                return;
            }
            if (element is Syncfusion.SfPicker.XForms.SfPicker sf) { Choose(sf, _ => choice); return; }
            throw new PhoneException(key + " is not a picker");
        }

        void PickDate(string key, DateTime date)
        {
            var element = Find(key);
            if (element is Xamarin.Forms.DatePicker d) { d.Focus(); d.Date = date; d.Unfocus(); return; } // its dialog opens and closes
            if (element is Syncfusion.SfPicker.XForms.SfPicker sf) { Choose(sf, header => Part(header, date)); return; }
            throw new PhoneException(key + " is not a date picker");
        }

        void PickTime(string key, TimeSpan time)
        {
            var element = Find(key);
            if (element is Xamarin.Forms.TimePicker t) { t.Focus(); t.Time = time; t.Unfocus(); return; } // its dialog opens and closes
            if (element is Syncfusion.SfPicker.XForms.SfPicker sf) { Choose(sf, header => Part(header, DateTime.Today + time)); return; }
            throw new PhoneException(key + " is not a time picker");
        }

        void SelectRow(ListView list, int index)
        {
            if (index < 0 || index >= Rows(list).Count) throw new PhoneException("no row " + index);
            list.NotifyRowTapped(index);
        }

        // A picker wheel: each column (named by its header) turned to the wanted item, then OK.
        static void Choose(Syncfusion.SfPicker.XForms.SfPicker picker, Func<string, string> wanted)
        {
            var columns = (picker.ItemsSource as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();
            if (columns.Count > 0 && columns[0] is IEnumerable && !(columns[0] is string))
            {
                var headers = (picker.ColumnHeaderText as IEnumerable)?.Cast<object>().Select(h => h?.ToString()).ToList() ?? new List<string>();
                for (int c = 0; c < columns.Count; c++)
                {
                    string want = wanted(c < headers.Count ? headers[c] : "");
                    var item = ((IEnumerable)columns[c]).Cast<object>().FirstOrDefault(o => o?.ToString() == want)
                        ?? throw new PhoneException("no " + want + " in the picker's column " + c);
                    picker.SelectItem(c, item);
                }
            }
            else
            {
                string want = wanted("");
                picker.SelectedItem = columns.FirstOrDefault(o => o?.ToString() == want) ?? throw new PhoneException("no item " + want);
            }
            picker.ClickOk();
        }

        static string Part(string header, DateTime when)
        {
            switch (header)
            {
                case "Day": return when.ToString("dd");
                case "Month": return CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(when.Month);
                case "Year": return when.ToString("yyyy");
                case "Hour": return when.ToString("HH");
                case "Min": case "Minute": return when.ToString("mm");
                default: throw new PhoneException("the picker's column " + header + " is not a date or time");
            }
        }

        void Answer(string text)
        {
            var dialog = Dialogs.Current ?? throw new PhoneException("no dialog is open");
            // a choice written over several lines is answered by its words
            string choice = dialog.Buttons.FirstOrDefault(b => b != text && Words(b) == Words(text));
            dialog.Answer(choice ?? text);
        }

        static string Words(string text) => string.Join(" ", (text ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries));

        void Menu(string title)
        {
            Page page = Application.Current.MainPage;
            var md = page as MasterDetailPage ?? throw new PhoneException("this page has no menu");
            md.IsPresented = true;
            if (title.Length == 0) return;
            var list = Visible(md.Master.Content()).OfType<ListView>().FirstOrDefault(l => Rows(l).Any(r => TitleOf(r) == title))
                ?? throw new PhoneException("no menu item " + title);
            list.NotifyRowTapped(Rows(list).FindIndex(r => TitleOf(r) == title));
        }

        static string TitleOf(object item) => item?.GetType().GetProperty("Title")?.GetValue(item) as string;

        void Back()
        {
            Page top = TopPage(out MasterDetailPage drawer);
            if (top == null) return;
            var popups = Rg.Plugins.Popup.Services.PopupNavigation.Instance;
            if (popups.PopupStack.Count > 0)
            {
                if (Visible(top.Content()).OfType<Syncfusion.SfPicker.XForms.SfPicker>().FirstOrDefault() is Syncfusion.SfPicker.XForms.SfPicker picker) picker.ClickCancel(); // a picker's popup: its Cancel
                else if (!top.SendBackButtonPressed()) popups.PopAsync();
                return;
            }
            if (drawer != null && drawer.IsPresented) { drawer.IsPresented = false; return; }
            if (top.SendBackButtonPressed()) return;
            var navigation = top.Navigation;
            if (navigation.ModalStack.Count > 0) navigation.PopModalAsync();
            else if (navigation.NavigationStack.Count > 1) navigation.PopAsync();
        }
    }

    static class PageContent
    {
        public static Element Content(this Page page) => page is ContentPage c ? (Element)c.Content : page;
    }

    public class PhoneException : Exception
    {
        public PhoneException(string message) : base(message) { }
    }
}
