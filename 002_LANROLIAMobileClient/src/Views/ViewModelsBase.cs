using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LANROLIA.MobileClient.Views
{
    /// <summary>
    /// Base of the small view models of the list pages: raises PropertyChanged for a property.
    /// </summary>
    public abstract class ViewModelsBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
