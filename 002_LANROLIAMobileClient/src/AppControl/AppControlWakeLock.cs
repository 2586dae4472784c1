/*
 * Abstract base for a disposable wake lock; subclasses define Dispose.
 */
using System;

namespace LANROLIA.MobileClient.AppControl
{
    public abstract class AppControlWakeLock : IDisposable
    {
        public abstract void Dispose();
    }
}
