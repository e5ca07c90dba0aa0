namespace IXVEVO.CommonTypes.CSI
{
    /// <summary>
    /// Result of an installer step. PDUManager answers OK/NotOK/Warning, InstallManager
    /// compares ReturnPass/ReturnFailure/ReturnWarning: the aliases share their values.
    /// </summary>
    public enum ReturnStatusType
    {
        Unknown,
        ReturnPass,
        ReturnFailure,
        ReturnWarning,
        ReturnInProgress,
        CommandCancel,
        ReturnSuccess = ReturnPass,
        OK = ReturnPass,
        NotOK = ReturnFailure,
        Warning = ReturnWarning
    }
}
