// The start: does the host's part. It registers the scenes, opens the start scene and runs the
// player's frames, with typed commands (one a line, from standard input) between them.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        Scenes.Register();
        Application.LoadLevelAsync(Scenes.StartScene);

        // Lines are read beside the frames, so the app goes on while nothing is typed.
        var lines = new BlockingCollection<string>();
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Add(line);
            }

            lines.CompleteAdding();
        });
        reader.IsBackground = true;
        reader.Start();

        var commands = new Commands(Console.Out);
        while (!lines.IsCompleted)
        {
            string line;
            if (lines.TryTake(out line))
            {
                if (!commands.Run(line))
                {
                    return;
                }
            }
            else
            {
                Player.Frame();
            }
        }
    }
}
