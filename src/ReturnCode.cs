namespace DASHConfig
{
    /// <summary>
    /// Status of a provisioning step: 0 for success, 1 for failure.
    /// </summary>
    public enum ReturnCode
    {
        Success = 0,
        Failure = 1,
        WMIConnectionError = -6
    }

    /// <summary>
    /// Exit codes of the utility besides the ones Program.Main returns itself.
    /// </summary>
    public static class ExitReturnCode
    {
        public const int XML_VALIDATION_ERROR = -7;
    }
}
