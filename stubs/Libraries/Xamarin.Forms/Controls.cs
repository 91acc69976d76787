// Stands in for Xamarin.Forms (headless): controls, their events and the touch/typing hooks the phone uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string oldTextValue, string newTextValue) { OldTextValue = oldTextValue; NewTextValue = newTextValue; }
        public string OldTextValue { get; }
        public string NewTextValue { get; }
    }

    public class ToggledEventArgs : EventArgs { public ToggledEventArgs(bool value) { Value = value; } public bool Value { get; } }
    public class CheckedChangedEventArgs : EventArgs { public CheckedChangedEventArgs(bool value) { Value = value; } public bool Value { get; } }
    public class DateChangedEventArgs : EventArgs
    {
        public DateChangedEventArgs(DateTime oldDate, DateTime newDate) { OldDate = oldDate; NewDate = newDate; }
        public DateTime OldDate { get; }
        public DateTime NewDate { get; }
    }
    static class Fire
    {
        public static void Command(ICommand command, object parameter) { if (command != null && command.CanExecute(parameter)) command.Execute(parameter); }
    }

    [ContentProperty("Text")]
    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(Label), null);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(Label), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(Label), 14d);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create("FontAttributes", typeof(FontAttributes), typeof(Label), FontAttributes.None);
        public static readonly BindableProperty FontProperty = BindableProperty.Create("Font", typeof(Font), typeof(Label), default(Font),
            propertyChanged: (b, o, n) => { var f = (Font)n; if (f.FontSize > 0) b.SetValue(FontSizeProperty, f.FontSize); b.SetValue(FontAttributesProperty, f.FontAttributes); });
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create("HorizontalTextAlignment", typeof(TextAlignment), typeof(Label), TextAlignment.Start);
        public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Create("VerticalTextAlignment", typeof(TextAlignment), typeof(Label), TextAlignment.Start);
        public static readonly BindableProperty XAlignProperty = HorizontalTextAlignmentProperty;
        public static readonly BindableProperty YAlignProperty = VerticalTextAlignmentProperty;
        public static readonly BindableProperty LineBreakModeProperty = BindableProperty.Create("LineBreakMode", typeof(LineBreakMode), typeof(Label), LineBreakMode.WordWrap);
        public static readonly BindableProperty LineHeightProperty = BindableProperty.Create("LineHeight", typeof(double), typeof(Label), -1d);
        public static readonly BindableProperty MaxLinesProperty = BindableProperty.Create("MaxLines", typeof(int), typeof(Label), -1);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create("Padding", typeof(Thickness), typeof(Label), default(Thickness));
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public Font Font { get => (Font)GetValue(FontProperty); set => SetValue(FontProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
        public TextAlignment XAlign { get => HorizontalTextAlignment; set => HorizontalTextAlignment = value; }
        public TextAlignment YAlign { get => VerticalTextAlignment; set => VerticalTextAlignment = value; }
        public LineBreakMode LineBreakMode { get => (LineBreakMode)GetValue(LineBreakModeProperty); set => SetValue(LineBreakModeProperty, value); }
        public double LineHeight { get => (double)GetValue(LineHeightProperty); set => SetValue(LineHeightProperty, value); }
        public int MaxLines { get => (int)GetValue(MaxLinesProperty); set => SetValue(MaxLinesProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
    }

    public class Button : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(Button), null);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(Button), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(Button), 14d);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create("FontAttributes", typeof(FontAttributes), typeof(Button), FontAttributes.None);
        public static readonly BindableProperty FontProperty = BindableProperty.Create("Font", typeof(Font), typeof(Button), default(Font),
            propertyChanged: (b, o, n) => { var f = (Font)n; if (f.FontSize > 0) b.SetValue(FontSizeProperty, f.FontSize); b.SetValue(FontAttributesProperty, f.FontAttributes); });
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create("BorderColor", typeof(Color), typeof(Button), Color.Default);
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create("BorderWidth", typeof(double), typeof(Button), -1d);
        public static readonly BindableProperty BorderRadiusProperty = BindableProperty.Create("BorderRadius", typeof(int), typeof(Button), 5);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create("CornerRadius", typeof(int), typeof(Button), -1);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(Button), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(object), typeof(Button), null);
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create("ImageSource", typeof(ImageSource), typeof(Button), null);
        public static readonly BindableProperty ImageProperty = ImageSourceProperty;
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create("Padding", typeof(Thickness), typeof(Button), default(Thickness));
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public Font Font { get => (Font)GetValue(FontProperty); set => SetValue(FontProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
        public int BorderRadius { get => (int)GetValue(BorderRadiusProperty); set => SetValue(BorderRadiusProperty, value); }
        public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public ImageSource ImageSource { get => (ImageSource)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }
        public ImageSource Image { get => ImageSource; set => ImageSource = value; }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public event EventHandler Clicked;
        /// <summary>
        /// Unlike Xamarin.Forms, which runs Command before Clicked and only when the button is
        /// enabled, this stub raises Clicked first and never checks IsEnabled. It runs Command only
        /// if CanExecute returns true at click time.
        /// </summary>
        public void SendClicked() { Clicked?.Invoke(this, EventArgs.Empty); Fire.Command(Command, CommandParameter); }
    }

    public abstract class InputView : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(InputView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((InputView)b).OnTextChanged((string)o, (string)n));
        public static readonly BindableProperty KeyboardProperty = BindableProperty.Create("Keyboard", typeof(Keyboard), typeof(InputView), Keyboard.Default,
            coerceValue: (b, v) => (Keyboard)v ?? Keyboard.Default);
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create("Placeholder", typeof(string), typeof(InputView), null);
        public static readonly BindableProperty PlaceholderColorProperty = BindableProperty.Create("PlaceholderColor", typeof(Color), typeof(InputView), Color.Default);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(InputView), Color.Default);
        public static readonly BindableProperty MaxLengthProperty = BindableProperty.Create("MaxLength", typeof(int), typeof(InputView), int.MaxValue);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(InputView), 14d);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create("FontAttributes", typeof(FontAttributes), typeof(InputView), FontAttributes.None);
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create("HorizontalTextAlignment", typeof(TextAlignment), typeof(InputView), TextAlignment.Start);
        public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Create("VerticalTextAlignment", typeof(TextAlignment), typeof(InputView), TextAlignment.Center);
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty); set => SetValue(KeyboardProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public Color PlaceholderColor { get => (Color)GetValue(PlaceholderColorProperty); set => SetValue(PlaceholderColorProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public int MaxLength { get => (int)GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler Completed;
        protected virtual void OnTextChanged(string oldValue, string newValue) => TextChanged?.Invoke(this, new TextChangedEventArgs(oldValue, newValue));
        public virtual void SendCompleted() => Completed?.Invoke(this, EventArgs.Empty);
    }

    public class Entry : InputView
    {
        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create("IsPassword", typeof(bool), typeof(Entry), false);
        public bool IsPassword { get => (bool)GetValue(IsPasswordProperty); set => SetValue(IsPasswordProperty, value); }
    }

    public class Editor : InputView
    {
    }

    public class SearchBar : InputView
    {
        public static readonly BindableProperty CancelButtonColorProperty = BindableProperty.Create("CancelButtonColor", typeof(Color), typeof(SearchBar), Color.Default);
        public Color CancelButtonColor { get => (Color)GetValue(CancelButtonColorProperty); set => SetValue(CancelButtonColorProperty, value); }
    }

    public class Switch : View
    {
        public static readonly BindableProperty IsToggledProperty = BindableProperty.Create("IsToggled", typeof(bool), typeof(Switch), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Switch)b).Toggled?.Invoke(b, new ToggledEventArgs((bool)n)));
        public static readonly BindableProperty OnColorProperty = BindableProperty.Create("OnColor", typeof(Color), typeof(Switch), Color.Default);
        public static readonly BindableProperty ThumbColorProperty = BindableProperty.Create("ThumbColor", typeof(Color), typeof(Switch), Color.Default);
        public bool IsToggled { get => (bool)GetValue(IsToggledProperty); set => SetValue(IsToggledProperty, value); }
        public Color OnColor { get => (Color)GetValue(OnColorProperty); set => SetValue(OnColorProperty, value); }
        public Color ThumbColor { get => (Color)GetValue(ThumbColorProperty); set => SetValue(ThumbColorProperty, value); }
        public event EventHandler<ToggledEventArgs> Toggled;
    }

    public class CheckBox : View
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create("IsChecked", typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CheckBox)b).CheckedChanged?.Invoke(b, new CheckedChangedEventArgs((bool)n)));
        public static readonly BindableProperty ColorProperty = BindableProperty.Create("Color", typeof(Color), typeof(CheckBox), Color.Default);
        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;
    }

    public class Picker : View
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(Picker), null);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(Picker), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(Picker), 14d);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create("FontAttributes", typeof(FontAttributes), typeof(Picker), FontAttributes.None);
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create("HorizontalTextAlignment", typeof(TextAlignment), typeof(Picker), TextAlignment.Start);
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create("SelectedIndex", typeof(int), typeof(Picker), -1, BindingMode.TwoWay,
            coerceValue: (b, v) => { var p = (Picker)b; var i = (int)v; return p.Items.Count == 0 ? -1 : Math.Max(-1, Math.Min(i, p.Items.Count - 1)); },
            propertyChanged: (b, o, n) => ((Picker)b).OnSelectedIndexChanged());
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create("SelectedItem", typeof(object), typeof(Picker), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Picker)b).OnSelectedItemChanged(n));
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IList), typeof(Picker), null,
            propertyChanged: (b, o, n) => ((Picker)b).OnItemsSourceChanged((IList)o, (IList)n));

        readonly ObservableCollection<string> items = new ObservableCollection<string>();
        BindingBase itemDisplayBinding;
        bool syncing;

        public Picker()
        {
            items.CollectionChanged += (s, e) =>
            {
                if (syncing) return;
                var index = SelectedIndex;
                if (index >= items.Count) index = items.Count - 1;
                ClampIndex(index);
            };
        }

        /// <summary>
        /// Unlike Xamarin.Forms, which locks Items while ItemsSource is set so that editing it
        /// throws, this stub lets callers change Items freely. ResetItems overwrites those edits
        /// the next time ItemsSource or its collection changes.
        /// </summary>
        public IList<string> Items => items;
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public BindingBase ItemDisplayBinding { get => itemDisplayBinding; set { itemDisplayBinding = value; OnItemsSourceChanged(null, ItemsSource); } }
        public event EventHandler SelectedIndexChanged;

        void ClampIndex(int index) { if (index != SelectedIndex) SelectedIndex = index; else if (index >= 0) UpdateSelectedItem(); }

        void OnSelectedIndexChanged() { UpdateSelectedItem(); SelectedIndexChanged?.Invoke(this, EventArgs.Empty); }

        void UpdateSelectedItem()
        {
            var i = SelectedIndex;
            object item = i < 0 ? null : ItemsSource != null ? (i < ItemsSource.Count ? ItemsSource[i] : null) : (i < items.Count ? items[i] : null);
            syncing = true;
            try { SelectedItem = item; } finally { syncing = false; }
        }

        void OnSelectedItemChanged(object item)
        {
            if (syncing) return;
            SelectedIndex = ItemsSource != null ? ItemsSource.IndexOf(item) : items.IndexOf(item as string);
        }

        void OnItemsSourceChanged(IList oldValue, IList newValue)
        {
            if (oldValue is INotifyCollectionChanged oc) oc.CollectionChanged -= OnSourceCollectionChanged;
            if (newValue is INotifyCollectionChanged nc) nc.CollectionChanged += OnSourceCollectionChanged;
            ResetItems();
        }

        void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => ResetItems();

        void ResetItems()
        {
            if (ItemsSource == null) return;
            syncing = true;
            try { items.Clear(); foreach (var o in ItemsSource) items.Add(DisplayOf(o)); }
            finally { syncing = false; }
            ClampIndex(SelectedIndex >= items.Count ? items.Count - 1 : SelectedIndex);
        }

        /// <summary>
        /// Unlike Xamarin.Forms, which evaluates ItemDisplayBinding as a real binding, this stub
        /// only follows the dot-separated Path by property lookup. It ignores any converter or
        /// string format. A null step along the path gives an empty string.
        /// </summary>
        string DisplayOf(object item)
        {
            if (item == null) return "";
            if (itemDisplayBinding is Binding b && !string.IsNullOrEmpty(b.Path) && b.Path != ".")
            {
                object v = item;
                foreach (var part in b.Path.Split('.')) v = v == null ? null : Xaml.TypeConversion.Property(v.GetType(), part)?.GetValue(v);
                return v?.ToString() ?? "";
            }
            return item.ToString();
        }
    }

    public class DatePicker : View
    {
        /// <summary>
        /// The default date is today's date, taken once when the type first loads; Xamarin.Forms
        /// computes it for each picker. Coercion here only removes the time of day. Xamarin.Forms
        /// also clamps Date between MinimumDate and MaximumDate, so dates outside that range are
        /// stored here unchanged.
        /// </summary>
        public static readonly BindableProperty DateProperty = BindableProperty.Create("Date", typeof(DateTime), typeof(DatePicker), DateTime.Today, BindingMode.TwoWay,
            coerceValue: (b, v) => ((DateTime)v).Date,
            propertyChanged: (b, o, n) => ((DatePicker)b).DateSelected?.Invoke(b, new DateChangedEventArgs((DateTime)o, (DateTime)n)));
        public static readonly BindableProperty FormatProperty = BindableProperty.Create("Format", typeof(string), typeof(DatePicker), "d");
        public static readonly BindableProperty MinimumDateProperty = BindableProperty.Create("MinimumDate", typeof(DateTime), typeof(DatePicker), new DateTime(1900, 1, 1));
        public static readonly BindableProperty MaximumDateProperty = BindableProperty.Create("MaximumDate", typeof(DateTime), typeof(DatePicker), new DateTime(2100, 12, 31));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(DatePicker), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(DatePicker), 14d);
        public DateTime Date { get => (DateTime)GetValue(DateProperty); set => SetValue(DateProperty, value); }
        public string Format { get => (string)GetValue(FormatProperty); set => SetValue(FormatProperty, value); }
        public DateTime MinimumDate { get => (DateTime)GetValue(MinimumDateProperty); set => SetValue(MinimumDateProperty, value); }
        public DateTime MaximumDate { get => (DateTime)GetValue(MaximumDateProperty); set => SetValue(MaximumDateProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public event EventHandler<DateChangedEventArgs> DateSelected;
    }

    public class TimePicker : View
    {
        public static readonly BindableProperty TimeProperty = BindableProperty.Create("Time", typeof(TimeSpan), typeof(TimePicker), TimeSpan.Zero, BindingMode.TwoWay);
        public static readonly BindableProperty FormatProperty = BindableProperty.Create("Format", typeof(string), typeof(TimePicker), "t");
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(TimePicker), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(TimePicker), 14d);
        public TimeSpan Time { get => (TimeSpan)GetValue(TimeProperty); set => SetValue(TimeProperty, value); }
        public string Format { get => (string)GetValue(FormatProperty); set => SetValue(FormatProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
    }

    public class BoxView : View
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create("Color", typeof(Color), typeof(BoxView), Color.Default);
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    public class ActivityIndicator : View
    {
        public static readonly BindableProperty IsRunningProperty = BindableProperty.Create("IsRunning", typeof(bool), typeof(ActivityIndicator), false);
        public static readonly BindableProperty ColorProperty = BindableProperty.Create("Color", typeof(Color), typeof(ActivityIndicator), Color.Default);
        public bool IsRunning { get => (bool)GetValue(IsRunningProperty); set => SetValue(IsRunningProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create("Source", typeof(ImageSource), typeof(Image), null);
        public static readonly BindableProperty AspectProperty = BindableProperty.Create("Aspect", typeof(Aspect), typeof(Image), Aspect.AspectFit);
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
    }

    public abstract class ImageSource : Element
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };
        public static ImageSource FromUri(Uri uri) => new UriImageSource { Uri = uri };
        /// <summary>
        /// Unlike Xamarin.Forms, which runs the stream factory through Task.Run, this stub calls it
        /// synchronously on the caller's thread. It ignores the cancellation token.
        /// </summary>
        public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = ct => Task.FromResult(stream()) };
        public static implicit operator ImageSource(string source) =>
            Uri.TryCreate(source, UriKind.Absolute, out var uri) && uri.Scheme != "file" ? FromUri(uri) : FromFile(source);
        public static implicit operator ImageSource(Uri uri) => FromUri(uri);
    }

    public sealed class FileImageSource : ImageSource
    {
        public string File { get; set; }
        public static implicit operator FileImageSource(string file) => new FileImageSource { File = file };
        public static implicit operator string(FileImageSource file) => file?.File;
        public override string ToString() => "File: " + File;
    }

    public sealed class UriImageSource : ImageSource
    {
        public Uri Uri { get; set; }
        public override string ToString() => "Uri: " + Uri;
    }

    public class StreamImageSource : ImageSource
    {
        public Func<CancellationToken, Task<Stream>> Stream { get; set; }
        public override string ToString() => "Stream";
    }

    public abstract class WebViewSource : BindableObject
    {
        public static implicit operator WebViewSource(string url) => new UrlWebViewSource { Url = url };
        public static implicit operator WebViewSource(Uri url) => new UrlWebViewSource { Url = url?.AbsoluteUri };
    }

    public class UrlWebViewSource : WebViewSource
    {
        public static readonly BindableProperty UrlProperty = BindableProperty.Create("Url", typeof(string), typeof(UrlWebViewSource), null);
        public string Url { get => (string)GetValue(UrlProperty); set => SetValue(UrlProperty, value); }
        public override string ToString() => Url;
    }

    public class HtmlWebViewSource : WebViewSource
    {
        public static readonly BindableProperty HtmlProperty = BindableProperty.Create("Html", typeof(string), typeof(HtmlWebViewSource), null);
        public static readonly BindableProperty BaseUrlProperty = BindableProperty.Create("BaseUrl", typeof(string), typeof(HtmlWebViewSource), null);
        public string Html { get => (string)GetValue(HtmlProperty); set => SetValue(HtmlProperty, value); }
        public string BaseUrl { get => (string)GetValue(BaseUrlProperty); set => SetValue(BaseUrlProperty, value); }
        public override string ToString() => "html(" + (Html?.Length ?? 0) + " chars)";
    }

    public class WebView : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create("Source", typeof(WebViewSource), typeof(WebView), null,
            propertyChanged: (b, o, n) => ((WebView)b).Navigate((WebViewSource)n));
        public WebViewSource Source { get => (WebViewSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        /// <summary>
        /// Unlike Xamarin.Forms, where the platform view reports CanGoBack, this stub derives it
        /// from its own list of assigned sources. Every non-null Source assignment adds one entry,
        /// even if it repeats the previous source.
        /// </summary>
        public bool CanGoBack { get; private set; }
        readonly List<WebViewSource> history = new List<WebViewSource>();
        void Navigate(WebViewSource source)
        {
            if (source == null) return;
            history.Add(source); CanGoBack = history.Count > 1;
        }
        /// <summary>
        /// Unlike Xamarin.Forms, which asks the platform view to navigate back, this stub only
        /// drops the last recorded source. Source keeps its current value, and no navigation or
        /// change event follows.
        /// </summary>
        public void GoBack() { if (history.Count > 1) { history.RemoveAt(history.Count - 1); CanGoBack = history.Count > 1; } }
        /// <summary>
        /// Unlike Xamarin.Forms, which sends a reload request to the platform view, this stub's
        /// body is empty.
        /// </summary>
        public void Reload() { }
    }

    public interface IGestureRecognizer { }

    public class GestureRecognizer : Element, IGestureRecognizer { }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(TapGestureRecognizer), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(object), typeof(TapGestureRecognizer), null);
        public TapGestureRecognizer() { }
        public TapGestureRecognizer(Action<View> tappedCallback) { Tapped += (s, e) => tappedCallback((View)s); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public event EventHandler Tapped;
        public void SendTapped(View sender) { Fire.Command(Command, CommandParameter); Tapped?.Invoke(sender, new TappedEventArgs(CommandParameter)); }
    }

    public class TappedEventArgs : EventArgs { public TappedEventArgs(object parameter) { Parameter = parameter; } public object Parameter { get; } }

    public class MenuItem : BaseMenuItem
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(MenuItem), null);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(MenuItem), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(object), typeof(MenuItem), null);
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create("IconImageSource", typeof(ImageSource), typeof(MenuItem), null);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create("IsEnabled", typeof(bool), typeof(MenuItem), true);
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }
        public FileImageSource Icon { get => IconImageSource as FileImageSource; set => IconImageSource = value; }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public event EventHandler Clicked;
        /// <summary>
        /// Unlike Xamarin.Forms, which executes Command only when IsEnabled is true and then calls
        /// OnClicked, this stub ignores IsEnabled and checks CanExecute instead. It raises Clicked
        /// directly, so an override of OnClicked is never reached from here.
        /// </summary>
        public void Activate() { Fire.Command(Command, CommandParameter); Clicked?.Invoke(this, EventArgs.Empty); }
        protected virtual void OnClicked() => Clicked?.Invoke(this, EventArgs.Empty);
    }

    public class BaseMenuItem : Element { }

    public class ToolbarItem : MenuItem
    {
        public static readonly BindableProperty OrderProperty = BindableProperty.Create("Order", typeof(ToolbarItemOrder), typeof(ToolbarItem), ToolbarItemOrder.Default);
        public static readonly BindableProperty PriorityProperty = BindableProperty.Create("Priority", typeof(int), typeof(ToolbarItem), 0);
        public ToolbarItem() { }
        public ToolbarItem(string name, string icon, Action activated, ToolbarItemOrder order = ToolbarItemOrder.Default, int priority = 0)
        {
            Text = name; if (!string.IsNullOrEmpty(icon)) IconImageSource = new FileImageSource { File = icon };
            if (activated != null) Clicked += (s, e) => activated();
            Order = order; Priority = priority;
        }
        public string Name { get => Text; set => Text = value; }
        public ToolbarItemOrder Order { get => (ToolbarItemOrder)GetValue(OrderProperty); set => SetValue(OrderProperty, value); }
        public int Priority { get => (int)GetValue(PriorityProperty); set => SetValue(PriorityProperty, value); }
    }
}
