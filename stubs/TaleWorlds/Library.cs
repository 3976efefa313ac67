// Stand-in for the game engine: vectors and frames, debug output, text, module paths, player ids
// and the scene's tagged entities.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Library;

namespace TaleWorlds.Library
{
    public struct Vec2
    {
        public float x;
        public float y;

        public Vec2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public float Length => MathF.Sqrt(x * x + y * y);

        public Vec2 Normalized() => Length > 0f ? new Vec2(x / Length, y / Length) : this;

        public float DistanceSquared(Vec2 v) => (x - v.x) * (x - v.x) + (y - v.y) * (y - v.y);

        public static bool operator ==(Vec2 a, Vec2 b) => a.x == b.x && a.y == b.y;

        public static bool operator !=(Vec2 a, Vec2 b) => !(a == b);

        public override bool Equals(object obj) => obj is Vec2 v && v == this;

        public override int GetHashCode() => HashCode.Combine(x, y);
    }

    public struct Vec3
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Vec3(float x = 0f, float y = 0f, float z = 0f, float w = -1f)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public Vec2 AsVec2 => new Vec2(x, y);

        public float DistanceSquared(Vec3 v) => (x - v.x) * (x - v.x) + (y - v.y) * (y - v.y) + (z - v.z) * (z - v.z);

        public void RotateAboutZ(float radian)
        {
            float cos = MathF.Cos(radian);
            float sin = MathF.Sin(radian);
            (x, y) = (x * cos - y * sin, x * sin + y * cos);
        }

        public static Vec3 operator +(Vec3 a, Vec3 b) => new Vec3(a.x + b.x, a.y + b.y, a.z + b.z, a.w);

        public static Vec3 operator *(Vec3 v, float f) => new Vec3(v.x * f, v.y * f, v.z * f, v.w);

        public static bool operator ==(Vec3 a, Vec3 b) => a.x == b.x && a.y == b.y && a.z == b.z;

        public static bool operator !=(Vec3 a, Vec3 b) => !(a == b);

        public override bool Equals(object obj) => obj is Vec3 v && v == this;

        public override int GetHashCode() => HashCode.Combine(x, y, z);

        public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
    }

    public struct Mat3
    {
        public Vec3 s;
        public Vec3 f;
        public Vec3 u;

        public static Mat3 Identity => new Mat3 { s = new Vec3(1f), f = new Vec3(0f, 1f), u = new Vec3(0f, 0f, 1f) };
    }

    public struct MatrixFrame
    {
        public Mat3 rotation;
        public Vec3 origin;

        public MatrixFrame(Mat3 rotation, Vec3 origin)
        {
            this.rotation = rotation;
            this.origin = origin;
        }

        public static MatrixFrame Identity => new MatrixFrame(Mat3.Identity, new Vec3());

        public bool IsIdentity => origin == Identity.origin && rotation.s == Identity.rotation.s
            && rotation.f == Identity.rotation.f && rotation.u == Identity.rotation.u;
    }

    /// <summary>
    /// The engine's log: every line goes to the console, the dedicated server's output.
    /// </summary>
    public static class Debug
    {
        public enum DebugColor
        {
            White,
            Red,
            Green,
            Yellow
        }

        public static void Print(string message, int logLevel = 0, DebugColor color = DebugColor.White)
        {
            Console.WriteLine(message);
        }

        public static void FailedAssert(string message, string callerFile, string callerMethod, int callerLine)
        {
            Print("Assertion failed: " + message + " in " + callerMethod, 0, DebugColor.Red);
        }
    }
}

namespace TaleWorlds.Localization
{
    public class TextObject
    {
        private readonly string _value;

        /// <summary>
        /// No translation is looked up and no {VARIABLE} is filled in by this stub, as the game's
        /// text object does; ToString only drops the id prefix.
        /// </summary>
        public TextObject(string value)
        {
            _value = value ?? "";
        }

        /// <summary>
        /// A leading "{=id}" names the text in the translation tables and is not shown.
        /// </summary>
        public override string ToString() => _value.StartsWith("{=") ? _value.Substring(_value.IndexOf('}') + 1) : _value;
    }
}

namespace TaleWorlds.ModuleManager
{
    public static class ModuleHelper
    {
        private static readonly Dictionary<string, string> ModulePaths = new Dictionary<string, string>();

        /// <summary>
        /// The host tells where each module it loads lies.
        /// </summary>
        public static void AddModule(string moduleId, string fullPath)
        {
            ModulePaths[moduleId] = fullPath.TrimEnd('/', '\\') + "/";
        }

        public static string GetModuleFullPath(string moduleId) => ModulePaths[moduleId];
    }
}

namespace TaleWorlds.PlayerServices
{
    public readonly struct PlayerId
    {
        public PlayerId(ulong id2)
        {
            Id2 = id2;
        }

        public ulong Id2 { get; }

        public override string ToString() => Id2.ToString();
    }
}

namespace TaleWorlds.Engine
{
    public class GameEntity
    {
        private readonly string[] _tags;

        public GameEntity(Vec3 globalPosition, params string[] tags)
        {
            GlobalPosition = globalPosition;
            _tags = tags;
        }

        public Vec3 GlobalPosition { get; }

        public bool HasTag(string tag) => _tags.Contains(tag);

        /// <summary>
        /// The rotation is always identity in this stub, whatever way the entity faces, where the
        /// game's frame carries the entity's own rotation as well as its position.
        /// </summary>
        public MatrixFrame GetGlobalFrame() => new MatrixFrame(Mat3.Identity, GlobalPosition);
    }

    public class Scene
    {
        /// <summary>
        /// The scenes the host has laid out, by name.
        /// </summary>
        public static readonly Dictionary<string, Scene> Scenes = new Dictionary<string, Scene>();

        public readonly List<GameEntity> Entities = new List<GameEntity>();

        public IEnumerable<GameEntity> FindEntitiesWithTag(string tag) => Entities.Where(entity => entity.HasTag(tag));
    }
}
