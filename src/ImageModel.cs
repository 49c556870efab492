/*
 * Caches images as sprites in memory, keyed by image name, and keeps file copies in the app's
 * persistent data folder. Callers request names along with a MonoBehaviour that runs the
 * coroutines. A name already in memory is skipped, one found on disk is loaded from file in the
 * background, and any other is downloaded through EasyRequest.GetImage. getImage reads only the
 * memory cache, so it returns null until the matching load or download has finished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class ImageModel {
    /// <summary>
    /// Created on the first access to Instance.
    /// </summary>
    private static ImageModel instance = null;
    
    public static ImageModel Instance {
        get {
            if (instance == null) {
                instance = new ImageModel();
            }
            return instance;
        }
    }
    
    private Dictionary<string, Sprite> imageCache = new Dictionary<string, Sprite>();
    
    // Constructor
    public ImageModel () {}
    
    public Sprite getImage(string name) {
        if (name == null || name == string.Empty || name == "") {
            return null;
        }
        
        if (imageCache.ContainsKey(name)) {
            return imageCache[name];
        }
        
        return null;
    }

    public void cacheTopicImages(MonoBehaviour obj, List<string> names) {
        foreach (string name in names) {
            if (! this.checkCachedImage(obj, name)) {
                obj.StartCoroutine(
                    EasyRequest.GetImage(name, delegate(WWW req, string imgName) {
                    // Move on to the next action
                    this.cacheImage(req, imgName);
                    })
                );
            }
        }
    }
    
    /// <summary>
    /// Works like cacheTopicImages, except that downloads are kept only in memory and never written
    /// to disk.
    /// </summary>
    public void cacheQuestionImages(MonoBehaviour obj, List<string> names) {
        foreach (string name in names) {
            if (! this.checkCachedImage(obj, name)) {
                obj.StartCoroutine(
                    EasyRequest.GetImage(name, delegate(WWW req, string imgName) {
                    // Move on to the next action
                    this.cacheImage(req, imgName, false);
                    })
                );
            }
        }
    }
    
    private void cacheImage(WWW req, string name, bool saveToFile = true) {
        Texture2D texture = req.texture;
        if (texture == null) {
            return;
        }
        
        Sprite imgSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));

        imageCache[name] = imgSprite;
        
        if (saveToFile) {
            // Create a cahce file
            string cacheName = name.Replace("/", "_");
            string filePath = Application.persistentDataPath + "/" + cacheName;
            if (!File.Exists(filePath)) {
                File.WriteAllBytes(filePath, req.bytes);
            }
        }
    }
    
    /// <summary>
    /// Returns true when the image is in memory or a cached file exists. In the file case it only
    /// starts the load, so true means the caller should not download it, not that the sprite is
    /// ready.
    /// </summary>
    private bool checkCachedImage(MonoBehaviour obj, string name) {
        if (name == null || name == string.Empty || name == "") {
            return false;
        }
        
        if (imageCache.ContainsKey(name)) {
            // In memory image
            return true;
        }
        else {
            string cacheName = name.Replace("/", "_");
            string filename = Application.persistentDataPath + "/" + cacheName;
            
            if (File.Exists(filename)) {
                // Cached image file
                obj.StartCoroutine(this.loadImageFromFile(filename, name));
                return true;
            }
        }
        return false;
    }
    
    IEnumerator loadImageFromFile (string filename, string cacheName)
    {
        WWW req = new WWW("file:///" + filename);
        yield return req;
        
        Texture2D tex = req.texture;
        // A Unity object tests false when it is null or destroyed, so a failed read goes to the
        // log branch.
        if (tex) {
            req.LoadImageIntoTexture(tex);
            Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            imageCache[cacheName] = sprite;
        }
        else {
            Debug.LogFormat("Error: failed to load an image from fname[{0}] and cacheName[{1}]", filename, cacheName);
        }
    }
}
