/*
 * Provides three static float-matrix helpers: triple-loop matrix multiplication, a ten-step linear
 * blend between two 5x5 matrices, and row-major flattening to a one-dimensional array. The methods
 * share no state, so they can be called in any order, and each writes its result into a newly
 * allocated array.
 */
using System;
using System.Collections.Generic;

/// <summary>矩阵常用算法封装</summary>
public static class MatrixOps
{
    #region 计算矩阵内积
    /// <summary>计算矩阵内积</summary>
    /// <param name="A">输入矩阵A</param>
    /// <param name="B">输入矩阵B</param>
    /// <returns>矩阵内积</returns>
    public static float[,] Multiply(float[,] A, float[,] B)
    {
        // A's column count must equal B's row count, otherwise an exception is thrown before
        // anything is allocated.
        if (A.GetLength(1) != B.GetLength(0))
        {
            throw new System.Exception(Module.DecodeString("", 8));
        }
        float[,] C = new float[A.GetLength(0), B.GetLength(1)];
        for (int i = 0; i < C.GetLength(0); i++)
        {
            for (int j = 0; j < C.GetLength(1); j++)
            {
                for (int k = 0; k < A.GetLength(1); k++)
                {
                    // New float arrays start at zero, so += builds the dot product of row i of A
                    // and column j of B; for example, [[1,2]] times [[3],[4]] gives 1*3+2*4=11.
                    C[i, j] += A[i, k] * B[k, j];
                }
            }
        }
        return C;
    }
    #endregion

    #region 计算矩阵内插新矩阵
    /// <summary>计算矩阵内插新矩阵</summary> 
    /// <param name="p_matArray_0">插值起始矩阵.</param>
    /// <param name="p_matArray_1">插值结束矩阵.</param>
    /// <returns>矩阵内插新矩阵列表.</returns>
    public static System.Collections.Generic.List<float[,]> BlendSteps(float[,] p_matArray_0, float[,] p_matArray_1)
    {
        // 校验：插值矩阵大小不为5x5时，抛出异常
        if (p_matArray_0.GetLength(0) != 5 || p_matArray_0.GetLength(1) != 5 || p_matArray_1.GetLength(0) != 5 || p_matArray_1.GetLength(1) != 5)
        {
            throw new System.ArgumentException();
        }
        // 内插矩阵列表
        System.Collections.Generic.List<float[,]> matrixList = new System.Collections.Generic.List<float[,]>(10);
        // Step i uses the fraction (i+1)/10, so the list holds fractions 0.1 through 1.0 and
        // excludes the start matrix; with start 0 and end 5, entry 0 is 0.5 and entry 9 is 5.
        for (int i = 0; i < 10; i++)
        {
            // Each step gets its own array, so list entries never share storage.
            float[,] tempArray = new float[5, 5];
            for (int j = 0; j < 5; j++)
            {
                for (int k = 0; k < 5; k++)
                { 
                    // 矩阵 X1 + ((i + 1) / 10)Δx
                    tempArray[j, k] = p_matArray_0[j, k] + (i + 1) * (p_matArray_1[j, k] - p_matArray_0[j, k]) / 10f;
                }
            }
            matrixList.Add(tempArray);
        }
        return matrixList;
    }
    #endregion

    #region 矩阵转数组
    /// <summary>矩阵转数组</summary>
    /// <param name="matArray">输入矩阵</param>
    /// <returns>输出数组</returns>
    public static float[] Flatten(float[,] matArray)
    {
        // 用System.Collections.Generic.List表示数组
        System.Collections.Generic.List<float> matList = new System.Collections.Generic.List<float>();
        // 矩阵的行数
        int iRow = matArray.GetLength(0);
        // 矩阵的列数
        int iColumn = matArray.GetLength(1);
        // Rows form the outer loop, so a 2x3 matrix yields m00, m01, m02, m10, m11, m12.
        for (int j = 0; j < iRow; j++)
        {
            for (int i = 0; i < iColumn; i++)
            {
                matList.Add(matArray[j, i]);
            }
        }
        // 返回数组
        return matList.ToArray();
    }
    #endregion
}
