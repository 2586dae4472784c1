using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace LANROLIA.MobileClient.Views
{
    /// <summary>
    /// One entry of the flyout menu: its text, the page it opens as the flyout's detail and, for
    /// pages implementing IMenuPage, the parameter handed to that page.
    /// </summary>
    public class MasterDetailPageMenuItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Menu index of the home page (the call-help page).
        /// </summary>
        public const int HOME = (int)App.EDetailNavigationPage.eMapPage;

        private string m_title;
        private bool m_isSelected;

        public MasterDetailPageMenuItem(App.EDetailNavigationPage id, string title, Func<Page> pageFactory, string parameter = null)
        {
            Id = id;
            m_title = title;
            PageFactory = pageFactory;
            Parameter = parameter;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public App.EDetailNavigationPage Id { get; }

        /// <summary>
        /// Builds a new instance of the entry's page each time the entry is selected.
        /// </summary>
        public Func<Page> PageFactory { get; }

        public string Parameter { get; }

        public string Title
        {
            get => m_title;
            set
            {
                if (m_title == value)
                    return;
                m_title = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Title)));
            }
        }

        /// <summary>
        /// Only colours the entry; selecting a page is MenuPage.SelectDetailPage's job.
        /// </summary>
        public bool IsSelected
        {
            get => m_isSelected;
            set
            {
                if (m_isSelected == value)
                    return;
                m_isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }
    }
}
