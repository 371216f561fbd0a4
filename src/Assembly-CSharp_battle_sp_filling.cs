/*
 * Describes battle commands and tracks which ones a party can still use during a battle. The
 * extension methods map each BattleCommand to a point cost, a stamina change, a flash level, a
 * category, a target health level, and whether a given race can take it. Values with no entry are
 * logged with Debug.LogError and given a fallback. CommandDeck starts from a party's learned
 * commands minus a set of disabled ones and answers State queries. It records each use, so a
 * learned command moves from usable to limited and an unlearned one is added as flashed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pairs a command with whether it has been spent in this battle. Because this is a struct, a copy
/// read from a list must be written back after used is changed.
/// </summary>
public struct BattleCommandInfo
{
    public readonly BattleCommand cmd;
    public bool used;

    public BattleCommandInfo(BattleCommand cmd, bool used = false)
    {
        this.cmd = cmd;
        this.used = used;
    }
}

public static class BattleCommandExt
{
    /// <summary>
    /// Every enum value except free and the silent commands (tentacles, lazerL, pandemic). A new
    /// array is built on each read.
    /// </summary>
    public static BattleCommand[] All =>
        Array.FindAll(
            (BattleCommand[])Enum.GetValues(typeof(BattleCommand)),
            cmd => cmd != BattleCommand.free && !cmd.IsSilent());

    /// <summary>
    /// Point cost from 0 to 3. Commands not listed, such as orders, fall to the default and also
    /// cost 0.
    /// </summary>
    public static int Cost(this BattleCommand command) =>
        command switch
        {
            BattleCommand.callRain or BattleCommand.tentacles or BattleCommand.dive => 0,
            BattleCommand.fullCharge
                or BattleCommand.megahawk
                or BattleCommand.sleepPunch
                or BattleCommand.throwRock
                or BattleCommand.crackShot
                or BattleCommand.tornade
                or BattleCommand.antiBubble
                or BattleCommand.bigger => 1,
            BattleCommand.meteoL or BattleCommand.allRaise => 2,
            BattleCommand.heatNova
                or BattleCommand.reinforce
                or BattleCommand.necroDrain
                or BattleCommand.pandemic
                or BattleCommand.lazerL => 3,
            _ => 0,
        };

    /// <summary>
    /// Only order commands carry a stamina value: formation and escape are negative, charge and
    /// target are positive. Every other command, free included, gives null.
    /// </summary>
    public static float? StaminaCost(this BattleCommand command) =>
        command switch
        {
            BattleCommand.formation => -0.3f,
            BattleCommand.escape => -0.1f,
            BattleCommand.charge => 0.5f,
            BattleCommand.target => 0.3f,
            _ => null,
        };

    /// <summary>
    /// Checks run in a fixed order. Free and non-character races are refused first. Then any
    /// character may take an order. Otherwise the rule for the command tests the race's weapon
    /// type, its family, or the race itself.
    /// </summary>
    public static bool CanJoin(this BattleCommand command, CharaRace race)
    {
        if (command == BattleCommand.free || !race.IsChara())
            return false;

        if (command.Type() == BattleCommandType.order)
            return true;

        var weapon = race.Weapon();
        switch (command)
        {
            case BattleCommand.fullCharge:
                return weapon == WeaponType.spear || weapon == WeaponType.spearL;

            // Both rod weapons count only for magic-family races. meteoL below follows the same
            // pattern with fire and meteo weapons.
            case BattleCommand.allRaise:
                return (weapon == WeaponType.rod || weapon == WeaponType.rodC) && race.Family() == CharaFamily.magic;

            case BattleCommand.meteoL:
                return (weapon == WeaponType.fire || weapon == WeaponType.meteo) && race.Family() == CharaFamily.magic;

            case BattleCommand.megahawk:
                return weapon == WeaponType.axe;

            case BattleCommand.sleepPunch:
                return race == CharaRace.sheep;

            case BattleCommand.throwRock:
                return weapon == WeaponType.stone;

            case BattleCommand.crackShot:
                return weapon == WeaponType.bow;

            case BattleCommand.antiBubble:
                return weapon == WeaponType.bubble;

            case BattleCommand.callRain:
                return race == CharaRace.slug;

            case BattleCommand.tentacles:
            case BattleCommand.dive:
                return race == CharaRace.squid;

            case BattleCommand.necroDrain:
                return race == CharaRace.zombieL;

            // reinforce has no race or weapon condition, so any character race passes.
            case BattleCommand.reinforce:
                return true;

            case BattleCommand.tornade:
                return race == CharaRace.owl;

            case BattleCommand.bigger:
                return race == CharaRace.mouse;

            case BattleCommand.lazerL:
                return race == CharaRace.golemF;

            case BattleCommand.pandemic:
                return race == CharaRace.alien;

            case BattleCommand.heatNova:
                return race == CharaRace.alien2;

            // A command with no rule here is logged and refused rather than accepted.
            default:
                Debug.LogError($"unknown condition {command}");
                return false;
        }
    }

    /// <summary>
    /// Flash level per command. The commands mapped to null and all order commands have none. Any
    /// other unlisted value is logged through LogLevel and treated as level 1.
    /// </summary>
    public static int? FlashLevel(this BattleCommand command) =>
        command switch
        {
            BattleCommand.fullCharge => 5,
            BattleCommand.megahawk => 14,
            BattleCommand.meteoL => 32,
            BattleCommand.allRaise => 20,
            BattleCommand.sleepPunch => 10,
            BattleCommand.throwRock => 7,
            BattleCommand.crackShot => 16,
            BattleCommand.antiBubble => 12,
            BattleCommand.callRain => 15,
            BattleCommand.tornade => 21,
            BattleCommand.bigger => 25,
            BattleCommand.heatNova
                or BattleCommand.reinforce
                or BattleCommand.necroDrain
                or BattleCommand.tentacles
                or BattleCommand.pandemic
                or BattleCommand.dive
                or BattleCommand.lazerL => null,
            _ => command.Type() == BattleCommandType.order ? null : LogLevel(command),
        };

    private static int? LogLevel(BattleCommand command)
    {
        Debug.LogError($"unknown level {command}");
        return 1;
    }

    /// <summary>
    /// Groups commands into attack, cure, buff, debuff and order. CanJoin, FlashLevel, IsOrder and
    /// ActionName all rely on the order group. An unlisted value is logged and treated as an order.
    /// </summary>
    public static BattleCommandType Type(this BattleCommand command) =>
        command switch
        {
            BattleCommand.fullCharge
                or BattleCommand.megahawk
                or BattleCommand.sleepPunch
                or BattleCommand.throwRock
                or BattleCommand.crackShot
                or BattleCommand.tornade
                or BattleCommand.meteoL
                or BattleCommand.heatNova
                or BattleCommand.dive
                or BattleCommand.lazerL
                => BattleCommandType.attack,
            BattleCommand.antiBubble or BattleCommand.allRaise => BattleCommandType.cure,
            BattleCommand.callRain
                or BattleCommand.bigger
                or BattleCommand.reinforce
                or BattleCommand.necroDrain
                or BattleCommand.tentacles
                => BattleCommandType.buff,
            BattleCommand.pandemic => BattleCommandType.debuff,
            BattleCommand.formation or BattleCommand.escape or BattleCommand.charge or BattleCommand.target or BattleCommand.free
                => BattleCommandType.order,
            _ => Log(command),
        };

    private static BattleCommandType Log(BattleCommand command)
    {
        Debug.LogError($"unknown type {command}");
        return BattleCommandType.order;
    }

    /// <summary>
    /// allRaise and necroDrain aim at characters at the down health level; every other command aims
    /// at fine ones.
    /// </summary>
    public static HealthLevel HealthTarget(this BattleCommand command) =>
        command is BattleCommand.allRaise or BattleCommand.necroDrain
            ? HealthLevel.down
            : HealthLevel.fine;

    /// <summary>
    /// Silent commands are left out of All.
    /// </summary>
    public static bool IsSilent(this BattleCommand command) =>
        command is BattleCommand.tentacles or BattleCommand.lazerL or BattleCommand.pandemic;
}

/// <summary>
/// Per-battle view of a party's commands. Flashed holds commands used without being learned,
/// commands holds learned ones with a used flag, and offs holds disabled ones. offs is kept apart
/// so that State can report disabled commands as limited.
/// </summary>
public class CommandDeck
{
    public List<BattleCommand> Flashed { get; private set; } = new List<BattleCommand>();

    public enum CommandState
    {
        unknown, usable, limited, flashed
    }

    private readonly List<BattleCommandInfo> commands;
    private readonly HashSet<BattleCommand> offs;

    public IEnumerable<BattleCommandInfo> Commands => commands;
    /// <summary>
    /// True when the party has any learned or disabled command, even if every learned one is
    /// already used.
    /// </summary>
    public bool HasCommand => commands.Count + offs.Count > 0;

    public CommandDeck(List<PartyData.CommandData> commands, HashSet<BattleCommand> offs)
    {
        // Disabled commands are filtered out of the learned list, and each kept entry starts
        // unused. A null list gives an empty deck.
        this.commands = commands
            ?.FindAll(c => !offs.Contains(c.id))
            ?.ConvertAll(c => new BattleCommandInfo(c.id))
            ?? new List<BattleCommandInfo>();
        this.offs = offs ?? new HashSet<BattleCommand>();
    }

    /// <summary>
    /// Checks run in the order disabled, flashed, unknown, used. For example, an unlearned command
    /// that UseCommand has flashed still reports flashed after a second use, because the Flashed
    /// check comes before the used flag.
    /// </summary>
    public CommandState State(BattleCommand cmd)
    {
        if (offs.Contains(cmd))
            return CommandState.limited;
        if (Flashed.Contains(cmd))
            return CommandState.flashed;
        var index = commands.FindIndex(c => c.cmd == cmd);
        if (index < 0)
            return CommandState.unknown;
        return commands[index].used ? CommandState.limited : CommandState.usable;
    }

    public void UseCommand(BattleCommand cmd)
    {
        // An unlearned command goes into Flashed and into commands as unused. A second call then
        // finds it and marks it used.
        var index = commands.FindIndex(c => c.cmd == cmd);
        if (index < 0)
        {
            Flashed.Add(cmd);
            commands.Add(new BattleCommandInfo(cmd));
            return;
        }

        // The struct is copied out, changed and stored back, since setting a field directly on a
        // List indexer result does not compile.
        var cInfo = commands[index];
        cInfo.used = true;
        commands[index] = cInfo;
    }
}
