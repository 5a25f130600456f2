namespace DordaTra.LCC.App
{
    /// <summary>
    /// Kinds of edit operation: add, delete, replace or move, with None as the default.
    /// </summary>
    public enum OperationType
    {
        None,
        Add,
        Delete,
        Replace,
        Move,
    }

}
