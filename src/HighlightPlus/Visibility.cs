namespace HighlightPlus {
  /// <summary>
  /// Normal is 0, so an unassigned value means ordinary depth and stencil testing.
  /// </summary>
  public enum Visibility {
      /// <summary>
      /// Follow regular depth test and stencil test
      /// </summary>
      Normal = 0,
      /// <summary>
      /// Visible even if there's an object over it
      /// </summary>
      AlwaysOnTop = 1,
      /// <summary>
      ///  Only visible if there's an object occluding it
      /// </summary>
      OnlyWhenOccluded = 2
  }
}
