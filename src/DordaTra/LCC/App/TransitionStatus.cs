namespace DordaTra.LCC.App
{
    /// <summary>
    /// Transition states: None, which is the default, then Edit or View.
    /// </summary>
    public enum TransitionStatus
    {
        None,
        Edit,
        View,
    }

}
