/*
 * Code-behind for a resource dictionary whose entries are declared in XAML and compiled at build
 * time.
 */
using System.Runtime.CompilerServices;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANROLIA.MobileClient.Resources
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StyleDefinitions : ResourceDictionary
    {
        public StyleDefinitions()
        {
            // Loads the XAML-declared entries; without this call the dictionary stays empty.
            InitializeComponent();
        }
    }
}
