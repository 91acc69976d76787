// Stands in for Rg.Plugins.Popup: popup pages on a stack of their own, shown by the headless phone on top of the app's page.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;
        public bool HasSystemPadding { get; set; } = true;
        public event EventHandler BackgroundClicked;

        // The phone's tap outside the popup's content.
        public async Task SendBackgroundClick()
        {
            BackgroundClicked?.Invoke(this, EventArgs.Empty);
            if (OnBackgroundClicked() && CloseWhenBackgroundIsClicked) await PopupNavigation.Instance.RemovePageAsync(this);
        }

        protected virtual bool OnBackgroundClicked() => CloseWhenBackgroundIsClicked;
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigationImpl();
        /// <summary>
        /// Reset is not in the public PopupNavigation; it empties the stack without sending
        /// Disappearing or clearing Parent on the pages it drops.
        /// </summary>
        public static void Reset() => ((PopupNavigationImpl)Instance).Clear();
    }

    sealed class PopupNavigationImpl : IPopupNavigation
    {
        readonly List<PopupPage> stack = new List<PopupPage>();
        public IReadOnlyList<PopupPage> PopupStack { get { lock (stack) return stack.ToArray(); } }

        /// <summary>
        /// The animate flag is ignored here, so pushing and removing happen at once, whereas the
        /// real service plays the page's animation when it is true.
        /// </summary>
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            lock (stack)
            {
                if (stack.Contains(page)) throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
                stack.Add(page);
            }
            page.Parent = Application.Current?.MainPage;
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            PopupPage top;
            lock (stack) top = stack.LastOrDefault();
            return top == null ? Task.FromException(new IndexOutOfRangeException("No Page in PopupStack")) : RemovePageAsync(top, animate);
        }

        public async Task PopAllAsync(bool animate = true)
        {
            if (PopupStack.Count == 0) throw new IndexOutOfRangeException("No Page in PopupStack");
            foreach (var page in PopupStack.Reverse()) await RemovePageAsync(page, animate);
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            lock (stack) if (!stack.Remove(page)) return Task.FromException(new InvalidOperationException("The page has not been pushed yet or has been removed already"));
            page.SendDisappearing();
            page.Parent = null;
            return Task.CompletedTask;
        }

        public void Clear() { lock (stack) stack.Clear(); }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true) => PopupNavigation.Instance.PushAsync(page, animate);
        public static Task PopPopupAsync(this INavigation sender, bool animate = true) => PopupNavigation.Instance.PopAsync(animate);
        public static Task PopAllPopupAsync(this INavigation sender, bool animate = true) => PopupNavigation.Instance.PopAllAsync(animate);
        public static Task RemovePopupPageAsync(this INavigation sender, PopupPage page, bool animate = true) => PopupNavigation.Instance.RemovePageAsync(page, animate);
    }
}

namespace Rg.Plugins.Popup.Animations
{
    static class Namespace { } // the app imports the namespace only
}
