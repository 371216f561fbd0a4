/*
 * Moves an orthographic camera toward a followed object or fixed point, animates zoom and adds a
 * vertical shake, and only calls to UpdateCamera advance any of this. SetLimit must run first,
 * since it fetches the Camera and sets the render size and world bounds that clamping uses.
 * SetTarget and SetZoom store pending state that UpdateCamera consumes. panSpeed and zoomScale
 * return to null when their motion finishes, which is what the Wait methods poll for.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class BattleCamera : MonoBehaviour
{
    [SerializeField][Disabled] Vector2Int targetSize = new Vector2Int(FluffyApp.windowW, FluffyApp.windowH);
    
    [SerializeField][Disabled] Vector2 camPos = Vector3.zero;
    [SerializeField][Disabled] RectInt limit;
    
    Vector2? targetPos = Vector2.zero;
    IMovable targetObj;
    float? panSpeed;
    bool panLinear;
    int? zoomScale;
    float? zoomSpeed;
    float vibrationWidth = 2f;
    DateTime? vibrationEndTime;

    public Camera cam { get; private set; }
    /// <summary>
    /// A followed object is aimed ahead of its center along Dir2, scaled by BodySize / 8; BodySize
    /// 32 gives an offset of Dir2 * 4.
    /// </summary>
    Vector2 CurrentTargetPos => targetObj != null
                                ? targetObj.CenterPos() + targetObj.Dir2 * ((float)targetObj.BodySize / 8f)
                                : (targetPos ?? Vector2.zero);
    public Vector2 CurrentCamPos { get => camPos;
        // Keeps the unrounded value so fractional steps accumulate, but puts the transform on
        // whole units and leaves z untouched.
        private set {
            camPos = value;
            Vector3 localPos = transform.localPosition;
            localPos.x = Mathf.Round(camPos.x);
            localPos.y = Mathf.Round(camPos.y);
            transform.localPosition = localPos;
        }
    }

    public IEnumerator WaitPan() => new WaitUntil(() => panSpeed == null);
    public IEnumerator WaitZoom() => new WaitUntil(() => zoomScale == null);
    public IEnumerator WaitPanZoom() => new WaitUntil(() => (panSpeed == null && zoomScale == null));

    /// <summary>
    /// Assigns cam, so ClampPos and UpdateZoom need this to have been called. The render texture
    /// size, or else the window size, drives the aspect and zoom math.
    /// </summary>
    public void SetLimit(RectInt limit) {
        cam = GetComponent<Camera>();
        if (cam.targetTexture != null) {
            targetSize.x = cam.targetTexture.width;
            targetSize.y = cam.targetTexture.height;
        } else {
            targetSize.x = FluffyApp.windowW;
            targetSize.y = FluffyApp.windowH;
        }
        this.limit = limit;
    }
    
    /// <summary>
    /// A panSpeed of 0 skips movement in UpdatePos, so the camera jumps to the target and the pan
    /// ends in that same update.
    /// </summary>
    public void SetTarget(IMovable target, float panSpeed = 0, bool panLinear = false) {
        this.targetObj = target;
        targetPos = null;

        this.panSpeed = panSpeed;
        this.panLinear = panLinear;
    }
    public void SetTarget(Vector2 target, float panSpeed = 0, bool panLinear = false) {
        this.targetObj = null;
        targetPos = target;

        this.panSpeed = panSpeed;
        this.panLinear = panLinear;
    }

    public void SetZoom(int scale, float? speed = null) {
        zoomScale = scale;
        zoomSpeed = speed;
    }

    public void Vibrate(float sec, float width = 2f) {
        // While a shake is active, a narrower one is ignored; an equal or wider one replaces it
        // and restarts the timer.
        if (vibrationEndTime != null && vibrationWidth > width) return;

        DateTime now = DateTime.Now;
        vibrationEndTime = now.AddSeconds(sec);
        vibrationWidth = width;
    }
    public void StopVibration() {
        vibrationEndTime = null;
    }
    
    public void UpdateCamera() {
        Vector2 targetPos = CurrentTargetPos;
        if (zoomScale != null) UpdateZoom(zoomScale.Value);
        UpdatePos(CurrentTargetPos);
    }
    
    void UpdateZoom(int scale) {
        float maxOrthoSize = targetSize.y / 2f;
        // The zoom factor is half the render height over orthographicSize; height 240 with size 60
        // gives 2. It steps toward scale by zoomSpeed, default 1.
        float orthoSize = maxOrthoSize / cam.orthographicSize;
        float rate = Mathf.MoveTowards(orthoSize, scale, zoomSpeed ?? 1f);
        cam.orthographicSize = maxOrthoSize / rate;
        // The pre-step factor is compared, so completion is seen on the update after scale is
        // reached.
        if (orthoSize == rate) {
            zoomScale = null;
            zoomSpeed = null;
        }
        
        // A zoom changes the visible extent, so the current position is clamped again.
        Vector2 pos = CurrentCamPos;
        ClampPos(ref pos);
        CurrentCamPos = pos;
    }

    void UpdatePos(Vector2 pos) {
        ClampPos(ref pos);
        if (panSpeed != null) {
            Vector2 tp = pos;
            float rate = panSpeed.Value;
            // With panLinear, rate is a distance per update; otherwise it is the Lerp fraction.
            if (rate > 0f) {
                if (panLinear) pos = Vector2.MoveTowards(CurrentCamPos, pos, rate);
                else pos = Lerp(CurrentCamPos, pos, rate, 4f);
            }
            if ((pos - tp).sqrMagnitude <= 0.00001f) {
                pos = tp;
                panSpeed = null;
            }
        } else {
            // With no active pan, the camera follows by 20% of the gap per update, stepping at
            // least 0.1.
            pos = Lerp(CurrentCamPos, pos, 0.2f, 0.1f);
        }

        if (vibrationEndTime != null) {
            double vibrationRestTime = (vibrationEndTime.Value - DateTime.Now).TotalMilliseconds;
            if (vibrationRestTime > 0) {
                // The offset is stored in camPos, so the next update's approach starts from the
                // shaken position.
                pos.y += Mathf.Round(vibrationWidth * Mathf.Sin((float)vibrationRestTime / 10f));
            } else {
                StopVibration();
            }
        }
        
        if (pos == CurrentCamPos) return;
        CurrentCamPos = pos;
    }

    /// <summary>
    /// Half-height is orthographicSize; half-width scales it by aspect: size 120 at 320x240 gives
    /// 160.
    /// </summary>
    public void ClampPos(ref Vector2 pos) {
        float maxHeight = cam.orthographicSize;
        float maxWidth = cam.orthographicSize * (float)targetSize.x / (float)targetSize.y;
        pos.x = Mathf.Clamp(pos.x, limit.xMin + maxWidth, limit.xMax - maxWidth);
        pos.y = Mathf.Clamp(pos.y, limit.yMin + maxHeight, limit.yMax - maxHeight);
    }

    Vector2 Lerp(Vector2 current, Vector2 target, float rate, float min) {
        // At distance 10 and rate 0.2 the 2-unit Lerp step is taken; below min, MoveTowards takes
        // min without overshooting, so the target is reached exactly.
        if ((target - current).magnitude * rate > min) {
            return Vector2.Lerp(current, target, rate);
        } else {
            return Vector2.MoveTowards(current, target, min);
        }
    }
}
