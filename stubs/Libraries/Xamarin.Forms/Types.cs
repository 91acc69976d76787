// Stands in for Xamarin.Forms (headless): value types and enums.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    /// <summary>
    /// Holds only the RGBA components and a default flag. The Xamarin.Forms Color also carries hue,
    /// saturation and luminosity, along with the members built on them such as WithHue,
    /// AddLuminosity and MultiplyAlpha.
    /// </summary>
    public struct Color
    {
        readonly bool isDefault;
        Color(bool isDefault) : this() { this.isDefault = isDefault; A = -1; R = G = B = -1; }
        public Color(double r, double g, double b, double a) : this() { R = Clamp(r); G = Clamp(g); B = Clamp(b); A = Clamp(a); }
        public Color(double r, double g, double b) : this(r, g, b, 1) { }
        public Color(double value) : this(value, value, value, 1) { }
        static double Clamp(double v) => v < 0 ? 0 : v > 1 ? 1 : v;
        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }
        public bool IsDefault => isDefault;
        public static Color Default => new Color(true);
        public static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);
        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);
        public static Color FromRgb(double r, double g, double b) => new Color(r, g, b, 1);
        public static Color FromRgba(double r, double g, double b, double a) => new Color(r, g, b, a);
        static int Hex(char c)
        {
            if (c >= '0' && c <= '9') return c - '0';
            c = (char)(c | 0x20);
            return c >= 'a' && c <= 'f' ? c - 'a' + 10 : 0;
        }

        // As Xamarin.Forms: null throws, a wrong length gives Default, a non-hex digit counts as 0.
        public static Color FromHex(string hex)
        {
            if (hex.Length < 3) return Default;
            int i = hex[0] == '#' ? 1 : 0;
            int D(int k) => Hex(hex[i + k]) * 17;
            int DD(int k) => Hex(hex[i + k]) * 16 + Hex(hex[i + k + 1]);
            switch (hex.Length - i)
            {
                case 3: return FromRgb(D(0), D(1), D(2));
                case 4: return FromRgba(D(1), D(2), D(3), D(0));
                case 6: return FromRgb(DD(0), DD(2), DD(4));
                case 8: return FromRgba(DD(2), DD(4), DD(6), DD(0));
                default: return Default;
            }
        }

        public string ToHex() => "#" + ((int)(A * 255)).ToString("X2") + ((int)(R * 255)).ToString("X2") + ((int)(G * 255)).ToString("X2") + ((int)(B * 255)).ToString("X2");
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);
        public override bool Equals(object obj) => obj is Color c && c.isDefault == isDefault && c.R == R && c.G == G && c.B == B && c.A == A;
        public override int GetHashCode() => (R, G, B, A, isDefault).GetHashCode();
        /// <summary>
        /// Gives "Default" or #AARRGGBB, while Xamarin.Forms' ToString lists the A, R, G, B, hue,
        /// saturation and luminosity values in brackets.
        /// </summary>
        public override string ToString() => isDefault ? "Default" : ToHex();

        /// <summary>
        /// Besides Default, only these sixteen named colors exist here, so TryNamed and the XAML
        /// color converter reject other Xamarin.Forms names such as Pink or Navy.
        /// </summary>
        public static Color Transparent => FromRgba(255, 255, 255, 0);
        public static Color Black => FromRgb(0, 0, 0);
        public static Color White => FromRgb(255, 255, 255);
        public static Color Red => FromRgb(255, 0, 0);
        public static Color DarkRed => FromRgb(139, 0, 0);
        public static Color Green => FromRgb(0, 128, 0);
        public static Color DarkGreen => FromRgb(0, 100, 0);
        public static Color Blue => FromRgb(0, 0, 255);
        public static Color Yellow => FromRgb(255, 255, 0);
        public static Color Gold => FromRgb(255, 215, 0);
        public static Color Orange => FromRgb(255, 165, 0);
        public static Color Purple => FromRgb(128, 0, 128);
        public static Color Gray => FromRgb(128, 128, 128);
        public static Color DarkGray => FromRgb(169, 169, 169);
        public static Color LightGray => FromRgb(211, 211, 211);
        public static Color Silver => FromRgb(192, 192, 192);

        public static bool TryNamed(string name, out Color color)
        {
            var p = typeof(Color).GetProperty(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (p != null && p.PropertyType == typeof(Color)) { color = (Color)p.GetValue(null); return true; }
            color = Default;
            return false;
        }
    }

    public struct Thickness
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public double HorizontalThickness => Left + Right;
        public double VerticalThickness => Top + Bottom;
        public bool IsDefault => Left == 0 && Top == 0 && Right == 0 && Bottom == 0;
        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);
        public static bool operator ==(Thickness a, Thickness b) => a.Equals(b);
        public static bool operator !=(Thickness a, Thickness b) => !a.Equals(b);
        public override bool Equals(object obj) => obj is Thickness t && t.Left == Left && t.Top == Top && t.Right == Right && t.Bottom == Bottom;
        public override int GetHashCode() => (Left, Top, Right, Bottom).GetHashCode();
        public override string ToString() => $"{Left},{Top},{Right},{Bottom}";
    }

    public enum LayoutAlignment { Start, Center, End, Fill }

    public struct LayoutOptions
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }
        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }
        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
        public override string ToString() => Alignment + (Expands ? "AndExpand" : "");
    }

    public enum GridUnitType { Absolute, Star, Auto }

    public struct GridLength
    {
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public bool IsAbsolute => GridUnitType == GridUnitType.Absolute;
        public bool IsAuto => GridUnitType == GridUnitType.Auto;
        public bool IsStar => GridUnitType == GridUnitType.Star;
        public static GridLength Auto => new GridLength(1, GridUnitType.Auto);
        public static GridLength Star => new GridLength(1, GridUnitType.Star);
        public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);
        public override string ToString() => IsAuto ? "Auto" : IsStar ? Value + "*" : Value.ToString(CultureInfo.InvariantCulture);
    }

    public struct Rectangle
    {
        public Rectangle(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public static Rectangle Zero => new Rectangle();
        public override string ToString() => $"{X},{Y},{Width},{Height}";
    }

    public struct Size
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
        public static readonly Size Zero = new Size();
    }

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public enum TextAlignment { Start, Center, End }
    [Flags] public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
    public enum NamedSize { Default, Micro, Small, Medium, Large, Body, Header, Title, Subtitle, Caption }
    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }
    public enum StackOrientation { Vertical, Horizontal }
    public enum ScrollOrientation { Vertical, Horizontal, Both, Neither }
    public enum ScrollBarVisibility { Default, Always, Never }
    public enum SeparatorVisibility { Default, None }
    public enum ListViewSelectionMode { None, Single }
    public enum ListViewCachingStrategy { RetainElement = 0, RecycleElement = 1, RecycleElementAndDataTemplate = 3 }
    public enum Aspect { AspectFit, AspectFill, Fill }
    public enum ToolbarItemOrder { Default, Primary, Secondary }
    public enum MasterBehavior { Default, Popover, Split, SplitOnLandscape, SplitOnPortrait }
    public enum DependencyFetchTarget { GlobalInstance, NewInstance }
    [Flags] public enum AbsoluteLayoutFlags { None = 0, XProportional = 1, YProportional = 2, WidthProportional = 4, HeightProportional = 8, PositionProportional = 3, SizeProportional = 12, All = 15 }
    [Flags] public enum KeyboardFlags { None = 0, CapitalizeSentence = 1, Spellcheck = 2, Suggestions = 4, CapitalizeWord = 8, CapitalizeCharacter = 16, CapitalizeNone = 32, All = -1 }

    public struct Font
    {
        public double FontSize { get; private set; }
        public FontAttributes FontAttributes { get; private set; }
        public string FontFamily { get; private set; }
        public NamedSize NamedSize { get; private set; }
        public static Font SystemFontOfSize(double size, FontAttributes attributes = FontAttributes.None) => new Font { FontSize = size, FontAttributes = attributes };
        public static Font SystemFontOfSize(NamedSize size, FontAttributes attributes = FontAttributes.None) => new Font { NamedSize = size, FontSize = Device.GetNamedSize(size, typeof(Label)), FontAttributes = attributes };
        public static Font OfSize(string name, double size) => new Font { FontFamily = name, FontSize = size };
        public static Font Default => new Font();
        public Font WithAttributes(FontAttributes attributes) { var f = this; f.FontAttributes = attributes; return f; }
        public Font WithSize(double size) { var f = this; f.FontSize = size; return f; }
    }

    public class Keyboard
    {
        readonly string name;
        Keyboard(string name) { this.name = name; }
        public static Keyboard Default { get; } = new Keyboard("Default");
        public static Keyboard Plain { get; } = new Keyboard("Plain");
        public static Keyboard Chat { get; } = new Keyboard("Chat");
        public static Keyboard Email { get; } = new Keyboard("Email");
        public static Keyboard Numeric { get; } = new Keyboard("Numeric");
        public static Keyboard Telephone { get; } = new Keyboard("Telephone");
        public static Keyboard Text { get; } = new Keyboard("Text");
        public static Keyboard Url { get; } = new Keyboard("Url");
        /// <summary>
        /// Returns a plain Keyboard whose name records the flags, where Xamarin.Forms returns a
        /// CustomKeyboard instance.
        /// </summary>
        public static Keyboard Create(KeyboardFlags flags) => new Keyboard("Custom(" + flags + ")");
        public override string ToString() => name;
    }

    public class Easing
    {
        readonly string name; Easing(string name) { this.name = name; }
        /// <summary>
        /// The function is discarded and this class has no Ease method, so a custom easing carries
        /// only the name Custom. Xamarin.Forms keeps the function and applies it through Ease.
        /// </summary>
        public Easing(Func<double, double> easingFunc) { name = "Custom"; }
        public static readonly Easing Linear = new Easing("Linear"), SinOut = new Easing("SinOut"), SinIn = new Easing("SinIn"), SinInOut = new Easing("SinInOut"),
            CubicIn = new Easing("CubicIn"), CubicOut = new Easing("CubicOut"), CubicInOut = new Easing("CubicInOut"), BounceOut = new Easing("BounceOut"),
            BounceIn = new Easing("BounceIn"), SpringIn = new Easing("SpringIn"), SpringOut = new Easing("SpringOut");
        public override string ToString() => name;
    }
}
