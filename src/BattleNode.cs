/// <summary>
/// Chains nodes that hold ATK, DEF and MEN, each pushing updates up to its parent; the leaf node
/// adds any item bonus to the base stats.
/// </summary>
public interface IBattleNode {
  [System.Serializable]
  public struct Parameter {
    public int ATK;
    public int DEF;
    public int MEN;
  }
  Parameter Battle { get; }
  IBattleNode BattleParent { get; set; }
  void UpdateBattleImpl();
  /// <summary>
  /// Recomputes this node and then its parent, so a change at any node climbs to the root.
  /// </summary>
  public void UpdateBattle() {
    UpdateBattleImpl();
    BattleParent?.UpdateBattle();
  }
}
public class BattleNode : IBattleNode {
  private IBattleNode.Parameter battle;
  public IBattleNode.Parameter Battle => battle;
  public IBattleNode BattleParent { get; set; }
  public BattleNode(in CharaData data) {
    var bonus = data.item.PlusBonus();
    battle = new() {
      ATK = data.param.atk + (bonus?.atk ?? 0),
      DEF = data.param.def + (bonus?.def ?? 0),
      MEN = data.param.men + (bonus?.men ?? 0),
    };
  }
  void IBattleNode.UpdateBattleImpl() { }
}
