using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LANROLIA.MobileClient.Controls
{
    /// <summary>
    /// DialogPage
    /// </summary>
    /// <seealso cref="Xamarin.Forms.ContentPage" />
    public class DialogPage : ContentPage
    {
        public DialogPage()
        {

        }

        public DialogPage(Action closeAction)
        {
            CloseAction = closeAction;
        }

        /// <summary>
        /// Gets or sets the close action.
        /// </summary>
        /// <value>
        /// The close action.
        /// </value>
        public Action CloseAction { get; set; }

        /// <summary>
        /// Closes the dialog.
        /// </summary>
        protected void CloseDialog() => CloseAction?.Invoke();

        /// <summary>
        /// When overridden, allows application developers to customize behavior when the back button is pressed.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the platform does not pop the
            // page itself; closing is left entirely to CloseAction, and with no CloseAction set
            // the back button does nothing.
            CloseDialog();
            return true;
        }
    }
}
