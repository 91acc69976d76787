/*
 * Gives a toolbar item a bindable integer badge count; each change is handed, with red and white
 * colours, to a globally fetched IToolbarItemBadgeService that draws the new count as text on the
 * item's parent page.
 */
using Xamarin.Forms;

namespace ZALTALIA.Core.Controls
{
    public class ExtendedToolbarItem : ToolbarItem
    {
        public static readonly BindableProperty BadgeCountProperty =
            BindableProperty.Create(
                "BadgeCount",
                typeof(int),
                typeof(ExtendedToolbarItem),
                0,
                propertyChanged: BadgeCountChanged);

        public int BadgeCount
        {
            get { return (int)GetValue(BadgeCountProperty); }
            set { SetValue(BadgeCountProperty, value); }
        }

        static void BadgeCountChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is ExtendedToolbarItem))
                return;

            var tbi = bindable as ExtendedToolbarItem;

            var badgeAccessor = DependencyService.Get<IToolbarItemBadgeService>(DependencyFetchTarget.GlobalInstance);

            // Parent is cast to Page, so the item must already belong to a page when the count
            // changes.
            badgeAccessor.SetBadge((Page)tbi.Parent, tbi, newValue.ToString(), Color.Red, Color.White);
        }
    }
}
