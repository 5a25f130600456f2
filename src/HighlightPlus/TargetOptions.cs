namespace HighlightPlus {
  /// <summary>
  /// Values are implicit, from Children 0 to Scripting 5, so inserting a member renumbers every
  /// member after it.
  /// </summary>
  public enum TargetOptions {
      Children,
      /// <summary>
      /// Just the object
      /// </summary>
      OnlyThisObject,
      /// <summary>
      /// Affect parent if exists. Otherwise sub children
      /// </summary>
      RootToChildren,
      /// <summary>
      /// Any object in scene that is on the same layer
      /// </summary>
      LayerInScene,
      /// <summary>
      ///  Any object in children that is on the same layer
      /// </summary>
      LayerInChildren,
      /// <summary>
      /// Affect only the object returned by the scripting method
      /// </summary>
      Scripting,
  }
}
