// Stands in for Xamarin.Forms (headless): Device, DependencyService, MessagingCenter, animations.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Headless;

namespace Xamarin.Forms
{

    public static class Device
    {
        public const string iOS = "iOS", Android = "Android", UWP = "UWP", macOS = "macOS", GTK = "GTK", Tizen = "Tizen", WPF = "WPF";
        /// <summary>
        /// Has a public setter and starts as Android, unlike Xamarin.Forms, where it is read-only
        /// and reports the running platform; the XAML loader's OnPlatform choices follow whatever
        /// is set here.
        /// </summary>
        public static string RuntimePlatform { get; set; } = Android;
        public static bool IsInvokeRequired => SynchronizationContext.Current != MainThread.Context;

        public static void BeginInvokeOnMainThread(Action action) => MainThread.Post(action);

        public static Task InvokeOnMainThreadAsync(Action action) => InvokeOnMainThreadAsync(() => { action(); return true; });
        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
        {
            if (!IsInvokeRequired) { try { return Task.FromResult(func()); } catch (Exception e) { return Task.FromException<T>(e); } }
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            MainThread.Post(() => { try { tcs.SetResult(func()); } catch (Exception e) { tcs.SetException(e); } });
            return tcs.Task;
        }
        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => InvokeOnMainThreadAsync(async () => { await funcTask(); return true; });
        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask)
        {
            if (!IsInvokeRequired) { try { return funcTask(); } catch (Exception e) { return Task.FromException<T>(e); } }
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            MainThread.Post(async () => { try { tcs.SetResult(await funcTask()); } catch (Exception e) { tcs.SetException(e); } });
            return tcs.Task;
        }

        /// <summary>
        /// Unlike Xamarin.Forms, which hands the timer to the platform, a one-shot
        /// System.Threading.Timer posts each tick to MainThread and re-arms only when the callback
        /// returns true. It disposes itself without calling back once MainThread.Generation has
        /// changed.
        /// </summary>
        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            int generation = MainThread.Generation;
            Timer timer = null;
            timer = new Timer(_ => MainThread.Post(() =>
            {
                if (generation != MainThread.Generation) { timer.Dispose(); return; }
                if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan); else timer.Dispose();
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public static double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => GetNamedSize(size, targetElementType);
        public static double GetNamedSize(NamedSize size, Element targetElement) => GetNamedSize(size, targetElement?.GetType());
        /// <summary>
        /// Gives the same fixed sizes for every platform and element type, where Xamarin.Forms asks
        /// the platform. The element type and useOldSizes are ignored, and NamedSize.Default falls
        /// through to 14.
        /// </summary>
        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }


        public static class Styles
        {
            public const string TitleStyleKey = "TitleStyle", SubtitleStyleKey = "SubtitleStyle", BodyStyleKey = "BodyStyle",
                ListItemTextStyleKey = "ListItemTextStyle", ListItemDetailTextStyleKey = "ListItemDetailTextStyle", CaptionStyleKey = "CaptionStyle";
            public static readonly Style TitleStyle = Make(24), SubtitleStyle = Make(16), BodyStyle = Make(16), ListItemTextStyle = Make(16),
                ListItemDetailTextStyle = Make(14), CaptionStyle = Make(12);
            static Style Make(double size) => new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size } } };
            // Seeded without refreshing dynamic resources: a refresh would look here again while this is being built.
            internal static readonly ResourceDictionary System = new ResourceDictionary().Seed(TitleStyleKey, TitleStyle).Seed(SubtitleStyleKey, SubtitleStyle)
                .Seed(BodyStyleKey, BodyStyle).Seed(ListItemTextStyleKey, ListItemTextStyle).Seed(ListItemDetailTextStyleKey, ListItemDetailTextStyle).Seed(CaptionStyleKey, CaptionStyle);
        }
    }

    public static class DependencyService
    {
        static readonly object gate = new object();
        static readonly List<Type> registered = new List<Type>();
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();
        static readonly HashSet<Assembly> scanned = new HashSet<Assembly>();

        public static void Register<T>() where T : class => Register(typeof(T));
        public static void Register<T, TImpl>() where T : class where TImpl : class, T { lock (gate) { Register(typeof(TImpl)); map[typeof(T)] = typeof(TImpl); } }
        static readonly Dictionary<Type, Type> map = new Dictionary<Type, Type>();
        static void Register(Type t) { lock (gate) if (!registered.Contains(t)) registered.Add(t); }

        public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
        {
            lock (gate)
            {
                Scan();
                if (fetchTarget == DependencyFetchTarget.GlobalInstance && instances.TryGetValue(typeof(T), out var existing)) return (T)existing;
                if (!map.TryGetValue(typeof(T), out var impl)) impl = registered.FirstOrDefault(t => typeof(T).IsAssignableFrom(t));
                if (impl == null) return null;
                var obj = (T)Activator.CreateInstance(impl, true);
                if (fetchTarget == DependencyFetchTarget.GlobalInstance) instances[typeof(T)] = obj;
                return obj;
            }
        }

        static void Scan()
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a.IsDynamic || !scanned.Add(a)) continue;
                foreach (var d in a.GetCustomAttributes<DependencyAttribute>()) Register(d.Implementor);
            }
        }

        public static void ResetInstances() { lock (gate) instances.Clear(); }
    }

    /// <summary>
    /// Declares no members, while the Xamarin.Forms interface declares Send, Subscribe and
    /// Unsubscribe, so nothing can be called through Instance; only the static methods below
    /// deliver messages.
    /// </summary>
    public interface IMessagingCenter { }

    public class MessagingCenter : IMessagingCenter
    {
        public static IMessagingCenter Instance { get; } = new MessagingCenter();
        sealed class Sub { public WeakReference Subscriber; public string Message; public Type Sender, Args; public object Source; public Action<object, object> Callback; }
        static readonly List<Sub> subs = new List<Sub>();

        public static void Send<TSender>(TSender sender, string message) where TSender : class => Deliver(typeof(TSender), null, sender, message, null);
        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class => Deliver(typeof(TSender), typeof(TArgs), sender, message, args);

        static void Deliver(Type senderType, Type argsType, object sender, string message, object args)
        {
            List<Sub> list;
            lock (subs) { subs.RemoveAll(s => !s.Subscriber.IsAlive); list = subs.Where(s => s.Message == message && s.Sender == senderType && s.Args == argsType && (s.Source == null || ReferenceEquals(s.Source, sender))).ToList(); }
            foreach (var s in list) s.Callback(sender, args);
        }

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
        { lock (subs) subs.Add(new Sub { Subscriber = new WeakReference(subscriber), Message = message, Sender = typeof(TSender), Source = source, Callback = (s, a) => callback((TSender)s) }); }

        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
        { lock (subs) subs.Add(new Sub { Subscriber = new WeakReference(subscriber), Message = message, Sender = typeof(TSender), Args = typeof(TArgs), Source = source, Callback = (s, a) => callback((TSender)s, (TArgs)a) }); }

        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
        { lock (subs) subs.RemoveAll(s => s.Subscriber.Target == subscriber && s.Message == message && s.Sender == typeof(TSender) && s.Args == null); }

        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class
        { lock (subs) subs.RemoveAll(s => s.Subscriber.Target == subscriber && s.Message == message && s.Sender == typeof(TSender) && s.Args == typeof(TArgs)); }

        public static void ClearSubscribers() { lock (subs) subs.Clear(); }
    }

    public static class ViewExtensions
    {
        static Task<bool> Done => Task.FromResult(true);
        /// <summary>
        /// Does not animate, unlike Xamarin.Forms: length and easing are ignored, the end value is
        /// set at once, and the task is already finished with true, the value Xamarin.Forms uses
        /// for a cancelled animation.
        /// </summary>
        public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null) { view.Opacity = opacity; return Done; }
        public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250, Easing easing = null) { view.TranslationX = x; view.TranslationY = y; return Done; }
    }
}
