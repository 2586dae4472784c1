/*
 * Loads a named HTML asset into a web view and prefers a version localized for the current UI
 * language. Setting the page name triggers the load, and an empty name or a missing asset shows a
 * blank source.
 */
using System.Globalization;
using System.IO;

using LANROLIA.MobileClient.AppControl;

using Xamarin.Forms.Xaml;

namespace LANROLIA.MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HTMLDisplayView
    {
        string m_pageName;

        public HTMLDisplayView()
        {
            InitializeComponent();

            BindingContext = this;
        }

        public string PageName
        {
            get => m_pageName;
            set
            {
                // Setting the same name again skips the reload.
                if (m_pageName == value)
                    return;
                
                m_pageName = value;
                // A new source is made on each change and stays empty in the blank cases.
                Xamarin.Forms.HtmlWebViewSource source = new Xamarin.Forms.HtmlWebViewSource();
                
                if ( string.IsNullOrEmpty( m_pageName ) )
                {
                    WebView.Source = source;
                    return;
                }

                // For example, the name "help" with a German UI tries "help-de.html" first and
                // then "help.html".
                string culture = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                Stream stream = AppControl.AppControl.Instance.GetAssetStream(m_pageName + "-" + culture + ".html");

                if ( stream == null )
                    stream = AppControl.AppControl.Instance.GetAssetStream( m_pageName + ".html");
                // If neither asset exists, the empty source clears any page shown before.
                if ( stream == null )
                {
                    WebView.Source = source;
                    return;
                }
                string text = "";
                // Disposing the reader also disposes the asset stream.
                using (StreamReader reader = new StreamReader(stream))
                    text = reader.ReadToEnd();
                source.Html = text;
                WebView.Source = source;
            }
        }
    }
}
