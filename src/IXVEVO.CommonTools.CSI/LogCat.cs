namespace IXVEVO.CommonTools.CSI
{
    /// <summary>
    /// Category of a log line.
    /// </summary>
    public enum LogCat
    {
        INSTALL,
        INSTALLDRIVERS,
        InstallManager,
        Instdrvr,
        VerboseIPTraffic,
        Startup,
        Lifecycle,
        Install,
        Progress
    }
}
