/*
 * Extension helpers for index checks, button tinting, rectangle measurement of transforms,
 * null-tolerant activation, child cleanup, and reading counts and typed settings from
 * dictionaries. The GameObject and Transform helpers return their receiver so calls can be
 * chained. The typed dictionary readers fall back to a caller-supplied default instead of throwing
 * on a missing or malformed value.
 */
using UnityEngine;
using System.Collections.Generic;

public static class Extensions {

    #region isValidIndex

    /// <summary>
    /// Null-tolerant bounds check: a null collection, a negative index, or an index at or past the
    /// length all give false.
    /// </summary>
    public static bool isValidIndex(this System.Array arr, int index)
    {
        return arr != null && index >= 0 && index < arr.Length;
    }

    public static bool isValidIndex<T>(this List<T> arr, int index)
    {
        return arr != null && index >= 0 && index < arr.Count;
    }

    #endregion

    #region Button

    /// <summary>
    /// Derives the other tint states from one color through Colors.lighter and darker, which return
    /// opaque colors, so any alpha in normal is kept only for the normal state.
    /// </summary>
    public static void setColors( this UnityEngine.UI.Button btn, Color normal )
    {
        UnityEngine.UI.ColorBlock colors = btn.colors;
        colors.normalColor = normal;
        colors.highlightedColor = Colors.lighter(normal, 1);
        colors.pressedColor = Colors.darker(normal, 1);
        colors.disabledColor = Colors.darker(normal, 2);
        btn.colors = colors;
    }

    #endregion

    #region Transform with RectTransform

    /// <summary>
    /// Takes the min and max over the four world corners, giving the axis-aligned box that encloses
    /// the rect even when it is rotated.
    /// </summary>
    public static Rect worldRect( this RectTransform xform )
    {
        Vector3[] arr = new Vector3[4];
        xform.GetWorldCorners(arr);

        float x0 = float.MaxValue;
        float y0 = float.MaxValue;
        float x1 = float.MinValue;
        float y1 = float.MinValue;

        foreach (Vector3 v in arr)
        {
            x0 = Mathf.Min(x0, v.x);
            x1 = Mathf.Max(x1, v.x);
            y0 = Mathf.Min(y0, v.y);
            y1 = Mathf.Max(y1, v.y);
        }

        return new Rect(x0, y0, x1 - x0, y1 - y0);
    }

    public static Rect worldRect( this Transform xform )
    {
        RectTransform value = xform as RectTransform;
        if (value != null) { return worldRect(value); }

        Vector3 maxpos = xform.TransformPoint(Vector3.one);
        return new Rect(xform.position.x, xform.position.y, maxpos.x, maxpos.y);
    }

    /// <summary>
    /// Gives the same bounds as worldRect, but only after projecting each corner to screen pixels
    /// through cam. RectTransformUtility expects a null camera for Screen Space Overlay canvases.
    /// </summary>
    public static Rect screenRect( this RectTransform xform, Camera cam )
    {
        Vector3[] arr = new Vector3[4];
        xform.GetWorldCorners(arr);

        float x0 = float.MaxValue;
        float y0 = float.MaxValue;
        float x1 = float.MinValue;
        float y1 = float.MinValue;

        foreach (Vector3 v in arr)
        {
            Vector2 screenspace = RectTransformUtility.WorldToScreenPoint(cam, v);

            x0 = Mathf.Min(x0, screenspace.x);
            x1 = Mathf.Max(x1, screenspace.x);
            y0 = Mathf.Min(y0, screenspace.y);
            y1 = Mathf.Max(y1, screenspace.y);
        }

        return new Rect(x0, y0, x1 - x0, y1 - y0);
    }

    public static Rect screenRect( this Transform xform, Camera cam )
    {
        RectTransform value = xform as RectTransform;
        if (value != null) { return screenRect(value, cam); }

        Vector3 maxpos = xform.TransformPoint(Vector3.one);
        return new Rect(xform.position.x, xform.position.y, maxpos.x, maxpos.y);
    }

    /// <summary>
    /// The origin is the transform's world position, which is the pivot rather than a corner. The
    /// size is the local rect size run through TransformVector, so it includes scale and rotation.
    /// </summary>
    public static Rect screenBounds(this RectTransform xform)
    {
        Vector3 scale = xform.TransformVector(new Vector3(xform.rect.width, xform.rect.height, 0));
        return new Rect(xform.position.x, xform.position.y, scale.x, scale.y);
    }

    #endregion

    #region GameObject

    /// <summary>
    /// Checks activeSelf first to skip a redundant SetActive call, and a null object simply passes
    /// through.
    /// </summary>
    public static GameObject Deactivate(this GameObject obj)
    {
        if (obj != null && obj.activeSelf) { obj.SetActive(false); }
        return obj;
    }

    public static GameObject Activate(this GameObject obj)
    {
        if (obj != null && !obj.activeSelf) { obj.SetActive(true); }
        return obj;
    }

    public static Transform DeactivateChildren(this Transform tf)
    {
        if (tf != null)
        {
            for (int i = tf.childCount - 1; i >= 0; --i) { tf.GetChild(i).gameObject.Deactivate(); }
        }
        return tf;
    }

    public static Transform DestroyChildren(this Transform tf)
    {
        if (tf != null)
        {
            // Destroy is deferred to the end of the frame, so the children remain under tf until
            // then and childCount is unchanged on return.
            for (int i = tf.childCount - 1; i >= 0; --i) { MonoBehaviour.Destroy(tf.GetChild(i).gameObject); }
        }
        return tf;
    }

    public static Transform DestroyChildrenImmediate(this Transform tf)
    {
        if (tf != null)
        {
            // Walks backward because DestroyImmediate removes each child from the hierarchy at
            // once, shrinking childCount as it goes.
            for (int i = tf.childCount - 1; i >= 0; --i) { MonoBehaviour.DestroyImmediate(tf.GetChild(i).gameObject); }
        }
        return tf;
    }

    #endregion

    #region Dictionary
    /// <summary>
    /// A missing key starts at 1, or at -1 in Decrement, as if it had held 0.
    /// </summary>
    public static void Increment<T>(this Dictionary<T, int> dict, T key)
    {
        if (dict.ContainsKey(key)) { dict[key]++; }
        else { dict[key] = 1; }
    }

    public static void Decrement<T>(this Dictionary<T, int> dict, T key)
    {
        if (dict.ContainsKey(key)) { dict[key]--; }
        else { dict[key] = -1; }
    }

    public static string get( this Dictionary<string, string> dic, string label, string def )
    {
        if (dic.ContainsKey(label)) { return dic[label]; }
        return def;
    }

    #endregion

    #region Model Data

    /// <summary>
    /// A missing key, or text that TryParse rejects, returns def. bool.TryParse accepts True or
    /// False in any case, but not 1 or 0. The dictionary itself must not be null, since ContainsKey
    /// runs outside the try.
    /// </summary>
    public static bool get( this Dictionary<string, string> data, string label, bool def )
    {
        if (data.ContainsKey(label))
        {
            try
            {
                bool result;
                if (bool.TryParse(data[label], out result)) { return result; }
            }
            catch { }
        }

        return def;
    }

    public static int get( this Dictionary<string, string> data, string label, int def )
    {
        if (data.ContainsKey(label))
        {
            try
            {
                int result;
                if (int.TryParse(data[label], out result)) { return result; }
            }
            catch { }
        }

        return def;
    }

    /// <summary>
    /// float.TryParse here uses the current culture, so the decimal separator it expects depends on
    /// the device locale.
    /// </summary>
    public static float get( this Dictionary<string, string> data, string label, float def )
    {
        if (data.ContainsKey(label))
        {
            try
            {
                float result;
                if (float.TryParse(data[label], out result)) { return result; }
            }
            catch { }
        }

        return def;
    }

    #endregion
}
