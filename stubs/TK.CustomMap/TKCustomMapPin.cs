// Stand-in for TK.CustomMap's TKCustomMapPin: a pin on the map.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace TK.CustomMap
{
    public class TKCustomMapPin : INotifyPropertyChanged
    {
        private string m_id;
        private string m_title;
        private string m_subtitle;
        private bool m_showCallout;
        private bool m_isCalloutClickable;
        private bool m_isDraggable;
        private Position m_position;
        private Color m_defaultPinColor = Color.Default;

        public event PropertyChangedEventHandler PropertyChanged;

        public string ID
        {
            get => m_id;
            set => Set(ref m_id, value);
        }

        public string Title
        {
            get => m_title;
            set => Set(ref m_title, value);
        }

        public string Subtitle
        {
            get => m_subtitle;
            set => Set(ref m_subtitle, value);
        }

        /// <summary>
        /// Whether tapping the pin opens its callout (title and subtitle).
        /// </summary>
        public bool ShowCallout
        {
            get => m_showCallout;
            set => Set(ref m_showCallout, value);
        }

        public bool IsCalloutClickable
        {
            get => m_isCalloutClickable;
            set => Set(ref m_isCalloutClickable, value);
        }

        public bool IsDraggable
        {
            get => m_isDraggable;
            set => Set(ref m_isDraggable, value);
        }

        public Position Position
        {
            get => m_position;
            set => Set(ref m_position, value);
        }

        public Color DefaultPinColor
        {
            get => m_defaultPinColor;
            set => Set(ref m_defaultPinColor, value);
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
            {
                return;
            }
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString() => $"{Title ?? ID} at {Position}";
    }
}
