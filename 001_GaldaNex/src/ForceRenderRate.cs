// Limits the frame rate by waiting at the end of each frame until the next frame is due
// Can be set to run at a free rate instead
using System.Collections;
using UnityEngine;

public class ForceRenderRate : MonoBehaviour
{
    public float Rate { get; protected set; } = 50f;
    public bool FreeRate { get; protected set; }
    private float currentFrameTime;

    public const float MaxFrameRate = 120f;
    private IEnumerator coroutine;

    private void Start()
    {
        // Unity's own frame cap is switched off so that the pacing coroutine alone sets the frame
        // rate.
        Application.targetFrameRate = -1;
        GetPlayerPrefs();
        coroutine = WaitForNextFrame();
        // Reset runs as a coroutine because it waits one frame before it restarts the pacing loop.
        StartCoroutine(Reset());
    }

    public void Set(bool freeRate, float rate = 50f)
    {
        // Rates are held between 20 and 120, so 200 becomes 120 and 10 becomes 20.
        rate = Mathf.Clamp(rate, 20f, MaxFrameRate);
        FreeRate = freeRate;
        Rate = rate;
        SetPlayerPrefs();
        StartCoroutine(Reset());
    }

    public float GetRatePref()
    {
        if (PlayerPrefs.HasKey("RenderRate"))
            return PlayerPrefs.GetFloat("RenderRate");
        return 50f;
    }

    public bool GetFreeRatePref()
    {
        return PlayerPrefs.HasKey("RenderFreeRate") && PlayerPrefs.GetInt("RenderFreeRate") != 0;
    }

    private void SetPlayerPrefs()
    {
        PlayerPrefs.SetInt("RenderFreeRate", FreeRate ? 1 : 0);
        PlayerPrefs.SetFloat("RenderRate", Rate);
    }

    private void GetPlayerPrefs()
    {
        FreeRate = GetFreeRatePref();
        Rate = GetRatePref();
    }
    
    private IEnumerator Reset()
    {
        // In free mode the pacing loop stays stopped.
        StopCoroutine(coroutine);
        if (FreeRate)
            yield break;

        yield return null;
        // It is stopped again after the wait, so a Reset that also restarted it within that frame
        // does not leave two loops running on the same enumerator.
        StopCoroutine(coroutine);
        // The schedule restarts from the current time, so the loop does not try to catch up on
        // time that passed while it was stopped.
        currentFrameTime = Time.realtimeSinceStartup;
        StartCoroutine(coroutine);
    }

    private IEnumerator WaitForNextFrame()
    {
        while (true)
        {
            yield return new WaitForEndOfFrame();
            // Each deadline moves one period past the previous deadline rather than past the
            // current time, for example 20 ms at 50, so the gaps between frames do not drift.
            currentFrameTime += 1.0f / Rate;
            float t = Time.realtimeSinceStartup;
            // The thread sleeps until 10 ms before the deadline and the loop below spins for the
            // rest, so a deadline 15 ms away gives a 5 ms sleep.
            float sleepTime = currentFrameTime - t - 0.01f;
            if (sleepTime > 0)
                System.Threading.Thread.Sleep((int)(sleepTime * 1000));
            while (t < currentFrameTime)
                t = Time.realtimeSinceStartup;
        }
    }
}
