// Stand-in for Acr.UserDialogs' AlertConfig: the settings and setters the app uses.
using System;

namespace Acr.UserDialogs
{
    public class AlertConfig
    {
        public static string DefaultOkText { get; set; } = "Ok";

        public string Title { get; set; }

        public string Message { get; set; }

        public string OkText { get; set; } = DefaultOkText;

        /// <summary>
        /// Runs when the alert is closed (sync form only).
        /// </summary>
        public Action OnAction { get; set; }

        public AlertConfig SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public AlertConfig SetMessage(string message)
        {
            Message = message;
            return this;
        }
    }
}
