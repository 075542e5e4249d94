using UnityEngine;

/// <summary>
/// Level meter of the AudioSource beside it: the RMS level of each channel of what it is playing,
/// in dB (0 dB = full scale), from MinDB (silence) up. Read by the Audio Meter window.
/// </summary>
public class AudioMeter : MonoBehaviour
{
    public const float MinDB = -80f;
    // Numero di campioni letti a ogni frame
    public int SampleCount = 1024;

    public float LeftDB { get; protected set; } = MinDB;
    public float RightDB { get; protected set; } = MinDB;

    private AudioSource audioSource;
    private float[] samples;

    private void Awake()
    {
        audioSource = GetComponent<AudioSource>();
        samples = new float[SampleCount];
    }

    private void Update()
    {
        if (audioSource == null)
            audioSource = GetComponent<AudioSource>();
        if (audioSource == null || !audioSource.isPlaying)
        {
            LeftDB = RightDB = MinDB;
            return;
        }
        LeftDB = ChannelDB(0);
        RightDB = ChannelDB(1);
    }

    private float ChannelDB(int channel)
    {
        audioSource.GetOutputData(samples, channel);
        float sum = 0f;
        for (int i = 0; i < samples.Length; i++)
            sum += samples[i] * samples[i];
        float rms = Mathf.Sqrt(sum / samples.Length);
        if (rms <= 0f)
            return MinDB;
        return Mathf.Max(MinDB, 20f * Mathf.Log10(rms));
    }
}
