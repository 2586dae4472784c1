namespace LANROLIA.Common.ViewHelpers
{
    /// <summary>
    /// A content view that is swapped in and out of a page by its owner. The owner calls
    /// OnViewAppeared when the view is shown and OnViewDisappeared when it is removed, so the view
    /// can attach and release its event subscriptions.
    /// </summary>
    public interface IManagedContentView
    {
        void OnViewAppeared();
        void OnViewDisappeared();
    }
}
