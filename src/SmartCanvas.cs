/*
 * Fits the root canvas to the screen at startup. Screens judged to need a safe area get fixed
 * pixel insets chosen by orientation, and other tablet-shaped screens get narrowed horizontal
 * anchors. Awake registers the static instance, copies the inspector insets into static fields,
 * and then applies them. The static helpers classify the current screen by its pixel size.
 */
using UnityEngine;
using UnityEngine.UI;

public class SmartCanvas : MonoBehaviour
{
    public static SmartCanvas Instance;
    
    private RectTransform mTransform;

    public Vector2 overrideLandscapeSafeMin = new Vector2(30, 10);
    public Vector2 overrideLandscapeSafeMax = new Vector2(5, 5);
    public Vector2 overridePortraitSafeMin = new Vector2(0, 35);
    public Vector2 overridePortraitSafeMax = new Vector2(0, -50);
    public Vector2 overridePortraitSafeMinAndroid = new Vector2(0, 50);
    public Vector2 overridePortraitSafeMaxAndroid = new Vector2(0, 0);

    public Vector2 tabletAnchorsMin = new Vector2(0.1f, 0f);
    public Vector2 tabletAnchorsMax = new Vector2(0.9f, 1f);

    static Vector2 sLandscapeSafeOffsetMin = new Vector2(30, 10);
    static Vector2 sLandscapeSafeOffsetMax = new Vector2(5, 5);
    
    static Vector2 sPortraitSafeOffsetMin = new Vector2(0, 35);
    static Vector2 sPortraitSafeOffsetMax = new Vector2(0, -50);

    void Awake()
    {
        Instance = this;
        
        // The cast requires this object to have a RectTransform and throws otherwise.
        mTransform = (RectTransform)transform;

        sLandscapeSafeOffsetMin = overrideLandscapeSafeMin;
        sLandscapeSafeOffsetMax = overrideLandscapeSafeMax;

        // The portrait pair comes from the Android override fields, not from
        // overridePortraitSafeMin and overridePortraitSafeMax.
        sPortraitSafeOffsetMin = overridePortraitSafeMinAndroid;
        sPortraitSafeOffsetMax = overridePortraitSafeMaxAndroid;
        
        adjustCanvas();
    }
    
    void OnDestroy()
    {
        // Clears the static only if it still points here, so a newer instance's registration
        // survives.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    void adjustCanvas()
    {
        if (useSafeArea())
        {
            if (isLandscape)
            {
                // offsetMin is the lower-left corner's offset from the anchors, and offsetMax is
                // the upper-right corner's offset, in canvas units.
                mTransform.offsetMin = sLandscapeSafeOffsetMin;
                mTransform.offsetMax = sLandscapeSafeOffsetMax;
            }
            else
            {
                mTransform.offsetMin = sPortraitSafeOffsetMin;
                mTransform.offsetMax = sPortraitSafeOffsetMax;
            }
        }
        else if (isTablet())
        {
            // With the default anchors the canvas spans the middle 80% of the parent's width and
            // its full height.
            mTransform.anchorMin = tabletAnchorsMin;
            mTransform.anchorMax = tabletAnchorsMax;
        }
        else
        {
            mTransform.offsetMin = Vector2.zero;
            mTransform.offsetMax = Vector2.zero;
        }
    }

    void limitScreenResolution()
    {
        float maxHeight = 1080;
        float width = Screen.width;
        float height = Screen.height;

        if ( height > maxHeight )
        {
            // Keeps the aspect ratio: a 3840x2160 screen gives a ratio of 1.778 and a full-screen
            // request for 1920x1080.
            float ratio = width/height;
            int intendedHeight = Mathf.RoundToInt(maxHeight);
            int intendedWidth = Mathf.RoundToInt(intendedHeight*ratio);
            Screen.SetResolution(intendedWidth, intendedHeight, true);
        }
    }

    public static bool useSafeArea()
    {
        // Any screen that is not tablet-shaped takes the safe-area path.
        if ( !isTablet() )
            return true;

        if (Screen.width == 1125 && Screen.height == 2436 || Screen.height == 1125 && Screen.width == 2436) // iPhone X
            return true;

        if (Screen.width == 1242 && Screen.height == 2688 || Screen.height == 1242 && Screen.width == 2688) // iPhone XS Max
            return true;

        if (Screen.width == 828 && Screen.height == 1792 || Screen.height == 828 && Screen.width == 1792) // iPhone XR
            return true;

        return false;
    }

    public static bool isTablet()
    {
        // Don't use DPI, because that's noisy. Instead, determine whether this
        // screen is more square. If so (short/long side ratio is greater than some range),
        // then it's a tablet style screen.
        
        float actual = (float)Mathf.Min(Screen.width, Screen.height)/(float)Mathf.Max(Screen.width, Screen.height);
        // For example, 1536x2048 gives 0.75, which is at or above this value and counts as a
        // tablet.
        float ideal = 0.6566667f; // the iPhone (tallest) aspect ratio - qualifies this as phone screen

        // The ratio is short side over long side, so orientation does not change the result.
        if (actual >= ideal)
            return true;

        return false;
    }

    public static float height { get { return Screen.height; } }
    public static float width { get { return Screen.width; } }
    public static Vector2 resolution { get { return new Vector2(Screen.width, Screen.height); } }
    public static float aspect { get { return width/height; } }
    /// <summary>
    /// A square screen counts as portrait.
    /// </summary>
    public static bool isLandscape { get { return Screen.width > Screen.height; } }
}
