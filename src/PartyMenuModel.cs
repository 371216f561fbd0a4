/*
 * Holds the party member list that the party sub-menus share, with a cursor, wraparound
 * navigation, and sorting that keeps the cursor on the same member. Sorting and removal find the
 * cursor's position again by id. MemberData wraps one member's CharaData together with
 * equipment-applied stats and a power score. It writes equipment changes, team slots, and checks
 * back to the session.
 */
using System.Collections.Generic;
using UnityEngine;

//
// メニューで共有するパーティーデータ
//
public class MenuPartyData
{
    public List<MemberData> Members { get; private set; }

    private int activeIndex;

    public MemberData Current => Members[activeIndex];
    /// <summary>
    /// Adding Count before the modulo keeps the index non-negative; for example, index 0 of 5 gives
    /// (0-1+5)%5 = 4. Both properties need a non-empty list.
    /// </summary>
    public MemberData Prev => Members[(activeIndex - 1 + Members.Count) % Members.Count];
    public MemberData Next => Members[(activeIndex + 1) % Members.Count];

    // 現在のメンバー以降を順に列挙する
    public IEnumerable<MemberData> NextIterator
    {
        get
        {
            if (Members.Count == 0)
            {
                yield break;
            }
            // Starting at offset 1 leaves out the current member; for example, index 3 of 5 yields
            // 4, 0, 1, 2.
            for (int i = 1; i < Members.Count; i++)
            {
                int index = (i + activeIndex) % Members.Count;
                yield return Members[index];
            }
        }
    }

    public MenuPartyData() : this(FluffySession.PartyMembers.ConvertAll(m => new MemberData(m)),
        FluffySession.PlayerSettings.memSort)
    { }

    public MenuPartyData(List<MemberData> members, ParamKey sort)
    {
        Members = members;
        // Sort reads Current, so the list must be non-empty when the object is built; activeIndex
        // starts at 0.
        Sort(sort);
    }

    public void SelectByID(int id)
    {
        // FindIndex gives -1 for an id that is not in the list.
        activeIndex = Members.FindIndex(m => m.Data.id == id);
    }

    public void MoveSelection(int step)
    {
        // Wraps correctly for steps no larger than Count in either direction; for example, index 0
        // with step -1 and 5 members gives 4.
        activeIndex = (activeIndex + step + Members.Count) % Members.Count;
    }

    /// <summary>
    /// List.Sort is not stable, so members with equal keys may change order; afterwards the cursor
    /// is found again by id.
    /// </summary>
    public void Sort(ParamKey sortKey)
    {
        var activeId = Current.Data.id;

        switch (sortKey)
        {
            case ParamKey.id:
                Members.Sort((c1, c2) => c1.Data.id.CompareTo(c2.Data.id));
                break;

            case ParamKey.power:
                // Negating the comparison sorts power from highest to lowest.
                Members.Sort((c1, c2) => -c1.Power.CompareTo(c2.Power));
                break;

            case ParamKey.race:
                Members.Sort((c1, c2) => c1.Data.Race.CompareTo(c2.Data.Race));
                break;
        }

        // インデックスの位置を補正
        activeIndex = Members.FindIndex(m => m.Data.id == activeId);
    }

    /// <summary>
    /// Removes the current member from the session and the list, then refreshes formation slots.
    /// Returns -1 when the removed member was last and the cursor moved back one. Otherwise it
    /// returns 1, and the cursor now points at the member that followed.
    /// </summary>
    public int LeaveCurrent()
    {
        FluffySession.PartyRemoveMember(Current.Data.id);
        Members.RemoveAt(activeIndex);
        ReloadFormationIndex();
        if (activeIndex >= Members.Count)
        {
            activeIndex = Members.Count - 1;
            return -1;
        }
        return 1;
    }

    public void TeamOut(int charaId)
    {
        FluffySession.PartyTeamOut(charaId);

        // パーティー情報を最新化
        ReloadFormationIndex();
    }

    private void ReloadFormationIndex()
    {
        Members.ForEach(m => m.ReloadFormationIndex());
    }
}

//
// データアクセス
//
public class MemberData
{
    // 装備や育成で書き換わることがないデータ
    private CharaData data;
    public CharaData Data => data;

    // 装備適用した状態を含めたデータ
    public ComputedCharaData Computed { get; private set; }

    // 強さ指標(裏メモリ)
    public int Power { get; private set; }

    public bool InFirstTeam => data.formIdx >= 0;

    public MemberData(in CharaData data, ComputedCharaData computed = null)
    {
        this.data = data;
        Computed = computed ?? new ComputedCharaData(data);
        Power = BattleMath.CalcPower(data);
    }

    /// <summary>
    /// With an index, the method assigns that slot in the session. Without one, it asks the session
    /// for a slot and returns false if none is given. On success it stores the slot locally and
    /// marks the member dirty.
    /// </summary>
    public bool UpdateFormationIndex(int? index = null)
    {
        if (index != null)
        {
            // noneも登録する
            FluffySession.PartySetTeam(index.Value, Data.id);
        }
        else
        {
            // パーティー状況の更新を流してチームを反映させる
            index = FluffySession.PartyTeamIn(Data.id);
        }
        if (index == null)
        {
            return false;
        }
        data.formIdx = index.Value;
        IsDirty = true;
        return true;
    }

    public void ReloadFormationIndex()
    {
        var members = FluffySession.PartyMembers;
        var idx = members.FindIndex(m => m.id == data.id);
        // Copies formIdx from the session's entry with the same id.
        data.formIdx = members[idx].formIdx;
    }

    /// <summary>
    /// Recomputes stats and power for the new equipment before saving to the session, and returns
    /// the item that was equipped before.
    /// </summary>
    public ItemID Equip(ItemID item)
    {
        var prevEquip = data.item;
        data.item = item;
        Computed = new ComputedCharaData(data);
        Power = BattleMath.CalcPower(data);
        IsDirty = true;

        FluffySession.PartyUpdateMember(data);
        return prevEquip;
    }

    // アイコンの表示及びNEWバッジの削除
    public void CheckMember()
    {
        // Clears both the member's and the skill's NEW flags locally, and also tells the session.
        data.IsNewer = false;
        data._skill.locks.IsNew = false;
        FluffySession.PartyCheckMember(data.id);
    }

    // 陣形調整メニューでは未獲得のメンバーの名前が表示されない
    public void MaskName()
    {
        data.name = "????";
    }

    // Dirtyフラグ
    public bool IsDirty { get; set; }
}
