namespace HighlightPlus {
  /// <summary>
  /// Numeric values do not follow the declared order: Medium is 3, High 1, Highest 2.
  /// </summary>
  public enum QualityLevel {
      Fastest = 0,
      Medium = 3,
      High = 1,
      Highest = 2
  }
}
