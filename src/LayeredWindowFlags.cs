using System;

/// <summary>LWA_ flags of SetLayeredWindowAttributes.</summary>
[Flags]
internal enum LayeredWindowFlags : uint
{
	Alpha = 0x2
}
