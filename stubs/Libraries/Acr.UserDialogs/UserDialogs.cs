// Stands in for Acr.UserDialogs: every dialog goes to the headless phone's dialog queue (Xamarin.Forms.Headless.Dialogs) and waits for its answer.
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Headless;

namespace Acr.UserDialogs
{
    public enum MaskType { Black, Clear, Gradient, None }

    public enum InputType { Default, Email, Name, Number, DecimalNumber, Password, NumericPassword, Phone, Url }

    public interface IProgressDialog : IDisposable
    {
        string Title { get; set; }
        int PercentComplete { get; set; }
        bool IsShowing { get; }
        void Show();
        void Hide();
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text) { Ok = ok; Text = text; }
        public bool Ok { get; }
        public string Text { get; }
        public string Value => Text;
    }

    public class DatePromptResult
    {
        public DatePromptResult(bool ok, DateTime selectedDate) { Ok = ok; SelectedDate = selectedDate; }
        public bool Ok { get; }
        public DateTime SelectedDate { get; }
        public DateTime Value => SelectedDate;
    }

    public interface IUserDialogs
    {
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
        void ShowLoading(string title = null, MaskType? maskType = null);
        void HideLoading();
        IDisposable Toast(string title, TimeSpan? dismissTimer = null);
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);
        Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", InputType inputType = InputType.Default, CancellationToken? cancelToken = null);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new HeadlessUserDialogs();
        public static string LastToast { get; internal set; } // the last toast shown, for the phone's screen
    }

    sealed class HeadlessUserDialogs : IUserDialogs
    {
        const string Ok = "Ok", Cancel = "Cancel";
        IProgressDialog loading;

        /// <summary>
        /// onCancel, cancelText and maskType are ignored here, whereas Acr.UserDialogs shows a
        /// cancel button that calls onCancel and dims the screen according to maskType.
        /// </summary>
        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            var dialog = new ProgressDialog { Title = title ?? "Loading" };
            if (show) dialog.Show();
            return dialog;
        }

        public void ShowLoading(string title = null, MaskType? maskType = null)
        {
            if (loading == null) loading = Loading(title, null, null, true, maskType);
        }

        public void HideLoading()
        {
            loading?.Dispose();
            loading = null;
        }

        /// <summary>
        /// dismissTimer is ignored. The toast stays as LastToast until the returned object is
        /// disposed or another toast replaces it, while Acr.UserDialogs hides a toast by itself
        /// after a delay.
        /// </summary>
        public IDisposable Toast(string title, TimeSpan? dismissTimer = null)
        {
            UserDialogs.LastToast = title;
            return new Dismiss(() => { if (UserDialogs.LastToast == title) UserDialogs.LastToast = null; });
        }

        public async Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            var d = new Dialog { Kind = DialogKind.Alert, Title = title, Message = message };
            d.Buttons.Add(okText ?? Ok);
            await Show(d, cancelToken, null).ConfigureAwait(false);
        }

        public async Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            var d = new Dialog { Kind = DialogKind.Confirm, Title = title, Message = message, Cancel = cancelText ?? Cancel };
            d.Buttons.Add(okText ?? Ok);
            d.Buttons.Add(d.Cancel);
            return await Show(d, cancelToken, d.Cancel).ConfigureAwait(false) == d.Buttons[0];
        }

        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            var d = new Dialog { Kind = DialogKind.ActionSheet, Title = title, Cancel = cancel, Destruction = destructive };
            d.Buttons.AddRange(buttons ?? Array.Empty<string>());
            return Show(d, cancelToken, cancel);
        }

        /// <summary>
        /// inputType is ignored here; Acr.UserDialogs uses it to choose the keyboard and masking of
        /// the entry.
        /// </summary>
        public async Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", InputType inputType = InputType.Default, CancellationToken? cancelToken = null)
        {
            var d = new Dialog { Kind = DialogKind.Prompt, Title = title, Message = message, Placeholder = placeholder, Cancel = cancelText ?? Cancel };
            d.Buttons.Add(okText ?? Ok);
            d.Buttons.Add(d.Cancel);
            var text = await Show(d, cancelToken, d.Cancel).ConfigureAwait(false);
            return text == d.Cancel ? new PromptResult(false, string.Empty) : new PromptResult(true, text ?? string.Empty);
        }

        static Task<string> Show(Dialog d, CancellationToken? cancelToken, string cancelAnswer)
        {
            cancelToken?.Register(() => d.Answer(cancelAnswer));
            return Dialogs.Show(d);
        }

        sealed class Dismiss : IDisposable
        {
            readonly Action action;
            public Dismiss(Action action) => this.action = action;
            public void Dispose() => action();
        }
    }

    sealed class ProgressDialog : IProgressDialog
    {
        string title;
        public string Title { get => title; set { title = value; if (IsShowing) Dialogs.Loading = value; } }
        /// <summary>
        /// This value is only stored; Acr.UserDialogs shows it as progress on the dialog.
        /// </summary>
        public int PercentComplete { get; set; }
        public bool IsShowing { get; private set; }
        public void Show() { IsShowing = true; Dialogs.Loading = Title; }
        // The device's HUD is one for the app: hiding any progress dialog dismisses it.
        public void Hide() { IsShowing = false; Dialogs.Loading = null; }
        public void Dispose() => Hide();
    }
}
