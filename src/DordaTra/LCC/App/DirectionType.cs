/*
 * Six movement or facing directions, plus None as the default.
 */
namespace DordaTra.LCC.App
{
    public enum DirectionType
    {
        None,
        Forward,
        Back,
        Left,
        Right,
        Up,
        Bottom,
    }

}
