using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LANROLIA.MobileClient.Services;
using LANROLIA.MobileClient.ServerCommunication;
using LANROLIA.MobileClient.Data;
using Microsoft.AppCenter.Crashes;
using Acr.UserDialogs;
using LANROLIA.MobileClient.Helpers.UserDialogs;
using Xamarin.Essentials;
using LANROLIA.Common.Localization;
using LANROLIA.Common.ViewHelpers;
using LANROLIA.MobileClient.Helpers;
using Xamarin.Forms.Internals;
using LANROLIA.Common;
using LANROLIA.Common.MobileContract;
using LANROLIA.Common.MobileContract.Location;
using Plugin.Multilingual;
using LANROLIA.Common.MobileContract.Translations;
using LANROLIA.Common.MobileContract.Registrations;
using LANROLIA.Common.Helpers;
using LANROLIA.Common.MobileContract.Facebook;
using LANROLIA.MobileClient.Helpers.MapExtended.Helpers;
using TK.CustomMap;
using Plugin.Geolocator.Abstractions;
using LANROLIA.Common.MobileContract.Social;
using MasterDetails.Helpers;
using LANROLIA.MobileClient.Views;
using LANROLIA.MobileClient.Resources;
using LANROLIA.MobileClient.Controls;
using LANROLIA.MobileClient.Statics;
using MasterDetails.Views;
using LANROLIA.MobileClient.ServerCommunication.DeviceInfos.Api;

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
        /// IManagedContentView requires both hooks; this view has nothing to start or stop.
        /// </summary>
        public void OnViewAppeared()
        {
        }

        public void OnViewDisappeared()
        {
        }

        /// <summary>
        /// Wired by name from LabelClicked in the XAML, so renaming it breaks the markup. Being
        /// async void, its exceptions never reach a caller.
        /// </summary>
        async void OnAbortLogin()
        {
            var confirmed = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig()
            {
                OkText = AppResources.BtnText_Yes,
                CancelText = AppResources.BtnText_No,
                Title = AppResources.PersonalInfoLoginPending_Abort_Title,
                Message = AppResources.PersonalInfoLoginPending_Abort_Text
            });

            // Choosing No or dismissing the dialog leaves the pending sign-in untouched.
            if (!confirmed)
            {
                return;
            }

            // Reached only after the user confirms with Yes.
            ServerCommunicationManager.Instance.Logout();
        }
    }
}
