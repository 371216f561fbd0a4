/*
 * Shows a small status icon for one battle character. Setup stores the character, lays out the bar
 * for master or side, caches the fine and pinch icons and the palette material, then draws once.
 * FixedUpdate redraws only when the health level changes while the character is alive, swapping
 * the icon and raising it one unit when the level is not fine. Setup must run only once per
 * instance, because Dictionary.Add throws on duplicate keys.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CharaStatusBar : MonoBehaviour
{
  readonly Dictionary<HealthLevel, Sprite> icons = new Dictionary<HealthLevel, Sprite>();
  readonly ChangeDetector<HealthLevel> levelDetector = new ChangeDetector<HealthLevel>(HealthLevel.dead);
  [SerializeField] Image miniImage = null;
  [SerializeField] LifeBar lifeBar = null;
  [SerializeField] Color playerColor = default;
  [SerializeField] Color enemyColor = default;
  BattleChara target;
  Vector3 baseLocalPos;

  public bool IsMaster { get; private set; }

  public void Setup(BattleChara target, bool isMaster, bool invert)
  {
    this.target = target;
    IsMaster = isMaster;
    name = target.name;

    SetLayout(invert);

    // アイコンは一回作っておく
    var sp = CharaLoader.Sp.GetSprites(target.OrgData.Race);
    icons.Add(HealthLevel.fine, sp.miniPoses[MiniPose.icon]);
    icons.Add(HealthLevel.pinch, sp.miniPoses[MiniPose.pinch]);
    miniImage.material = CharaLoader.Instance.GetPaletteMaterial(target.Team.PartyColor);

    baseLocalPos = miniImage.transform.localPosition;

    lifeBar.Setup(target);
    UpdateAppearance();
  }

  void SetLayout(bool invert)
  {
    if (IsMaster)
    {
      // Master bars get a fixed 18×21 size; invert mirrors the mini image and picks the enemy
      // color.
      GetComponent<RectTransform>().sizeDelta = new Vector2(18, 21);
    }
    miniImage.transform.localScale = new Vector3(invert ? -1 : 1, 1, 1);
    GetComponent<Image>().color = invert ? enemyColor : playerColor;
  }

  void FixedUpdate()
  {
    if (target == null) return;
    UpdateAppearance();
  }

  void UpdateAppearance()
  {
    if (!levelDetector.Update(target.Health.Level)) return;
    // The level is recorded before the alive check, so a dead character keeps its last icon.
    if (!target.State.IsAlive()) return;

    miniImage.sprite = icons[levelDetector.Value];
    var p = baseLocalPos;
    if (levelDetector.Value != HealthLevel.fine)
    {
      // Any level other than fine lifts the icon one unit above where it was at Setup.
      p.y++;
    }
    miniImage.transform.localPosition = p;
  }

  public bool IsTarget(IMember m)
  {
    return target == m;
  }
}
