// Stands in for Xamarin.Forms (headless): layouts and content holders.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Xamarin.Forms
{
    public class ElementCollection<T> : ObservableCollection<T> where T : Element
    {
        readonly Element owner;
        public ElementCollection(Element owner) { this.owner = owner; }
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); owner.AddLogical(item); }
        protected override void RemoveItem(int index) { var item = this[index]; base.RemoveItem(index); owner.RemoveLogical(item); }
        protected override void SetItem(int index, T item) { var old = this[index]; base.SetItem(index, item); owner.RemoveLogical(old); owner.AddLogical(item); }
        protected override void ClearItems() { var old = this.ToList(); base.ClearItems(); foreach (var o in old) owner.RemoveLogical(o); }
    }

    /// <summary>
    /// Layout only stores padding, clipping and input-cascade values and never measures or arranges
    /// its children, unlike Xamarin.Forms, whose Layout sizes and positions children through
    /// Measure and LayoutChildren, so bounds and sizes stay unset in this stub.
    /// </summary>
    public abstract class Layout : View
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create("Padding", typeof(Thickness), typeof(Layout), default(Thickness));
        public static readonly BindableProperty IsClippedToBoundsProperty = BindableProperty.Create("IsClippedToBounds", typeof(bool), typeof(Layout), false);
        public static readonly BindableProperty CascadeInputTransparentProperty = BindableProperty.Create("CascadeInputTransparent", typeof(bool), typeof(Layout), true);
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public bool IsClippedToBounds { get => (bool)GetValue(IsClippedToBoundsProperty); set => SetValue(IsClippedToBoundsProperty, value); }
        public bool CascadeInputTransparent { get => (bool)GetValue(CascadeInputTransparentProperty); set => SetValue(CascadeInputTransparentProperty, value); }
    }

    [ContentProperty("Children")]
    public abstract class Layout<T> : Layout where T : View
    {
        readonly ElementCollection<T> children;
        protected Layout() { children = new ElementCollection<T>(this); }
        public IList<T> Children => children;
        public override IEnumerable<Element> LogicalChildren => children.Cast<Element>().Concat(base.LogicalChildren);
    }

    public class StackLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create("Orientation", typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);
        public static readonly BindableProperty SpacingProperty = BindableProperty.Create("Spacing", typeof(double), typeof(StackLayout), 6d);
        public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }
    }

    public interface IGridList<T> : IList<T> where T : View
    {
        void Add(View view, int left, int top);
        void Add(View view, int left, int right, int top, int bottom);
        void AddHorizontal(View view);
        void AddHorizontal(IEnumerable<View> views);
        void AddVertical(View view);
        void AddVertical(IEnumerable<View> views);
    }

    public abstract class DefinitionBase : BindableObject { }

    public sealed class RowDefinition : DefinitionBase
    {
        public static readonly BindableProperty HeightProperty = BindableProperty.Create("Height", typeof(GridLength), typeof(RowDefinition), GridLength.Star);
        public RowDefinition() { }
        public RowDefinition(GridLength height) { Height = height; }
        public GridLength Height { get => (GridLength)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
    }

    public sealed class ColumnDefinition : DefinitionBase
    {
        public static readonly BindableProperty WidthProperty = BindableProperty.Create("Width", typeof(GridLength), typeof(ColumnDefinition), GridLength.Star);
        public ColumnDefinition() { }
        public ColumnDefinition(GridLength width) { Width = width; }
        public GridLength Width { get => (GridLength)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
    }

    public class RowDefinitionCollection : List<RowDefinition> { }
    public class ColumnDefinitionCollection : List<ColumnDefinition> { }

    public class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create("RowSpacing", typeof(double), typeof(Grid), 6d);
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create("ColumnSpacing", typeof(double), typeof(Grid), 6d);
        public static readonly BindableProperty RowDefinitionsProperty = BindableProperty.Create("RowDefinitions", typeof(RowDefinitionCollection), typeof(Grid), null, defaultValueCreator: b => new RowDefinitionCollection());
        public static readonly BindableProperty ColumnDefinitionsProperty = BindableProperty.Create("ColumnDefinitions", typeof(ColumnDefinitionCollection), typeof(Grid), null, defaultValueCreator: b => new ColumnDefinitionCollection());

        readonly GridChildren gridChildren;
        public Grid() { gridChildren = new GridChildren(base.Children); }
        public new IGridList<View> Children => gridChildren;

        public RowDefinitionCollection RowDefinitions { get => (RowDefinitionCollection)GetValue(RowDefinitionsProperty); set => SetValue(RowDefinitionsProperty, value); }
        public ColumnDefinitionCollection ColumnDefinitions { get => (ColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty); set => SetValue(ColumnDefinitionsProperty, value); }
        public double RowSpacing { get => (double)GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }
        public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }

        public static int GetRow(BindableObject b) => (int)b.GetValue(RowProperty);
        public static int GetColumn(BindableObject b) => (int)b.GetValue(ColumnProperty);
        public static int GetRowSpan(BindableObject b) => (int)b.GetValue(RowSpanProperty);
        public static int GetColumnSpan(BindableObject b) => (int)b.GetValue(ColumnSpanProperty);
        public static void SetRow(BindableObject b, int value) => b.SetValue(RowProperty, value);
        public static void SetColumn(BindableObject b, int value) => b.SetValue(ColumnProperty, value);
        public static void SetRowSpan(BindableObject b, int value) => b.SetValue(RowSpanProperty, value);
        public static void SetColumnSpan(BindableObject b, int value) => b.SetValue(ColumnSpanProperty, value);

        sealed class GridChildren : IGridList<View>
        {
            readonly IList<View> inner;
            public GridChildren(IList<View> inner) { this.inner = inner; }
            /// <summary>
            /// This stub checks neither argument, so a negative column or row is stored as given,
            /// unlike Xamarin.Forms, which throws ArgumentOutOfRangeException when left or top is
            /// below zero.
            /// </summary>
            public void Add(View view, int left, int top) { SetColumn(view, left); SetRow(view, top); inner.Add(view); }
            /// <summary>
            /// This stub stores right minus left and bottom minus top as the spans without checks,
            /// so Add(v, 2, 2, 0, 1) gives a column span of 0 and Add(v, 3, 1, 0, 1) gives -2,
            /// unlike Xamarin.Forms, which throws ArgumentOutOfRangeException when left or top is
            /// negative, right is not above left, or bottom is not above top.
            /// </summary>
            public void Add(View view, int left, int right, int top, int bottom)
            { SetColumn(view, left); SetRow(view, top); SetColumnSpan(view, right - left); SetRowSpan(view, bottom - top); inner.Add(view); }
            public void AddHorizontal(View view) { SetColumn(view, inner.Count == 0 ? 0 : inner.Max(GetColumn) + 1); inner.Add(view); }
            public void AddHorizontal(IEnumerable<View> views) { foreach (var v in views) AddHorizontal(v); }
            public void AddVertical(View view) { SetRow(view, inner.Count == 0 ? 0 : inner.Max(GetRow) + 1); inner.Add(view); }
            public void AddVertical(IEnumerable<View> views) { foreach (var v in views) AddVertical(v); }
            public View this[int index] { get => inner[index]; set => inner[index] = value; }
            public int Count => inner.Count;
            public bool IsReadOnly => false;
            public void Add(View item) => inner.Add(item);
            public void Clear() => inner.Clear();
            public bool Contains(View item) => inner.Contains(item);
            public void CopyTo(View[] array, int arrayIndex) => inner.CopyTo(array, arrayIndex);
            public IEnumerator<View> GetEnumerator() => inner.GetEnumerator();
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => inner.GetEnumerator();
            public int IndexOf(View item) => inner.IndexOf(item);
            public void Insert(int index, View item) => inner.Insert(index, item);
            public bool Remove(View item) => inner.Remove(item);
            public void RemoveAt(int index) => inner.RemoveAt(index);
        }
    }

    public class AbsoluteLayout : Layout<View>
    {
        public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.CreateAttached("LayoutBounds", typeof(Rectangle), typeof(AbsoluteLayout), new Rectangle(0, 0, -1, -1));
        public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.CreateAttached("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout), AbsoluteLayoutFlags.None);
        public const double AutoSize = -1;
        public static Rectangle GetLayoutBounds(BindableObject b) => (Rectangle)b.GetValue(LayoutBoundsProperty);
        public static AbsoluteLayoutFlags GetLayoutFlags(BindableObject b) => (AbsoluteLayoutFlags)b.GetValue(LayoutFlagsProperty);
        public static void SetLayoutBounds(BindableObject b, Rectangle bounds) => b.SetValue(LayoutBoundsProperty, bounds);
        public static void SetLayoutFlags(BindableObject b, AbsoluteLayoutFlags flags) => b.SetValue(LayoutFlagsProperty, flags);
    }

    [ContentProperty("Content")]
    public class ContentView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create("Content", typeof(View), typeof(ContentView), null,
            propertyChanged: (b, o, n) => { var cv = (ContentView)b; cv.RemoveLogical((Element)o); cv.AddLogical((Element)n); });
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public override IEnumerable<Element> LogicalChildren => (Content != null ? new Element[] { Content } : new Element[0]).Concat(base.LogicalChildren);
    }

    public class Frame : ContentView
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create("BorderColor", typeof(Color), typeof(Frame), Color.Default);
        public static readonly BindableProperty OutlineColorProperty = BorderColorProperty;
        public static readonly BindableProperty HasShadowProperty = BindableProperty.Create("HasShadow", typeof(bool), typeof(Frame), true);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create("CornerRadius", typeof(float), typeof(Frame), -1f);
        public Frame() { Padding = new Thickness(20); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public Color OutlineColor { get => BorderColor; set => BorderColor = value; }
        public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }
        public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }

    [ContentProperty("Content")]
    public class ScrollView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create("Content", typeof(View), typeof(ScrollView), null,
            propertyChanged: (b, o, n) => { var sv = (ScrollView)b; sv.RemoveLogical((Element)o); sv.AddLogical((Element)n); });
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create("Orientation", typeof(ScrollOrientation), typeof(ScrollView), ScrollOrientation.Vertical);
        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Create("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollView), ScrollBarVisibility.Default);
        public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BindableProperty.Create("HorizontalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollView), ScrollBarVisibility.Default);
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public ScrollOrientation Orientation { get => (ScrollOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }
        public override IEnumerable<Element> LogicalChildren => (Content != null ? new Element[] { Content } : new Element[0]).Concat(base.LogicalChildren);
    }
}
