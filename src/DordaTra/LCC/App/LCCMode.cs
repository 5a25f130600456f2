/*
 * Viewer modes: Normal or Transition, with None as the zero default.
 */
namespace DordaTra.LCC.App
{
    public enum LCCMode
    {
        None,
        Normal,
        Transition,
    }
}
