using System;
using UnityEngine;

namespace ContractKillerHost
{
    // The start: plays the engine's part (the scene table and the frame loop) and no more.
    public static class Program
    {
        public static int Main(string[] args)
        {
            int frames = 600;
            if (args.Length > 0 && !int.TryParse(args[0], out frames))
            {
                Console.Error.WriteLine("usage: dotnet run --project host [-- <frames>]");
                return 2;
            }
            Scenes.Register();
            EngineLoop.LoadLevel(0);
            int ran = EngineLoop.Run(frames);
            Console.WriteLine("Host: " + ran + " frames run, level '" + Application.loadedLevelName + "'");
            return 0;
        }
    }
}
