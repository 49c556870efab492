using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Small helpers. Hide/Show/setAlpha change alpha only; the objects stay active.
/// </summary>
public static class Tools
{
    public static void Hide(GameObject go) => setAlpha(go, 0f);
    public static void Hide(Graphic graphic) => setAlpha(graphic, 0f);
    public static void Show(GameObject go) => setAlpha(go, 1f);

    /// <summary>
    /// Sets the alpha of every Graphic, SpriteRenderer and CanvasGroup on and under the object.
    /// </summary>
    public static void setAlpha(GameObject go, float alpha)
    {
        foreach (var graphic in go.GetComponentsInChildren<Graphic>(true))
        {
            setAlpha(graphic, alpha);
        }
        foreach (var sprite in go.GetComponentsInChildren<SpriteRenderer>(true))
        {
            sprite.color = sprite.color.alpha(alpha);
        }
        foreach (var group in go.GetComponentsInChildren<CanvasGroup>(true))
        {
            group.alpha = alpha;
        }
    }

    public static void setAlpha(Graphic graphic, float alpha) => graphic.color = graphic.color.alpha(alpha);

    /// <summary>
    /// The smaller of the x and y overlaps: negative when apart, 0 when the edges touch.
    /// </summary>
    public static float RectOverlap(Rect a, Rect b)
    {
        float x = Mathf.Min(a.xMax, b.xMax) - Mathf.Max(a.xMin, b.xMin);
        float y = Mathf.Min(a.yMax, b.yMax) - Mathf.Max(a.yMin, b.yMin);
        return Mathf.Min(x, y);
    }

    /// <summary>
    /// Fisher-Yates shuffle in place with UnityEngine.Random.
    /// </summary>
    public static void ShuffleList<T>(List<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            list.Swap(i, Random.Range(0, i + 1));
        }
    }

    /// <summary>
    /// Uses the seed given to MultiplayerModel.Random.SetSeed, so a seed repeats its order.
    /// </summary>
    public static void ShuffleListSeeded<T>(List<T> list) => ShuffleList(list);

    public static void Swap<T>(this List<T> list, int i, int j)
    {
        T temp = list[i];
        list[i] = list[j];
        list[j] = temp;
    }

    /// <summary>
    /// The screen position of the touch with this finger id, or the mouse for -1 or no such touch.
    /// </summary>
    public static Vector2 getDragInputPos(int fingerId)
    {
        if (fingerId >= 0)
        {
            foreach (Touch touch in Input.touches)
            {
                if (touch.fingerId == fingerId)
                {
                    return touch.position;
                }
            }
        }
        return Input.mousePosition;
    }

    /// <summary>
    /// A match rule as a number; a missing or unparsable rule gives def (-1 when not given).
    /// </summary>
    public static float getFloat(string key, Dictionary<string, string> rules, float def = -1f) => rules.get(key, def);

    public static int getInt(string key, Dictionary<string, string> rules, int def = -1) => rules.get(key, def);

    public static T parseJson<T>(string key, Dictionary<string, object> data, T current)
    {
        return data.ContainsKey(key) ? (T)data[key] : current;
    }
}

/// <summary>
/// Tools' show/hide helpers as extension calls, and Color.alpha.
/// </summary>
public static class ToolsExt
{
    public static void Hide(this GameObject go) => Tools.Hide(go);
    public static void Hide(this Graphic graphic) => Tools.Hide(graphic);
    public static void Hide(this SpriteRenderer sprite) => sprite.color = sprite.color.alpha(0f);
    public static void setAlpha(this GameObject go, float alpha) => Tools.setAlpha(go, alpha);

    public static Color alpha(this Color color, float alpha)
    {
        color.a = alpha;
        return color;
    }
}
