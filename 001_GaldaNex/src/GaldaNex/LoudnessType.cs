/*
 * Lists three kinds of source: audio, movie and performer.
 */
namespace GaldaNex
{
    public enum LoudnessType
    {
        AUDIO,
        MOVIE,
        PERFORMER
    }
}
