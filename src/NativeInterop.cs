/*
 * Holds shared constants, enumerations and plain value structs; the static constructor sets
 * Version to 1 and NullHandle to IntPtr.Zero once, before first use. IsReady only forwards
 * SharedWindowState.IsLoaded.
 */
using System;
using System.Runtime.InteropServices;

static public class NativeInterop
{
    public const string SettingsKeyPath = "Software\\Sydatec Software, Inc.\\VDM 3.4";
    public static readonly uint Version;
    public const int MinWidth = 10;
    public const int MaxDepth = 16;
    public const int Padding = 40;
    public static readonly IntPtr NullHandle;
    internal const int HeaderSize = 160;

    static NativeInterop()
    {
        Version = 1u;
        NullHandle = IntPtr.Zero;
    }

    public static bool IsReady
    {
        get { return SharedWindowState.IsLoaded; }
    }

    /// <summary>
    /// Each value is a distinct power of two, so flags combine bitwise: Read | Write gives 3 and
    /// Read | Delete gives 9.
    /// </summary>
    public enum OptionFlags : int
    {
        Read = 1,
        Write = 2,
        Create = 4,
        Delete = 8,
    }

    public enum StatusCode : uint
    {
        Idle = 0u,
        Starting = 1u,
        Running = 2u,
        Stopping = 3u,
        Stopped = 4u,
    }

    public enum Mode : int
    {
        Low = 0,
        Normal = 1,
        High = 2,
        Critical = 3,
    }

    /// <summary>
    /// Sequential layout with four-byte packing keeps Left, Top, Right, Bottom in declaration
    /// order, so the four ints take 16 bytes with no gaps.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct Bounds
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    public struct Point
    {
        public int X;
        public int Y;
    }

    public struct Record
    {
        public string Name;
        public uint Flags;
        public Bounds Bounds;
        public Bounds Min;
        public Bounds Max;
    }

    /// <summary>
    /// Uses the same layout rules as Bounds: two 16-byte Bounds, then the int-backed Access value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct Placement
    {
        public Bounds Outer;
        public Bounds Inner;
        public OptionFlags Access;
    }

    public struct Layout
    {
        internal int Length;
        internal int Flags;
        public Mode ShowCommand;
        public Point MinPosition;
        public Point MaxPosition;
        public Bounds NormalPosition;
    }
}
