namespace MEC.ML.QuarFilterManager
{
  /// <summary>
  /// The date range of a spam filter when no custom range is used: every date, the last calendar
  /// month, or a number of days back from midnight today (the value itself).
  /// </summary>
  public enum CustomDateRange
  {
    All = 0,
    LastMonth = 1,
    Yesterday = -1,
    LastWeek = -7,
    LastTwoWeeks = -14,
  }
}
