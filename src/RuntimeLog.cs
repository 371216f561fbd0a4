/*
 * Writes a plain log.txt under Util.MakePath when the static on switch is set, and does nothing
 * otherwise.
 */
using System.IO;
using System.Text;

public static class RuntimeLog
{
    static bool on = false;

    public static void Reset()
    {
        if (!on)
        {
            return;
        }

        using (var output = new FileStream(Util.MakePath("log.txt"), FileMode.Create, FileAccess.Write))
        {
        }
    }

    public static void Add(string log)
    {
        if (!on)
        {
            return;
        }

        // Opens and closes the file on each call, appending the UTF-8 text plus a newline.
        using (var output = new FileStream(Util.MakePath("log.txt"), FileMode.Append, FileAccess.Write))
        {
            var codes = Encoding.UTF8.GetBytes(log + "\n");
            output.Write(codes, 0, codes.Length);
        }
    }
}
