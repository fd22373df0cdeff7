/*
 * Defines platform API enumerations in which every member has an explicit integer value and a
 * Description attribute holding its upper-case string form, so code can map between values and
 * strings by reflection. Because the numbers are explicit, reordering members never changes them.
 * Most of these types put Unknown at 0, so an unset value of one of them reads as Unknown.
 */
using System;

namespace Oculus.Platform
{
  using UInt64 = System.UInt64;

  public enum AbuseReportType
  {
    [System.ComponentModel.Description("UNKNOWN")]
    Unknown = 0,
    [System.ComponentModel.Description("OBJECT")]
    Object = 1,
    [System.ComponentModel.Description("USER")]
    User = 2,
  }
  public enum AchievementType
  {
    [System.ComponentModel.Description("UNKNOWN")]
    Unknown = 0,
    [System.ComponentModel.Description("SIMPLE")]
    Simple = 1,
    [System.ComponentModel.Description("BITFIELD")]
    Bitfield = 2,
    [System.ComponentModel.Description("COUNT")]
    Count = 3,
  }
  public enum CloudStorageUpdateStatus
  {
    [System.ComponentModel.Description("UNKNOWN")]
    Unknown = 0,
    [System.ComponentModel.Description("OK")]
    Ok = 1,
    [System.ComponentModel.Description("BETTER_VERSION_STORED")]
    BetterVersionStored = 2,
    [System.ComponentModel.Description("MANUAL_MERGE_REQUIRED")]
    ManualMergeRequired = 3,
  }
  /// <summary>
  /// Unknown is 3 here rather than 0, so a default, unset value of this type is String.
  /// </summary>
  public enum KeyValuePairType
  {
    [System.ComponentModel.Description("STRING")]
    String = 0,
    /// <summary>
    /// The string form of Int is "INTEGER", so string forms cannot be derived from member names and
    /// must be read from the attribute.
    /// </summary>
    [System.ComponentModel.Description("INTEGER")]
    Int = 1,
    [System.ComponentModel.Description("DOUBLE")]
    Double = 2,
    [System.ComponentModel.Description("UNKNOWN")]
    Unknown = 3,
  }
  public enum LaunchType
  {
    [System.ComponentModel.Description("UNKNOWN")]
    Unknown = 0,
    [System.ComponentModel.Description("NORMAL")]
    Normal = 1,
    [System.ComponentModel.Description("INVITE")]
    Invite = 2,
    [System.ComponentModel.Description("COORDINATED")]
    Coordinated = 3,
    [System.ComponentModel.Description("DEEPLINK")]
    Deeplink = 4,
  }
  /// <summary>
  /// None is 0 here, so an unset filter means no filter rather than Unknown. Likewise an unset
  /// LeaderboardStartAt below means Top.
  /// </summary>
  public enum LeaderboardFilterType
  {
    [System.ComponentModel.Description("NONE")]
    None = 0,
    [System.ComponentModel.Description("FRIENDS")]
    Friends = 1,
    [System.ComponentModel.Description("UNKNOWN")]
    Unknown = 2,
  }
  public enum LeaderboardStartAt
  {
    [System.ComponentModel.Description("TOP")]
    Top = 0,
    [System.ComponentModel.Description("CENTERED_ON_VIEWER")]
    CenteredOnViewer = 1,
    [System.ComponentModel.Description("CENTERED_ON_VIEWER_OR_TOP")]
    CenteredOnViewerOrTop = 2,
    [System.ComponentModel.Description("UNKNOWN")]
    Unknown = 3,
  }
  public enum LivestreamingAudience
  {
    [System.ComponentModel.Description("UNKNOWN")]
    Unknown = 0,
    [System.ComponentModel.Description("PUBLIC")]
    Public = 1,
    [System.ComponentModel.Description("FRIENDS")]
    Friends = 2,
    [System.ComponentModel.Description("ONLY_ME")]
    OnlyMe = 3,
  }
  public enum LivestreamingMicrophoneStatus
  {
    [System.ComponentModel.Description("UNKNOWN")]
    Unknown = 0,
    [System.ComponentModel.Description("MICROPHONE_ON")]
    MicrophoneOn = 1,
    [System.ComponentModel.Description("MICROPHONE_OFF")]
    MicrophoneOff = 2,
  }
}
