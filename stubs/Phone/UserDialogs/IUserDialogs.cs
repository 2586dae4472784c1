// Stand-in for Acr.UserDialogs' IUserDialogs: the members the app calls.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        /// <summary>
        /// Shows an alert and returns at once; <see cref="AlertConfig.OnAction"/> runs when it is closed.
        /// Disposing the result closes the alert.
        /// </summary>
        IDisposable Alert(AlertConfig config);

        /// <summary>
        /// Shows an alert and completes when it is closed (or the token cancels it).
        /// </summary>
        Task AlertAsync(AlertConfig config, CancellationToken? cancelToken = null);

        /// <summary>
        /// Shows a question and returns at once; <see cref="ConfirmConfig.OnAction"/> gets the answer.
        /// Disposing the result closes the question as cancelled.
        /// </summary>
        IDisposable Confirm(ConfirmConfig config);

        /// <summary>
        /// Shows a question and completes with true for OK, false for cancel, Back or a cancelled token.
        /// </summary>
        Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null);

        void Toast(string message, TimeSpan? dismissTimer = null);

        /// <summary>
        /// Shows a loading indicator until the result is disposed.
        /// </summary>
        IDisposable Loading(string title = null);
    }
}
