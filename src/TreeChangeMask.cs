/*
 * Moves a SpriteMask's alpha cutoff between a hidden value (start) and a shown value (goal),
 * either instantly or over a given time through a coroutine. The mask is fetched lazily, so Show
 * may run before Start.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(SpriteMask))]
public class TreeChangeMask : MonoBehaviour
{
    [SerializeField] float  start = 0f;
    [SerializeField] float  goal  = 1f;
    SpriteMask      mask    = null;

    public void Show(bool show, float sec = 0f)
    {
        if (mask == null)
        {
            mask = GetComponent<SpriteMask>();
        }
        // The object is activated first, because the coroutine below needs an active object;
        // hiding also leaves the object active.
        gameObject.SetActive(true);
        float value = show ? goal : start;
        if (sec > 0f)
        {
            // showならstartから始める。gameObject.SetActiveとの兼ね合いで。
            if (show)
            {
                // A timed show first does an instant hide, which resets the cutoff to start so the
                // fade begins from the hidden value.
                Show(false);
            }
            StartCoroutine(Play(value, sec));
        }
        else
        {
            mask.alphaCutoff = value;
        }
    }

    IEnumerator Play(float target, float sec)
    {
        // For durations over one second, the first second is spent waiting and the fade takes the
        // rest: sec 3 gives a 1 s wait, then a 2 s fade.
        if (sec > 1f)
        {
            yield return new WaitForSeconds(1f);    // このスクリプトの親オブジェクトが1秒待ってからなので。
            sec -= 1f;
        }
        float cutoff = mask.alphaCutoff;
        while (cutoff != target)
        {
            // The step is deltaTime/sec, so a full 0→1 span takes sec seconds. MoveTowards lands
            // exactly on target, which ends the loop.
            cutoff = Mathf.MoveTowards(cutoff, target, Time.deltaTime / sec);
            mask.alphaCutoff = cutoff;
            yield return null;
        }
    }
}
