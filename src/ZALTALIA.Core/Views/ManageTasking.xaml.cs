/*
 * Sets up the page for managing tasking: the constructor attaches code-built templates to its list
 * views, adds an Add toolbar button that calls ShowAddMenu, and then starts loading data. The task
 * list is grouped, with one template for group headers and another for each task row. The two
 * static builders make bold, centred, 40-high labels bound to VenueName or Item.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALTALIA.Core
{
    public partial class ManageTasking : ContentPage
    {
        public ManageTasking()
        {
            InitializeComponent();
            // Forces a dot as the decimal separator on CultureDecimal, so numbers formatted or
            // parsed with it use '.' whatever the device locale.
            CultureDecimal.NumberFormat.NumberDecimalSeparator = ".";
            // Grouping must be on, or the group header template set next is not used.
            ViewTasksGrid.IsGroupingEnabled = true;
            ViewTasksGrid.GroupHeaderTemplate = CreateTaskGroupTemplate();
            ViewTasksGrid.ItemTemplate = new DataTemplate(CreateTaskDescriptionCell);
            SelectedSitesListView.ItemTemplate = new DataTemplate(CreateVenueNameCell);
            SiteListView.ItemTemplate = CreateVenueNameTemplate();
            SearchableListView.ItemTemplate = CreateItemTemplate();
            ToolbarItems.Add(new ToolbarItem("Add", "plus.png", ShowAddMenu));
            // The returned value is discarded, so the constructor does not wait for the load to
            // finish.
            _ = GetTaskingData();
        }

        #region List Templates

        private static DataTemplate CreateVenueNameTemplate()
        {
            return new DataTemplate(() =>
            {
                var label = new Label();
                label.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                label.FontAttributes = FontAttributes.Bold;
                label.SetBinding(Label.TextProperty, "VenueName");
                label.HorizontalTextAlignment = TextAlignment.Center;
                // A dynamic resource, so the text colour follows later changes to the
                // ControlNormal resource.
                label.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
                label.HeightRequest = 40;
                // The row background is bound two-way to ItemColour, so each venue row is coloured
                // from its item.
                label.SetBinding(VisualElement.BackgroundColorProperty, "ItemColour", BindingMode.TwoWay);
                return new ViewCell { View = label };
            });
        }

        /// <summary>
        /// Same label style as the venue template but bound to Item, with no background binding.
        /// </summary>
        private static DataTemplate CreateItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var label = new Label();
                label.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                label.FontAttributes = FontAttributes.Bold;
                label.SetBinding(Label.TextProperty, "Item");
                label.HorizontalTextAlignment = TextAlignment.Center;
                label.SetDynamicResource(Label.TextColorProperty, "ControlNormal");
                label.HeightRequest = 40;
                return new ViewCell { View = label };
            });
        }

        #endregion
    }
}
