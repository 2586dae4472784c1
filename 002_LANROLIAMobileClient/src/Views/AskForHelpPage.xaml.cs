using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using LANROLIA.MobileClient.AppControl;
using LANROLIA.MobileClient.Resources;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANROLIA.MobileClient.Views
{
    /// <summary>
    /// Asks the first aider whether he helps in an alarm near him: sliding accepts, the link
    /// declines. An alarm left unanswered is declined after c_autoDeclineTimeout.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AskForHelpPage : ContentPage
    {
        public const string HasSiteMessagePropertyName = "HasSiteMessage";

        private static readonly TimeSpan c_autoDeclineTimeout = TimeSpan.FromMinutes(2);

        private readonly FirstAiderInfo m_firstAiderInfo;
        private CancellationTokenSource m_autoDeclineCancellation;
        private bool m_answered;

        private ILogger ClassLog { get; } = Log.ForContext<AskForHelpPage>();

        public AskForHelpPage()
        {
            // An empty info keeps the bindings working when no first aider exists.
            m_firstAiderInfo = AppControl.AppControl.Instance.FirstAider.Info ?? new FirstAiderInfo();

            InitializeComponent();

            BindingContext = this;
        }

        public FirstAiderInfo FirstAiderInfo => m_firstAiderInfo;

        public ConfigurationManager.ConfigurationManager ConfigMgr => ConfigurationManager.ConfigurationManager.Instance;

        public bool HasSiteMessage => !string.IsNullOrEmpty(FirstAiderInfo.SiteMessage);

        protected override void OnAppearing()
        {
            base.OnAppearing();

            FirstAiderInfo.PropertyChanged -= OnFirstAiderInfoChanged;
            FirstAiderInfo.PropertyChanged += OnFirstAiderInfoChanged;

            if (m_autoDeclineCancellation == null)
            {
                m_autoDeclineCancellation = new CancellationTokenSource();
                var token = m_autoDeclineCancellation.Token;
                Task.Delay(c_autoDeclineTimeout, token).ContinueWith(
                    t => Device.BeginInvokeOnMainThread(OnAutoDecline),
                    token, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
            }
        }

        protected override void OnDisappearing()
        {
            FirstAiderInfo.PropertyChanged -= OnFirstAiderInfoChanged;

            m_autoDeclineCancellation?.Cancel();
            m_autoDeclineCancellation = null;

            base.OnDisappearing();
        }

        /// <summary>
        /// The question must be answered; Back does not close it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        private void OnFirstAiderInfoChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FirstAiderInfo.SiteMessage))
            {
                OnPropertyChanged(HasSiteMessagePropertyName);
            }
        }

        private void OnSlideRightCompleted(object sender, EventArgs e)
        {
            if (m_answered)
                return;
            m_answered = true;

            ClassLog.Information("First aider helps");
            AppControl.AppControl.Instance.AcceptHelp();
        }

        private async void OnNoHelp()
        {
            var confirmConfig = new ConfirmConfig
            {
                OkText = AppResources.BtnText_Yes,
                CancelText = AppResources.BtnText_No,
                Title = AppResources.AskForHelp__DoNotHelp_Commit_Title,
                Message = AppResources.AskForHelp__DoNotHelp_Commit_Text
            };
            if (!await UserDialogs.Instance.ConfirmAsync(confirmConfig) || m_answered)
                return;
            m_answered = true;

            ClassLog.Information("First aider does not help");
            AppControl.AppControl.Instance.DeclineHelp();
        }

        private void OnAutoDecline()
        {
            if (m_answered)
                return;
            m_answered = true;

            ClassLog.Information("Alarm not answered in {Timeout} -> declined", c_autoDeclineTimeout);
            UserDialogs.Instance.Toast(AppResources.AskForHelp_AutoDecline_Toast, TimeSpan.FromSeconds(3));
            AppControl.AppControl.Instance.DeclineHelp();
        }
    }
}
