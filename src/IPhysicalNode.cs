/*
 * Uses the same parent-chain pattern for physical stats. PhysicalNode derives scale, weight, walk
 * speed, rest span, eye range and move type from the character's race, gene and item. It pushes an
 * update up the chain whenever the scale changes, and its own recompute step is empty because
 * values are set directly.
 */
using System;
using UnityEngine;

public interface IPhysicalNode
{
    [Serializable]
    public struct Parameter
    {
        public int Scale;
        public float Weight;
        public float WalkSpeed;
        public int RestSpan;
        public float EyeRange;
        public MoveType MoveType;
    }

    Parameter Physical { get; }
    IPhysicalNode PhysicalParent { get; set; }

    void UpdatePhysicalImpl();

    public void UpdatePhysical()
    {
        UpdatePhysicalImpl();
        PhysicalParent?.UpdatePhysical();
    }
}

public class PhysicalNode : IPhysicalNode
{
    private CharaRace race;
    private float plusWeight;
    public IPhysicalNode.Parameter physical;

    public IPhysicalNode.Parameter Physical => physical;
    public IPhysicalNode PhysicalParent { get; set; }

    private float walkBonus = 1f;

    public PhysicalNode(in CharaData data)
    {
        race = data.Race;
        // The gene's HpF adds a tenth of its value to the race mass.
        plusWeight = data.gene.HpF / 10f;
        var moveType = race.MoveType();
        switch (data.item)
        {
            case ItemID.waterFin:
                // The fin only grants swimming when the race's own move type is the default value,
                // while the boots multiply walk speed by 1.5.
                if (moveType == default)
                    moveType = MoveType.swim;
                break;
            case ItemID.speedBoots:
                walkBonus = 1.5f;
                break;
        }
        physical = new IPhysicalNode.Parameter()
        {
            Scale = 1,
            Weight = race.Mass() + plusWeight,
            WalkSpeed = race.WalkSpeed() * walkBonus,
            RestSpan = 120,
            EyeRange = race.BaseEyeRange().V,
            MoveType = moveType,
        };
    }

    public void UpdatePhysicalImpl()
    {
    }

    public void UpdateScale(int scale)
    {
        physical.Scale = scale;
        // Weight grows with the square of the scale and speed falls with its square root, so scale
        // 4 gives 16 times the weight and half the speed.
        physical.Weight = (race.Mass() + plusWeight) * scale * scale;
        physical.WalkSpeed = race.WalkSpeed() / Mathf.Sqrt(scale) * walkBonus;
        (this as IPhysicalNode).UpdatePhysical();
    }
}
