/*
 * Plays a cut-in banner for a character. It sets the pose sprite, the team palette and the name,
 * plays a sound, then sweeps the banner across the window over duration seconds while its height
 * swells and shrinks, and finally deactivates it. Show is a coroutine that advances on fixed
 * updates, so callers must start or yield it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class CutInEffect : MonoBehaviour
{
    [SerializeField] private float duration = 2f;
    [SerializeField] private float bounce = 0.1f;
    [SerializeField] Image backImage = default;
    [SerializeField] Image iconImage = default;
    [SerializeField] Text nameText = default;

    public IEnumerator Show(IMember chara, string name, Pose pose)
    {
        var rect = GetComponent<RectTransform>();
        var team = chara.Team.PartyColor;
        // Player-team banners sweep in one horizontal direction and all others in the opposite
        // one.
        int direction = team == PartyColor.player ? 1 : -1;
        var sp = CharaLoader.Sp.GetSprites(chara.OrgData.Race);
        iconImage.sprite = sp.poses[pose];
        iconImage.material = CharaLoader.Instance.GetPaletteMaterial(team);

        var iconPos = iconImage.transform.localPosition;
        iconPos.y = pose == Pose.Happy2 ? -32 : 32;
        iconImage.transform.localPosition = iconPos;
        
        nameText.text = name;

        SoundPlayer.Ring(SE.cutin, 1, 0);
        gameObject.SetActive(true);

        Vector2 pos = new Vector2(FluffyApp.windowW, 0);
        var wait = new WaitForFixedUpdate();
        // t runs from -1 to 1, a span of 2, and each step adds 2/duration per second, so the sweep
        // lasts duration seconds.
        float t = -1;
        while (t < 1)
        {
            t = Mathf.MoveTowards(t, 1, Time.fixedDeltaTime * 2 / duration);
            float p = t * t;
            float k = p * p;
            // With k = t⁴, x = (1+bounce)·t⁹ − bounce·t, which gives -1 at t=-1, 0 at t=0 and 1 at
            // t=1. Near the centre the linear term dominates, so the banner lingers there with a
            // small reverse drift scaled by bounce. Height (1−k)·120 is 0 at both ends and 120 at
            // the middle.
            float x = (1 + bounce) * k * k * t - bounce * t;
            pos.x = -FluffyApp.windowW * x * direction;
            rect.anchoredPosition = pos;
            rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, (1 - k) * 120);

            yield return wait;
        }
        
        gameObject.SetActive(false);
    }
}
