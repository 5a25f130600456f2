namespace HighlightPlus {
  /// <summary>
  /// XRay effect sorting
  /// </summary>
  public enum SeeThroughSortingMode {
      /// <summary>
      /// Draws renderers from back to front
      /// </summary>
      Default = 0,
      /// <summary>
      /// Uses by priority the renderQueue of automatically detected opaque materials, then see through materials of renderers.
      /// </summary>
      SortByMaterialsRenderQueue = 1,
      /// <summary>
      /// Uses by priority the renderQueue of see through materials of renderers, then automatically detected opaque materials.
      /// </summary>
      SortByMaterialsRenderQueueInverted = 2
  }
}
