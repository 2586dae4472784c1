/*
 * Code-behind for a XAML-compiled resource dictionary, filled when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANROLIA.MobileClient.Resources
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class ColorDefinitions : ResourceDictionary
	{
		public ColorDefinitions ()
		{
			// Loads the entries declared in the paired XAML into this dictionary.
			InitializeComponent ();
		}
	}
}
