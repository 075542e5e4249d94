using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the legacy animations found under an imported object as one sequence: each Animation
/// component is a step, played forward from the first or backward from the last.
/// </summary>
public class IVE_AnimatorManager : MonoBehaviour
{
    public List<Animation> IVE_Sequence = new List<Animation>();
    public int IndexPlaying = 0;

    private void Awake()
    {
        IVE_Sequence = new List<Animation>(GetComponentsInChildren<Animation>(true));
    }

    public bool HasLoop()
    {
        foreach (var animation in IVE_Sequence)
        {
            if (animation.clip != null && animation.clip.wrapMode == WrapMode.Loop)
            {
                return true;
            }
        }
        return false;
    }

    public void PlayAnimation(AnimationPlayMode mode)
    {
        switch (mode)
        {
            case AnimationPlayMode.FORWARD:
                PlayForward();
                break;
            case AnimationPlayMode.STOP:
                Stop();
                break;
            case AnimationPlayMode.RESET:
                Reset();
                break;
        }
    }

    public void PlayForward()
    {
        Play(1f);
    }

    public void PlayBackward()
    {
        Play(-1f);
    }

    private void Play(float speed)
    {
        foreach (var animation in IVE_Sequence)
        {
            if (animation.clip == null)
            {
                continue;
            }
            var state = animation[animation.clip.name];
            state.speed = speed;
            if (speed < 0 && state.time <= 0)
            {
                state.time = state.length;
            }
            animation.Play();
        }
    }

    /// <summary>
    /// Plays the steps one after the other from IndexPlaying to the last one.
    /// </summary>
    public IEnumerator PlayForwardCoroutine()
    {
        for (; IndexPlaying >= 0 && IndexPlaying < IVE_Sequence.Count; IndexPlaying++)
        {
            yield return PlayStep(IVE_Sequence[IndexPlaying], 1f);
        }
    }

    /// <summary>
    /// Plays the steps backward from IndexPlaying to the first one.
    /// </summary>
    public IEnumerator PlayBackwardCoroutine()
    {
        for (; IndexPlaying >= 0 && IndexPlaying < IVE_Sequence.Count; IndexPlaying--)
        {
            yield return PlayStep(IVE_Sequence[IndexPlaying], -1f);
        }
    }

    private IEnumerator PlayStep(Animation animation, float speed)
    {
        if (animation.clip == null)
        {
            yield break;
        }
        var state = animation[animation.clip.name];
        state.speed = speed;
        state.time = speed < 0 ? state.length : 0;
        animation.Play();
        while (animation.isPlaying)
        {
            yield return null;
        }
    }

    public void Stop()
    {
        foreach (var animation in IVE_Sequence)
        {
            animation.Stop();
        }
    }

    /// <summary>
    /// Stops every step and puts it back at its first frame.
    /// </summary>
    public void Reset()
    {
        IndexPlaying = 0;
        SetTime(0);
        Stop();
    }

    /// <summary>
    /// Shows every step at the given time in seconds, as the timeline scrubs it.
    /// </summary>
    public void SetTime(float time)
    {
        foreach (var animation in IVE_Sequence)
        {
            if (animation.clip == null)
            {
                continue;
            }
            var state = animation[animation.clip.name];
            state.enabled = true;
            state.time = Mathf.Clamp(time, 0, state.length);
            animation.Sample();
            state.enabled = false;
        }
    }
}
