using UnityEngine;

/// <summary>
/// Small curve helpers for effects and pickers.
/// </summary>
public static class MathStuff
{
    /// <summary>
    /// Clamps x to 0..1 and pulls it toward 1: 1 - (1 - x)^sharpness. A sharpness of 1 leaves x
    /// unchanged; e.g. x 0.1 with sharpness 20 gives about 0.88.
    /// </summary>
    public static float Pinch01(float x, float sharpness)
    {
        x = Mathf.Clamp01(x);
        if (sharpness <= 0)
        {
            return x;
        }
        return 1f - Mathf.Pow(1f - x, sharpness);
    }

    /// <summary>
    /// Smooth ease of t clamped to 0..1: slow at both ends, 0.5 at 0.5.
    /// </summary>
    public static float SmoothI(float t)
    {
        t = Mathf.Clamp01(t);
        return t * t * (3f - 2f * t);
    }

    public static Vector3 Vector3Clamp(Vector3 v, Bounds bounds)
    {
        Vector3 min = bounds.min;
        Vector3 max = bounds.max;
        return new Vector3(Mathf.Clamp(v.x, min.x, max.x), Mathf.Clamp(v.y, min.y, max.y), Mathf.Clamp(v.z, min.z, max.z));
    }
}
