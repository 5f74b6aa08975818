namespace SharedOnlineAndViewer.Helpers
{
    /// <summary>
    /// What the acquired data is used for. The programs name one mode in several ways; the names
    /// of one mode share its value:
    /// None, FromDevice and Play are the live display (the start sets FromDevice, resuming sets
    /// Play, the display threads run on None);
    /// DataRequestOnce and AutoSetSpat are the autoset collection (autoset asks with the one and
    /// the collecting thread answers on the other);
    /// Analysis, BufferedByAnalysis and AnalysisContinous are the analysis collection (the
    /// analyses ask with the first two, the collecting thread answers on the last).
    /// Every other mode stops the live display.
    /// </summary>
    public enum OperationalModeType
    {
        None = 0,
        FromDevice = None,
        Play = None,
        Paused = 1,
        Stopped = 2,
        Closing = 3,
        DataBased = 4,
        ContinuewiseScrollPauseLH = 5,
        DataRequestOnce = 6,
        AutoSetSpat = DataRequestOnce,
        AutoSetSpec = 7,
        AnalysisPreparation = 8,
        BufferedByAdvisory = 9,
        AnalysisContinous = 10,
        Analysis = AnalysisContinous,
        BufferedByAnalysis = AnalysisContinous,
        AnalysisContinousResults = 11
    }
}
