using System;

namespace GeneralItems.Classes
{
    /// <summary>
    /// The outcome of an operation: IsValid, and the message when it failed. A new result is
    /// valid with an empty message.
    /// </summary>
    [Serializable]
    public class ResultError
    {
        public ResultError()
        {
            IsValid = true;
            Error = string.Empty;
        }

        public bool IsValid { get; set; }

        public string Error { get; set; }
    }
}
