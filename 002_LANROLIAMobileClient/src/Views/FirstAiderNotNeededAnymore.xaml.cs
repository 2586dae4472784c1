/*
 * Dialog view that passes an optional close action to its base, and logs and closes itself when
 * its close element is tapped.
 */
using System;
using LANROLIA.MobileClient.Controls;
using Serilog;
using Xamarin.Forms.Xaml;

namespace LANROLIA.MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FirstAiderNotNeededAnymore
    {
        public FirstAiderNotNeededAnymore() : this(null)
        {
        }
        
        private ILogger ClassLog { get; } = Log.ForContext<FirstAiderNotNeededAnymore>();

        public FirstAiderNotNeededAnymore(Action closeAction) : base(closeAction)
        {
            InitializeComponent();

            // Binds the view to itself, so the XAML bindings resolve against this instance.
            BindingContext = this;
        }

        private void OnCloseTapped(object sender, EventArgs e)
        {
            // The tap handler hands off to the shared close path.
            OnCloseClicked();
        }

        private void OnCloseClicked()
        {
            ClassLog.Information("Close dialog");
            CloseDialog();
        }
    }
}
