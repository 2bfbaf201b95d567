namespace FENNERA.Executor
{
    /// <summary>
    /// When an execution is considered finished.
    /// </summary>
    public enum EndType
    {
        /// <summary>
        /// No values are given, so reordering members changes the integers any stored value refers
        /// to.
        /// </summary>
        One,
        SuccessAnyOne,
        FailAnyOne,
        AllSuccess,
        All,
    }

    /// <summary>
    /// Order in which registered handlers are executed.
    /// </summary>
    public enum ExecuteType
    {
        /// <summary>
        /// No values are given, so the declaration order fixes each mode's integer value.
        /// </summary>
        ChainFlashback,
        ChainSequence,
        RegisterFlashback,
        RegisterSequence,
        Random,
        Concurrency,
    }
}
