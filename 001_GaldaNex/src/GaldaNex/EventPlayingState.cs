/*
 * Names the playing state an event can be in.
 */
namespace GaldaNex
{
    public enum EventPlayingState
    {
        WaitingForCreation,
        WaitingForPlay,
        Playing,
        Played
    }
}
