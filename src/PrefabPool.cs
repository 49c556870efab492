/*
 * Recycles instances of prefabs. Each prefab reference keys a list of its instances, all parented
 * under one transform. getInstance returns the first inactive instance, re-activated, and
 * instantiates only when none is free, so a caller releases an instance simply by deactivating it.
 * deactivateAll does that for every instance of a prefab and returns them under the pool parent.
 */
using UnityEngine;
using System.Collections.Generic;

public class PrefabPool
{
    // for every prefab, we need to have a pool to reference
    private Dictionary<GameObject, List<GameObject>> poolDic;

    // we can set one parent for all pooled prefabs
    private Transform parent;

    public PrefabPool( Transform poolParent )
    {
        poolDic = new Dictionary<GameObject, List<GameObject>>();
        parent = poolParent;
    }

    public void warmup(GameObject prefab, int poolSize)
    {
        if (prefab == null || poolSize <= 0) { return; }
        // Replaces any list already stored for this prefab, so instances tracked before are no
        // longer handed out by getInstance.
        poolDic[prefab] = new List<GameObject>(poolSize);

        for (int i = 0; i < poolSize; i++)
        {
            GameObject poolItem = GameObject.Instantiate(prefab);
            poolItem.transform.SetParent(parent, false);
            poolItem.Deactivate();

            poolDic[prefab].Add(poolItem);
        }
    }

    public void gatherPrefabs(GameObject prefab, GameObject[] pool)
    {
        if (!poolDic.ContainsKey(prefab)) 
        { 
            poolDic[prefab] = new List<GameObject>(); 
        }

        // There is no null or duplicate check, so an object added twice is listed twice.
        poolDic[prefab].AddRange(pool);
    }

    public void gatherPrefab(GameObject prefab, GameObject poolItem)
    {
        if (!poolDic.ContainsKey(prefab)) 
        { 
            poolDic[prefab] = new List<GameObject>();
        }

        poolDic[prefab].Add(poolItem);
    }

    public GameObject getInstance(GameObject prefab)
    {
        if (prefab == null) { return null; }

        // The first request for an unknown prefab instantiates without calling Activate, so that
        // instance starts with the prefab's own active state.
        if (!poolDic.ContainsKey(prefab))
        {
            poolDic[prefab] = new List<GameObject>();
            GameObject poolItem = GameObject.Instantiate(prefab);
            poolItem.transform.SetParent(parent, false);

            poolDic[prefab].Add(poolItem);
            return poolItem;
        }
        else
        {
            List<GameObject> pool = poolDic[prefab];

            foreach (GameObject obj in pool)
            {
                // activeInHierarchy is also false for an active object whose parent is inactive,
                // so such an object counts as free.
                if (!obj.activeInHierarchy) 
                { 
                    obj.Activate(); 
                    return obj; 
                }
            }

            GameObject o = GameObject.Instantiate(prefab);
            o.transform.SetParent(parent, false);
            o.Activate();

            pool.Add(o);
            return o;
        }
    }

    public void deactivateAll(GameObject prefab)
    {
        if (prefab == null) { return; }

        if (poolDic.ContainsKey(prefab))
        {
            foreach (GameObject go in poolDic[prefab])
            {
                go.Deactivate();
                go.transform.SetParent(parent, false);
            }
        }
    }
}
