// Stands in for Xamarin.Forms (headless): the type converters XAML and bindings use (Color, Thickness, GridLength, ...).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms.Xaml
{
    public static class TypeConversion
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static object Convert(object value, Type type, string name)
        {
            if (value == null) return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            var under = Nullable.GetUnderlyingType(type);
            if (under != null) type = under;
            if (type.IsInstanceOfType(value)) return value;
            var implicitOp = FindImplicit(value.GetType(), type);
            if (implicitOp != null) return implicitOp.Invoke(null, new[] { value });
            if (value is string s) return FromString(s, type, name);
            if (type == typeof(string)) return value.ToString();
            if (type.IsEnum) return Enum.ToObject(type, value);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type)) return System.Convert.ChangeType(value, type, Inv);
            throw new InvalidCastException("Cannot convert " + value.GetType().Name + " to " + type.Name + (name != null ? " for " + name : ""));
        }

        // A public instance property by name, the most derived one when a base declares it too (`new` members).
        public static PropertyInfo Property(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null && p.GetIndexParameters().Length == 0) return p;
            }
            if (type.IsInterface) return type.GetInterfaces().Select(i => i.GetProperty(name)).FirstOrDefault(p => p != null);
            return null;
        }

        static MethodInfo FindImplicit(Type from, Type to) =>
            to.GetMethods(BindingFlags.Public | BindingFlags.Static).Concat(from.GetMethods(BindingFlags.Public | BindingFlags.Static))
              .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == to && m.GetParameters()[0].ParameterType.IsAssignableFrom(from));

        static double D(string s) => double.Parse(s.Trim(), NumberStyles.Float, Inv);

        static object FromString(string s, Type type, string name)
        {
            var t = s.Trim();
            if (type == typeof(string) || type == typeof(object)) return s;
            if (type == typeof(bool)) return bool.Parse(t);
            if (type == typeof(double) && name != null && name.EndsWith("FontSize") && !double.TryParse(t, NumberStyles.Float, Inv, out _))
                return Device.GetNamedSize((NamedSize)Enum.Parse(typeof(NamedSize), t, true), typeof(Label));
            if (type.IsEnum)
                return Enum.Parse(type, string.Join(",", t.Split(new[] { ',', '|' }).Select(p => p.Trim().Contains('.') ? p.Trim().Substring(p.Trim().LastIndexOf('.') + 1) : p.Trim())), true);
            if (type.IsPrimitive || type == typeof(decimal)) return System.Convert.ChangeType(t, type, Inv);
            // Reads only #hex, Default and the named colors this stub's Color declares, with or
            // without the Color. prefix. The Xamarin.Forms color converter also reads rgb(),
            // rgba(), hsl() and hsla() forms and its much longer list of named colors.
            if (type == typeof(Color))
            {
                if (t.StartsWith("#")) return Color.FromHex(t);
                var n = t.StartsWith("Color.") ? t.Substring(6) : t;
                if (n == "Default") return Color.Default;
                if (Color.TryNamed(n, out var c)) return c;
                throw new InvalidOperationException("Cannot convert \"" + t + "\" into Xamarin.Forms.Color");
            }
            if (type == typeof(Thickness))
            {
                var p = t.Split(',', ' ').Where(x => x.Length > 0).Select(D).ToArray();
                switch (p.Length)
                {
                    case 1: return new Thickness(p[0]);
                    case 2: return new Thickness(p[0], p[1]);
                    case 4: return new Thickness(p[0], p[1], p[2], p[3]);
                }
                throw new InvalidOperationException("Cannot convert \"" + t + "\" into Xamarin.Forms.Thickness");
            }
            if (type == typeof(GridLength)) return Grid(t);
            if (type == typeof(RowDefinitionCollection)) { var r = new RowDefinitionCollection(); r.AddRange(t.Split(',').Select(x => new RowDefinition(Grid(x.Trim())))); return r; }
            if (type == typeof(ColumnDefinitionCollection)) { var r = new ColumnDefinitionCollection(); r.AddRange(t.Split(',').Select(x => new ColumnDefinition(Grid(x.Trim())))); return r; }
            if (type == typeof(LayoutOptions) || type == typeof(Keyboard))
            {
                var n = t.Contains('.') ? t.Substring(t.LastIndexOf('.') + 1) : t;
                var f = type.GetField(n, BindingFlags.Public | BindingFlags.Static);
                if (f != null) return f.GetValue(null);
                var pr = type.GetProperty(n, BindingFlags.Public | BindingFlags.Static);
                if (pr != null) return pr.GetValue(null);
                throw new InvalidOperationException("Cannot convert \"" + t + "\" into " + type.FullName);
            }
            if (type == typeof(Rectangle))
            {
                var p = t.Split(',').Select(x => x.Trim() == "AutoSize" ? -1 : D(x)).ToArray();
                if (p.Length != 4) throw new InvalidOperationException("Cannot convert \"" + t + "\" into Xamarin.Forms.Rectangle");
                return new Rectangle(p[0], p[1], p[2], p[3]);
            }
            if (type == typeof(Font))
            {
                var f = Font.Default;
                foreach (var part in t.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0))
                {
                    if (double.TryParse(part, NumberStyles.Float, Inv, out var size)) f = f.WithSize(size);
                    else if (Enum.TryParse<NamedSize>(part, true, out var named)) f = f.WithSize(Device.GetNamedSize(named, typeof(Label)));
                    else if (Enum.TryParse<FontAttributes>(part, true, out var attr)) f = f.WithAttributes(f.FontAttributes | attr);
                }
                return f;
            }
            if (type == typeof(TimeSpan)) return TimeSpan.Parse(t, Inv);
            if (type == typeof(DateTime)) return DateTime.Parse(t, Inv);
            if (type == typeof(Uri)) return new Uri(t, UriKind.RelativeOrAbsolute);
            if (type == typeof(ImageSource)) return (ImageSource)t;
            if (type == typeof(FileImageSource)) return new FileImageSource { File = t };
            if (type == typeof(WebViewSource)) return (WebViewSource)t;
            if (type == typeof(Easing)) return typeof(Easing).GetField(t).GetValue(null);
            if (type == typeof(Type)) return Type.GetType(t) ?? throw new InvalidOperationException("Type " + t + " not found");
            if (type.IsValueType) { var ch = System.Convert.ChangeType(t, type, Inv); return ch; }
            throw new InvalidOperationException("Cannot convert \"" + t + "\" into " + type.FullName);
        }

        static GridLength Grid(string t)
        {
            if (t.Equals("Auto", StringComparison.OrdinalIgnoreCase)) return GridLength.Auto;
            if (t == "*") return GridLength.Star;
            if (t.EndsWith("*")) return new GridLength(D(t.Substring(0, t.Length - 1)), GridUnitType.Star);
            return new GridLength(D(t));
        }
    }
}
