/*
 * Represents one promoted app. On start it deactivates itself when it names the running app and
 * deactivateOnCurrent is set. loadApp reports a view event to analytics and opens the app's
 * tracking link.
 */
using UnityEngine;

public class PromoUnit : MonoBehaviour {
    [Tooltip("This must match the internal name for the game, like <b>Klondike</b> for Solitaire Cube")]
    public string appTitle;
    public bool deactivateOnCurrent;
    public float weight;
    // Use this for initialization
    void Start () {
        if (AppModel.AppTitle(AppModel.ActiveConfig).Equals(appTitle) && deactivateOnCurrent) {
            gameObject.Deactivate ();
        }
    }

    public void loadApp () {
        RectTransform rt = (RectTransform)transform;
        // The slot comes from the left anchor in tenths: anchorMin.x 0.2 gives slot 3.
        int slot = 1 + Mathf.RoundToInt (rt.anchorMin.x * 10);

        if (AppModel.AppTitle(AppModel.ActiveConfig).Equals(appTitle)) {
            Analytics.track ("view Ratings", "App", appTitle, "slot", slot);
        } else {
            Analytics.track ("view App", "App", appTitle, "slot", slot);
        }
        // Exceptions from building or opening the link are caught and dropped.
        try {
            Application.OpenURL (AppModel.AppTrackingLink (AppModel.GetGameConfigForAppTitle(appTitle), false));
        } catch (System.Exception) {
        }
    }
}
