// Stands in for Xamarin.Forms (headless): pages, navigation stacks, appearing/disappearing, application.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Headless;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        IReadOnlyList<Page> ModalStack { get; }
        void InsertPageBefore(Page page, Page before);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
        Task PopToRootAsync();
        Task PopToRootAsync(bool animated);
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
        void RemovePage(Page page);
    }

    sealed class NavigationProxy : INavigation
    {
        readonly Element owner;
        public NavigationProxy(Element owner) { this.owner = owner; }

        NavigationPage NavPage
        {
            get
            {
                for (var e = owner; e != null; e = e.Parent) if (e is NavigationPage n) return n;
                return null;
            }
        }

        NavigationPage Required => NavPage ?? throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
        static Application App => Application.Current ?? throw new InvalidOperationException("No Application.Current");

        public IReadOnlyList<Page> NavigationStack => (IReadOnlyList<Page>)NavPage?.Stack.ToList() ?? new List<Page>();
        public IReadOnlyList<Page> ModalStack => App.Modals.ToList();
        public void InsertPageBefore(Page page, Page before) => Required.InsertPageBefore(page, before);
        public Task<Page> PopAsync() => PopAsync(true);
        public Task<Page> PopAsync(bool animated) => Required.PopAsync(animated);
        public Task<Page> PopModalAsync() => App.PopModal();
        public Task<Page> PopModalAsync(bool animated) => App.PopModal();
        public Task PopToRootAsync() => Required.PopToRootAsync();
        public Task PopToRootAsync(bool animated) => Required.PopToRootAsync();
        public Task PushAsync(Page page) => Required.PushAsync(page);
        public Task PushAsync(Page page, bool animated) => Required.PushAsync(page);
        public Task PushModalAsync(Page page) => App.PushModal(page);
        public Task PushModalAsync(Page page, bool animated) => App.PushModal(page);
        public void RemovePage(Page page) => Required.RemovePage(page);
    }

    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(Page), null);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create("Padding", typeof(Thickness), typeof(Page), default(Thickness));
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create("IconImageSource", typeof(ImageSource), typeof(Page), null);
        public static readonly BindableProperty IconProperty = IconImageSourceProperty;
        public static readonly BindableProperty BackgroundImageSourceProperty = BindableProperty.Create("BackgroundImageSource", typeof(ImageSource), typeof(Page), null);
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create("IsBusy", typeof(bool), typeof(Page), false);

        readonly ElementCollection<ToolbarItem> toolbarItems;
        public Page() { toolbarItems = new ElementCollection<ToolbarItem>(this); }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }
        public FileImageSource Icon { get => IconImageSource as FileImageSource; set => IconImageSource = value; }
        public ImageSource BackgroundImageSource { get => (ImageSource)GetValue(BackgroundImageSourceProperty); set => SetValue(BackgroundImageSourceProperty, value); }
        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
        public IList<ToolbarItem> ToolbarItems => toolbarItems;
        public bool HasAppeared { get; private set; }
        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        public override IEnumerable<Element> LogicalChildren => toolbarItems.Cast<Element>();

        // The page a container shows now (NavigationPage top, TabbedPage tab, MasterDetail detail); null for plain pages.
        public virtual IEnumerable<Page> VisibleChildren => Enumerable.Empty<Page>();

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed()
        {
            var app = Application.Current;
            if (app != null && app.Modals.LastOrDefault() == this) { _ = app.PopModal(); return true; }
            return false;
        }

        public void SendAppearing()
        {
            if (HasAppeared) return;
            HasAppeared = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            foreach (var c in VisibleChildren.ToList()) c?.SendAppearing();
        }

        public void SendDisappearing()
        {
            if (!HasAppeared) return;
            HasAppeared = false;
            foreach (var c in VisibleChildren.ToList()) c?.SendDisappearing();
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        public bool SendBackButtonPressed() => OnBackButtonPressed();

        public Task DisplayAlert(string title, string message, string cancel)
            => Dialogs.Show(new Dialog { Kind = DialogKind.Alert, Title = title, Message = message, Cancel = cancel, Buttons = { cancel } });

        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            var answer = await Dialogs.Show(new Dialog { Kind = DialogKind.Confirm, Title = title, Message = message, Cancel = cancel, Buttons = { accept, cancel } });
            return answer == accept;
        }

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            var d = new Dialog { Kind = DialogKind.ActionSheet, Title = title, Cancel = cancel, Destruction = destruction };
            if (buttons != null) d.Buttons.AddRange(buttons.Where(b => b != null));
            return Dialogs.Show(d);
        }

        public async Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel", string placeholder = null,
            int maxLength = -1, Keyboard keyboard = default, string initialValue = "")
        {
            // maxLength, keyboard and initialValue are ignored here, unlike Xamarin.Forms, which
            // passes them to the platform prompt.
            var answer = await Dialogs.Show(new Dialog { Kind = DialogKind.Prompt, Title = title, Message = message, Cancel = cancel, Placeholder = placeholder, Buttons = { accept, cancel } });
            return answer == cancel ? null : answer;
        }
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create("Content", typeof(View), typeof(ContentPage), null,
            propertyChanged: (b, o, n) => { var p = (ContentPage)b; p.RemoveLogical((Element)o); p.AddLogical((Element)n); });
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(Content != null ? new Element[] { Content } : new Element[0]);
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create("BarBackgroundColor", typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create("BarTextColor", typeof(Color), typeof(NavigationPage), Color.Default);

        internal readonly List<Page> Stack = new List<Page>();

        public NavigationPage() { }
        public NavigationPage(Page root) { Push(root); }

        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }
        public Page CurrentPage => Stack.LastOrDefault();
        public Page RootPage => Stack.FirstOrDefault();
        public int StackDepth => Stack.Count;

        public override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(Stack);
        public override IEnumerable<Page> VisibleChildren => CurrentPage != null ? new[] { CurrentPage } : Enumerable.Empty<Page>();

        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);
        public static bool GetHasBackButton(Page page) => (bool)page.GetValue(HasBackButtonProperty);
        public static void SetHasBackButton(Page page, bool value) => page.SetValue(HasBackButtonProperty, value);

        void Push(Page page)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            // Only a page already in this stack is rejected here; Xamarin.Forms throws for any
            // page that already has a parent.
            if (Stack.Contains(page)) throw new InvalidOperationException("Page must not already have a parent.");
            Stack.Add(page);
            AddLogical(page);
        }

        public Task PushAsync(Page page) => PushAsync(page, true);
        public Task PushAsync(Page page, bool animated)
        {
            var old = CurrentPage;
            if (HasAppeared) old?.SendDisappearing();
            Push(page);
            if (HasAppeared) page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => PopAsync(true);
        public Task<Page> PopAsync(bool animated)
        {
            if (Stack.Count <= 1) return Task.FromResult<Page>(null);
            var page = CurrentPage;
            if (HasAppeared) page.SendDisappearing();
            Stack.Remove(page);
            RemoveLogical(page);
            if (HasAppeared) CurrentPage?.SendAppearing();
            return Task.FromResult(page);
        }

        public Task PopToRootAsync() => PopToRootAsync(true);
        public Task PopToRootAsync(bool animated)
        {
            if (Stack.Count <= 1) return Task.CompletedTask;
            var top = CurrentPage;
            if (HasAppeared) top.SendDisappearing();
            foreach (var p in Stack.Skip(1).ToList()) { Stack.Remove(p); RemoveLogical(p); }
            if (HasAppeared) CurrentPage?.SendAppearing();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Neither argument is checked for null here, and a page already in the stack is inserted
        /// again, whereas Xamarin.Forms throws ArgumentNullException or ArgumentException in those
        /// cases.
        /// </summary>
        internal void InsertPageBefore(Page page, Page before)
        {
            var i = Stack.IndexOf(before);
            if (i < 0) throw new ArgumentException("before must be a child of the NavigationPage", nameof(before));
            Stack.Insert(i, page);
            AddLogical(page);
        }

        internal void RemovePage(Page page)
        {
            // When the root is the only page, PopAsync returns without removing anything, so the
            // call is silently ignored; Xamarin.Forms throws InvalidOperationException for
            // removing a root page that is also the current page.
            if (page == CurrentPage) { _ = PopAsync(); return; }
            if (Stack.Remove(page)) RemoveLogical(page);
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage != null && CurrentPage.SendBackButtonPressed()) return true;
            if (Stack.Count > 1) { _ = PopAsync(); return true; }
            return base.OnBackButtonPressed();
        }
    }

    public class MasterDetailPage : Page
    {
        public static readonly BindableProperty IsPresentedProperty = BindableProperty.Create("IsPresented", typeof(bool), typeof(MasterDetailPage), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((MasterDetailPage)b).IsPresentedChanged?.Invoke(b, EventArgs.Empty));
        public static readonly BindableProperty IsGestureEnabledProperty = BindableProperty.Create("IsGestureEnabled", typeof(bool), typeof(MasterDetailPage), true);
        public static readonly BindableProperty MasterBehaviorProperty = BindableProperty.Create("MasterBehavior", typeof(MasterBehavior), typeof(MasterDetailPage), MasterBehavior.Default);

        Page master, detail;
        public Page Master
        {
            get => master;
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                if (value.Title == null) throw new InvalidOperationException("Title property must be set on Master page");
                var old = master;
                if (HasAppeared) old?.SendDisappearing();
                RemoveLogical(old);
                master = value; AddLogical(value);
                if (HasAppeared) value.SendAppearing();
                OnPropertyChanged();
            }
        }

        public Page Detail
        {
            get => detail;
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                var old = detail;
                if (ReferenceEquals(old, value)) return;
                if (HasAppeared) old?.SendDisappearing();
                RemoveLogical(old);
                detail = value; AddLogical(value);
                if (HasAppeared) value.SendAppearing();
                OnPropertyChanged();
            }
        }

        public bool IsPresented { get => (bool)GetValue(IsPresentedProperty); set => SetValue(IsPresentedProperty, value); }
        public bool IsGestureEnabled { get => (bool)GetValue(IsGestureEnabledProperty); set => SetValue(IsGestureEnabledProperty, value); }
        public MasterBehavior MasterBehavior { get => (MasterBehavior)GetValue(MasterBehaviorProperty); set => SetValue(MasterBehaviorProperty, value); }
        public event EventHandler IsPresentedChanged;
        public event EventHandler<BackButtonPressedEventArgs> BackButtonPressed;

        public override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(new Element[] { master, detail }.Where(p => p != null));
        public override IEnumerable<Page> VisibleChildren => new[] { master, detail }.Where(p => p != null);

        protected override bool OnBackButtonPressed()
        {
            if (IsPresented && master != null && master.SendBackButtonPressed()) return true;
            var args = new BackButtonPressedEventArgs();
            BackButtonPressed?.Invoke(this, args);
            if (args.Handled) return true;
            if (detail != null && detail.SendBackButtonPressed()) return true;
            if (IsPresented) { IsPresented = false; return true; }
            return base.OnBackButtonPressed();
        }
    }

    public class BackButtonPressedEventArgs : EventArgs { public bool Handled { get; set; } }

    public abstract class MultiPage<T> : Page where T : Page
    {
        readonly ElementCollection<T> children;
        T current;
        protected MultiPage()
        {
            children = new ElementCollection<T>(this);
            children.CollectionChanged += (s, e) =>
            {
                if (current == null || !children.Contains(current)) CurrentPage = children.FirstOrDefault();
            };
        }
        public IList<T> Children => children;
        public T CurrentPage
        {
            get => current;
            set
            {
                if (ReferenceEquals(current, value)) return;
                var old = current;
                if (HasAppeared) old?.SendDisappearing();
                current = value;
                if (HasAppeared) value?.SendAppearing();
                OnPropertyChanged();
                OnCurrentPageChanged();
            }
        }
        protected virtual void OnCurrentPageChanged() { }
        public override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(children);
        public override IEnumerable<Page> VisibleChildren => current != null ? new Page[] { current } : Enumerable.Empty<Page>();
        protected override bool OnBackButtonPressed() => current?.SendBackButtonPressed() ?? false;
    }

    public class TabbedPage : MultiPage<Page>
    {
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create("BarBackgroundColor", typeof(Color), typeof(TabbedPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create("BarTextColor", typeof(Color), typeof(TabbedPage), Color.Default);
        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }
    }

    public class Application : Element
    {
        static Application current;
        Page mainPage;
        ResourceDictionary resources;
        internal readonly List<Page> Modals = new List<Page>();
        public bool Started { get; private set; }

        public Application() { current = this; }

        public static Application Current { get => current; set => current = value; }

        public Page MainPage
        {
            get => mainPage;
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                if (ReferenceEquals(mainPage, value)) return;
                var top = Modals.LastOrDefault() ?? mainPage;
                foreach (var m in Modals.ToList()) { m.SendDisappearing(); RemoveLogical(m); }
                Modals.Clear();
                top?.SendDisappearing();
                mainPage?.SendDisappearing();
                RemoveLogical(mainPage);
                mainPage = value;
                AddLogical(value);
                if (Started) value.SendAppearing();
                else MainThread.Post(() => { if (ReferenceEquals(mainPage, value) && !Modals.Any()) value.SendAppearing(); });
                OnPropertyChanged();
            }
        }

        public ResourceDictionary Resources
        {
            get => resources ?? (resources = new ResourceDictionary());
            set { resources = value; RefreshAllDynamic(); }
        }
        internal override ResourceDictionary OwnResources => resources;

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();
        /// <summary>
        /// Properties live only in memory and this task saves nothing, whereas Xamarin.Forms
        /// persists them between launches.
        /// </summary>
        public Task SavePropertiesAsync() => Task.CompletedTask;

        public override IEnumerable<Element> LogicalChildren => (mainPage != null ? new Element[] { mainPage } : new Element[0]).Concat(Modals);

        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }

        public void SendStart() { Started = true; OnStart(); (Modals.LastOrDefault() ?? mainPage)?.SendAppearing(); }
        public void SendSleep() => OnSleep();
        public void SendResume() => OnResume();

        internal Task PushModal(Page page)
        {
            var under = Modals.LastOrDefault() ?? mainPage;
            under?.SendDisappearing();
            Modals.Add(page);
            AddLogical(page);
            page.SendAppearing();
            return Task.CompletedTask;
        }

        internal Task<Page> PopModal()
        {
            var page = Modals.LastOrDefault();
            if (page == null) throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
            page.SendDisappearing();
            Modals.Remove(page);
            RemoveLogical(page);
            (Modals.LastOrDefault() ?? mainPage)?.SendAppearing();
            return Task.FromResult(page);
        }
    }
}
