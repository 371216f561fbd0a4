/*
 * Plays the battle start call. A camera feed for each team slides in from the screen edges, a
 * banner with the place name and objective plays, and the feeds slide back out. Setup must come
 * first, to aim the cameras and fill the labels. StartCall then activates the objects and runs
 * Call, which deactivates them again at its end. FixedUpdate keeps both cameras updating while the
 * object is active. Setting UpdateEnabled to false stops a running call.
 */
using UnityEngine;
using UnityEngine.UI;

public class StartCaller : MonoBehaviour, IUpdateSync
{
    [SerializeField] private BattleCamera playerCamera    = default;
    [SerializeField] private RawImage     playerImage     = default;
    [SerializeField] private BattleCamera enemyCamera     = default;
    [SerializeField] private RawImage     enemyImage      = default;
    [SerializeField] private HudPresenter presenter       = default;
    [SerializeField] private Text         nameLabel       = default;
    [SerializeField] private Text         requireLabel    = default;

    private Coroutine callCoroutine;

    public bool UpdateEnabled
    {
        get => enabled;
        set
        {
            // Only disabling stops the coroutine; enabling again does not resume it.
            if (callCoroutine != null && ! value)
            {
                StopCoroutine(callCoroutine);
            }
            enabled = value;
        }
    }


    public void Setup(BattleField field, StoryData.Battle battle, string require, TeamObject playerTeam, TeamObject enemyTeam)
    {
        playerCamera.SetLimit(field.Limit);
        enemyCamera .SetLimit(field.Limit);

        playerCamera.SetTarget(playerTeam.Master, 0, false);
        // The enemy camera follows the first active enemy. With no active enemy, its target is not
        // set here.
        if (enemyTeam.ActiveCharas.Count > 0)
        {
            enemyCamera .SetTarget(enemyTeam.ActiveCharas[0], 0, false);
        }

        // Objective priority: an explicit require text first, then the enemy master (unique boss,
        // pillar, or plain leader), then a defeat-all message if any enemies are active. Otherwise
        // the label keeps its previous text.
        if (require != null)
        {
            requireLabel.text = require;
        }
        else if (enemyTeam.Master != null)
        {
            var chara = enemyTeam.Master;
            if (chara.OrgData.unique != UniqueID.none && chara.OrgData.Race.IsBoss())
            {
                requireLabel.text = $"{chara.OrgData.name} をたおせ！";
            }
            else if (chara.OrgData.Race == CharaRace.pillar)
            {
                requireLabel.text = $"{SingletonBehaviour<InfoTable<CharaRace>>.Instance.GetInfo(CharaRace.pillar).name}をこわせ！";
            }
            else
            {
                requireLabel.text = "リーダーをたおせ！";
            }
        }
        else if (enemyTeam.ActiveCharas.Count > 0)
        {
            requireLabel.text = "全員たおせ！";
        }

        // The place name comes from the battle's grandparent Place, reached through the Parent
        // links that StoryData.Normalized sets. A non-empty subTitle is appended after a space.
        var name = SingletonBehaviour<InfoTable<PlaceID>>.Instance.GetInfo(battle.Parent.Parent.id).name;
        if (battle.subTitle != null && battle.subTitle.Length > 0)
        {
            name += " " + battle.subTitle;
        }
        nameLabel.text = name;
    }

    public void StartCall()
    {
        gameObject.SetActive(true);
        playerCamera.gameObject.SetActive(true);
        enemyCamera .gameObject.SetActive(true);
        callCoroutine = StartCoroutine(Call());
    }

    private System.Collections.IEnumerator Call()
    {
        UpdateImage(0);
        // The real-time waits do not depend on Time.timeScale, while the slide loops step by
        // fixedDeltaTime once per fixed update.
        yield return new WaitForSecondsRealtime(0.5f);

        SoundPlayer.Ring(SE.fight);

        float progress = 0;
        while (progress < 1)
        {
            // The slide-in takes half a second of fixed steps. The slide-out, at 10 per second,
            // takes a tenth.
            progress = Mathf.MoveTowards(progress, 1, Time.fixedDeltaTime * 2);
            UpdateImage(progress);
            yield return new WaitForFixedUpdate();
        }

        presenter.Play(true, true);    // 横スクロール開始
        // Waits at least two seconds, then until the presenter finishes, then another half second
        // before sliding out.
        yield return new WaitForSecondsRealtime(2);
        yield return new WaitUntil(() => !presenter.IsPlaying);
        yield return new WaitForSecondsRealtime(0.5f);

        while (progress > 0)
        {
            progress = Mathf.MoveTowards(progress, 0, Time.fixedDeltaTime * 10);
            UpdateImage(progress);
            yield return new WaitForFixedUpdate();
        }

        gameObject      .SetActive(false);
        playerCamera    .gameObject.SetActive(false);
        enemyCamera     .gameObject.SetActive(false);
    }

    private void UpdateImage(float progress)
    {
        float w = FluffyApp.windowW / 2 + 8;
        float offset = 0;
        // camPos = Lerp(w, 0, progress^4). At progress 0.5 this gives 0.0625, so the images have
        // covered only about 6% of the distance at mid-slide and arrive quickly at the end.
        float camPos = Mathf.Lerp(w, offset, Mathf.Pow(progress, 4));

        playerImage .rectTransform.anchoredPosition = new Vector2(-camPos, 0);
        enemyImage  .rectTransform.anchoredPosition = new Vector2( camPos, 0);
    }

    private void FixedUpdate()
    {
        playerCamera.UpdateCamera();
        enemyCamera .UpdateCamera();
    }
}
