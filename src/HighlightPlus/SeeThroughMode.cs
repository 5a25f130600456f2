namespace HighlightPlus {
  /// <summary>
  /// Explicit values 0 to 2 keep each member's number fixed even if members are reordered.
  /// </summary>
  public enum SeeThroughMode {
      /// <summary>
      /// When effect has been established on object
      /// </summary>
      WhenHighlighted = 0,
      /// <summary>
      ///  Always but only when target object is obstructed from view.
      /// </summary>
      AlwaysWhenOccluded = 1,
      Never = 2

  }
}
