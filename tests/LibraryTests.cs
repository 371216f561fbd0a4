using System;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using Xunit;

// Job 15: the library menu's pages over InfoTable<T>, the known lists of SystemSaveData and the selected locale.
public class LibraryTests : TestGame
{
    static Keyboard kb => Keyboard.current;

    public override void Dispose()
    {
        base.Dispose();
        LocalizationSettings.SelectedLocale = Locale.CreateLocale("ja"); // InfoTables are singletons: back to ja, from the shipped files
    }

    // Each serialized label, image or panel of a page is a child object holding it, filled the same way.
    static void Fill(Component c)
    {
        for (var t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (f.IsDefined(typeof(SerializeField)) && typeof(Component).IsAssignableFrom(f.FieldType) && f.GetValue(c) == null)
                {
                    var part = OptionTests.Add(c.gameObject, f.Name, f.FieldType);
                    f.SetValue(c, part);
                    if (part is FormationPositions) OptionTests.Add<FormationPosIcon>(part.gameObject, "0").gameObject.AddComponent<Outline>();
                    Fill(part);
                }
    }

    // The library scene: a tab per page; a page fades in and lists one row (cloned for each entry) in a scroll view.
    static GameObject Library(params Type[] pages)
    {
        Prefabs.AddSoundPlayer();
        new GameObject("EventSystem").AddComponent<EventSystem>();
        var menu = new GameObject("Library", typeof(LibraryMenu));
        menu.SetActive(false);
        foreach (var type in pages)
        {
            var page = OptionTests.Add<HudPresenterFade>(menu, type.Name);
            OptionTests.Add<Image>(menu, type.Name + " tab").gameObject.AddComponent<LibraryTab>().Set("page", page);
            var list = OptionTests.Add<ScrollContainer>(OptionTests.Add<RectTransform>(page.gameObject, "view").gameObject, "list");
            list.gameObject.AddComponent<SelectableAutoNavigator>();
            OptionTests.Add<Text>(list.gameObject, "row").gameObject.AddComponent<SelectableItem>();
            var p = page.gameObject.AddComponent(type).Set("itemContainer", list);
            if (p is RaceLibraryPage) p.Set("spriteMaterial", new Material(list.GetComponentInChildren<Text>(true).material));
            Fill(p);
        }
        menu.SetActive(true);
        return menu;
    }

    static string Row(GameObject menu, string page, string key) => menu.transform.Find(page + "/view/list/" + key)?.GetComponent<Text>().text;

    [Fact]
    public void EachPageListsTheNamesAndMasksWhatIsNotKnown()
    {
        Engine.AddAsset("chara_mouse", new Texture2D(128, 160)); // sprite sheets of the first race and unique
        Engine.AddAsset("chara_fox", new Texture2D(128, 160));
        SystemSaveData.SetCharaKnown(new CharaData { _race = CharaRace.fox, unique = UniqueID.fluffy });
        SystemSaveData.SetSkillKnown(SkillID.atkAllDown);
        SystemSaveData.SetItemKnown(ItemID.bow);
        SystemSaveData.SetCommandKnown(BattleCommand.escape);
        var menu = Library(typeof(RaceLibraryPage), typeof(SkillLibraryPage), typeof(ItemLibraryPage), typeof(UniqueLibraryPage),
            typeof(FormationLibraryPage), typeof(CommandLibraryPage), typeof(HintLibraryPage));
        Engine.Step();

        // page, a known entry and its name, an unknown one (masked), one not listed
        var table = new (string page, string known, string name, string unknown, string left)[]
        {
            ("RaceLibraryPage", "fox", "キツネ", "mouse", "tentacle"),
            ("SkillLibraryPage", "atkAllDown", "みんなATKダウン", "atkAllUp", "none"),
            ("ItemLibraryPage", "bow", "ユミ", "woolHat", "none"),
            ("UniqueLibraryPage", "fluffy", "コハク", "hero", "jelly"),
            ("FormationLibraryPage", "boardF", "よこならび・前", null, null),
            ("CommandLibraryPage", "escape", "にげろ", "formation", "none"),
            ("HintLibraryPage", "rule", "ルール", null, "none"),
        };
        foreach (var (page, known, name, unknown, left) in table)
        {
            Assert.True(menu.transform.Find(page).gameObject.activeSelf, page);
            Assert.Equal(name, Row(menu, page, known));
            if (unknown != null) Assert.Matches("^\\?+$", Row(menu, page, unknown));
            else Assert.DoesNotContain(menu.transform.Find(page + "/view/list").GetComponentsInChildren<Text>(), t => t.text.StartsWith("?"));
            if (left != null) Assert.True(Row(menu, page, left) == null, page + " lists " + left);
            kb.Press(Key.P); // page right
            Engine.Step();
            kb.Release(Key.P);
            for (int i = 0; i < 20; i++) Engine.Step();
        }
        Assert.True(menu.transform.Find("RaceLibraryPage").gameObject.activeSelf); // paged round to the first
        Assert.Equal("???????????", menu.transform.Find("RaceLibraryPage/descText").GetComponent<Text>().text); // mouse, selected
        Assert.Equal("ユミ", menu.transform.Find("ItemLibraryPage/nameText").GetComponent<Text>().text);       // bow, the first item
    }

    [Fact]
    public void NamesFollowTheLocaleAndAMissingEnglishPairFallsBackToJapanese()
    {
        var items = InfoTable<ItemID>.Instance;
        Assert.Equal("ユミ", items.GetInfo(ItemID.bow).name);
        LocalizationSettings.SelectedLocale = Locale.CreateLocale("en");
        Assert.Equal(("Bow", "A rabbit holding it becomes a bow rabbit. ATK+2"), (items.GetInfo(ItemID.bow).name, items.GetInfo(ItemID.bow).description));
        LocalizationSettings.SelectedLocale = Locale.CreateLocale("fr"); // no such language: ja
        Assert.Equal("ユミ", items.GetInfo(ItemID.bow).name);

        LocalizationSettings.SelectedLocale = Locale.CreateLocale("en");
        SystemSaveData.SetItemKnown(ItemID.woolHat);
        var menu = Library(typeof(ItemLibraryPage)); // a page opened in en lists the en names
        Engine.Step();
        Assert.Equal(("Wool Hat", "???"), (Row(menu, "ItemLibraryPage", "woolHat"), Row(menu, "ItemLibraryPage", "bow")));

        // A hint file whose entry has no English pair (in place of the shipped one, for this test only).
        Engine.AddAsset("texts/_ItemID", new TextAsset(Encoding.UTF8.GetBytes("bow\n\tユミ\n\tせつめい\nwoolHat\n\tぼうし\n\tあたたかい\n\tHat\n\tWarm.\n")));
        LocalizationSettings.SelectedLocale = Locale.CreateLocale("en");
        Assert.Equal(("ユミ", "せつめい", "Hat"), (items.GetInfo(ItemID.bow).name, items.GetInfo(ItemID.bow).description, items.GetInfo(ItemID.woolHat).name));
    }
}
