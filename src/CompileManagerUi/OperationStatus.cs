namespace CompileManagerUi
{
    /// <summary>
    /// The Result column of an object that needs an action.
    /// </summary>
    internal enum OperationStatus
    {
        NotStarted,
        Pending,
        Started,
        Completed,
        Failed
    }
}
