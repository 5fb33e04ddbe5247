// Stand-in for the game and its script host (namespaces GTA, GTA.Math, GTA.Native): only the
// members the script calls, plus what the host's part needs to run frames and read the results.
// In the game the real script host API takes its place.
using System;
using System.Collections.Generic;
using GTA.Math;

namespace GTA
{
    public abstract class Script
    {
        public event EventHandler Tick;
        public event EventHandler Aborted;

        // Hands control back to the game, which runs a frame before the script goes on.
        public static void Yield()
        {
            Game.NextFrame();
        }

        // The host's part: the game runs a frame, then the script's Tick is raised.
        public void RaiseTick()
        {
            Game.NextFrame();
            Tick?.Invoke(this, EventArgs.Empty);
        }

        public void RaiseAborted()
        {
            Aborted?.Invoke(this, EventArgs.Empty);
        }
    }

    public static class Game
    {
        public static Player Player { get; } = new Player();
        public static float LastFrameTime { get; set; }
        internal static int FrameCount { get; private set; }

        internal static void NextFrame()
        {
            FrameCount++;
            World.DrawnSpotLights.Clear();
        }
    }

    public class Player
    {
        public Ped Character { get; } = new Ped(0);
    }

    public class Entity
    {
        internal Entity(int handle)
        {
            Handle = handle;
        }

        public int Handle { get; }
        public Vector3 Position { get; set; }

        public bool Exists()
        {
            return World.Props.ContainsKey(Handle);
        }

        public static Entity FromHandle(int handle)
        {
            World.Props.TryGetValue(handle, out Prop prop);
            return prop;
        }
    }

    public class Ped : Entity
    {
        internal Ped(int handle) : base(handle) { }
    }

    public class Prop : Entity
    {
        internal Prop(int handle) : base(handle) { }

        public Vector3 Rotation { get; internal set; }
        public int LodDistance { get; set; }
    }

    // A model loads one frame after it is requested.
    public class Model
    {
        private int _requestedFrame = -1;

        public Model(string name) { }

        public bool IsLoaded => _requestedFrame >= 0 && Game.FrameCount > _requestedFrame;

        public void Request(int timeout)
        {
            if (_requestedFrame < 0) _requestedFrame = Game.FrameCount;
        }

        public void MarkAsNoLongerNeeded()
        {
            _requestedFrame = -1;
        }
    }

    public static class World
    {
        private static int _nextHandle = 1;

        // The props created so far, under their handles, in the order they were created.
        public static SortedDictionary<int, Prop> Props { get; } = new SortedDictionary<int, Prop>();
        // The arguments of each DRAW_SPOT_LIGHT call of the current frame.
        public static List<object[]> DrawnSpotLights { get; } = new List<object[]>();
        public static int ClockHours { get; set; }

        public static Prop CreateProp(Model model, Vector3 position, Vector3 rotation, bool dynamic, bool placeOnGround)
        {
            if (!model.IsLoaded) return null;
            var prop = new Prop(_nextHandle++) { Position = position, Rotation = rotation };
            Props.Add(prop.Handle, prop);
            return prop;
        }
    }
}

namespace GTA.Math
{
    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            float dx = a.X - b.X, dy = a.Y - b.Y, dz = a.Z - b.Z;
            return (float)System.Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        public override string ToString()
        {
            return $"{X:0.##},{Y:0.##},{Z:0.##}";
        }
    }

    public struct Quaternion
    {
        public float X, Y, Z, W;

        public Quaternion(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }
    }
}

namespace GTA.Native
{
    public enum Hash
    {
        GET_CLOCK_HOURS,
        DRAW_SPOT_LIGHT
    }

    public static class Function
    {
        public static void Call(Hash hash, params object[] arguments)
        {
            if (hash != Hash.DRAW_SPOT_LIGHT) throw new NotSupportedException(hash.ToString());
            World.DrawnSpotLights.Add(arguments);
        }

        public static T Call<T>(Hash hash, params object[] arguments)
        {
            if (hash != Hash.GET_CLOCK_HOURS) throw new NotSupportedException(hash.ToString());
            return (T)(object)World.ClockHours;
        }
    }
}
