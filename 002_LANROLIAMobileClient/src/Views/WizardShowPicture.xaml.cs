/*
 * Shows a PNG asset picked by name and binds the view to itself. Setting Picture resolves the
 * file, optionally preferring a variant for the current UI language. It then publishes an
 * ImageSource through PictureSource. Both properties raise change notifications. The language flag
 * must be fixed before Picture is assigned, because the setter reads it.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using LANROLIA.Common.ViewHelpers;
using LANROLIA.MobileClient.Annotations;
using LANROLIA.MobileClient.AppControl;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANROLIA.MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WizardShowPicture : ContentView, IManagedContentView
    {
        /// <summary>
        /// Readonly, so whether variants are probed is decided once, at construction.
        /// </summary>
        private readonly bool m_languageSpecific;


        public WizardShowPicture()
        {
            m_languageSpecific = false;

            if (DesignMode.IsDesignModeEnabled)
            {
                // Assigned while the flag is still false, so only the base file is probed; setting
                // the flag afterwards does not reload it.
                Picture = "WizardRequestHelp_1";
                m_languageSpecific = true;
            }
            
            InitializeComponent();
            
            // Set after Picture and PictureSource already hold values, so bindings read the
            // current values when they attach.
            BindingContext = this;
        }

        public WizardShowPicture(string picture, bool languageSpecific)
        {
            // Must precede the Picture assignment, which reads this flag to decide whether to look
            // for a language variant.
            m_languageSpecific = languageSpecific;
            Picture = picture;
            
            InitializeComponent();
            
            BindingContext = this;
        }

        #region Property Picture

        private string m_picture = null;

        public const string PicturePropertyName = "Picture";

        public string Picture
        {
            get
            {
                return m_picture;
            }

            set
            {
                // Reassigning the same name does not reload or renotify.
                if (m_picture == value)
                {
                    return;
                }

                m_picture = value;

                // Example: Picture "Help" gives "Help.png"; with a German UI culture the variant
                // tried is "Help_de.png".
                var file = m_picture + ".png";

                var stream = AppControl.AppControl.Instance.GetAssetStream (file);

                if (m_languageSpecific)
                {
                    var lang =
                        CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLower();

                    var languageSpecificFile = m_picture + "_" + lang + ".png";

                    var languageSpecificStream = AppControl.AppControl.Instance.GetAssetStream(languageSpecificFile);

                    // A missing variant (null stream) keeps the base file, even if the base stream
                    // is null too.
                    if (languageSpecificStream != null)
                    {
                        stream?.Dispose();
                        stream = languageSpecificStream;
                        file = languageSpecificFile;
                    }
                }

                // The image disposes each stream it has read, so every load opens the chosen asset
                // again.
                stream?.Dispose();
                // The lambda captures the chosen file name, and each call opens a fresh stream.
                PictureSource = ImageSource.FromStream(() => AppControl.AppControl.Instance.GetAssetStream(file));

                OnPropertyChanged(PicturePropertyName);
            }
        }

        #endregion

        #region Property PictureSource

        private ImageSource m_pictureSource = null;

        public const string PictureSourcePropertyName = "PictureSource";

        public ImageSource PictureSource
        {
            get
            {
                return m_pictureSource;
            }

            set
            {
                // Reference comparison, so each new source built by the Picture setter always
                // raises a notification.
                if (ReferenceEquals(m_pictureSource, value))
                {
                    return;
                }

                m_pictureSource = value;

                OnPropertyChanged(PictureSourcePropertyName);
            }
        }

        #endregion

        #region ContentView implementation
        public void OnViewAppeared()
        {
        }

        public void OnViewDisappeared()
        {
            // Detaches the view's bindings; OnViewAppeared does not restore the context.
            BindingContext = null;
        }
        #endregion

    }
}
