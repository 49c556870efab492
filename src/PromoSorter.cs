/*
 * Logs and deactivates its own object in Awake. It also holds two helpers that rearrange child
 * promo units by swapping their RectTransform anchors rather than their hierarchy order.
 */
using UnityEngine;

public class PromoSorter : MonoBehaviour {
    public int minLoads = 2;

    void Awake () {
        Debug.Log ("No Promo on Android Yet");
        gameObject.Deactivate ();
    }

    // Use this for initialization
    void Start () {

    }
    
    void randomize () {
        PromoUnit[] units = gameObject.GetComponentsInChildren<PromoUnit> ();
        if (units != null && units.Length > 1) {
            // Each Rect carries an anchorMin in its position and an anchorMax in its size, so
            // shuffling the list shuffles whole anchor pairs. With fewer than two units nothing
            // changes.
            var rects = new System.Collections.Generic.List<Rect> (units.Length);
            for (int i = 0; i < units.Length; i++) {
                RectTransform rt = (RectTransform)units [i].transform;
                rects.Add (new Rect (rt.anchorMin, rt.anchorMax));
            }

            Tools.ShuffleList (rects);

            for (int i = 0; i < units.Length; i++) {
                RectTransform rt = (RectTransform)units [i].transform;
                rt.anchorMin = rects [i].position;
                rt.anchorMax = rects [i].size;
            }
        }
    }

    void placeCurrentFirst () {
        string title = AppModel.AppTitle(AppModel.ActiveConfig);
        PromoUnit[] units = gameObject.GetComponentsInChildren<PromoUnit> ();
        if (units != null && units.Length > 1) {
            for (int i = 0; i < units.Length; i++) {
                // Every unit after the first whose appTitle matches swaps anchors with the first
                // unit. With several matches, each swap overwrites the first unit's anchors again.
                if (units [i].appTitle.Equals (title) && i != 0) {
                    RectTransform rt = (RectTransform)units [0].transform;
                    RectTransform rt2 = (RectTransform)units [i].transform;

                    Vector2 anchorMin = rt.anchorMin;
                    Vector2 anchorMax = rt.anchorMax;

                    rt.anchorMin = rt2.anchorMin;
                    rt.anchorMax = rt2.anchorMax;

                    rt2.anchorMin = anchorMin;
                    rt2.anchorMax = anchorMax;
                }
            }
        }
    }
}
