/*
 * Gathers the fixed text the application shows or writes: file extensions, validation and error
 * messages, exception log labels and dialog texts. It also holds the one mutable field,
 * FileLocations, which stays null until assigned.
 */
namespace Online.ApplicationWide {
    public static class AppStrings {
        #region File Location
        public static string FileLocations;
        #endregion File Location

        #region Constant Components
        public const string ExtensionRawFile = ".is";
        public const string ExtensionReadableFile = ".csv";
        /// <summary>
        /// Repeats both extensions literally, so it has to be edited together with ExtensionRawFile
        /// and ExtensionReadableFile.
        /// </summary>
        public const string ViewerExtensionErrorString = "Use of not permitted extension. Permitted extensions are .is and .csv";

        public const string SoldalinDeviceRecognitionString = "Soldalin Technologies Device Recognition Value";

        public const string FormattingError = "Illegal Format";
        public const string TurnsError = "Illegal Number of Turns";
        public const string InputQuantityError = "Illegal Number of Inputs";
        public const string HeadingError = "Illegal Heading";
        public const string LengthError = "Data length Incorrect";
        public const string SampleRateError = "Sampling Rate Incorrect";

        /// <summary>
        /// SerializeFileName is this name followed by SerializeFileExtension, written out as a
        /// separate literal. The three constants therefore have to be changed together.
        /// </summary>
        public const string SerializeMutexName = "SolteBex_Online_Appv1_8";

        public const string SerializeFileExtension = ".ini";

        public const string SerializeFileName = "SolteBex_Online_Appv1_8.ini";

        public const string DialogAutoDisconnectCaption = "Auto Disconnect";

        public const string DialogAutoDisconnectMissingReports = "The computer being used doesn't support high data rates kindly select a lower data rate";

        /// <summary>
        /// Ends with a label and a space, so the device ID can be appended directly.
        /// </summary>
        public const string DialogAutoDisconnectDeviceUnResponsive = "The following Device Failed to Respond" + "\r\n" + "Device ID : ";

        public const string MissedReports = "Due to high load some data has been lost";

        #region String Constants Used in Exception Files
        /// <summary>
        /// A verbatim string holding two forward slashes.
        /// </summary>
        public const string PathSeperator = @"//";

        public const string ClassString = "Class :";

        public const string MethodString = "Method: ";

        public const string ExceptionMessageString = "Exception :";
        #endregion //String Constants Used in Exception Files 

        #region String Constants Used in User Notification Messages
        #region For Validation
        public const string VerifyingOperationText = "Verifying operation";
        #endregion //For Validation

        #region For Adding
        public const string AddingOperationText = "Adding Operation";

        public const string AddedChannelText = "Operation Added Successfully";
        #endregion //For Option View
        #endregion //String Constants Used in User Notification Messages

        #region String Constants Used in User Warning Messages
        public const string InputDivideErrorText = "Division by input is not allowed As it could yield indeterminant or infinite results";
        #endregion //String Constants Used in User Warning Messages 

        #endregion Constant Components
    }
}
