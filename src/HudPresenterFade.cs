/*
 * Fades a CanvasGroup and slides from the origin with eased curves. With p = 1 − Progress, alpha
 * is 1 − p² and position is org − p²·slide. For example, Progress 0.5 gives alpha 0.75 and a
 * quarter of slide.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class HudPresenterFade : HudPresenter
{
    CanvasGroup group;
    public Vector3 slide = Vector3.zero;

    Vector3? org;
    float? progress;

    void Start()
    {
        group = GetComponent<CanvasGroup>();
        // An origin set earlier by ResetOrigin is kept; otherwise the current position becomes the
        // origin.
        if (org == null)
        {
            ResetOrigin();
        }
        // Before Start, the setter only stores the value; here it is applied to alpha.
        group.alpha = progress.GetValueOrDefault();
    }

    public override void ResetOrigin()
    {
        org = transform.localPosition;
    }

    protected override float Progress { 
        get => progress.GetValueOrDefault(); 
        set {
            float p = 1 - value;
            if (org != null)
            {
                transform.localPosition = org.Value - p * p * slide;
            }
            if (group != null)
            {
                group.alpha = 1 - p * p;
            }
            progress = value;
        }
    }
}
