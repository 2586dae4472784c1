/*
 * Holds one bindable option with a display name, an image source and an enabled flag, and runs the
 * action it was built with. Each setter notifies listeners only when the value really changes.
 */
using System;
using System.ComponentModel;

namespace LANROLIA.MobileClient.Views
{
    public class CallHelpOptionalEntry : INotifyPropertyChanged
    {
        string _optionName;
        public string OptionName
        {
            get { return _optionName; }
            set
            {
                // Assigning the value already held returns early, so bound views get no redundant
                // change notice.
                if (_optionName == value)
                    return;
                _optionName = value;
                OnPropertyChanged(OptionNamePropertyName);
            }
        }
        /// <summary>
        /// The constant equals the property's own name, so listeners can compare the event's
        /// property name against it.
        /// </summary>
        public const string OptionNamePropertyName = "OptionName";

        string _imageSource;
        public string ImageSource
        {
            get { return _imageSource; }
            set
            {
                if (_imageSource == value)
                    return;
                _imageSource = value;
                OnPropertyChanged(ImageSourcePropertyName);
            }
        }
        public const string ImageSourcePropertyName = "ImageSource";

        bool _enabled;
        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value)
                    return;
                _enabled = value;
                OnPropertyChanged(EnabledPropertyName);
            }
        }
        public const string EnabledPropertyName = "Enabled";

        Action _executor;

        public CallHelpOptionalEntry(string optionName, string imageSource, Action executor)
        {
            OptionName = optionName;
            ImageSource = imageSource;
            _executor = executor;
            // No handler can be attached during construction, so these initial assignments notify
            // nobody.
            Enabled = true;
        }

        /// <summary>
        /// Runs the action passed to the constructor; a null executor fails here, not when the
        /// entry is created.
        /// </summary>
        public void Execute() => _executor.Invoke();

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With no subscribers the null-conditional makes raising a no-op.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
