/*
 * Carries one change notification from a three-column grid: which kind of cell changed, the row it
 * sits in and the new value. All three are fixed by the constructor and exposed read-only.
 */
using System;

namespace WizardControls
{
    public class SecuritySpreadRatioGridEventArgs : EventArgs
    {
        public enum EventType
        {
            SpreadRatioChange,
            Security1Change,
            Security2Change
        }

        private int _index;
        private EventType _eventType;
        private object _changedValue;

        /// <summary>
        /// Hidden so that every instance gets its three values from the public constructor.
        /// </summary>
        private SecuritySpreadRatioGridEventArgs()
        {
        }

        public SecuritySpreadRatioGridEventArgs(EventType eventType, int index, Object changedValue)
        {
            _index = index;
            _eventType = eventType;
            _changedValue = changedValue;
        }

        public int Index
        {
            get { return _index; }
        }

        public EventType ChangedEventType
        {
            get { return _eventType; }
        }

        public object ChangedValue
        {
            get { return _changedValue; }
        }
    }
}
