/*
 * Base for weather effects whose strength fades toward a target over time. StartEnv stops any
 * running spawn coroutine, sets or schedules a strength and starts the subclass's StartImpl.
 * StopEnv fades strength to zero, and Update deactivates the object once the subclass reports no
 * live particles and strength is zero.
 */
using System.Collections;
using UnityEngine;

public abstract class EnvBase : MonoBehaviour, IUpdateSync
{
    [SerializeField, Range(0, 1)]
    protected float strength = 1;

    float? reserveStrength;
    float duration = 3;
    Coroutine coroutine;

    protected abstract IEnumerator StartImpl(RectInt limit);

    protected abstract bool UpdateImpl();

    public bool UpdateEnabled { get; set; }

    void Update()
    {
        if(!UpdateEnabled)
        {
            return;
        }

        if(reserveStrength.HasValue)
        {
            // Strength moves at 1/duration per second, so a full 0 to 1 change takes duration
            // seconds; fading from 0.6 with duration 3 reaches 0 after 1.8 s.
            strength = Mathf.MoveTowards(strength, reserveStrength.Value, Time.deltaTime / duration);
            if(strength == reserveStrength.Value)
            {
                reserveStrength = null;
            }
        }

        if (!UpdateImpl() && strength == 0)
        {
            gameObject.SetActive(false);
        }
    }

    public void StartEnv(RectInt limit, float strength, float duration)
    {
        if(coroutine != null)
        {
            StopCoroutine(coroutine);
        }

        gameObject.SetActive(true);
        if(duration > 0)
        {
            reserveStrength = strength;
            this.duration = duration;
        }
        else
        {
            reserveStrength = null;
            this.strength = strength;
        }
        coroutine = StartCoroutine(StartImpl(limit));
    }

    public void StopEnv(float duration)
    {
        if (coroutine != null)
        {
            StopCoroutine(coroutine);
        }
        // A duration of zero or less stops at once, even while particles are still alive.
        if (duration <= 0)
        {
            strength = 0;
            reserveStrength = null;
            gameObject.SetActive(false);
            return;
        }

        reserveStrength = 0;
        this.duration = duration;
    }
}
