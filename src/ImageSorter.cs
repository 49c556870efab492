/*
 * Reorders the active Image components under this object so that those with a larger world z come
 * first in sibling order and therefore draw behind the rest. With autoUpdate, a coroutine re-sorts
 * every frame while there is more than one child, until the object is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Linq;

public class ImageSorter : MonoBehaviour
{

    bool isAlive = true;
    public bool autoUpdate = false;
    public float updateDelay = 0.05f;

    void Start()
    {
        if (autoUpdate)
        {
            isAlive = true;
            StartCoroutine(UpdateSorter());
        }
    }

    private IEnumerator UpdateSorter()
    {
        while (isAlive)
        {
            if (this.transform.childCount > 1)
            {
                sortChildren();
                yield return null;
            }
            else { yield return null; }
        }
    }

    public void sortChildren()
    {
        var images = gameObject.GetComponentsInChildren<Image>(false).ToList();
        images.Sort(CompareChildren);

        for (var i = 0; i < images.Count; i++)
        {
            // Each image's sibling index is set to its list position, which matches the sorted
            // order when all the images are direct children of this object.
            images[i].transform.SetSiblingIndex(i);
        }
    }

    /// <summary>
    /// Z differences within 0.1 count as ties and keep the current sibling order, so nearly level
    /// images keep their existing relative order.
    /// </summary>
    static int CompareChildren(Image lhs, Image rhs)
    {
        if (lhs == rhs) { return 0; }
        var delta = lhs.transform.position.z - rhs.transform.position.z;
        if (Mathf.Abs(delta) > 0.1f)
        {
            if (delta < 0) { return 1; }
            if (delta > 0) { return -1; }
            return 0;
        }
        var indexA = lhs.transform.GetSiblingIndex();
        var indexB = rhs.transform.GetSiblingIndex();
        if (indexA < indexB) { return -1; }
        return 1;
    }

    void OnDestroy()
    {
        isAlive = false;
    }
}
