using System.Runtime.CompilerServices;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(ZALTALIA.Core.ToolbarItemBadgeService))]
namespace ZALTALIA.Core
{
    public interface IToolbarItemBadgeService
    {
        void SetBadge(Page page, ToolbarItem item, string value, Color backgroundColor, Color textColor);
    }

    /// <summary>
    /// Shows the badge after the toolbar item's own text, e.g. "Forms (3)"; an empty or zero count shows none
    /// </summary>
    public class ToolbarItemBadgeService : IToolbarItemBadgeService
    {
        private static readonly ConditionalWeakTable<ToolbarItem, string> ItemTexts = new ConditionalWeakTable<ToolbarItem, string>();

        public void SetBadge(Page page, ToolbarItem item, string value, Color backgroundColor, Color textColor)
        {
            string text = ItemTexts.GetValue(item, i => i.Text ?? "");

            item.Text = string.IsNullOrEmpty(value) || value == "0" ? text : (text + " (" + value + ")").Trim();
        }
    }
}
