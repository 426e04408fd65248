using System;

namespace BRIRENEX.WebPlanner
{
    // Summary:
    //     Provides data for a change in a collection.
    public class CollectionChangeEventArgs : EventArgs
    {
        // Fields
        private int _index;
        private object _value;

        // Methods
        public CollectionChangeEventArgs(int index, object value)
        {
            _index = index;
            _value = value;
        }

        // Properties
        //
        // Summary:
        //     Gets the index of the collection where the change occurred.
        public int Index
        {
            get { return _index; }
        }
        //
        // Summary:
        //     Gets the element with the change.
        public object Value
        {
            get { return _value; }
        }
    }
}
