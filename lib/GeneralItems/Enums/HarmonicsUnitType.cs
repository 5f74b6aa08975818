namespace GeneralItems.Enums
{
    /// <summary>
    /// Unit of the harmonics display. Harmonic 1 (the fundamental) is the reference of the
    /// relative units.
    /// </summary>
    public enum HarmonicsUnitType
    {
        /// <summary>The amplitude itself.</summary>
        Volts = 0,
        /// <summary>Percent of the fundamental.</summary>
        Percentage = 1,
        /// <summary>Fraction of the fundamental.</summary>
        Decimal = 2,
        /// <summary>Decibels relative to the fundamental.</summary>
        dBp = 3,
        Decibel = dBp
    }
}
