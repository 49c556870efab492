/*
 * Shows cross-promotion tiles for the running app. Start hides the panel and downloads the promo
 * bundle through AssetBundleManager, wrapped so exceptions reach LoadPromosFinally. OnBundleLoaded
 * copies out every PromoUnitData and PromoData. ShowPromo then picks this app's PromoData, fills
 * its slots from fixed units and weighted random draws, spawns one prefab per chosen unit and
 * reveals the panel. validateBag replays the weighting many times to check the distribution.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class PromoLoader : MonoBehaviour
{
    public GameObject promoUnitPrefab;
    public GameObject moreGamesText;
    public GameObject oldPromo;

	AssetBundleManager assetBundleManager;
	PromoUnitData[] promoUnitDatas;
    PromoData[] promoDatas;

    private void Start()
    {
        Tools.Hide(moreGamesText);
        Tools.Hide(this.gameObject);
        LoadPromos();
    }

    private void Update()
    {
    }

    [ButtonGroup ("Tools")]
	public void LoadPromos()
	{
        // No failureCallback is passed, so download errors end the coroutine quietly and
        // LoadPromosFinally receives null; only thrown exceptions get logged.
        this.StartThrowingCoroutine(AssetBundleManager.CheckForeignManifestAndLoadBundle("promounits", false, OnBundleLoaded), error => LoadPromosFinally(error));
    }

    public void LoadPromosFinally(Exception e)
    {
        if (e != null)
        {
            Debug.LogError(e.Message);
        }

    }

    [ButtonGroup("Tools")]
    public void ClearPromos()
    {
        // Children are collected before any are destroyed, so the transform is not changed while
        // it is being enumerated.
        List<Transform> promoObjects = new List<Transform>();
        foreach (Transform child in this.transform)
        {
            PromoUnitView promo = child.GetComponent<PromoUnitView>();
            if (promo)
            {
                promoObjects.Add(child);
            }
        }

        foreach (Transform promoObject in promoObjects)
        {
            DestroyImmediate(promoObject.gameObject);
        }

        promoUnitDatas = null;
    }

    public void OnBundleLoaded(AssetBundle assetBundle)
    {
        promoUnitDatas = assetBundle.LoadAllAssets<PromoUnitData>();
        promoDatas = assetBundle.LoadAllAssets<PromoData>();
        // Unload(false) frees the bundle but keeps the loaded assets, so the arrays stay usable
        // and the next download of this bundle loads without a name clash.
        assetBundle.Unload(false);
        ShowPromo();
    }

    [ButtonAttribute("Test Weights")]
    void validateBag()
    {
        // Unlike ShowPromo, this draws without removal and keeps our own app and fixed-slot units,
        // so it measures raw weights. Example: weights 3 and 1 over 10000 draws print about 7500
        // (75%) and 2500 (25%). The bundle must be loaded first.
        Dictionary<string, int> weightVerification = new Dictionary<string, int>();

        WeightedRandomBag<PromoUnitData> bag = new WeightedRandomBag<PromoUnitData>();

        PromoData promoData = null;

        var ourTitle = AppModel.AppTitle(AppModel.ActiveConfig);
        for (int i = 0; i < promoDatas.Length; i++)
        {
            if (promoDatas[i].appTitle == ourTitle)
            {
                promoData = promoDatas[i];
            }
        }

        foreach (var promoUnit in promoUnitDatas) //not checking "active"
        {
            //fetch weight
            int weight = promoData.getWeightForApp(promoUnit.appTitle);
            bag.AddEntry(promoUnit, weight);
        }
        for (int i = 0; i < testTimes; i++)
        {
            var promoUnit = bag.GetRandom();
            if (weightVerification.ContainsKey(promoUnit.appTitle))
            {
                weightVerification[promoUnit.appTitle]++;
            }
            else
            {
                weightVerification.Add(promoUnit.appTitle, 1);
            }
        }

        int totalCounts = 0;
        foreach (var val in weightVerification)
        {
            totalCounts += val.Value;
        }
        StringBuilder sb = new StringBuilder();
        foreach (var val in weightVerification)
        {
            float percentage = (float)val.Value / (float)totalCounts;
            sb.AppendFormat("{0}\t{1}\t{2}%\n", val.Value, val.Key, percentage * 100f);
        }

        Debug.LogFormat("Done\n{0}", sb.ToString());
    }

    public int testTimes = 10000;

    public void ShowPromo()
    {
        var bag = new WeightedRandomBag<PromoUnitData>();
        var foundPromos = new List<PromoUnitData>();

        PromoData promoData = null;

        var ourTitle = AppModel.AppTitle(AppModel.ActiveConfig);
        // The last PromoData whose appTitle matches the active config is the one used.
        for (int i = 0; i < promoDatas.Length; i++)
        {
            if (promoDatas[i].appTitle == ourTitle)
            {
                promoData = promoDatas[i];
            }
        }

        if (!promoData)
        {
            Debug.Log("No promo defined for " + ourTitle);
            return;
        }

        foreach (var promoUnit in promoUnitDatas)
        {
            // Only units for other apps that no fixed slot already shows go into the bag, so a
            // random slot cannot repeat a fixed one.
            if (promoUnit.appTitle != ourTitle && //not our own
             !promoUnit.ListContainsSimilarPromo(promoData.promoUnits))
            {
                //fetch weight
                int weight = promoData.getWeightForApp(promoUnit.appTitle);
                bag.AddEntry(promoUnit, weight);
            }
        }

        for (int i = 0; i < promoData.promoUnits.Count; i++)
        {
            if (promoData.promoUnits[i] != null)
            {
                foundPromos.Add(promoData.promoUnits[i]);
            }
            else
            {
                // Drawing with removal keeps two random slots from showing the same unit. Example:
                // with B (weight 2) and C (weight 1) in the bag and two null slots, the first slot
                // gets B two times in three, and the second gets whichever is left. When nothing
                // pickable remains, GetRandom returns null and the slot is dropped.
                var promoUnit = bag.GetRandom(true);
                if (promoUnit)
                {
                    foundPromos.Add(promoUnit);
                }
            }
        }

        if (foundPromos.Count > 0)
        {
            if (promoData != null)
            {
                moreGamesText.GetComponent<TextMeshProUGUI>().text = promoData.motd;
            }

            // Tiles are instantiated as children in slot order, following the order of promoUnits.
            foreach (PromoUnitData unit in foundPromos)
            {
                GameObject promoUnit = Instantiate(promoUnitPrefab, transform) as GameObject;
                PromoUnitView view = promoUnit.GetComponent<PromoUnitView>();
                view.SetFields(unit);
            }
            Tools.Show(moreGamesText);
            Tools.Show(this.gameObject);
        }
    }
}
