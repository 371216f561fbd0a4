/*
 * Base of all event commands. args holds the tab-split line with the selector token at index 0,
 * and AddArgs appends each continuation line as one more string.
 */
using System;
using System.Collections;

public abstract class EventCmd
{
    protected string[] args;
    public abstract IEnumerator Execute(bool skip = false);

    public void SetArgs(params string[] args)
    {
        this.args = args;
    }

    public void AddArgs(string newArgs)
    {
        Array.Resize(ref args, args.Length + 1);
        args[args.Length - 1] = newArgs;
    }
}

#region 同期的にチェック可能なイベント

// スキップ中でも関係なく実行するためのインターフェース
public interface ISyncableEvent
{
}

public interface IDontSkipEvent { }
public interface IMenuEvent { }
public interface ICloseEvent { }

public static class ISyncableEventExt
{
    /// <summary>
    /// Execute's returned enumerator is discarded, so this only suits commands that finish their
    /// work before returning.
    /// </summary>
    public static void ExecuteSync(this ISyncableEvent ev, bool skip)
    {
        if (ev is EventCmd cmd)
        {
            cmd.Execute(skip);
        }
    }
}

#endregion
