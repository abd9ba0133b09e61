namespace com.bralavel.mobile.shared.DataClasses
{
    /// <summary>
    /// Numeric values are explicit and may be stored or synced, so new members should take new
    /// numbers and existing ones must not be renumbered.
    /// </summary>
    public enum DeviceActionMessageType
    {
        /// <summary>
        /// Mostly used for audit trailing of the system's sleep status
        /// </summary>
        SCREEN_TURNED_OFF = 0,

        /// <summary>
        /// An indication that the device was switched off by rebooting it, or using the hard/soft power reset procedures
        /// This often indicates that someone in the time-keeping location might have physically meddled with the device rendering the notion of
        /// tainted time-keeping that should be investigated
        /// </summary>
        DEVICE_SHUT_DOWN_PERFORMED = 1,

        /// <summary>
        /// A status of battery low as in this could be indicative of a faulty power adaptor or extreme usage patterns of the devices, however, it could also indicate that someone has removed the power to the device
        /// </summary>
        BATTERY_LOW = 2,


        /// <summary>
        /// A message indicating that power from the charging power adaptor has disconnected. This could be an indicator that someone has removed power to the device which would render possibilities of
        /// device data tampering for the reason of time-keeping
        /// </summary>
        POWER_DISCONNECTED = 3,

        /// <summary>
        /// Power has been reconnected to the device
        /// Knowing when power was reconnected to the device is very valuable for knowing when full power to the device was restored
        /// </summary>
        POWER_CONNECTED = 4,

        /// <summary>
        /// Mostly used for audit trailing of the system's airplane mode status
        /// </summary>
        AIRPLANE_MODE_CHANGED = 5,

        /// <summary>
        /// Raised when device storage runs low, which can put local recording of entries at risk.
        /// </summary>
        DEVICE_STORAGE_LOW = 6,

        /// <summary>
        /// Logged as a possible sign that someone is trying to power off or restart the device.
        /// </summary>
        POWER_BUTTON_LONG_PRESS = 7,

        /// <summary>
        /// Paired with DEVICE_SHUT_DOWN_PERFORMED, this lets an audit measure how long the device
        /// was off.
        /// </summary>
        DEVICE_BOOT_COMPLETED = 8


    }
}
