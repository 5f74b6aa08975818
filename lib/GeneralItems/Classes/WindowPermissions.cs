namespace GeneralItems.Classes
{
    /// <summary>
    /// What logging does when an output file already exists. The values are the indices of the
    /// choices offered in the logging settings.
    /// </summary>
    public enum WindowPermissions
    {
        /// <summary>Numbered names are made instead of overwriting.</summary>
        Rename = 1
    }
}
