/*
 * Eases a Vector3 from one value to another over a duration, passing each step to a callback from
 * FixedUpdate and calling a finish callback at the end. ValueTo reuses or adds the component and
 * restarts it, replacing any tween in progress; its return value is always zero.
 */
using System;
using UnityEngine;

public class Tween : MonoBehaviour
{
    // End parameters of tween
    private Vector3 from;
    private Vector3 to;
    private float duration;
    private Action<Vector3> update;
    private Action finish;

    // Current time
    private float elapsedtime;
    
    private bool working;

    public static Vector3 ValueTo(GameObject obj, Vector3 from, Vector3 to, float duration, Action<Vector3> update = null, Action finish = null)
    {
        Tween tween = obj.GetComponent<Tween>();
        if (!tween)
            tween = obj.AddComponent<Tween>();
        tween.elapsedtime = 0;
        tween.working = true;
        tween.enabled = true;

        tween.from = from;
        tween.to = to;
        tween.duration = duration;
        tween.update = update;
        tween.finish = finish;

        return Vector3.zero;
    }

    /// <summary>
    /// Quadratic ease-out: at half the duration it returns start plus 0.75 of the change, since
    /// 0.5·(0.5−2)·−1 is 0.75.
    /// </summary>
    private static Vector3 QuadOut(Vector3 start, Vector3 end, float duration, float elapsedTime)
    {
        if (elapsedTime >= duration)
            return end;

        return (elapsedTime / duration) * (elapsedTime / duration - 2) * -(end - start) + start;
    }

    private void FixedUpdate()
    {
        if (this.working)
        {
            this.elapsedtime += Time.deltaTime;
            var target = QuadOut(this.from, this.to, this.duration, this.elapsedtime);
            if (this.update != null)
                this.update(target);

            // On completion the component disables itself before the finish callback runs.
            if (this.elapsedtime >= duration)
            {
                this.working = false;
                enabled = false;
                if (this.finish != null)
                    this.finish();
            }
        }
    }
}
