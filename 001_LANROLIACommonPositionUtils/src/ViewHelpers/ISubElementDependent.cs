namespace LANROLIA.Common.ViewHelpers
{
    /// <summary>
    /// An object whose displayed values depend on the change notices of a sub element. The owner
    /// turns the reactions on while it is shown and off when it is hidden, so the sub element
    /// does not keep the object alive.
    /// </summary>
    public interface ISubElementDependent
    {
        void ActivateSubElementChangeReactions();
        void DeactivateSubElementChangeReactions();
    }
}
