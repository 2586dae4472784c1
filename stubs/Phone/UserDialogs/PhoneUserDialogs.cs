// Stand-in for Acr.UserDialogs' implementation on the phone: every dialog is put on the phone's screen
// (PhoneStandIn.PhoneState) and waits there until the phone answers it.
using System;
using System.Threading;
using System.Threading.Tasks;
using PhoneStandIn;

namespace Acr.UserDialogs
{
    public class PhoneUserDialogs : IUserDialogs
    {
        public const string AlertKind = "alert";
        public const string ConfirmKind = "confirm";

        public IDisposable Alert(AlertConfig config)
        {
            var dialog = ShowAlert(config);
            dialog.Answered.ContinueWith(t => config.OnAction?.Invoke(), TaskContinuationOptions.ExecuteSynchronously);
            return new DialogCloser(dialog);
        }

        /// <summary>
        /// Cancelling the token only dismisses the dialog, so the task still completes with the
        /// dialog's answer. Acr.UserDialogs instead closes the dialog and cancels the task, and it
        /// throws an ArgumentException if OnAction is set; this stub ignores OnAction here.
        /// </summary>
        public async Task AlertAsync(AlertConfig config, CancellationToken? cancelToken = null)
        {
            var dialog = ShowAlert(config);
            using (cancelToken?.Register(dialog.Dismiss))
            {
                await dialog.Answered;
            }
        }

        public IDisposable Confirm(ConfirmConfig config)
        {
            var dialog = ShowConfirm(config);
            dialog.Answered.ContinueWith(t => config.OnAction?.Invoke(IsOk(config, t.Result)), TaskContinuationOptions.ExecuteSynchronously);
            return new DialogCloser(dialog);
        }

        /// <summary>
        /// As in AlertAsync, a cancelled token dismisses the dialog and the result comes from IsOk,
        /// where Acr.UserDialogs cancels the task. OnAction is neither checked nor called here.
        /// </summary>
        public async Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null)
        {
            var dialog = ShowConfirm(config);
            using (cancelToken?.Register(dialog.Dismiss))
            {
                return IsOk(config, await dialog.Answered);
            }
        }

        public void Toast(string message, TimeSpan? dismissTimer = null)
        {
            PhoneState.ShowToast(message, dismissTimer ?? TimeSpan.FromSeconds(3));
        }

        public IDisposable Loading(string title = null)
        {
            return PhoneState.ShowLoading(title);
        }

        private static PhoneDialog ShowAlert(AlertConfig config)
        {
            var ok = config.OkText ?? AlertConfig.DefaultOkText;
            return PhoneState.ShowDialog(AlertKind, config.Title, config.Message, new[] { ok }, ok);
        }

        private static PhoneDialog ShowConfirm(ConfirmConfig config)
        {
            var ok = config.OkText ?? ConfirmConfig.DefaultOkText;
            var cancel = config.CancelText ?? ConfirmConfig.DefaultCancelText;
            return PhoneState.ShowDialog(ConfirmKind, config.Title, config.Message, new[] { ok, cancel }, cancel);
        }

        private static bool IsOk(ConfirmConfig config, string answer)
        {
            return answer != null && answer == (config.OkText ?? ConfirmConfig.DefaultOkText);
        }

        /// <summary>
        /// Closes a dialog shown in the sync form when disposed (unanswered if still open).
        /// </summary>
        private sealed class DialogCloser : IDisposable
        {
            private readonly PhoneDialog m_dialog;

            public DialogCloser(PhoneDialog dialog)
            {
                m_dialog = dialog;
            }

            public void Dispose()
            {
                m_dialog.Dismiss();
            }
        }
    }
}
