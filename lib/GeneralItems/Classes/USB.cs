using System;

namespace GeneralItems.Classes
{
    /// <summary>
    /// USB helpers.
    /// </summary>
    public class USB
    {
        /// <summary>
        /// The HID device interface class, used to look up HID device paths.
        /// </summary>
        public static class Hid
        {
            /// <summary>
            /// The HID interface class GUID (the value hid.dll's HidD_GetHidGuid reports), as
            /// the constant, so that it is available on every platform.
            /// </summary>
            private static readonly Guid HidInterfaceClassGuid = new Guid("4D1E55B2-F16F-11CF-88CB-001111000030");

            /// <summary>
            /// The GUID stored by the application for later device lookups.
            /// </summary>
            public static Guid MyGuid { get; set; }

            public static void HidD_GetHidGuid(ref Guid hidGuid)
            {
                hidGuid = HidInterfaceClassGuid;
            }
        }
    }
}
