/// <summary>ColorFilters' matrices as the 25 floats of a magnifier colour effect.</summary>
internal static class ColorMatrices
{
	public static float[] Identity()
	{
		return MatrixOps.Flatten(ColorFilters.GetIdentity());
	}

	public static float[] Grayscale()
	{
		return MatrixOps.Flatten(ColorFilters.GetGrayscale());
	}

	public static float[] Invert(bool grayscale)
	{
		return MatrixOps.Flatten(grayscale ? ColorFilters.GetInvertGrayscale() : ColorFilters.GetInvert());
	}

	public static float[] Sepia(bool invert)
	{
		return MatrixOps.Flatten(invert ? ColorFilters.GetInvertSepia() : ColorFilters.GetSepia());
	}
}
