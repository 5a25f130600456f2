namespace DordaTra.LCC.App
{
    /// <summary>
    /// Side in a paired relation; matches the MASTER and SLAVE strings in Const.
    /// </summary>
    public enum RelationType
    {
        None,
        Master,
        Slave,
    }

}
