using System.ComponentModel;

namespace LANROLIA.MobileClient.AppControl
{
    /// <summary>
    /// Whether a tool (emergency box, oxygen, defibrillator) is on its way to the site.
    /// </summary>
    public class RescueManagerToolInfo : INotifyPropertyChanged
    {
        private bool m_toolPresent;

        public bool ToolPresent
        {
            get { return m_toolPresent; }
            set
            {
                if (m_toolPresent == value)
                {
                    return;
                }
                m_toolPresent = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ToolPresent)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
