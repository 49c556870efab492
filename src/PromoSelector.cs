using UnityEngine;
using System.Linq;

/// <summary>
/// Shows itemsToShow promo units: all pinned items plus a random pick of the rest, leaving out the
/// running game's own unit.
/// </summary>
public class PromoSelector : MonoBehaviour {
    public GameObject[] itemsToPin;
    public int itemsToShow = 3;

    /// <summary>
    /// Starts inactive; Start runs only once something activates the object.
    /// </summary>
    void Awake () {
        gameObject.Deactivate ();
    }
    
    void Start () {
        int totalPins = itemsToPin.Length;
        string title = AppModel.AppTitle(AppModel.ActiveConfig);
        // The true flag includes inactive children, so units hidden by Awake or earlier are still
        // found.
        PromoUnit[] allUnits = GetComponentsInChildren<PromoUnit> (true);
        var warehouse = new System.Collections.Generic.List<PromoUnit> (allUnits.Length + 1);

        for (int i = 0; i < allUnits.Length; i++) {
            PromoUnit unit = allUnits [i];
            // Every unit is switched off first, so only pinned and chosen units end up visible.
            unit.gameObject.Deactivate();

            if (unit.appTitle.Equals (title)) {
                continue;
            }

            if (totalPins > 0 && System.Linq.Enumerable.Contains(itemsToPin, unit.gameObject)) {
                continue;
            }

            warehouse.Add (unit);
        }

        for (int i = 0; i < totalPins; i++) {
            itemsToPin[i].Activate();
        }

        Tools.ShuffleList (warehouse);
        // If there are as many pins as itemsToShow or more, this is zero or negative and no extra
        // units show. It is also capped at the number of units in the pool.
        int showCount = Mathf.Min (itemsToShow - totalPins, warehouse.Count);
        for (int i = 0; i < showCount; i++) {
            warehouse [i].gameObject.Activate ();
            // Each chosen unit moves to the end of its parent's children, so shown units come
            // after the rest in sibling order.
            warehouse [i].transform.SetAsLastSibling ();
        }
    }
}
