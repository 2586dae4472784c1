using System;

namespace LANROLIA.MobileClient.Annotations
{
    /// <summary>
    /// Marks the method that raises INotifyPropertyChanged.PropertyChanged, so code analysis can
    /// check the property names passed to it. Has no effect at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
    }
}
