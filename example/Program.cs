using System;
using System.IO;

public static class Program
{
    public static void Main(string[] args)
    {
        var folder = args.Length > 0 && !args[0].StartsWith("--") ? args[0] : Path.Combine(Path.GetTempPath(), "game-example");
        Host.Boot(folder);
        Console.WriteLine($"booted; saves in {folder}");
    }
}
