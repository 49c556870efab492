/*
 * Displays one promo tile from a PromoUnitData. When loadApp is triggered by a tap, it reports the
 * tile's slot and opens the store link chosen for the device.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

public class PromoUnitView : MonoBehaviour
{
    public GameObject text;
    public GameObject image;
    public GameObject mask;

    string appTitle;
    string webUrl;

    public void SetFields(PromoUnitData data)
    {
        if (data == null)
        {
            Debug.LogError("Where's the data?");
            return;
        }
        text.GetComponent<TextMeshProUGUI>().text = data.title;
        image.GetComponent<Image>().sprite = data.sprite;
        mask.GetComponent<Image>().color = data.maskColor;

        appTitle = data.appTitle;

        if (DeviceDetection.CanOpenSamsungStore()) {
            webUrl = data.galaxyStoreUrl;
        } else {
            webUrl = data.androidWebUrl;
        }
    }

    public void loadApp()
    {
        RectTransform xform = (RectTransform)this.transform;
        // The slot comes from the left anchor in tenths: anchorMin.x 0.3 gives round(3) + 1 = slot
        // 4, and 0 gives slot 1.
        int slot = 1 + Mathf.RoundToInt(xform.anchorMin.x * 10);
        Analytics.track("view App", "App", appTitle, "slot", slot);
        Application.OpenURL(webUrl);
    }
}
