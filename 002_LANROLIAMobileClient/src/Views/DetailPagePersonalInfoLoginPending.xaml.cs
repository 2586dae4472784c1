/*
 * Shows a view for a pending login whose only action is letting the user abort it: a yes/no
 * confirmation dialog guards a logout through the shared server communication manager. Its appear
 * and disappear hooks are empty.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LANROLIA.MobileClient.ServerCommunication;
using Microsoft.AppCenter.Crashes;
using Acr.UserDialogs;
using Xamarin.Essentials;
using LANROLIA.Common.ViewHelpers;
using LANROLIA.MobileClient.Helpers;
using Xamarin.Forms.Internals;
using LANROLIA.Common;
using TK.CustomMap;
using Plugin.Geolocator.Abstractions;
using MasterDetails.Helpers;
using LANROLIA.MobileClient.Views;
using LANROLIA.MobileClient.Resources;
using LANROLIA.MobileClient.Controls;

namespace LANROLIA.MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailPagePersonalInfoLoginPending : ContentView, IManagedContentView
    {
        public DetailPagePersonalInfoLoginPending()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The lifecycle hooks that IManagedContentView requires do nothing here, so showing or
        /// hiding the view has no side effects.
        /// </summary>
        public void OnViewAppeared()
        {
        }

        public void OnViewDisappeared()
        {
        }

        async void OnAbortLogin()
        {
            // Yes is bound to OkText, so true means the user confirmed the abort.
            var confirmed = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig()
            {
                OkText = AppResources.BtnText_Yes,
                CancelText = AppResources.BtnText_No,
                Title = AppResources.PersonalInfoLoginPending_Abort_Title,
                Message = AppResources.PersonalInfoLoginPending_Abort_Text
            });

            if (!confirmed)
            {
                return;
            }

            // Logout runs on the shared ServerCommunicationManager instance, and this view keeps
            // no state of its own to reset.
            ServerCommunicationManager.Instance.Logout();
        }
    }
}
