/*
 * Makes a large, bold, centred, underlined label that raises LabelClicked when tapped. Taps travel
 * from a tap gesture recognizer, whose Command is bound to this label's own TapCommand, into
 * OnTapped.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace MasterDetails.Helpers
{
    [DesignTimeVisible(true)]
    public class LinkLabel: Label
    {
        public event Action LabelClicked;
        public ICommand TapCommand { get; }

        public LinkLabel()
        {
            Effects.Add(new UnderlineEffect());
            // Assigned before the binding below because this plain property raises no change
            // notification.
            TapCommand = new Command(OnTapped);
            var tapGesture = new TapGestureRecognizer()
            {
                BindingContext = this
            };
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, nameof(TapCommand));

            GestureRecognizers.Add(tapGesture);

            HorizontalTextAlignment = TextAlignment.Center;
            FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
            FontAttributes = FontAttributes.Bold;
            

        }
        
        public void OnTapped(object parameter)
        {
            // Taps on a disabled label are ignored.
            if (IsEnabled)
                LabelClicked?.Invoke();
           
            
        }

        
    }
}
