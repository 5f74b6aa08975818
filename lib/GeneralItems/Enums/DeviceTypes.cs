namespace GeneralItems.Enums
{
    /// <summary>
    /// Device kinds as their index is stored with each recorded channel.
    /// </summary>
    public enum DeviceTypes
    {
        /// <summary>The two-input interface whose inputs make a third phase (INTi2_A1).</summary>
        EIS = 0
    }
}
