namespace HighlightPlus {

    /// <summary>
    /// Where a highlight raycast starts: the mouse position or the camera's direction.
    /// </summary>
    public enum RayCastSource {
        MousePosition,
        CameraDirection,
    }

}
