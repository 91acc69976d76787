// Stands in for Xamarin.Forms (headless): ListView, templates and cells (a fresh cell per item, row taps, pull to refresh).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class ElementTemplate
    {
        readonly Func<object> loadTemplate;
        internal readonly Dictionary<BindableProperty, object> Values = new Dictionary<BindableProperty, object>();
        internal readonly Dictionary<BindableProperty, BindingBase> Bindings = new Dictionary<BindableProperty, BindingBase>();
        protected ElementTemplate() { }
        protected ElementTemplate(Func<object> loadTemplate) { this.loadTemplate = loadTemplate; }
        public Func<object> LoadTemplate { get; set; }
        public object CreateContent()
        {
            var load = LoadTemplate ?? loadTemplate ?? throw new InvalidOperationException("LoadTemplate should not be null");
            var content = load();
            if (content is BindableObject b)
            {
                foreach (var v in Values) b.SetValue(v.Key, v.Value);
                foreach (var v in Bindings) b.SetBinding(v.Key, v.Value);
            }
            return content;
        }
    }

    public class DataTemplate : ElementTemplate
    {
        public DataTemplate() { }
        public DataTemplate(Type type) : base(() => Activator.CreateInstance(type)) { }
        public DataTemplate(Func<object> loadTemplate) : base(loadTemplate) { }
        public void SetBinding(BindableProperty property, BindingBase binding) => Bindings[property] = binding;
        public void SetValue(BindableProperty property, object value) => Values[property] = value;
    }

    public abstract class Cell : Element
    {
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create("IsEnabled", typeof(bool), typeof(Cell), true);
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public event EventHandler Tapped;
        public event EventHandler Appearing;
        public event EventHandler Disappearing;
        protected virtual void OnTapped() => Tapped?.Invoke(this, EventArgs.Empty);
        protected virtual void OnAppearing() => Appearing?.Invoke(this, EventArgs.Empty);
        protected virtual void OnDisappearing() => Disappearing?.Invoke(this, EventArgs.Empty);
        public void SendTapped() => OnTapped();
        internal void SendAppearing() => OnAppearing();
        internal void SendDisappearing() => OnDisappearing();
    }

    [ContentProperty("View")]
    public class ViewCell : Cell
    {
        View view;
        public View View
        {
            get => view;
            set { if (ReferenceEquals(view, value)) return; RemoveLogical(view); view = value; AddLogical(value); OnPropertyChanged(); }
        }
        public override IEnumerable<Element> LogicalChildren => view != null ? new Element[] { view } : new Element[0];
    }

    public class TextCell : Cell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(TextCell), null);
        public static readonly BindableProperty DetailProperty = BindableProperty.Create("Detail", typeof(string), typeof(TextCell), null);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(TextCell), Color.Default);
        public static readonly BindableProperty DetailColorProperty = BindableProperty.Create("DetailColor", typeof(Color), typeof(TextCell), Color.Default);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(TextCell), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(object), typeof(TextCell), null);
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Detail { get => (string)GetValue(DetailProperty); set => SetValue(DetailProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Color DetailColor { get => (Color)GetValue(DetailColorProperty); set => SetValue(DetailColorProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        protected override void OnTapped() { base.OnTapped(); if (Command != null && Command.CanExecute(CommandParameter)) Command.Execute(CommandParameter); }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex) { SelectedItem = selectedItem; SelectedItemIndex = selectedItemIndex; }
        public object SelectedItem { get; }
        public int SelectedItemIndex { get; }
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item, int itemIndex) { Group = group; Item = item; ItemIndex = itemIndex; }
        public object Group { get; }
        public object Item { get; }
        public int ItemIndex { get; }
    }

    public abstract class ItemsView<TVisual> : View where TVisual : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IEnumerable), typeof(ItemsView<TVisual>), null,
            propertyChanged: (b, o, n) => ((ItemsView<TVisual>)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create("ItemTemplate", typeof(DataTemplate), typeof(ItemsView<TVisual>), null,
            propertyChanged: (b, o, n) => ((ItemsView<TVisual>)b).Rebuild());
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

        readonly List<INotifyCollectionChanged> watched = new List<INotifyCollectionChanged>();
        void OnItemsSourceChanged(IEnumerable o, IEnumerable n) => Rebuild();
        protected void Watch(IEnumerable source)
        {
            if (source is INotifyCollectionChanged c && !watched.Contains(c)) { c.CollectionChanged += OnCollectionChanged; watched.Add(c); }
        }
        protected void Unwatch() { foreach (var c in watched) c.CollectionChanged -= OnCollectionChanged; watched.Clear(); }
        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();
        internal abstract void Rebuild();
    }

    public sealed class Row
    {
        public object Group { get; internal set; }
        public object Item { get; internal set; }
        public Cell Cell { get; internal set; }
        public int Index { get; internal set; }
        public bool IsGroupHeader { get; internal set; }
    }

    public class ListView : ItemsView<Cell>
    {
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create("SelectedItem", typeof(object), typeof(ListView), null, BindingMode.OneWayToSource,
            propertyChanged: (b, o, n) => ((ListView)b).OnSelectedItemChanged(n));
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create("IsRefreshing", typeof(bool), typeof(ListView), false, BindingMode.TwoWay);
        public static readonly BindableProperty IsPullToRefreshEnabledProperty = BindableProperty.Create("IsPullToRefreshEnabled", typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create("RefreshCommand", typeof(ICommand), typeof(ListView), null);
        /// <summary>
        /// HasUnevenRows, RowHeight and the separator values are only stored here and never change
        /// a row's size or look, unlike Xamarin.Forms, whose renderers size and draw rows from
        /// them.
        /// </summary>
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create("HasUnevenRows", typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty RowHeightProperty = BindableProperty.Create("RowHeight", typeof(int), typeof(ListView), -1);
        public static readonly BindableProperty SeparatorVisibilityProperty = BindableProperty.Create("SeparatorVisibility", typeof(SeparatorVisibility), typeof(ListView), SeparatorVisibility.Default);
        public static readonly BindableProperty SeparatorColorProperty = BindableProperty.Create("SeparatorColor", typeof(Color), typeof(ListView), Color.Default);
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create("Header", typeof(object), typeof(ListView), null, propertyChanged: (b, o, n) => ((ListView)b).UpdateHeader());
        public static readonly BindableProperty HeaderTemplateProperty = BindableProperty.Create("HeaderTemplate", typeof(DataTemplate), typeof(ListView), null, propertyChanged: (b, o, n) => ((ListView)b).UpdateHeader());
        public static readonly BindableProperty FooterProperty = BindableProperty.Create("Footer", typeof(object), typeof(ListView), null, propertyChanged: (b, o, n) => ((ListView)b).UpdateFooter());
        public static readonly BindableProperty FooterTemplateProperty = BindableProperty.Create("FooterTemplate", typeof(DataTemplate), typeof(ListView), null, propertyChanged: (b, o, n) => ((ListView)b).UpdateFooter());
        public static readonly BindableProperty IsGroupingEnabledProperty = BindableProperty.Create("IsGroupingEnabled", typeof(bool), typeof(ListView), false, propertyChanged: (b, o, n) => ((ListView)b).Rebuild());
        public static readonly BindableProperty GroupHeaderTemplateProperty = BindableProperty.Create("GroupHeaderTemplate", typeof(DataTemplate), typeof(ListView), null, propertyChanged: (b, o, n) => ((ListView)b).Rebuild());
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create("SelectionMode", typeof(ListViewSelectionMode), typeof(ListView), ListViewSelectionMode.Single);

        readonly List<Row> rows = new List<Row>();
        Element headerElement, footerElement;
        BindingBase groupDisplayBinding;

        public ListView() { }
        /// <summary>
        /// The strategy is only stored here, and every item always gets a newly built cell, unlike
        /// Xamarin.Forms, where RecycleElement reuses cells and rebinds them to new items.
        /// </summary>
        public ListView(ListViewCachingStrategy cachingStrategy) { CachingStrategy = cachingStrategy; }

        public ListViewCachingStrategy CachingStrategy { get; private set; }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public bool IsPullToRefreshEnabled { get => (bool)GetValue(IsPullToRefreshEnabledProperty); set => SetValue(IsPullToRefreshEnabledProperty, value); }
        public ICommand RefreshCommand { get => (ICommand)GetValue(RefreshCommandProperty); set => SetValue(RefreshCommandProperty, value); }
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public int RowHeight { get => (int)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }
        public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); set => SetValue(SeparatorVisibilityProperty, value); }
        public Color SeparatorColor { get => (Color)GetValue(SeparatorColorProperty); set => SetValue(SeparatorColorProperty, value); }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }
        public object Footer { get => GetValue(FooterProperty); set => SetValue(FooterProperty, value); }
        public DataTemplate FooterTemplate { get => (DataTemplate)GetValue(FooterTemplateProperty); set => SetValue(FooterTemplateProperty, value); }
        public bool IsGroupingEnabled { get => (bool)GetValue(IsGroupingEnabledProperty); set => SetValue(IsGroupingEnabledProperty, value); }
        public DataTemplate GroupHeaderTemplate { get => (DataTemplate)GetValue(GroupHeaderTemplateProperty); set => SetValue(GroupHeaderTemplateProperty, value); }
        public BindingBase GroupDisplayBinding { get => groupDisplayBinding; set { groupDisplayBinding = value; Rebuild(); } }
        public ListViewSelectionMode SelectionMode { get => (ListViewSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler Refreshing;

        // Headless: the rows as the screen shows them (group headers included), each with its templated cell.
        public IReadOnlyList<Row> Rows => rows;
        // The item rows only (what NotifyRowTapped's index counts).
        public IReadOnlyList<Row> ItemRows => rows.Where(r => !r.IsGroupHeader).ToList();
        public Element HeaderElement => headerElement;
        public Element FooterElement => footerElement;

        public override IEnumerable<Element> LogicalChildren =>
            new[] { headerElement }.Concat(rows.Select(r => (Element)r.Cell)).Concat(new[] { footerElement }).Where(e => e != null).Concat(base.LogicalChildren);

        void UpdateHeader() { RemoveLogical(headerElement); headerElement = MakeDecoration(Header, HeaderTemplate); AddLogical(headerElement); }
        void UpdateFooter() { RemoveLogical(footerElement); footerElement = MakeDecoration(Footer, FooterTemplate); AddLogical(footerElement); }

        static Element MakeDecoration(object value, DataTemplate template)
        {
            if (value is Element e) return e;
            if (template != null)
            {
                var content = template.CreateContent() as Element;
                if (content != null && value != null) content.BindingContext = value;
                return content;
            }
            return value == null ? null : new Label { Text = value.ToString() };
        }

        /// <summary>
        /// Any change to the source, to an observed group or to the template drops every cell and
        /// builds all of them again, unlike Xamarin.Forms, which updates only the rows that a
        /// CollectionChanged event names. Each rebuilt cell gets Appearing at once, and each
        /// dropped cell gets Disappearing, whereas Xamarin.Forms raises these only as rows scroll
        /// onto or off the screen.
        /// </summary>
        internal override void Rebuild()
        {
            Unwatch();
            foreach (var r in rows) { r.Cell?.SendDisappearing(); RemoveLogical(r.Cell); }
            rows.Clear();
            var source = ItemsSource;
            if (source == null) return;
            Watch(source);
            int index = 0;
            if (IsGroupingEnabled)
            {
                foreach (var group in source.Cast<object>().ToList())
                {
                    rows.Add(new Row { Group = group, Item = group, IsGroupHeader = true, Index = -1, Cell = MakeGroupHeader(group) });
                    if (group is IEnumerable items && !(group is string))
                    {
                        Watch(items);
                        foreach (var item in items.Cast<object>().ToList()) rows.Add(new Row { Group = group, Item = item, Index = index++, Cell = MakeCell(ItemTemplate, item) });
                    }
                }
            }
            else
                foreach (var item in source.Cast<object>().ToList()) rows.Add(new Row { Item = item, Index = index++, Cell = MakeCell(ItemTemplate, item) });
            foreach (var r in rows) if (r.Cell != null) { AddLogical(r.Cell); r.Cell.SendAppearing(); }
        }

        Cell MakeGroupHeader(object group)
        {
            if (GroupHeaderTemplate != null) return MakeCell(GroupHeaderTemplate, group);
            var cell = new TextCell();
            if (groupDisplayBinding != null) cell.SetBinding(TextCell.TextProperty, groupDisplayBinding);
            else cell.Text = group?.ToString();
            cell.BindingContext = group;
            return cell;
        }

        Cell MakeCell(DataTemplate template, object item)
        {
            Cell cell;
            if (template == null) cell = new TextCell { Text = item?.ToString() };
            else
            {
                var content = template.CreateContent();
                cell = content as Cell ?? (content is View v ? new ViewCell { View = v } : throw new InvalidOperationException("DataTemplate returned non-cell"));
            }
            cell.BindingContext = item;
            return cell;
        }

        void OnSelectedItemChanged(object item)
        {
            int index = ItemRows.ToList().FindIndex(r => Equals(r.Item, item));
            ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(item, index));
        }

        public void NotifyRowTapped(int index)
        {
            var list = ItemRows;
            if (index < 0 || index >= list.Count) throw new ArgumentOutOfRangeException(nameof(index), "no row " + index + " (" + list.Count + " rows)");
            var row = list[index];
            if (SelectionMode != ListViewSelectionMode.None) SetValueFromRenderer(SelectedItemProperty, row.Item);
            row.Cell?.SendTapped();
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(row.Group, row.Item, index));
        }

        public void SendRefreshing() => BeginRefresh();

        public void BeginRefresh()
        {
            if (!IsEnabled) return;
            IsRefreshing = true;
            Refreshing?.Invoke(this, EventArgs.Empty);
            var c = RefreshCommand;
            if (c != null && c.CanExecute(null)) c.Execute(null);
        }

        public void EndRefresh() => IsRefreshing = false;
    }
}
