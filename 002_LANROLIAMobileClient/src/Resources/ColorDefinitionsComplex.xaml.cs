/*
 * XAML-backed resource dictionary, compiled at build time, whose constructor loads its entries.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
 
namespace LANROLIA.MobileClient.Resources
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class ColorDefinitionsComplex : ResourceDictionary
    {
	    public ColorDefinitionsComplex ()
		{
			// Fills the dictionary from its compiled XAML; without this call it stays empty.
			this.InitializeComponent ();
		}
    }
}
