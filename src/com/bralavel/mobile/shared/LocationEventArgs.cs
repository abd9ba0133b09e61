using System;

namespace com.bralavel.mobile.shared
{
    /// <summary>
    ///  The event args for a LocationUnit-containing object
    /// </summary>
    class LocationEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the LocationUnit given to the constructor, as passed.
        /// </summary>
        public LocationUnit location;

        public LocationEventArgs(LocationUnit location)
        {
            this.location = location;
        }
    }
}
