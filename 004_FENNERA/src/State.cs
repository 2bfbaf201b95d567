namespace FENNERA
{
    /// <summary>
    /// State of a pending operation.
    /// </summary>
    internal enum State
    {
        /// <summary>
        /// Pending is 0, so a default State value reads as Pending.
        /// </summary>
        Pending,
        Fulfilled,
        Rejected,
    }
}
