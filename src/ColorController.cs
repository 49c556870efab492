/*
 * Holds a set of color themes and the active one, exposed through a static instance set in Awake.
 * Theme values index themes directly, so themes needs an entry for each Theme value used. setTheme
 * records the choice and passes the theme to the overridable setThemeColors. The getters and
 * static helpers read colors from the active theme and fall back to white when there is no
 * instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorController : MonoBehaviour
{
    public enum Theme
    {
        Dark,
        Light
    }

    public enum Element
    {
        TextPrimary,
        TextSecondary,
        GridColor,
        Background1,
        Background2,
        KeyColor,
        TextHighlight
    }
    
    public static ColorController instance;

    public ColorTheme[] themes;
    
    private Theme activeTheme;

    private void Awake()
    {
        instance = this;
    }

    public ColorTheme getTheme()
    {
        return themes[(int)activeTheme];
    }
    
    /// <summary>
    /// Returns false and does nothing when the theme is already active, unless forced; an
    /// out-of-range theme is stored but not applied.
    /// </summary>
    public virtual bool setTheme(Theme newTheme, bool forced = false)
    {
        if (activeTheme == newTheme && !forced)
        {
            return false;
        }
        
        activeTheme = newTheme;

        if ((int) activeTheme >= 0 && (int) activeTheme < themes.Length)
            setThemeColors(themes[(int) activeTheme]);

        return true;
    }

    public virtual void setThemeColors(ColorTheme theme)
    {
        
    }

    public Color getColor(Element elem)
    {
        var _theme = themes[(int)activeTheme];
        switch (elem)
        {
            case Element.TextPrimary:
                return _theme.textPrimary;
            case Element.TextSecondary:
                return _theme.textSecondary;
            case Element.Background1:
                return _theme.backgroundGradient1;
            case Element.Background2:
                return _theme.backgroundGradient2;
            case Element.GridColor:
                return _theme.gridColor;
            case Element.TextHighlight:
                return _theme.textHightlight;
        }
        return Colors.white();
    }

    /// <summary>
    /// Hue is randomOffset plus step × randomHStep, wrapped into [0, 1) or clamped. For example,
    /// offset 0.2 and randomHStep 0.3 at step 3 give 1.1, which wraps to about 0.1 or clamps to 1;
    /// reverse then flips the hue to 1 - hue.
    /// </summary>
    public Color hueStep(int step, bool clamped = false, bool reverse = false)
    {
        ColorTheme _theme = themes[(int) activeTheme];

        float _hue;
        if (clamped)
        {
            _hue = Mathf.Clamp01(_theme.randomOffset + (_theme.randomHStep * step));
        }
        else
        {
            _hue = (_theme.randomOffset + (_theme.randomHStep * step))%1;
        }

        if (reverse)
        {
            _hue = 1 - _hue;
        }
        return Color.HSVToRGB(_hue, _theme.randomSat, _theme.randomVal);
    }
    
    #region Convenience stuff
    public static Color textPrimary()
    {
        if (instance == null)
            return Colors.white();

        return instance.themes[(int)instance.activeTheme].textPrimary;
    }
    
    public static Color textSecondary()
    {
        // textPrimary also returns white when there is no instance.
        if (instance == null)
            return textPrimary();

        return instance.themes[(int)instance.activeTheme].textSecondary;
    }

    public static Color textHighlight()
    {
        if (instance == null)
            return textPrimary();

        return instance.themes[(int)instance.activeTheme].textHightlight;
    }
    
    public static Color keyColor(int index)
    {
        if (instance == null)
            return Colors.white();

        return instance.themes[(int)instance.activeTheme].keyColors[index];
    }
    
    #endregion
}
