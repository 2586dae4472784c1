/*
 * Holds one first aider's display state with change notification. Each property setter goes
 * through SetField, which raises PropertyChanged only when the value actually changes. The three
 * tool objects are created once and never replaced, so bindings to them stay valid and only their
 * ToolPresent flags change. CopyFrom and Clear set everything through the same setters, so
 * listeners hear only about fields that really differ.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LANROLIA.MobileClient.AppControl
{
    /// <summary>
    /// A first aider who answered this device's alarm, as the requester sees him.
    /// </summary>
    public class RescueManagerFirstAiderInfo : INotifyPropertyChanged
    {
        public enum EFirstAiderState
        {
            /// <summary>On the way to the site (or collecting tools).</summary>
            OnHisWay,
            /// <summary>At the site and helping.</summary>
            Helping,
        }

        private double m_distance;
        private string m_firstAiderName;
        private EFirstAiderState m_state;

        /// <summary>
        /// Metres from the first aider to the site.
        /// </summary>
        public double Distance
        {
            get { return m_distance; }
            set { SetField(ref m_distance, value); }
        }

        public string FirstAiderName
        {
            get { return m_firstAiderName; }
            set { SetField(ref m_firstAiderName, value); }
        }

        public EFirstAiderState State
        {
            get { return m_state; }
            set { SetField(ref m_state, value); }
        }

        /// <summary>
        /// Read-only so the same object stays bound; RescueManager only toggles its ToolPresent.
        /// </summary>
        public RescueManagerToolInfo Box { get; } = new RescueManagerToolInfo();

        public RescueManagerToolInfo O2 { get; } = new RescueManagerToolInfo();

        public RescueManagerToolInfo LANROLIA { get; } = new RescueManagerToolInfo();

        /// <summary>
        /// Copies field by field instead of replacing the object, raising events only for values
        /// that changed.
        /// </summary>
        public void CopyFrom(RescueManagerFirstAiderInfo other)
        {
            Distance = other.Distance;
            FirstAiderName = other.FirstAiderName;
            State = other.State;
            Box.ToolPresent = other.Box.ToolPresent;
            O2.ToolPresent = other.O2.ToolPresent;
            LANROLIA.ToolPresent = other.LANROLIA.ToolPresent;
        }

        /// <summary>
        /// Resets to distance 0, no name, on the way and no tools, notifying only for values that
        /// were different.
        /// </summary>
        public void Clear()
        {
            Distance = 0;
            FirstAiderName = null;
            State = EFirstAiderState.OnHisWay;
            Box.ToolPresent = false;
            O2.ToolPresent = false;
            LANROLIA.ToolPresent = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters pass only the
        /// field and the value; the default comparer also handles a null name.
        /// </summary>
        private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
