using System.Collections;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Keeps the frame time of the player, averaged over the last frames, and shows the live frame
/// rate in a label.
/// </summary>
public class UpdateStats : MonoBehaviour
{
    /// <summary>
    /// Average duration of a frame in seconds.
    /// </summary>
    public float FrameTime { get; private set; } = 1f / 60f;

    // Weight of the last frame in the running average.
    private const float Smoothing = 0.1f;

    private void Update()
    {
        if (Time.unscaledDeltaTime > 0)
        {
            FrameTime += (Time.unscaledDeltaTime - FrameTime) * Smoothing;
        }
    }

    /// <summary>
    /// Writes the frames per second in the label twice a second, until the coroutine is stopped.
    /// </summary>
    public IEnumerator LiveFps(Label label)
    {
        while (true)
        {
            if (label != null && FrameTime > 0)
            {
                label.text = Mathf.RoundToInt(1f / FrameTime).ToString();
            }
            yield return new WaitForSecondsRealtime(0.5f);
        }
    }
}
