/// <summary>How HandleOwner takes a new buffer.</summary>
internal enum StateFlag
{
	Cleared = 1
}
