// Stands in for Xamarin.Forms (headless): what the phone sees and touches (top page, back button, tree walk, taps), and state reset.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms.Headless
{
    public static class Screen
    {
        // The page on top: the top modal (or MainPage), then down through NavigationPage / MasterDetailPage / TabbedPage.
        public static Page TopPage
        {
            get
            {
                var app = Application.Current;
                if (app == null) return null;
                return Innermost(app.Modals.LastOrDefault() ?? app.MainPage);
            }
        }

        public static Page Innermost(Page page)
        {
            while (true)
            {
                switch (page)
                {
                    case NavigationPage n when n.CurrentPage != null: page = n.CurrentPage; continue;
                    case MasterDetailPage m when m.IsPresented && m.Master != null: page = m.Master; continue;
                    case MasterDetailPage m when m.Detail != null: page = m.Detail; continue;
                    case TabbedPage t when t.CurrentPage != null: page = t.CurrentPage; continue;
                }
                return page;
            }
        }

        // The NavigationPage the top page sits in (for its title bar and back arrow), or null.
        public static NavigationPage NavigationOf(Page page)
        {
            for (Element e = page?.Parent; e != null; e = e.Parent) if (e is NavigationPage n) return n;
            return null;
        }

        // Android's back button: the top modal (or MainPage) gets SendBackButtonPressed; an unhandled modal is popped.
        // Returns false when nothing handled it (a device would leave the app).
        public static bool Back()
        {
            var app = Application.Current;
            if (app == null) return false;
            var modal = app.Modals.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed() && app.Modals.LastOrDefault() == modal) app.PopModal();
                return true;
            }
            return app.MainPage != null && app.MainPage.SendBackButtonPressed();
        }

        // Every element under root, depth first; hidden subtrees (IsVisible false) are skipped unless includeHidden.
        public static IEnumerable<Element> Walk(Element root, bool includeHidden = false)
        {
            if (root == null) yield break;
            foreach (var c in root.LogicalChildren.ToList())
            {
                if (c == null || c is Page) continue;
                if (!includeHidden && c is VisualElement v && !v.IsVisible) continue;
                yield return c;
                foreach (var d in Walk(c, includeHidden)) yield return d;
            }
        }

        // An element of the top page (or of root) by x:Name, or else by its Text (Button, Label, ToolbarItem, ...).
        public static Element Find(string nameOrText, Element root = null)
        {
            root = root ?? TopPage;
            if (root == null) return null;
            var all = Walk(root).ToList();
            return all.FirstOrDefault(e => e.StyleId == nameOrText)
                ?? all.FirstOrDefault(e => string.Equals(TextOf(e), nameOrText, StringComparison.Ordinal))
                ?? all.FirstOrDefault(e => string.Equals(TextOf(e)?.Trim(), nameOrText?.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        public static string TextOf(Element e)
        {
            switch (e)
            {
                case Button b: return b.Text;
                case Label l: return l.Text;
                case InputView i: return i.Text;
                case MenuItem m: return m.Text;
                case TextCell t: return t.Text;
                default: return Xaml.TypeConversion.Property(e.GetType(), "Text")?.GetValue(e) as string;
            }
        }

        // A touch on an element: buttons click, toolbar/menu items activate, switches/check boxes flip,
        // entries focus, views with a TapGestureRecognizer (or inside one) get the tap. False if nothing takes it.
        public static bool Tap(Element e)
        {
            if (e is VisualElement ve && !ve.IsEnabled) return false;
            switch (e)
            {
                case Button b: b.SendClicked(); return true;
                case MenuItem m: m.Activate(); return true;
                case Switch s: s.SetValueFromRenderer(Switch.IsToggledProperty, !s.IsToggled); return true;
                case CheckBox c: c.SetValueFromRenderer(CheckBox.IsCheckedProperty, !c.IsChecked); return true;
                case InputView i: i.Focus(); return true;
                case Picker p: p.Focus(); return true;
                case DatePicker d: d.Focus(); return true;
                case TimePicker t: t.Focus(); return true;
            }
            for (var x = e; x != null; x = x.Parent)
            {
                if (x is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                {
                    // All tap recognizers of the view fire, whatever their NumberOfTapsRequired;
                    // on a device one tap fires only those needing a single tap.
                    foreach (var g in v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) g.SendTapped(v);
                    return true;
                }
                if (x is Cell cell && x.Parent is ListView lv)
                {
                    var row = lv.ItemRows.ToList().FindIndex(r => r.Cell == cell);
                    if (row >= 0) { lv.NotifyRowTapped(row); return true; }
                }
                if (x is Page) break;
            }
            return false;
        }

        // Typing: focus, set the text (TextChanged), then Completed; Unfocused follows when the phone moves on.
        public static void Type(InputView input, string text, bool complete = true)
        {
            input.Focus();
            // The whole text is set in one change, so TextChanged fires once rather than per
            // keystroke; Unfocus then runs even when complete is false, where a device would keep
            // focus.
            input.SetValueFromRenderer(InputView.TextProperty, text);
            if (complete) input.SendCompleted();
            input.Unfocus();
        }

        // Everything back to a fresh device: queue, crash, dialogs, device inputs, application, messaging, platform.
        public static void Reset()
        {
            MainThread.Reset();
            Dialogs.Reset();
            DeviceState.Reset();
            MessagingCenter.ClearSubscribers();
            DependencyService.ResetInstances();
            Device.RuntimePlatform = Device.Android;
            BindableObject.Warnings.Clear();
            Application.Current = null;
        }
    }
}
