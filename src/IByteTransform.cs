/// <summary>A transform of a byte array, such as a hash.</summary>
internal interface IByteTransform
{
	byte[] Transform(byte[] data);
}
