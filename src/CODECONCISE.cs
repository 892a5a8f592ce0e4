using System;
using System.Collections.Generic;
using System.Windows.Forms;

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
        for (int i = 0; i < 10; i++)
        {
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

public class OverlayManager : System.IDisposable
{
    private bool disposed;

    public System.Collections.Generic.List<OverlayWindow> Forms = new System.Collections.Generic.List<OverlayWindow>();

    public OverlayManager()
    {
    }

    public void CloseAll()
    {
        if (Forms == null || Forms.Count <= 0)
        {
            return;
        }
        foreach (OverlayWindow form in Forms)
        {
            form.CloseOverlay();
        }
        Forms.Clear();
    }

    public void ApplyToAll(bool value)
    {
        foreach (OverlayWindow form in Forms)
        {
            form.UpdateState(value);
        }
    }

    public void ForwardToRenderer(IntPtr handle, int x, int y, int width, int height)
    {
        Renderer.Draw(handle, x, y, width, height);
    }

    public IntPtr AddForm(IntPtr owner, string text, bool state = false, bool transparent = true)
    {
        OverlayWindow form = new OverlayWindow(owner, state);
        Forms.Add(form);
        form.Text = text;
        form.UpdateState(state);
        IntPtr handle = form.Handle;
        if (transparent)
        {
            NativeMethods.SetLayeredWindowAttributes(handle, 0, 0, LayeredWindowFlags.Alpha);
        }
        return handle;
    }

    private IntPtr UpdateForm(int index, string text, bool state = false)
    {
        IntPtr handle = System.IntPtr.Zero;
        try
        {
            OverlayWindow form = Forms[index];
            handle = form.Handle;
            form.Text = text;
            form.UpdateState(state);
        }
        catch (System.Exception ex)
        {
            System.Windows.Forms.MessageBox.Show(ex.Message);
        }
        return handle;
    }

    public void AddMessage(IntPtr owner, int number, string message, int x, int y, int width, int height, bool state = false)
    {
        string text = string.Format(Module.DecodeString("", 13), message, number + 1);
        if (Forms != null && Forms.Count == 1)
        {
            IntPtr existing = UpdateForm(0, text, state);
            ForwardToRenderer(existing, x, y, width, height);
            return;
        }
        CloseAll();
        IntPtr handle = AddForm(owner, text, state, true);
        ForwardToRenderer(handle, x, y, width, height);
    }

    public void AddPositionedMessage(IntPtr owner, int number, string message, int x, int y, int width, int height, bool state = false)
    {
        IntPtr handle = AddForm(owner, string.Format(Module.DecodeString("", 18), message, number + 1), state, true);
        ForwardToRenderer(handle, x, y, width, height);
    }

    protected virtual void DisposeCore(bool disposing)
    {
        if (disposed)
        {
            return;
        }
        if (disposing)
        {
            CloseAll();
        }
        disposed = true;
    }

    public void Dispose()
    {
        DisposeCore(true);
        System.GC.SuppressFinalize(this);
    }
}
