using UnityEngine;

/// <summary>
/// Persistent wrapper around one System.Random, shared through static calls.
/// </summary>
public class RandomController : MonoBehaviour
{
    static RandomController s_Instance = null;
    public static RandomController instance
    {
        get
        {
            // Lazy lookup for callers that run before this object's Awake sets the instance.
            if (s_Instance == null)
            {
                s_Instance = FindObjectOfType(typeof(RandomController)) as RandomController;
            }
            return s_Instance;
        }
    }

    public static bool Exists() { return s_Instance != null; }

    System.Random randomSystem;

    private void OnDestroy()
    {
        s_Instance = null;
    }

    /// <summary>
    /// Creates the generator only once, so repeated calls keep the same sequence.
    /// </summary>
    public void ForceStart()
    {
        if (randomSystem == null)
        {
            randomSystem = new System.Random();
        }
    }

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);

        ForceStart();
        s_Instance = this;
    }

    /// <summary>
    /// Gets equal distributed float between min and max
    /// </summary>
    /// <param name="max">Max value set as 1.0f by default</param>
    /// <param name="min">Min value set as 0.0f by default</param>
    /// <returns></returns>
    public static float GetFloat(float max = 1.0f, float min = 0.0f)
    {
        // The static helpers read only the field set in Awake, not the lazy property, so they
        // return 0 until Awake has run.
        if (ReferenceEquals(s_Instance, null))
        {
            DebugTool.Log("No RandomController found");
            return 0.0f;
        }

        // Equal bounds return that value directly.
        if (max == min)
            return max;

        // Swapped bounds are allowed; order does not matter.
        if (max < min)
        {
            float t = max;
            max = min;
            min = t;
        }

        return (float)s_Instance.randomSystem.NextDouble() * (max - min) + min;
    }

    /// <summary>
    /// Gets equal distributed int from min up to, but not including, max
    /// </summary>
    /// <param name="max">Exclusive max value</param>
    /// <param name="min">Min value set as 0 by default</param>
    /// <returns></returns>
    public static int GetInt(int max, int min = 0)
    {
        if (ReferenceEquals(s_Instance, null))
        {
            DebugTool.Log("No RandomController found");
            return 0;
        }

        // Equal bounds return max even though max is otherwise excluded.
        if (max == min)
            return max;

        if (max < min)
        {
            int t = max;
            max = min;
            min = t;
        }

        // The result lies in [min, max), with the larger bound excluded after swapping.
        return s_Instance.randomSystem.Next(min, max);
    }
}
