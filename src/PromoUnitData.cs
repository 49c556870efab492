/*
 * Describes one promoted app: its title, a store link for each storefront, its artwork and its
 * tint. GetAll loads every unit from the local promo bundle once and caches the list statically.
 * ListContainsSimilarPromo lets PromoLoader skip units whose app already sits in a fixed slot.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "Promo Unit", menuName = "Tether/Promo/Promo Unit")]
public class PromoUnitData : ScriptableObject
{
    [ValueDropdown("GetAppTitles")]
    public string appTitle;
    public string description;
    public string title;
    public string webUrl;
    public string androidWebUrl;
    public string galaxyStoreUrl;
    public string appleAppStoreUrl;
    public float weight;
    public string imgUrl;


    [PreviewField(Alignment = ObjectFieldAlignment.Left)]
    public Sprite sprite;
    public Color maskColor;

    public static List<PromoUnitData> promoUnitDatas;

    static System.DateTime lastUpdatedTime = new System.DateTime();
    static System.TimeSpan refreshTime = new System.TimeSpan(0, 1, 0);
    public const string UPDATED_TIME_PLAYER_PREFS_KEY = "PROMO_UNIT_UPDATED_TIMESTAMP_PLAYER_PREFS_KEY";

    //check if stored outdated
    static bool NeedsRefresh()
    {
        // A first call with no stored time writes the current time and so reports no refresh.
        // After that, a refresh is due once more than refreshTime, one minute, has passed since
        // the stored time.
        System.DateTime now = System.DateTime.Now;
        string json = PlayerPrefs.GetString(UPDATED_TIME_PLAYER_PREFS_KEY);
        if (json == "")
        {
            json = now.ToString();
            PlayerPrefs.SetString(UPDATED_TIME_PLAYER_PREFS_KEY, json);
        }
        lastUpdatedTime = System.DateTime.Parse(json);
        System.TimeSpan timeDelta = now - lastUpdatedTime;
        if (timeDelta > refreshTime)
        {
            //needs refresh
            return true;
        }

        return false;
    }

    List<string> GetAppTitles()
    {
        return AppModel.GetAppTitles();
    }

    //if stored is out of data, or if there is no stored, call this
    static void RefreshData()
    {
        Debug.Log("Not implemented");
    }

    //handle caching promo datas
    public static List<PromoUnitData> GetAll()
    {
        // The refresh check runs only on the first load, while the list is still null.
        if (promoUnitDatas == null)
        {
            promoUnitDatas = AssetBundleManager.GetBundleFromDisk("promounits").LoadAllAssets<PromoUnitData>().ToList();
            if (NeedsRefresh()){
                RefreshData();
            }
        }
        return promoUnitDatas;
    }

    public bool AppTitleIsTheSame(PromoUnitData unit)
    {
        if (this.appTitle == unit.appTitle)
        {
            return true;
        }
        return false;
    }

    public bool ListContainsSimilarPromo(List<PromoUnitData> units)
    {
        bool found = false;
        for (int i = 0; i < units.Count; i++)
        {
            // Null entries, which are the random slots of a PromoData, are skipped by Unity's
            // object truth test. Example: slots [A, null] with this unit titled A give true.
            if (units[i] && this.AppTitleIsTheSame(units[i])) {
                found = true;
            }
        }

        return found;
    }
}
