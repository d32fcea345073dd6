// The start: does the engine's part for the game's first scene ("Load") and runs frames.
// Usage: dotnet run --project player [-- [--data DIR] [--frames N] [--fresh] [--language L]]
//   --data DIR   the device's storage (default: "persistent" beside the program); a second run loads the player saved there
//   --frames N   frame limit (default 20000)
//   --fresh      forget the stored device data first (a first start)
//   --language L the device's language: en (default), ru, de, fr, it, es
using System;
using System.IO;

public static class Program
{
    public static int Main(string[] args)
    {
        string data = null;
        var frames = 20000;
        var fresh = false;
        var language = "en";
        for (var i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data" && i + 1 < args.Length)
                data = args[++i];
            else if (args[i] == "--frames" && i + 1 < args.Length)
                frames = int.Parse(args[++i]);
            else if (args[i] == "--language" && i + 1 < args.Length)
                language = args[++i];
            else if (args[i] == "--fresh")
                fresh = true;
        }
        data = Path.GetFullPath(data ?? Path.Combine(AppContext.BaseDirectory, "persistent"));
        if (fresh && Directory.Exists(data))
            Directory.Delete(data, true);

        var result = GameStart.Run(data, frames, language);
        return result.MissingScene != null || result.Quit ? 0 : 1;
    }
}
