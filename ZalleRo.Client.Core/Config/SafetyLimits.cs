/*
 * Constant bounds on popup timing, size scale and concurrent count, plus a warning threshold.
 */
namespace ZalleRo.Client.Core.Config;

public static class SafetyLimits
{
    public const int MinIntervalMs = 10;
    public const int MinOnScreenMs = 100;
    public const double MinSizeScale = 0.8333333333333334;
    public const double MaxSizeScale = 3.0;
    public const int MinConcurrentPopups = 1;
    public const int WarnConcurrentThreshold = 40;
}
