using System;
using System.Linq;
using Xunit;

namespace PririZo.Tests
{
	public class ColorFilterTests
	{
		[Fact]
		public void ListHoldsEveryMatrixOffered()
		{
			var offered = typeof(ColorFilters).GetMethods().Where(m => m.ReturnType == typeof(float[,])).Select(m => m.Name).OrderBy(n => n);
			Assert.Equal(offered, ColorFilters.AllPredefinedFilterList.Select(p => p.Key).OrderBy(n => n));
			Assert.Equal(14, ColorFilters.AllPredefinedFilterList.Count());
			Assert.Same(ColorFilters.GetSepia(), ColorFilters.AllPredefinedFilterList.Single(p => p.Key == "GetSepia").Value);
		}

		[Fact]
		public void CombinedFiltersAreProducts()
		{
			Assert.Equal(MatrixOps.Multiply(ColorFilters.GetInvert(), ColorFilters.GetGrayscale()), ColorFilters.GetInvertGrayscale());
			Assert.Equal(MatrixOps.Multiply(ColorFilters.GetInvert(), ColorFilters.GetSepia()), ColorFilters.GetInvertSepia());
			Assert.Equal(MatrixOps.Multiply(ColorFilters.GetInvert(), ColorFilters.GetTint()), ColorFilters.GetInvertTint());
			Assert.Equal(MatrixOps.Multiply(ColorFilters.GetInvertGrayscale(), ColorFilters.GetRedOnly()), ColorFilters.GetCombined());
			// red only keeps the grey level in the red channel alone
			Assert.Equal(new[] { 0.3f, 0f, 0f }, new[] { ColorFilters.GetRedOnly()[0, 0], ColorFilters.GetRedOnly()[0, 1], ColorFilters.GetRedOnly()[0, 2] });
		}

		[Fact]
		public void MultiplyIsTheMatrixProduct()
		{
			float[,] a = { { 1, 2, 3 }, { 4, 5, 6 } };
			float[,] b = { { 7, 8 }, { 9, 10 }, { 11, 12 } };
			Assert.Equal(new float[,] { { 58, 64 }, { 139, 154 } }, MatrixOps.Multiply(a, b));
			Assert.Throws<Exception>(() => MatrixOps.Multiply(a, a));
			// a matrix flattens row by row, whatever its shape
			Assert.Equal(new float[] { 1, 2, 3, 4, 5, 6 }, MatrixOps.Flatten(a));
		}

		[Fact]
		public void BlendStepsEndAtTheTarget()
		{
			var steps = MatrixOps.BlendSteps(ColorFilters.GetIdentity(), ColorFilters.GetInvert());
			Assert.Equal(10, steps.Count);
			Assert.Equal(ColorFilters.GetInvert(), steps[9]);
			Assert.Equal(0.8f, steps[0][0, 0], 5);
			Assert.Equal(0.5f, steps[4][4, 0], 5);
			Assert.Throws<ArgumentException>(() => MatrixOps.BlendSteps(new float[4, 5], ColorFilters.GetInvert()));
			Assert.Throws<ArgumentException>(() => MatrixOps.BlendSteps(ColorFilters.GetInvert(), new float[5, 4]));
		}
	}
}
