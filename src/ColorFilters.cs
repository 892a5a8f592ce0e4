/*
 * Holds a fixed set of 5x5 color-transform matrices that are built once in the static constructor
 * and handed out by parameterless getters. Some matrices are written out directly and others are
 * derived from them with MatrixOps.Multiply, so the order of assignments in the constructor
 * matters. Once all are built, reflection finds every public static parameterless method returning
 * float[,] and stores each method's name and result in AllPredefinedFilterList. The getters and
 * the list hand out the same array instances, so a caller that writes into one changes it for
 * everyone.
 */
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// PreDefinedFilters
/// </summary>
public static class ColorFilters
{
    /// <summary>
    /// Each field is set in the static constructor. redOnly is assigned twice: first as a mask,
    /// then as the product of grayscale and that mask.
    /// </summary>
    private static float[,] identity;
    private static float[,] invert;
    private static float[,] grayscale;
    private static float[,] sepia;
    private static float[,] redOnly;
    private static float[,] tint;
    private static float[,] invertGrayscale;
    private static float[,] invertSepia;
    private static float[,] combined;
    private static float[,] invertTint;
    private static float[,] shift;
    private static float[,] warm;
    private static float[,] cool;
    private static float[,] contrast;

    /// <summary>
    /// get identity matrix
    /// </summary>
    public static float[,] GetIdentity()
    {
        // Returns the stored array itself, not a copy. Arrays are reference types, so any change
        // the caller makes persists for every later caller.
        return identity;
    }

    /// <summary>
    /// get invert color matrix
    /// </summary>
    public static float[,] GetInvert()
    {
        return invert;
    }

    /// <summary>
    /// get grayscale matrix (blackish)
    /// </summary>
    public static float[,] GetGrayscale()
    {
        return grayscale;
    }

    /// <summary>
    /// get sepia matrix
    /// </summary>
    public static float[,] GetSepia()
    {
        return sepia;
    }

    public static float[,] GetRedOnly()
    {
        return redOnly;
    }

    public static float[,] GetTint()
    {
        return tint;
    }

    /// <summary>
    /// get grayscale matrix (bluish)
    /// </summary>
    public static float[,] GetInvertGrayscale()
    {
        return invertGrayscale;
    }

    public static float[,] GetInvertSepia()
    {
        return invertSepia;
    }

    public static float[,] GetCombined()
    {
        return combined;
    }

    public static float[,] GetInvertTint()
    {
        return invertTint;
    }

    public static float[,] GetShift()
    {
        return shift;
    }

    public static float[,] GetWarm()
    {
        return warm;
    }

    public static float[,] GetCool()
    {
        return cool;
    }

    public static float[,] GetContrast()
    {
        return contrast;
    }

    public static IEnumerable<KeyValuePair<string, float[,]>> AllPredefinedFilterList { get; private set; }

    static ColorFilters()
    {
        identity = new float[,] {
            { 1f, 0f, 0f, 0f, 0f },
            { 0f, 1f, 0f, 0f, 0f },
            { 0f, 0f, 1f, 0f, 0f },
            { 0f, 0f, 0f, 1f, 0f },
            { 0f, 0f, 0f, 0f, 1f }
        };

        // Treating a color as the row vector [R,G,B,A,1], the -1 diagonal negates each color
        // channel and the last row adds 1. So red 0.2 becomes 0.8, and alpha passes through
        // unchanged.
        invert = new float[,] {
            { -1f, 0f, 0f, 0f, 0f },
            { 0f, -1f, 0f, 0f, 0f },
            { 0f, 0f, -1f, 0f, 0f },
            { 0f, 0f, 0f, 1f, 0f },
            { 1f, 1f, 1f, 0f, 1f }
        };

        // Under the same row-vector reading, every output color channel gets 0.3R + 0.6G + 0.1B.
        // Pure red (1,0,0) becomes 0.3 in all three channels.
        grayscale = new float[,] {
            { 0.3f, 0.3f, 0.3f, 0f, 0f },
            { 0.6f, 0.6f, 0.6f, 0f, 0f },
            { 0.1f, 0.1f, 0.1f, 0f, 0f },
            { 0f, 0f, 0f, 1f, 0f },
            { 0f, 0f, 0f, 0f, 1f }
        };

        // Needs invert and grayscale to be assigned already. If this line moved above them,
        // MatrixOps.Multiply would receive null.
        invertGrayscale = MatrixOps.Multiply(invert, grayscale);

        redOnly = new float[,] {
            { 1f, 0f, 0f, 0f, 0f },
            { 0f, 0f, 0f, 0f, 0f },
            { 0f, 0f, 0f, 0f, 0f },
            { 0f, 0f, 0f, 1f, 0f },
            { 0f, 0f, 0f, 0f, 1f }
        };

        // Overwrites the mask with its product with grayscale. combined below uses this product,
        // not the plain mask.
        redOnly = MatrixOps.Multiply(grayscale, redOnly);
        combined = MatrixOps.Multiply(invertGrayscale, redOnly);

        sepia = new float[,] {
            { 0.393f, 0.349f, 0.272f, 0f, 0f },
            { 0.769f, 0.686f, 0.534f, 0f, 0f },
            { 0.189f, 0.168f, 0.131f, 0f, 0f },
            { 0f, 0f, 0f, 1f, 0f },
            { 0f, 0f, 0f, 0f, 1f }
        };

        invertSepia = MatrixOps.Multiply(invert, sepia);

        // Each output channel takes two thirds of each other channel minus a third of its own.
        // White (1,1,1) stays white, since -1/3 + 2/3 + 2/3 = 1.
        tint = new float[,] {
            {-0.3333333f, 0.6666667f, 0.6666667f,0,0},
            { 0.6666667f,-0.3333333f, 0.6666667f,0,0},
            { 0.6666667f, 0.6666667f,-0.3333333f, 0,0 },
            { 0, 0, 0, 1, 0},
            { 0, 0, 0, 0, 1}
        };

        invertTint = MatrixOps.Multiply(invert, tint);

        // Under the row-vector reading, output red is R - G - B + 1, and likewise for the other
        // channels. Black (0,0,0) therefore maps to white (1,1,1).
        shift = new float[,] {
            { 1f, -1f, -1f, 0f, 0f },
            { -1f, 1f, -1f, 0f, 0f },
            { -1f, -1f, 1f, 0f, 0f },
            { 0f, 0f, 0f, 1f, 0f },
            { 1f, 1f, 1f, 0f, 1f }
        };

        warm = new float[,] {
            { 0.39f, -0.62f, -0.62f, 0, 0f },
            { -1.21f, -0.22f, -1.22f, 0, 0f },
            { -0.16f, -0.16f, 0.84f, 0, 0f },
            { 0f, 0f, 0f, 1f, 0f },
            { 1f, 1f, 1f, 0f, 1f }
        };

        cool = new float[,] {
            { 1.089508f, -0.9326327f, -0.93263304f, 0, 0f },
            { -1.8177178f, 0.1683074f, -1.8416924f, 0, 0f },
            { -0.24458948f, -0.24781564f, 1.7621845f, 0, 0f },
            { 0f, 0f, 0f, 1f, 0f },
            { 1f, 1f, 1f, 0f, 1f }
        };

        contrast = new float[,] {
            { 0.5f, -0.78f, -0.78f, 0, 0f },
            { -0.56f, 0.72f, -0.56f, 0, 0f },
            { -0.94f, -0.94f, 0.34f, 0, 0f },
            { 0f, 0f, 0f, 1f, 0f },
            { 1f, 1f, 1f, 0f, 1f }
        };

        List<KeyValuePair<string, float[,]>> fs = new List<KeyValuePair<string, float[,]>>();
        // Any public static parameterless method returning float[,] is picked up, so a new getter
        // joins the list automatically. The AllPredefinedFilterList property getter returns
        // another type and is skipped. Keys are method names such as GetSepia.
        foreach (var m in typeof(ColorFilters).GetMethods(BindingFlags.Public | BindingFlags.Static))
            if (m.ReturnType == typeof(float[,]) && m.GetParameters().Length == 0)
                fs.Add(new KeyValuePair<string, float[,]>(m.Name, (float[,])m.Invoke(null, null)));
        // The list is built only after every field is assigned, so no entry captures a field
        // before its assignment. It is exposed as IEnumerable but is still the same List instance.
        AllPredefinedFilterList = fs;
    }
}
