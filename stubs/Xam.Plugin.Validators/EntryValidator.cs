// Stand-in for the part of Xam.Plugin.Validators' validators that reads an entry's text.
using Xamarin.Forms;

namespace Xam.Plugin.Validators
{
    public abstract class EntryValidator : ValidatorBase<Entry>
    {
        protected override string GetText(Entry view)
        {
            return view.Text;
        }
    }
}
