/*
 * Event data carrying the value being published, held as an untyped object fixed at construction.
 */
using System;

namespace SoltaNor.Ext.Cockpit.Model {
    public class ValuePublishingEventArgs : EventArgs {

        private readonly object newValue;

        public object NewValue {
            get { return newValue; }
        }

        public ValuePublishingEventArgs(object newValue) {
            this.newValue = newValue;
        }
    }
}
