// Stands in for Xamarin.Forms (headless): platform-specific configuration (stored values, no effect without a platform).
using System;

namespace Xamarin.Forms
{
    public interface IConfigPlatform { }
    public interface IPlatformElementConfiguration<out TPlatform, out TElement> where TPlatform : IConfigPlatform where TElement : Element
    {
        TElement Element { get; }
    }

    sealed class PlatformElementConfiguration<TPlatform, TElement> : IPlatformElementConfiguration<TPlatform, TElement>
        where TPlatform : IConfigPlatform where TElement : Element
    {
        public PlatformElementConfiguration(TElement element) { Element = element; }
        public TElement Element { get; }
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    public sealed class iOS : IConfigPlatform { }
    public sealed class Android : IConfigPlatform { }
    public sealed class Windows : IConfigPlatform { }
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
    using FormsElement = Xamarin.Forms.Element;

    public enum SeparatorStyle { Default, FullWidth }
    public enum UpdateMode { Immediately, WhenFinished }

    public static class Page
    {
        public static readonly BindableProperty UseSafeAreaProperty = BindableProperty.CreateAttached("UseSafeArea", typeof(bool), typeof(Page), false);
        public static bool GetUseSafeArea(BindableObject element) => (bool)element.GetValue(UseSafeAreaProperty);
        public static void SetUseSafeArea(BindableObject element, bool value) => element.SetValue(UseSafeAreaProperty, value);
        /// <summary>
        /// These extensions here accept the iOS configuration of any Element; in Xamarin.Forms each
        /// one is typed for its own element (Page, ListView, Picker), so calling it on another
        /// element does not compile there.
        /// </summary>
        public static IPlatformElementConfiguration<iOS, FormsElement> SetUseSafeArea(this IPlatformElementConfiguration<iOS, FormsElement> config, bool value)
        { config.Element.SetValue(UseSafeAreaProperty, value); return config; }
    }

    public static class ListView
    {
        public static readonly BindableProperty SeparatorStyleProperty = BindableProperty.CreateAttached("SeparatorStyle", typeof(SeparatorStyle), typeof(ListView), SeparatorStyle.Default);
        public static SeparatorStyle GetSeparatorStyle(BindableObject element) => (SeparatorStyle)element.GetValue(SeparatorStyleProperty);
        public static void SetSeparatorStyle(BindableObject element, SeparatorStyle value) => element.SetValue(SeparatorStyleProperty, value);
        public static IPlatformElementConfiguration<iOS, FormsElement> SetSeparatorStyle(this IPlatformElementConfiguration<iOS, FormsElement> config, SeparatorStyle value)
        { config.Element.SetValue(SeparatorStyleProperty, value); return config; }
    }

    public static class Picker
    {
        public static readonly BindableProperty UpdateModeProperty = BindableProperty.CreateAttached("UpdateMode", typeof(UpdateMode), typeof(Picker), UpdateMode.Immediately);
        public static UpdateMode GetUpdateMode(BindableObject element) => (UpdateMode)element.GetValue(UpdateModeProperty);
        public static void SetUpdateMode(BindableObject element, UpdateMode value) => element.SetValue(UpdateModeProperty, value);
        public static IPlatformElementConfiguration<iOS, FormsElement> SetUpdateMode(this IPlatformElementConfiguration<iOS, FormsElement> config, UpdateMode value)
        { config.Element.SetValue(UpdateModeProperty, value); return config; }
    }
}
