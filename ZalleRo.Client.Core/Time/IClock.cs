/*
 * Exposes the current time as milliseconds.
 */
namespace ZalleRo.Client.Core.Time;

public interface IClock
{
    long NowMs { get; }
}
