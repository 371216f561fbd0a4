/*
 * A serializable tagged value describing one reward a flower can give: a character, skill, gene
 * set, item, family trust or formation, plus the souls spent when it blooms. Only the field that
 * matches Type carries meaning; each accessor returns null unless Type matches, so each panel
 * reads the one value it expects. The private constructor gives every field a default before a
 * public constructor overwrites the relevant one.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public struct FlowerSeed
{
    /// <summary>
    /// FlowerMenu maps each member name to a panel class named FlowerSeed{name}Panel, so renaming a
    /// member needs the matching class renamed too.
    /// </summary>
    public enum SeedType
    {
        Chara,
        Members,
        Skill,
        Gene,
        Item,
        Auth,
        Formation,
    }
    
    [SerializeField]
    private SeedType type;
    [SerializeField]
    private CharaData chara;
    [SerializeField]
    private CharaSkill skill;
    [SerializeField]
    private CharaParameterC gene;
    [SerializeField]
    private ItemID item;
    [SerializeField]
    private CharaFamily auth;
    [SerializeField]
    private Formation formation;

    public readonly SeedType Type => type;
    /// <summary>
    /// Calling .Value on one of these accessors when Type differs throws InvalidOperationException.
    /// </summary>
    public readonly CharaData? Chara => type == SeedType.Chara ? chara : (CharaData?)null;
    public readonly CharaSkill? Skill => type == SeedType.Skill ? skill : (CharaSkill?)null;
    public readonly CharaParameterC? Gene => type == SeedType.Gene ? gene : (CharaParameterC?)null;
    public readonly ItemID? Item => type == SeedType.Item ? item : (ItemID?)null;
    public readonly CharaFamily? Auth => type == SeedType.Auth ? auth : (CharaFamily?)null;
    public readonly Formation? Formation => type == SeedType.Formation ? formation : (Formation?)null;
    /// <summary>
    /// May be null; FlowerSeedPanel.Bloom spends souls only when this is non-null and non-empty.
    /// </summary>
    public List<int> Souls { get; private set; }
    public bool IsDark { get; set; }

    private FlowerSeed(SeedType type, List<int> souls)
    {
        chara = new CharaData();
        skill = new CharaSkill();
        gene = new CharaParameterC(0, 0, 0, 0);
        this.type = type;
        item = ItemID.none;
        auth = CharaFamily.beast;
        // global:: is required because inside this struct the name Formation refers to the
        // Formation property, not the type.
        formation = global::Formation.random;
        Souls = souls;
        IsDark = false;
    }
    public FlowerSeed(CharaData chara, List<int> souls = null) : this(SeedType.Chara, souls)
    {
        this.chara = chara;
        // The stored character's id is forced to -1 after the copy is assigned.
        this.chara.id = -1;
    }
    public FlowerSeed(CharaSkill skill, List<int> souls) : this(SeedType.Skill, souls)
    {
        this.skill = skill;
    }
    public FlowerSeed(CharaParameterC gene, List<int> souls) : this(SeedType.Gene, souls)
    {
        this.gene = gene;
    }
    public FlowerSeed(ItemID item, List<int> souls) : this(SeedType.Item, souls)
    {
        this.item = item;
    }
    public FlowerSeed(CharaFamily auth, List<int> souls = null) : this(SeedType.Auth, souls)
    {
        this.auth = auth;
    }
    /// <summary>
    /// Formation seeds never carry souls.
    /// </summary>
    public FlowerSeed(Formation formation) : this(SeedType.Formation, null)
    {
        this.formation = formation;
    }
}
