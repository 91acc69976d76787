// Stands in for Syncfusion's SfPicker (Syncfusion.Xamarin.SfPicker): a multi-column picker; the phone picks items and taps OK or Cancel.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Xamarin.Forms;

namespace Syncfusion.SfPicker.XForms
{
    public enum PickerMode { Default, Dialog }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(object oldValue, object newValue) { OldValue = oldValue; NewValue = newValue; }
        public object OldValue { get; }
        public object NewValue { get; }
    }

    /// <summary>
    /// Unlike Syncfusion's control, which draws its header, column headers and item columns, this
    /// stub renders nothing: HeaderText, ColumnHeaderText, ItemsSource and the Show flags are only
    /// stored, and selection comes from SelectItem, ClickOk and ClickCancel rather than from
    /// touches.
    /// </summary>
    public class SfPicker : View
    {
        public static readonly BindableProperty HeaderTextProperty = BindableProperty.Create("HeaderText", typeof(string), typeof(SfPicker), string.Empty);
        public static readonly BindableProperty ColumnHeaderTextProperty = BindableProperty.Create("ColumnHeaderText", typeof(object), typeof(SfPicker), null);
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(object), typeof(SfPicker), null);
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create("SelectedItem", typeof(object), typeof(SfPicker), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfPicker)b).SelectionChanged?.Invoke(b, new SelectionChangedEventArgs(o, n)));
        public static readonly BindableProperty ShowHeaderProperty = BindableProperty.Create("ShowHeader", typeof(bool), typeof(SfPicker), true);
        public static readonly BindableProperty ShowFooterProperty = BindableProperty.Create("ShowFooter", typeof(bool), typeof(SfPicker), false);
        public static readonly BindableProperty ShowColumnHeaderProperty = BindableProperty.Create("ShowColumnHeader", typeof(bool), typeof(SfPicker), false);
        public static readonly BindableProperty PickerModeProperty = BindableProperty.Create("PickerMode", typeof(PickerMode), typeof(SfPicker), PickerMode.Default);
        public static readonly BindableProperty IsOpenProperty = BindableProperty.Create("IsOpen", typeof(bool), typeof(SfPicker), false,
            propertyChanged: (b, o, n) => ((SfPicker)b).OpenChanged((bool)o, (bool)n));

        public string HeaderText { get => (string)GetValue(HeaderTextProperty); set => SetValue(HeaderTextProperty, value); }
        public object ColumnHeaderText { get => GetValue(ColumnHeaderTextProperty); set => SetValue(ColumnHeaderTextProperty, value); }
        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public bool ShowHeader { get => (bool)GetValue(ShowHeaderProperty); set => SetValue(ShowHeaderProperty, value); }
        public bool ShowFooter { get => (bool)GetValue(ShowFooterProperty); set => SetValue(ShowFooterProperty, value); }
        public bool ShowColumnHeader { get => (bool)GetValue(ShowColumnHeaderProperty); set => SetValue(ShowColumnHeaderProperty, value); }
        public PickerMode PickerMode { get => (PickerMode)GetValue(PickerModeProperty); set => SetValue(PickerModeProperty, value); }
        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
        public event EventHandler<SelectionChangedEventArgs> OkButtonClicked;
        public event EventHandler<SelectionChangedEventArgs> CancelButtonClicked;
        public event EventHandler<CancelEventArgs> Closing;
        public event EventHandler Closed;

        // The phone turns one column's wheel: the selection becomes a new list with that column's item replaced.
        public void SelectItem(int column, object item)
        {
            var selected = new ObservableCollection<object>();
            if (SelectedItem is IList current) foreach (var o in current) selected.Add(o);
            while (selected.Count <= column) selected.Add(null);
            selected[column] = item;
            SelectedItem = selected;
        }

        // The phone taps the footer's OK / Cancel button.
        public void ClickOk() { OkButtonClicked?.Invoke(this, new SelectionChangedEventArgs(SelectedItem, SelectedItem)); if (PickerMode == PickerMode.Dialog) IsOpen = false; }
        public void ClickCancel() { CancelButtonClicked?.Invoke(this, new SelectionChangedEventArgs(SelectedItem, SelectedItem)); if (PickerMode == PickerMode.Dialog) IsOpen = false; }

        void OpenChanged(bool wasOpen, bool isOpen)
        {
            if (PickerMode != PickerMode.Dialog || !wasOpen || isOpen) return;
            var e = new CancelEventArgs();
            Closing?.Invoke(this, e);
            if (e.Cancel) { IsOpen = true; return; }
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Syncfusion.Licensing { static class Namespace { } } // the app imports these namespaces only
namespace Syncfusion.XForms.Picker { static class Namespace { } }
namespace Syncfusion.XForms.Core { static class Namespace { } }
namespace Syncfusion.Core.XForms { static class Namespace { } }
