using UnityEngine;

/// <summary>
/// Maps the screen to world units: ScreenScale pixels make one unit, from the matching rule of the
/// main control's screen scales, or else so that a 640 by 1136 reference screen fits. Keeps the
/// camera's view on that size and raises ScreenResized when the screen or its scale changes.
/// </summary>
public class PixelPerfect : MonoBehaviour
{
    const float c_referenceWidth = 640f;
    const float c_referenceHeight = 1136f;

    public static float ScreenScale
    {
        get
        {
            MainControlDefinition mc = Definitions.MainControl;
            if (mc != null && !mc.disableScreenScales && mc.screen_scales != null)
            {
                // Rules run from the smallest screen up, so the last one that fits wins.
                ScreenScales match = null;
                for (int i = 0; i < mc.screen_scales.Count; i++)
                {
                    ScreenScales rule = mc.screen_scales[i];
                    if (rule != null && rule.scale > 0 && Screen.width >= rule.width && Screen.height >= rule.height)
                    {
                        match = rule;
                    }
                }
                if (match != null)
                {
                    return match.scale;
                }
            }
            return Mathf.Min(Screen.width / c_referenceWidth, Screen.height / c_referenceHeight);
        }
    }

    public static float ScreenWidth { get { return Screen.width / ScreenScale; } }
    public static float ScreenHeight { get { return Screen.height / ScreenScale; } }

    private int m_width;
    private int m_height;
    private float m_scale;

    void Awake()
    {
        Apply();
    }

    void Update()
    {
        if (Screen.width != m_width || Screen.height != m_height || ScreenScale != m_scale)
        {
            Apply();
            EventController.OnScreenResized();
        }
    }

    void Apply()
    {
        m_width = Screen.width;
        m_height = Screen.height;
        m_scale = ScreenScale;
        Camera cam = GetComponent<Camera>();
        if (cam != null)
        {
            cam.orthographic = true;
            cam.orthographicSize = ScreenHeight * 0.5f;
        }
    }
}
