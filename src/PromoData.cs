/*
 * Holds one app's promo layout: an ordered list of PromoUnitData slots, where null slots are
 * filled at random, plus a home-screen message and a bag of per-app weights that PromoLoader uses
 * for those draws. When an asset is enabled without a bag, the bag is seeded with weight 1 for
 * every game config. Inspector buttons clear, reseed or top up the bag. GetAll loads every
 * PromoData from the local promo bundle once and caches the array in a static field.
 */
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Promo", menuName = "Tether/Promo/Promo")]
public class PromoData : ScriptableObject
{
    [InfoBox("Promos will appear from left to right. Select \"none\" to fill the space in with a random promo, selected by weight from a bag", InfoMessageType.Info)]
    public List<PromoUnitData> promoUnits = new List<PromoUnitData>();

    [ValueDropdown("GetAppTitles")]
    public string appTitle;
    [InfoBox("This is the text to be displayed of the home screen above the promos... Have something fun to say today? :)", InfoMessageType.Info)]
    public string motd;

    public List<AppWeight> randomPromoBag;

    private static PromoData[] promoDatas;

    //handle caching promo datas
    public static PromoData[] GetAll()
    {
        if (promoDatas != null)
        {
            return promoDatas;
        }
        promoDatas = AssetBundleManager.GetBundleFromDisk("promounits").LoadAllAssets<PromoData>();
        return promoDatas;
    }

    public bool IsActive()
    {
        return true;
    }

    public void OnEnable()
    {
        // Unity calls OnEnable when the asset loads, so a bag that was never saved is built here.
        if (randomPromoBag == null)
        {
            randomPromoBag = InitializeAppWeights();
        }
    }

    [ButtonAttribute("remove all promo weights")]
    public void DitchTheBag()
    {
        randomPromoBag = null;
    }

    [ButtonAttribute("Reinitialize promo weights")]
    public void ReInitializePromoWeights()
    {
        randomPromoBag = InitializeAppWeights();
    }

    [ButtonAttribute("Add Missing app titles")]
    public void AddMissingPromoWeight()
    {
        // Adds a weight-1 entry for each promo unit title not yet in the bag. The bag grows during
        // the loop, so two units with the same title add only one entry. randomPromoBag must be
        // non-null.
        foreach (PromoUnitData p in PromoUnitData.GetAll())
        {
            //look for existing
            bool found = false;
            foreach (AppWeight ppW in randomPromoBag)
            {
                if (ppW.appTitle == p.appTitle)
                {
                    found = true;
                }
            }
            if (!found)
            {
                AppWeight ppw = new AppWeight();
                ppw.appTitle = p.appTitle;
                ppw.weight = 1; //remember to always set this
                randomPromoBag.Add(ppw);
            }
        }
    }

    public static PromoData ActivePromo(PromoData[] promoDatas)
    {
        // IsActive is always true, so this returns the first element, or null for an empty array.
        for (int i = 0; i < promoDatas.Length; i++)
        {
            if (promoDatas[i].IsActive() == true)
            {
                return promoDatas[i];
            }
        }
        return null;
    }

    public static List<PromoUnitData> AllPromoUnits()
    {
        return PromoUnitData.GetAll();
    }

    List<string> GetAppTitles()
    {
        return AppModel.GetAppTitles();
    }

    [Serializable]
    public struct AppWeight
    {
        public string appTitle;
        public int weight;
    }

    private static List<AppWeight> InitializeAppWeights()
    {
        var appWeights = new List<AppWeight>();
        foreach (AppModel.GameConfig config in AppModel.GameConfigs())
        {
            appWeights.Add(new AppWeight()
            {
                appTitle = AppModel.AppTitle(config),
                weight = 1
            });
        }

        return appWeights;
    }

    public int getWeightForApp(string appTitle)
    {
        // The first entry with the title wins. A missing title logs an error and returns 0, which
        // WeightedRandomBag treats as never pickable.
        foreach (AppWeight appW in randomPromoBag)
        {
            if (appW.appTitle == appTitle)
            {
                return appW.weight;
            }
        }

        Debug.LogError("Game wasn't found in weight table: " + appTitle);
        return 0;
    }
}
