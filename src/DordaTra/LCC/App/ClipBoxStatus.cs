/*
 * Steps of drawing and editing a clip box, starting from None.
 */
namespace DordaTra.LCC.App
{
    public enum ClipBoxStatus
    {
        None,
        StartDraw,
        GeneratedPoint,
        DrawRect,
        DrawRectFinished,
        DrawCube,
        DrawCubeFinished,
        Edit,
    }
}
