/*
 * Camera event commands that read their arguments from the parsed line (args[0] is the selector
 * token) and drive the shared main battle camera. The position and zoom commands call UpdateCamera
 * at once so the change shows immediately. The wait commands return the camera's own enumerator,
 * so the event player blocks until a pan or zoom finishes. The wait and vibration commands do
 * nothing while skipping.
 */
using System.Collections;

abstract class CameraCmd : EventCmd
{
    BattleCamera cam;
    protected BattleCamera Cam
    {
        get
        {
            // The camera is fetched on first use and then cached for this command instance.
            if (cam == null)
                cam = BattleEngine.env.GetMainCamera();
            return cam;
        }
    }
}

class CameraPositionCmd : CameraCmd, ISyncableEvent // cam.position x y
{
    public override IEnumerator Execute(bool skip)
    {
        var pos = EventParser.ParsePos(args[1..]);
        Cam.SetTarget(pos);
        Cam.UpdateCamera();
        return null;
    }
}

class CameraPanCmd : CameraCmd, ISyncableEvent // cam.pan pN/Master 0.5 linear
{
    public override IEnumerator Execute(bool skip)
    {
        float speed = 0;
        bool linear = false;

        IEventChara chara = null;
        // A leading p, e or n marks a character selector; if no character matches, the whole
        // command does nothing.
        if (args[1].StartsWith("p") || args[1].StartsWith("e") || args[1].StartsWith("n"))
        {
            chara = EventParser.GetChara(args[1]);
            if (chara == null)
                return null;
        }

        // The speed argument comes after the target: index 2 after a selector, index 3 after an x
        // y pair. E.g. cam.pan 100 200 0.5 linear reads speed 0.5 from args[3] and linear from
        // args[4].
        int posIndex = 2;
        if (chara == null)
            posIndex = 3;
        
        if (posIndex < args.Length)
        {
            // フラグ系は座標指定か詳細指定どちらにしても続いていることがあるので決めた引数のインデックス以上があるかチェック
            if (!skip)
            {
                speed = EventParser.ParseF(args[posIndex]);
                linear = posIndex + 1 < args.Length && args[posIndex + 1] == "linear";
            }
        }
        if (chara != null)
        {
            Cam.SetTarget(chara, speed, linear);
        }
        else
        {
            // Without a character, the coordinates are an offset added to the current camera
            // position, not an absolute point.
            var ev_offset = EventParser.ParsePos(args[1..]);
            Cam.SetTarget(Cam.CurrentCamPos + ev_offset, speed, linear);
        }

        // Speed stays 0 when skipping or when no speed is given, so the camera is updated at once
        // instead of panning.
        if (speed <= 0)
            Cam.UpdateCamera();

        return null;
    }
}

class CameraWaitPanCmd : CameraCmd
{
    public override IEnumerator Execute(bool skip)
    {
        if (skip)
            return null;

        return Cam.WaitPan();
    }
}

class CameraZoomCmd : CameraCmd, ISyncableEvent
{
    public override IEnumerator Execute(bool skip) // cam.zoom 2 0.5
    {
        int sizeRatio = int.Parse(args[1]);
        float? sec = null;
        if (args.Length >= 3 && !skip)
        {
            // ズームアウトはスキップ中でも実行する
            string ev_sec = args[2];
            // When skipping, sec stays null and the zoom is still applied, only without a
            // duration.
            sec = EventParser.ParseF(ev_sec);
        }
        Cam.SetZoom(sizeRatio, sec);
        Cam.UpdateCamera();
        return null;
    }
}

class CameraWaitZoomCmd : CameraCmd
{
    public override IEnumerator Execute(bool skip)
    {
        if (skip)
            return null;
        return Cam.WaitZoom();
    }
}

class CameraVibCmd : CameraCmd
{
    public override IEnumerator Execute(bool skip) // cam.vib 2
    {
        if (skip)
            return null;
        
        float strength = EventParser.ParseF(args[1]);
        Cam.Vibrate(strength);
        return null;
    }
}
