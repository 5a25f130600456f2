namespace HighlightPlus {
  /// <summary>
  /// Explicit values keep each mode's number fixed regardless of member order; Triplanar is 0 and
  /// so is the default.
  /// </summary>
  public enum TextureUVSpace {
      /// <summary>
      /// Mapping is done in world space. Uses planar projection in the direction specified. Maching adapts to any movement/scale/rotation of object.
      /// </summary>
      Triplanar = 0,
      /// <summary>
      /// Mapping is done in object space. UV channel is used but noise effect is smoothed to avoid artifacts. Changes if the object is rotated or scaled.
      /// </summary>
      ObjectSpace = 1,
      /// <summary>
      /// Mapping is done in screen space. Maching is static on top of object --but movement affects noise direction.
      /// </summary>
      ScreenSpace = 2,
  }
}
