// Stand-in for Acr.UserDialogs' ConfirmConfig: the settings the app uses.
using System;

namespace Acr.UserDialogs
{
    public class ConfirmConfig
    {
        public static string DefaultOkText { get; set; } = "Ok";

        public static string DefaultCancelText { get; set; } = "Cancel";

        public string Title { get; set; }

        public string Message { get; set; }

        public string OkText { get; set; } = DefaultOkText;

        public string CancelText { get; set; } = DefaultCancelText;

        /// <summary>
        /// Gets the answer (true for OK) in the sync form.
        /// </summary>
        public Action<bool> OnAction { get; set; }
    }
}
