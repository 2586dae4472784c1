/*
 * A menu page carries a settable title and string parameter.
 */
namespace LANROLIA.MobileClient.Views
{
    public interface IMenuPage
    {
        string Title { get; set; }

        string Parameter { get; set; }

    }
}
