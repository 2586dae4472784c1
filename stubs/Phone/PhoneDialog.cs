// Stand-in: a dialog on the phone's screen (an Acr.UserDialogs alert or confirm, a Xamarin.Forms
// DisplayAlert or action sheet) that waits until the phone (a device program or a test) answers it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PhoneStandIn
{
    public sealed class PhoneDialog
    {
        private readonly TaskCompletionSource<string> m_answer = new TaskCompletionSource<string>();
        private int m_closed;

        internal PhoneDialog(string kind, string title, string message, IEnumerable<string> buttons, string cancelButton)
        {
            Kind = kind;
            Title = title;
            Message = message;
            Buttons = (buttons ?? Enumerable.Empty<string>()).Where(b => !string.IsNullOrEmpty(b)).ToList();
            CancelButton = cancelButton;
        }

        /// <summary>
        /// What kind of dialog, e.g. "alert", "confirm", "action sheet".
        /// </summary>
        public string Kind { get; }

        public string Title { get; }

        public string Message { get; }

        /// <summary>
        /// The buttons in the order shown.
        /// </summary>
        public IReadOnlyList<string> Buttons { get; }

        /// <summary>
        /// The button that Back chooses, null if Back closes the dialog without a choice.
        /// </summary>
        public string CancelButton { get; }

        public bool IsOpen => Volatile.Read(ref m_closed) == 0;

        /// <summary>
        /// Completes with the text of the button chosen, or null when the dialog was closed without a choice.
        /// </summary>
        public Task<string> Answered => m_answer.Task;

        /// <summary>
        /// Chooses the button of that text (case and surrounding blanks ignored). False when the dialog is
        /// closed already or has no such button.
        /// </summary>
        public bool Answer(string button)
        {
            var chosen = Buttons.FirstOrDefault(b => string.Equals(b.Trim(), (button ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase));
            return chosen != null && Close(chosen);
        }

        /// <summary>
        /// Chooses the button at that place (0 = first shown).
        /// </summary>
        public bool Answer(int index)
        {
            return index >= 0 && index < Buttons.Count && Close(Buttons[index]);
        }

        /// <summary>
        /// Back pressed or the dialog was cancelled: chooses <see cref="CancelButton"/>, or nothing.
        /// </summary>
        public void Dismiss()
        {
            Close(CancelButton);
        }

        private bool Close(string button)
        {
            if (Interlocked.Exchange(ref m_closed, 1) != 0)
            {
                return false;
            }
            PhoneState.OnDialogClosed(this);
            m_answer.SetResult(button);
            return true;
        }

        public override string ToString()
        {
            var buttons = string.Join(" ", Buttons.Select(b => $"[{b}]"));
            return $"[{Kind}] {Title}: {Message} {buttons}".Trim();
        }
    }
}
