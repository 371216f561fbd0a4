using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections.Generic;

public class GameResultMenu : MonoBehaviour
{
    [SerializeField]
    private Transform party;
    /// <summary>
    /// Maximum number of thumbnails, the fox included.
    /// </summary>
    [SerializeField]
    private int num;
    [SerializeField]
    private Text pillars;
    [SerializeField]
    private Text prison;
    [SerializeField]
    private Text wall;
    [SerializeField]
    private Text hero;
    [SerializeField]
    private Image heroImage;
    [SerializeField]
    private Text beastAuth;
    [SerializeField]
    private Text aquaAuth;
    [SerializeField]
    private Text magicAuth;
    [SerializeField]
    private Text plantAuth;
    [SerializeField]
    private Text appInfo;

    [SerializeField]
    private DebugDataLoader debugLoader = new DebugDataLoader();

    // Start is called before the first frame update
    void Start()
    {
        SetupParty();
        var pillarText = $"全ての{InfoTable<CharaRace>.Instance.GetInfo(CharaRace.pillar).name}をこわした";
        // All four pillar flags are required; missing any one masks the line.
        if (!FluffySession.HasEventFlag(EventFlag.pillar0) || !FluffySession.HasEventFlag(EventFlag.pillar1) || !FluffySession.HasEventFlag(EventFlag.pillar2) || !FluffySession.HasEventFlag(EventFlag.pillar3))
        {
            pillarText = pillarText.Masked('?');
        }
        pillars.text = pillarText;

        var prisonText = "ロウヤから無事にげのびた";
        if (!FluffySession.HasEventFlag(EventFlag.lonelyParty))
        {
            prisonText = prisonText.Masked('?');
        }
        prison.text = prisonText;

        string wallText;
        // gateBreak is checked first, so with both flags set the battle text wins, and with
        // neither the mystery text is shown.
        if (FluffySession.HasEventFlag(EventFlag.gateBreak))
        {
            wallText = "門と戦って通った";
        }
        else if (FluffySession.HasEventFlag(EventFlag.gateOpen))
        {
            wallText = "門を開いて通った";
        }
        else
        {
            wallText = "ナゾの方法で門を通った";
        }
        wall.text = wallText;

        // The hero's portrait is shown whether or not the hero joined; only the text is masked.
        heroImage.sprite = GetCharaSprite(UniqueID.hero);
        var heroText = $"{UniqueID.hero.Name()}を仲間にした";
        if (!FluffySession.HasEventFlag(EventFlag.joinedHero))
        {
            heroText = heroText.Masked('?');
        }
        hero.text = heroText;
        beastAuth.text = GetAuthText(CharaFamily.beast);
        aquaAuth.text = GetAuthText(CharaFamily.aqua);
        magicAuth.text = GetAuthText(CharaFamily.magic);
        plantAuth.text = GetAuthText(CharaFamily.plant);

        appInfo.text = $"{FluffyApp.Title}  ver.{FluffyApp.GetVersionString()}  {FluffyApp.Copyrights}";
    }
    Sprite GetCharaSprite(UniqueID unique)
    {
        return CharaLoader.Sp.GetSprites(UniqueIDExt.Race(unique)).miniPoses[MiniPose.mid];
    }
    string GetAuthText(CharaFamily family)
    {
        var s = $"{InfoTable<CharaFamily>.Instance.GetInfo(family).name}のシンライを得た";
        // A family with no auth key always shows its line masked.
        var key = family.AuthKey();
        if (key.HasValue && FluffySession.HasEventFlag(key.Value))
        {
            return s;
        }
        return s.Masked('?');
    }
    void SetupParty()
    {
        var races = new List<CharaRace>();
        // The fox always comes first, then the strongest members other than fluffy by CalcPower
        // fill up to num slots, so num 5 gives the fox plus the top four.
        races.Add(CharaRace.fox);
        races.AddRange(FluffySession.ActiveTeam.members.Where(c => c.unique != UniqueID.fluffy).OrderByDescending(m => BattleMath.CalcPower(in m)).Select(m => m.Race).Take(num - races.Count));

        // Inactive thumbnails are included so they can be reused; the first one is the resize
        // template, so at least one must exist.
        var thumbs = new List<CharaThumbnail>(party.GetComponentsInChildren<CharaThumbnail>(true));
        Util.ResizeItems(ref thumbs, races.Count, thumbs[0], party);
        for (int i = 0; i < thumbs.Count; ++i)
        {
            // Every thumbnail uses the Happy2 pose of its race.
            thumbs[i].sprite = CharaLoader.Sp.GetSprites(races[i]).poses[Pose.Happy2];
        }
    }
}
