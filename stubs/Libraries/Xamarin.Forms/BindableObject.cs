// Stands in for Xamarin.Forms (headless): bindable properties, bindings and dynamic resources.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public sealed class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
        public delegate object CoerceValueDelegate(BindableObject bindable, object value);
        public delegate object CreateDefaultValueDelegate(BindableObject bindable);

        public static readonly object UnsetValue = new object();
        public string PropertyName { get; private set; }
        public Type ReturnType { get; private set; }
        public Type DeclaringType { get; private set; }
        public object DefaultValue { get; private set; }
        public BindingMode DefaultBindingMode { get; private set; }
        public bool IsReadOnly { get; private set; }
        public bool IsAttached { get; private set; }
        internal BindingPropertyChangedDelegate Changed;
        internal BindingPropertyChangingDelegate Changing;
        internal ValidateValueDelegate Validate;
        internal CoerceValueDelegate Coerce;
        internal CreateDefaultValueDelegate DefaultCreator;

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            // Unlike Xamarin.Forms, Create here checks no arguments. The real one throws
            // ArgumentNullException for a null name, return type or declaring type, and
            // ArgumentException when a non-null default value does not match the return type.
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
                defaultValue = Activator.CreateInstance(returnType);
            return new BindableProperty
            {
                PropertyName = propertyName, ReturnType = returnType, DeclaringType = declaringType, DefaultValue = defaultValue,
                DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode,
                Validate = validateValue, Changed = propertyChanged, Changing = propertyChanging, Coerce = coerceValue, DefaultCreator = defaultValueCreator
            };
        }

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            var p = Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator);
            p.IsAttached = true;
            return p;
        }

        public static BindablePropertyKey CreateReadOnly(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWayToSource, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            var p = Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator);
            p.IsReadOnly = true;
            return new BindablePropertyKey(p);
        }

        public override string ToString() => DeclaringType?.Name + "." + PropertyName;

        static readonly Type[] Numeric = { typeof(sbyte), typeof(byte), typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(ulong), typeof(char), typeof(float), typeof(double), typeof(decimal) };

        // As Xamarin.Forms: numeric widening and to string, Uri and Color from a string, implicit operators; anything else is refused.
        internal bool TryConvert(ref object value)
        {
            var type = Nullable.GetUnderlyingType(ReturnType) ?? ReturnType;
            if (value == null) return !ReturnType.IsValueType || type != ReturnType;
            var valueType = value.GetType();
            if (type.IsAssignableFrom(valueType)) return true;
            try
            {
                if (Array.IndexOf(Numeric, valueType) >= 0 && (type == typeof(string) || Array.IndexOf(Numeric, type) > Array.IndexOf(Numeric, valueType) && type != typeof(char) && !(valueType == typeof(float) && type == typeof(decimal))))
                { value = Convert.ChangeType(value, type, CultureInfo.InvariantCulture); return true; }
                if (value is string s && (type == typeof(Uri) || type == typeof(Color))) { value = Xaml.TypeConversion.Convert(s, type, PropertyName); return true; }
            }
            catch (Exception) { return false; }
            var cast = type.GetMethods(BindingFlags.Public | BindingFlags.Static).Concat(valueType.GetMethods(BindingFlags.Public | BindingFlags.Static))
                .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == type && m.GetParameters()[0].ParameterType.IsAssignableFrom(valueType));
            if (cast == null) return false;
            value = cast.Invoke(null, new[] { value });
            return true;
        }
    }

    public sealed class BindablePropertyKey
    {
        internal BindablePropertyKey(BindableProperty property) { BindableProperty = property; }
        public BindableProperty BindableProperty { get; }
    }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        public static readonly BindableProperty BindingContextProperty =
            BindableProperty.Create("BindingContext", typeof(object), typeof(BindableObject), null);

        readonly Dictionary<BindableProperty, object> values = new Dictionary<BindableProperty, object>();
        readonly Dictionary<BindableProperty, BindingExpression> bindings = new Dictionary<BindableProperty, BindingExpression>();
        internal readonly Dictionary<BindableProperty, string> dynamicResources = new Dictionary<BindableProperty, string>();
        internal readonly HashSet<BindableProperty> styled = new HashSet<BindableProperty>();
        object inheritedContext;
        bool contextSet;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get => contextSet ? values.GetValueOrDefault(BindingContextProperty) : inheritedContext;
            set => SetValue(BindingContextProperty, value);
        }

        internal object InheritedContext => inheritedContext;

        public object GetValue(BindableProperty property)
        {
            if (property == BindingContextProperty) return BindingContext;
            if (values.TryGetValue(property, out var v)) return v;
            if (property.DefaultCreator != null) { v = property.DefaultCreator(this); values[property] = v; return v; }
            return property.DefaultValue;
        }

        public bool IsSet(BindableProperty property) => property == BindingContextProperty ? contextSet : values.ContainsKey(property);

        /// <summary>
        /// Xamarin.Forms throws InvalidOperationException when a read-only property is set through
        /// its BindableProperty rather than its key; this overload sets it without that check.
        /// </summary>
        public void SetValue(BindableProperty property, object value) => SetValueCore(property, value, Origin.Local);
        public void SetValue(BindablePropertyKey key, object value) => SetValueCore(key.BindableProperty, value, Origin.Local);

        /// <summary>
        /// The real ClearValue likewise refuses a read-only property given without its key, while
        /// this one clears it.
        /// </summary>
        public void ClearValue(BindableProperty property)
        {
            if (property == BindingContextProperty)
            {
                var old = BindingContext; contextSet = false; values.Remove(property);
                if (!Equals(old, BindingContext)) ContextChanged();
                return;
            }
            if (!values.ContainsKey(property)) return;
            var before = GetValue(property);
            values.Remove(property);
            styled.Remove(property);
            var after = GetValue(property);
            if (!Equals(before, after)) Changed(property, before, after);
        }
        public void ClearValue(BindablePropertyKey key) => ClearValue(key.BindableProperty);

        // What Xamarin.Forms would only log (values a property refused); the phone may print them.
        public static readonly List<string> Warnings = new List<string>();

        internal enum Origin { Local, Binding, Dynamic, Style, Inherited, Renderer }

        // What a platform control does when the user changes it: keeps bindings (pushes TwoWay ones back), keeps dynamic resources.
        public void SetValueFromRenderer(BindableProperty property, object value) => SetValueCore(property, value, Origin.Renderer);

        internal void SetValueCore(BindableProperty property, object value, Origin origin)
        {
            if (origin == Origin.Local)
            {
                if (bindings.TryGetValue(property, out var b) && (b.Mode == BindingMode.OneWay || b.Mode == BindingMode.OneTime)) RemoveBinding(property);
                dynamicResources.Remove(property);
            }
            if (origin != Origin.Style) styled.Remove(property);
            if (!property.TryConvert(ref value))
            {
                Warnings.Add("SetValue: can not convert " + value + " to type '" + property.ReturnType + "' for " + property);
                return;
            }
            if (property.Validate != null && !property.Validate(this, value))
                throw new ArgumentException("Value is an invalid value for " + property.PropertyName, nameof(value));
            if (property.Coerce != null) value = property.Coerce(this, value);
            if (property == BindingContextProperty)
            {
                var oldCtx = BindingContext;
                contextSet = true; values[property] = value;
                if (!ReferenceEquals(oldCtx, value)) ContextChanged();
                return;
            }
            var old = GetValue(property);
            if (Equals(old, value)) { values[property] = old; return; }
            property.Changing?.Invoke(this, old, value);
            values[property] = value;
            if (origin != Origin.Binding && bindings.TryGetValue(property, out var tb)) tb.PushBack();
            Changed(property, old, value);
        }

        void Changed(BindableProperty property, object old, object value)
        {
            OnPropertyChanged(property.PropertyName);
            property.Changed?.Invoke(this, old, value);
        }

        void ContextChanged()
        {
            foreach (var b in bindings.ToList()) if (b.Key != BindingContextProperty) b.Value.Apply();
            OnBindingContextChanged();
            OnPropertyChanged(nameof(BindingContext));
        }

        internal void SetInheritedContext(object value)
        {
            if (bindings.TryGetValue(BindingContextProperty, out var cb)) { inheritedContext = value; cb.Apply(); return; }
            var old = BindingContext;
            inheritedContext = value;
            if (!contextSet && !ReferenceEquals(old, value)) ContextChanged();
        }

        public static void SetInheritedBindingContext(BindableObject bindable, object value) => bindable.SetInheritedContext(value);

        protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            RemoveBinding(targetProperty);
            dynamicResources.Remove(targetProperty);
            // Only Binding is handled, so any other BindingBase fails this cast. A null binding is
            // not rejected up front with ArgumentNullException as the real SetBinding does.
            var e = new BindingExpression(this, targetProperty, (Binding)binding);
            bindings[targetProperty] = e;
            e.Apply();
        }

        public void RemoveBinding(BindableProperty property)
        {
            if (bindings.TryGetValue(property, out var e)) { e.Detach(); bindings.Remove(property); }
        }

        internal static object ConvertTo(object value, Type type, string name)
        {
            if (value == null || type == typeof(object) || type.IsInstanceOfType(value)) return value;
            return Xaml.TypeConversion.Convert(value, type, name);
        }
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default,
            IValueConverter converter = null, string stringFormat = null)
            => self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
        public object FallbackValue { get; set; }
        public object TargetNullValue { get; set; }
    }

    public class Binding : BindingBase
    {
        public const string SelfPath = ".";
        public Binding() { }
        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null, string stringFormat = null, object source = null)
        {
            Path = path; Mode = mode; Converter = converter; ConverterParameter = converterParameter; StringFormat = stringFormat; Source = source;
        }
        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }
    }

    sealed class BindingExpression
    {
        readonly BindableObject target;
        readonly BindableProperty property;
        public readonly Binding Binding;
        readonly List<INotifyPropertyChanged> watched = new List<INotifyPropertyChanged>();
        object leaf; PropertyInfo leafProperty; object[] leafIndex;
        bool applying;

        public BindingExpression(BindableObject target, BindableProperty property, Binding binding)
        { this.target = target; this.property = property; Binding = binding; }

        public BindingMode Mode => Binding.Mode == BindingMode.Default ? property.DefaultBindingMode : Binding.Mode;

        object Source => Binding.Source ?? (property == BindableObject.BindingContextProperty ? target.InheritedContext : target.BindingContext);

        public void Detach()
        {
            foreach (var w in watched) w.PropertyChanged -= OnSourceChanged;
            watched.Clear();
        }

        void OnSourceChanged(object sender, PropertyChangedEventArgs e) => Apply();

        public void Apply()
        {
            Detach();
            object value = Resolve(out bool ok);
            if (Mode == BindingMode.OneWayToSource) return;
            if (!ok) value = Binding.FallbackValue ?? property.DefaultValue;
            else
            {
                if (Binding.Converter != null) value = Binding.Converter.Convert(value, property.ReturnType, Binding.ConverterParameter, CultureInfo.CurrentUICulture);
                if (value == null && Binding.TargetNullValue != null) value = Binding.TargetNullValue;
                if (Binding.StringFormat != null && value != null) value = string.Format(Binding.StringFormat, value);
            }
            if (value == BindableProperty.UnsetValue) value = property.DefaultValue;
            applying = true;
            try
            {
                if (property == BindableObject.BindingContextProperty) target.SetValueCore(property, value, BindableObject.Origin.Binding);
                else
                {
                    if (value != null && !property.TryConvert(ref value) && !TryChangeType(ref value, property.ReturnType))
                    {
                        BindableObject.Warnings.Add("Binding: " + value + " can not be converted to type '" + property.ReturnType + "'");
                        return;
                    }
                    target.SetValueCore(property, value, BindableObject.Origin.Binding);
                }
            }
            finally { applying = false; }
        }

        object Resolve(out bool ok)
        {
            ok = false; leaf = null; leafProperty = null; leafIndex = null;
            object current = Source;
            var path = (Binding.Path ?? ".").Trim();
            if (path == "." || path == "") { ok = current != null || Binding.Source != null; return current; }
            var parts = SplitPath(path);
            for (int i = 0; i < parts.Count; i++)
            {
                if (current == null) return null;
                if (current is INotifyPropertyChanged npc) { npc.PropertyChanged += OnSourceChanged; watched.Add(npc); }
                var part = parts[i];
                string name = part; string index = null;
                int br = part.IndexOf('[');
                if (br >= 0) { name = part.Substring(0, br); index = part.Substring(br + 1, part.Length - br - 2); }
                var type = current.GetType();
                PropertyInfo pi = null; object[] args = null;
                if (name.Length > 0)
                {
                    pi = Xaml.TypeConversion.Property(type, name);
                    if (pi == null)
                    {
                        var field = type.GetField(name, BindingFlags.Public | BindingFlags.Instance);
                        if (field == null) return null;
                        current = field.GetValue(current);
                        if (index == null) continue;
                        pi = null; type = current?.GetType(); if (current == null) return null;
                    }
                }
                if (index != null)
                {
                    if (pi != null) { current = pi.GetValue(current); if (current == null) return null; type = current.GetType(); if (current is INotifyPropertyChanged n2) { n2.PropertyChanged += OnSourceChanged; watched.Add(n2); } }
                    pi = type.GetProperties().FirstOrDefault(p => p.GetIndexParameters().Length == 1);
                    if (pi == null) return null;
                    var it = pi.GetIndexParameters()[0].ParameterType;
                    args = new[] { it == typeof(string) ? (object)index : Convert.ChangeType(index, it, CultureInfo.InvariantCulture) };
                }
                if (i == parts.Count - 1) { leaf = current; leafProperty = pi; leafIndex = args; }
                try { current = pi.GetValue(current, args); }
                catch (TargetInvocationException) { return null; }
            }
            ok = true;
            return current;
        }

        static readonly Type[] DecimalTypes = { typeof(float), typeof(decimal), typeof(double) };

        static bool TryChangeType(ref object value, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            var s = value as string ?? "";
            if ((s.EndsWith(".") || s == "-0") && Array.IndexOf(DecimalTypes, type) >= 0) return false;
            try { value = Convert.ChangeType(value, type, CultureInfo.InvariantCulture); return true; }
            catch (Exception) { return false; }
        }

        static List<string> SplitPath(string path)
        {
            var list = new List<string>();
            foreach (var p in path.Split('.'))
            {
                var s = p.Trim();
                int br;
                while ((br = s.IndexOf('[', 1)) > 0) { list.Add(s.Substring(0, br)); s = s.Substring(br); }
                if (s.Length > 0) list.Add(s);
            }
            return list;
        }

        public void PushBack()
        {
            if (applying || (Mode != BindingMode.TwoWay && Mode != BindingMode.OneWayToSource)) return;
            if (Mode == BindingMode.OneWayToSource) { Detach(); Resolve(out _); }
            if (leaf == null || leafProperty == null || !leafProperty.CanWrite) { if (Mode == BindingMode.OneWayToSource) { } return; }
            var value = target.GetValue(property);
            if (Binding.Converter != null) value = Binding.Converter.ConvertBack(value, leafProperty.PropertyType, Binding.ConverterParameter, CultureInfo.CurrentUICulture);
            try
            {
                if (value != null && !leafProperty.PropertyType.IsInstanceOfType(value) && !TryChangeType(ref value, leafProperty.PropertyType)) return;
                applying = true;
                leafProperty.SetValue(leaf, value, leafIndex);
            }
            catch (Exception) { }
            finally { applying = false; }
        }
    }
}
