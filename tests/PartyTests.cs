using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

public class PartyTests : TestGame
{
    PartyMenu menu;
    TmpMessage tmp;
    string Msg => tmp.GetComponentInChildren<Text>(true).text;
    static List<CharaData> Party => FluffySession.PartyMembers;

    public PartyTests()
    {
        MenuScene.Boot();
        MenuScene.Prefab<ChoiceDialog>();
        MenuScene.Prefab<MemberChoiceDialog>();
        FluffySession.Initialize(FluffySession.GameMode.story);
    }

    static void Add(CharaRace race, int count)
    {
        for (int i = 0; i < count; i++) FluffySession.PartyUpdateMember(CharaLoader.D.MakeCharaData(race, 3));
    }

    T Sub<T>(PartyMenu.SubMenuType type, int windowItems = 0) where T : PartySubMenuBase
    {
        var sub = MenuScene.Make<T>(menu.transform);
        MenuScene.Make<PartyMenuItem>(menu.transform).Set("type", type).Set("menu", sub);
        if (windowItems == 0) return sub;
        var w = sub.GetComponentInChildren<SubMenuWindow>(true);
        w.gameObject.AddComponent<HudPresenterFade>();
        w.gameObject.AddComponent<AutoCursor>();
        for (int i = 0; i < windowItems; i++) MenuScene.Make<SubMenuItem>(w.transform);
        return sub;
    }

    static Transform List(Component menu)
    {
        var list = menu.GetComponentInChildren<ScrollContainer>(true);
        list.gameObject.AddComponent<SelectableAutoNavigator>();
        return list.transform;
    }

    // The party edit overlay as its scene holds it: PartyMenu over its five menu items, each sub menu with its row templates.
    void Open()
    {
        menu = MenuScene.Make<PartyMenu>(null, false);
        tmp = menu.GetComponentInChildren<TmpMessage>(true);
        var member = Sub<PartyMemberMenu>(PartyMenu.SubMenuType.member, 4);
        MenuScene.Make<CharaSummaryItem>(member.GetComponentInChildren<ScrollContainer>(true).transform).gameObject.AddComponent<SelectableItem>();
        member.GetComponentInChildren<CharaShortInfo>(true).gameObject.AddComponent<AutoCursor>();
        Sub<PartyTeamMenu>(PartyMenu.SubMenuType.team);
        var formation = Sub<PartyFormationMenu>(PartyMenu.SubMenuType.formation, 3);
        MenuScene.Make<FormationItem>(List(formation));
        var icon = MenuScene.Make<FormationPosIcon>(formation.GetComponentInChildren<FormationPositions>(true).transform).gameObject;
        icon.AddComponent<Outline>();
        icon.AddComponent<SelectableItem>();
        var equip = Sub<PartyEquipMenu>(PartyMenu.SubMenuType.equip);
        var items = List(equip);
        items.gameObject.AddComponent<GridLayoutGroup>();
        MenuScene.Item(items);
        MenuScene.Make<Image>(equip.GetComponentInChildren<RacesContainer>(true).transform);
        var commands = Sub<PartyCommandMenu>(PartyMenu.SubMenuType.commands);
        MenuScene.Make<Image>(commands.GetComponentInChildren<RacesContainer>(true).transform);
        var cmd = MenuScene.Make<BattleCommandItem>(List(commands));
        MenuScene.Add<BattleCommandPanel>(cmd);
        MenuScene.Add<CommandSwitchable>(cmd);
        menu.gameObject.SetActive(true);
        MenuScene.Run(() => false, 5);
    }

    SelectableItem Summary(int id) => menu.GetComponentsInChildren<CharaSummaryItem>().First(s => s.ID == id).GetComponent<SelectableItem>();

    static int Seat(int id) => Party.Find(m => m.id == id).formIdx;
    void Click(PartyMenu.SubMenuType type) => menu.OnMenuClick(menu.GetComponentsInChildren<PartyMenuItem>(true).First(i => i.Type == type));
    SelectableItem Icon(int seat) => menu.GetComponentInChildren<FormationPositions>(true).PosIcons[seat].GetComponent<SelectableItem>();

    // Member menu (Right from the main menu, then OK on a member and OK on a row of its window): the leader can neither sit out nor
    // leave; a benched member joins only while a seat is free; sitting out closes the gap; leaving needs the choice confirmed.
    [Fact]
    public void MemberMenuSeatsWithinTheTeamAndKeepsTheLeader()
    {
        Add(CharaRace.rabbit, FluffyApp.MaxTeam);
        Open();
        MenuScene.Tap(Key.D, Key.Space, Key.Space, Key.W, Key.Space, Key.Escape);
        Assert.Equal((0, FluffyApp.MaxTeam + 1), (Seat(0), Party.Count));

        Summary(30).Select();
        MenuScene.Tap(Key.Space, Key.S, Key.Space);
        Assert.Equal(-1, Seat(30));
        Assert.Equal($"戦うメンバーがいっぱいです (最大{FluffyApp.MaxTeam})", Msg);
        Summary(5).Select();
        MenuScene.Tap(Key.Space, Key.Space);
        Assert.Equal((-1, 5, 28), (Seat(5), Seat(6), Seat(29)));
        Summary(30).Select();
        MenuScene.Tap(Key.Space, Key.Space);
        Assert.Equal(29, Seat(30));

        Summary(6).Select();
        MenuScene.Tap(Key.Space, Key.W, Key.Space, Key.Space);
        Assert.Equal(5, Seat(6));
        MenuScene.Tap(Key.Space, Key.Space, Key.W, Key.Space);
        Assert.DoesNotContain(Party, m => m.id == 6);
        Assert.Equal((5, 28, 1), (Seat(7), Seat(30), FluffySession.StoredSouls.Count));

        // ShiftR switches the sort key (id -> power -> race -> id) and the grid follows
        List<int> Grid(Func<CharaData, int> key) => menu.GetComponentsInChildren<CharaSummaryItem>().Select(s => key(Party.Find(m => m.id == s.ID))).ToList();
        MenuScene.Tap(Key.RightShift);
        Assert.Equal(ParamKey.power, FluffySession.PlayerSettings.memSort);
        Assert.Equal(Grid(m => -BattleMath.CalcPower(m)).Order(), Grid(m => -BattleMath.CalcPower(m)));
        MenuScene.Tap(Key.RightShift);
        Assert.Equal(Grid(m => (int)m.Race).Order(), Grid(m => (int)m.Race));
        MenuScene.Tap(Key.RightShift);
        Assert.Equal(Grid(m => m.id).Order(), Grid(m => m.id));
    }

    // Equipping from the member menu (its window's "equip" row, then OK in the member picker): the item's races are checked; an
    // item none is left of can be taken from another member; "release" returns it to the stock.
    [Fact]
    public void EquipChecksTheRacesAndTakesTheItemFromAnotherMember()
    {
        Add(CharaRace.rabbit, 2);
        Add(CharaRace.mouse, 1);
        FluffySession.SetEventFlag(EventFlag.sysItems);
        FluffySession.PartyPushItem(ItemID.woolHat);
        FluffySession.PartyPushItem(ItemID.bow);
        Open();
        MenuScene.Tap(Key.D);
        void Equip(int id, params Key[] keys)
        {
            Summary(id).Select();
            MenuScene.Tap(keys);
            MenuScene.Run(() => false, 3);
            MenuScene.Tap(Key.Space);
        }
        Equip(3, Key.Space, Key.S, Key.Space);
        Assert.Equal((ItemID.none, "ユミ をそうびできません"), (Party[3].item, Msg));
        MenuScene.Tap(Key.Escape);
        Equip(1, Key.Space, Key.Space);
        Assert.Equal((ItemID.bow, CharaRace.rabbit2, 0), (Party[1].item, Party[1].Race, FluffySession.PartyAllItems.Find(i => i.id == ItemID.bow).count - 1));
        Equip(2, Key.Space, Key.Space);
        MenuScene.Tap(Key.Space);
        Assert.Equal((ItemID.none, ItemID.bow), (Party[1].item, Party[2].item));
        Assert.EndsWith("から受け取って ユミ をそうびしました", Msg);

        MenuScene.Tap(Key.Space, Key.S, Key.Space);
        Assert.Equal((ItemID.none, 1), (Party[2].item, FluffySession.PartyAllItems.Find(i => i.id == ItemID.bow).count));
    }

    // Equip menu from the main menu: ShiftR sorts the items by id (the stock follows), ShiftL releases the selected item from all wearers.
    [Fact]
    public void EquipMenuSortsAndReleasesItems()
    {
        Add(CharaRace.rabbit, 2);
        FluffySession.SetEventFlag(EventFlag.sysItems);
        foreach (var item in new[] { ItemID.bow, ItemID.bow, ItemID.woolHat, ItemID.antler }) FluffySession.PartyPushItem(item);
        for (int id = 1; id <= 2; id++)
        {
            var m = Party[id];
            m.item = ItemID.bow;
            FluffySession.PartyPopItem(ItemID.bow);
            FluffySession.PartyUpdateMember(m);
        }
        Open();
        Click(PartyMenu.SubMenuType.equip);
        MenuScene.Run(() => false, 3);
        MenuScene.Tap(Key.RightShift);
        Assert.Equal(new[] { ItemID.bow, ItemID.woolHat, ItemID.antler }, FluffySession.PartyAllItems.Select(i => i.id));
        menu.GetComponentsInChildren<ItemMenuItem>().First(i => i.Data.id == ItemID.bow).GetComponent<SelectableItem>().Select();
        MenuScene.Tap(Key.LeftShift);
        Assert.All(Party, m => Assert.Equal(ItemID.none, m.item));
        Assert.Equal((2, "そうびを外しました"), (FluffySession.PartyAllItems[0].count, Msg));
    }

    // Commands menu: OK switches the selected command off and on again; the battle team takes the commands that are off.
    [Fact]
    public void CommandsMenuSwitchesCommandsOffAndOn()
    {
        FluffySession.SetEventFlag(EventFlag.sysCommands);
        Open();
        Click(PartyMenu.SubMenuType.commands);
        MenuScene.Run(() => false, 3);
        MenuScene.Tap(Key.Space);
        Assert.Equal(new[] { BattleCommand.free }, FluffySession.PartyOffCommands);
        MenuScene.Tap(Key.Space);
        Assert.Empty(FluffySession.PartyOffCommands);
        var charge = menu.GetComponentsInChildren<BattleCommandItem>().First(c => c.Cmd == BattleCommand.charge);
        charge.GetComponent<SelectableItem>().Select();
        MenuScene.Tap(Key.Space);
        Assert.Equal(new[] { BattleCommand.charge }, FluffySession.ActiveTeam.offcmds);
        Assert.False(charge.GetComponent<CommandSwitchable>().IsCheck);
    }

    // Formation menu: its window's "leader only" and "fill" rows, OK on another formation to use it, then editing seats: OK on two
    // icons swaps them, twice on one seat takes its member out, twice on an empty seat picks a benched member (cancel places nobody).
    [Fact]
    public void FormationMenuChoosesEditsFillsAndLeavesTheLeaderAlone()
    {
        Add(CharaRace.rabbit, 1);
        Add(CharaRace.mouse, 3);
        for (int id = 2; id <= 4; id++) FluffySession.PartyTeamOut(id);
        Open();
        Click(PartyMenu.SubMenuType.formation);
        MenuScene.Run(() => false, 3);
        MenuScene.Tap(Key.Tab, Key.S, Key.S, Key.Space, Key.Escape);
        Assert.Equal(new[] { 0, -1, -1, -1, -1 }, Party.Select(m => m.formIdx));
        MenuScene.Tap(Key.Tab, Key.W, Key.Space, Key.Escape);
        Assert.Equal(new[] { 1, 2, 3, 4 }, Party.Skip(1).OrderByDescending(m => BattleMath.CalcPower(m)).Select(m => m.formIdx));

        menu.GetComponentsInChildren<FormationItem>().First(f => f.Formation == Formation.boardF).GetComponent<SelectableItem>().Select();
        MenuScene.Tap(Key.Space);
        Assert.Equal(new[] { Formation.boardF, Formation.boardB }, FluffySession.PartyOwnedFormations.Select(f => f.id));
        Assert.Equal(Formation.boardF, FluffySession.ActiveTeam.formation);

        var moved = Party.Find(m => m.formIdx == 1).id;
        MenuScene.Run(() => false, 2);
        Icon(1).Select(); MenuScene.Tap(Key.Space);
        Icon(6).Select(); MenuScene.Tap(Key.Space);
        Assert.Equal(6, Seat(moved));
        MenuScene.Tap(Key.Space, Key.Space);
        Assert.Equal((-1, "バトルチームから外しました"), (Seat(moved), Msg));
        MenuScene.Tap(Key.Space, Key.Space, Key.Escape);
        Assert.Equal((-1, "バトルチームから外しました"), (Seat(moved), Msg));
        MenuScene.Tap(Key.Space, Key.Space, Key.Space);
        Assert.Equal((6, "バトルチームに追加しました"), (Seat(moved), Msg));
    }
}
