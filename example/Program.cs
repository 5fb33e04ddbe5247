/*
 * Reads an hour and one or more X,Y,Z positions from the arguments, then drives the script frame
 * by frame, printing per position the props created so far, the spot lights drawn in the last
 * frame and the state of the latest WaveOutEvent, then the device state once more after Aborted.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using GTA;
using GTA.Math;
using NAudio.Wave;
using WaterParkAudioSphere666;

namespace Example
{
    /// <summary>
    /// Plays the script host's part: creates the script, sets the game clock, then for each
    /// position puts the player there and runs two seconds of frames at 60 frames a second, paced
    /// in real time so the sound device plays along. At the end it aborts the script.
    /// </summary>
    internal static class Program
    {
        private const int FramesPerSecond = 60;

        private static int Main(string[] args)
        {
            // Invariant culture makes float.TryParse expect '.' decimals, so "1.5,2,3" splits into
            // three parts on every machine.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            if (args.Length < 2 || !int.TryParse(args[0], out int hour)) return Usage();
            var positions = new Vector3[args.Length - 1];
            for (int i = 0; i < positions.Length; i++)
            {
                string[] parts = args[i + 1].Split(',');
                if (parts.Length != 3
                    || !float.TryParse(parts[0], out positions[i].X)
                    || !float.TryParse(parts[1], out positions[i].Y)
                    || !float.TryParse(parts[2], out positions[i].Z)) return Usage();
            }

            World.ClockHours = hour;
            Game.LastFrameTime = 1f / FramesPerSecond;
            var script = new WaterParkAudioMain();
            var clock = Stopwatch.StartNew();
            long frames = 0;
            foreach (Vector3 position in positions)
            {
                Game.Player.Character.Position = position;
                for (int i = 0; i < 2 * FramesPerSecond; i++)
                {
                    script.RaiseTick();
                    frames++;
                    // Targets are counted from the start, so drift never builds up: frame 3 is due
                    // at 3*1000/60 = 50 ms, and at 40 ms elapsed it sleeps 10; a late frame sleeps
                    // not at all.
                    long wait = frames * 1000 / FramesPerSecond - clock.ElapsedMilliseconds;
                    if (wait > 0) Thread.Sleep((int)wait);
                }
                // DrawnSpotLights holds only the last tick's calls, as each frame clears it.
                Console.WriteLine($"at {position}: {World.Props.Count} props, {World.DrawnSpotLights.Count} spot lights, device {Device()}");
            }
            script.RaiseAborted();
            Console.WriteLine($"aborted: device {Device()}");
            return 0;
        }

        private static string Device()
        {
            // Latest is null until some WaveOutEvent has been constructed.
            WaveOutEvent device = WaveOutEvent.Latest;
            if (device == null) return "none";
            return $"{device.PlaybackState}, volume {device.Volume:0.00}, {device.BytesPlayed} bytes played" + (device.IsDisposed ? ", disposed" : "");
        }

        private static int Usage()
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- HOUR X,Y,Z [X,Y,Z ...]");
            return 2;
        }
    }
}
