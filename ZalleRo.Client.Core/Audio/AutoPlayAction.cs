/*
 * Names four auto-play outcomes: none, start, begin fade, stop.
 */
namespace ZalleRo.Client.Core.Audio;

public enum AutoPlayAction
{
    None,
    Start,
    BeginFade,
    Stop
}
