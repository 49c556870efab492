/*
 * Supplies a fixed set of colors, each from a static method whose optional alpha defaults to
 * opaque, plus helpers that derive new colors from existing ones. The derived-color helpers work
 * in HSV space: darker and lighter pick fixed value and saturation multipliers per step and pass
 * them to scaleColor. Two hue generators spread colors around the hue wheel, one statelessly from
 * a step number and one by advancing shared static state on every call.
 */
using UnityEngine;

public class Colors {

    public static Color grayVeryLight( float alpha = 1){ return new Color(0.8f, 0.8f, 0.8f, alpha); }
    public static Color grayLight(float alpha = 1){ return new Color(0.6f, 0.6f, 0.6f, alpha); }
    public static Color gray( float alpha = 1){ return new Color(0.30196078f, 0.30196078f, 0.30196078f, alpha); }
    public static Color grayDark( float alpha = 1){ return new Color(0.13725491f, 0.13725491f, 0.13725491f, alpha);}
    public static Color black( float alpha = 1){ return new Color(0f, 0f, 0f, alpha); }
    public static Color white( float alpha = 1){ return new Color(1f, 1f, 1f, alpha); }

    public static Color red( float alpha = 1){ return new Color(0.65098041f, 0.15294118f, 0.058823539f, alpha); }
    public static Color redLt( float alpha = 1){  return new Color(0.81176472f, 0.12549019f, 0.21568629f, alpha);}
    public static Color orangeLt( float alpha = 1){ return new Color(0.96862745f, 0.57254905f, 0.11764706f, alpha);}
    public static Color orange( float alpha = 1){ return new Color(0.94509804f, 0.35294121f, 0.13725491f, alpha); }
    public static Color yellowLt( float alpha = 1){ return new Color(1f, 1f, 0.627451f, alpha); }
    public static Color greenLt( float alpha = 1){ return new Color(0.54509807f, 0.77254903f, 0.23921569f, alpha); }
    public static Color green( float alpha = 1){ return new Color(0.1254902f, 0.70980388f, 0.45098042f, alpha); }
    public static Color purple( float alpha = 1){ return new Color(0.4f, 0.17254902f, 0.57254905f, alpha); }
    public static Color blue( float alpha = 1){ return new Color(0f, 0.4392157f, 0.7294118f, alpha); }
    public static Color brown( float alpha = 1){ return new Color(0.54509807f, 0.27058825f, 0.074509807f, alpha);}
    public static Color actionPlay( float alpha = 1){ return new Color(0.16862746f, 0.57647061f, 0.98823535f, alpha);}

    public static Color clear() { return new Color(0f, 0f, 0f, 0f); }

    // http://logoindex.com/twitter-logos
    public static Color twitterBlue( float alpha = 1){ return new Color(85f/255f, 172f/255f, 238f/255f, alpha); } // 55acee
    public static Color twitterBlack( float alpha = 1){ return new Color(41f/255f, 47f/255f, 51f/255f, alpha); } // 292F33
    public static Color twitterGray( float alpha = 1){ return new Color(136f/255f, 153f/255f, 166f/255f, alpha); } // 8899A6

    // http://logoindex.com/facebook-logos-2
    public static Color facebookBlue( float alpha = 1){ return new Color(63f/255f, 87f/255f, 163f/255f, alpha); } // 3f57a3

    /// <summary>
    /// Converts to HSV, multiplies saturation and value by the given factors, and converts back
    /// with hdr false, which keeps the channels within 0..1, so a value factor above 1 saturates
    /// rather than overflowing. The result is opaque whatever the input alpha, since HSVToRGB
    /// builds it with alpha 1.
    /// </summary>
    public static Color scaleColor( Color color, float value, float saturation)
    {
        float h, s, v;

        Color.RGBToHSV(color, out h, out s, out v);
        return Color.HSVToRGB(h, s * saturation, v * value, false);
    }

    /// <summary>
    /// Step 0 returns the input unchanged, and steps 1 to 3 darken progressively. Any other value,
    /// negatives included, takes the strongest setting. For example, step 2 on a color with value
    /// 0.5 and saturation 0.9 gives value 0.3 and saturation 0.72.
    /// </summary>
    public static Color darker( Color color, int steps )
    {
        switch (steps)
        {
            case 0:
                return color;

            case 1:
                return scaleColor(color, 0.8f, 1f);

            case 2:
                return scaleColor(color, 0.6f, 0.8f);

            case 3:
                return scaleColor(color, 0.2f, 0.5f);
        }

        return scaleColor(color, 0.1f, 0.25f);
    }

    /// <summary>
    /// Mirrors darker, but value rises while saturation drops, washing the color toward white. Step
    /// 1 on value 0.5 and saturation 0.6 gives 0.6 and 0.48, and any color with value 0.5 or more
    /// reaches full value by step 3. Steps outside 0..3 use the strongest setting.
    /// </summary>
    public static Color lighter( Color color, int steps )
    {
        switch (steps)
        {
            case 0:
                return color;

            case 1:
                return scaleColor(color, 1.2f, 0.8f);

            case 2:
                return scaleColor(color, 1.5f, 0.5f);

            case 3:
                return scaleColor(color, 2.0f, 0.2f);
        }

        return scaleColor(color, 3.0f, 0.1f);
    }

    /// <summary>
    /// Keeps saturation and value, swaps in newHue as a 0..1 turn of the wheel, and copies the
    /// original alpha back because HSVToRGB returns an opaque color.
    /// </summary>
    public static Color hue( Color color, float newHue )
    {
        float h, s, v;

        Color.RGBToHSV(color, out h, out s, out v);
        Color c = Color.HSVToRGB(newHue, s, v);

        return new Color(c.r, c.g, c.b, color.a);
    }

    public static Color alpha( Color color, float alpha )
    {
        return new Color(color.r, color.g, color.b, alpha );
    }

    /// <summary>
    /// Shared settings for hueStep and random. randomH is the hue that random hands out next, and
    /// it advances by randomHStep on every call, so the default step of 0.05 cycles through about
    /// 20 hues before wrapping.
    /// </summary>
    public static float randomH = 0f;
    public static float randomHStep = 0.05f;
    public static float randomSat = 0.725f;
    public static float randomVal = 0.9f;

    /// <summary>
    /// Stateless: with the default step, step 3 gives hue 0.15, and step 25 wraps to 0.25 through
    /// the modulo.
    /// </summary>
    public static Color hueStep( int step ) {
        return Color.HSVToRGB( (randomHStep * step) % 1f, randomSat, randomVal );
    }

    /// <summary>
    /// Uses the current hue and then advances randomH, so consecutive calls give neighbouring hues
    /// rather than random ones.
    /// </summary>
    public static Color random( float alpha = 1 )
    {
        Color c = Color.HSVToRGB( randomH, randomSat, randomVal );
        randomH = (randomH + randomHStep) % 1f;
        c.a = alpha;
        return c;
    }
}
