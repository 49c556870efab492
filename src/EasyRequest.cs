/*
 * Wraps Unity web requests as coroutines that a MonoBehaviour must run with StartCoroutine. Each
 * one yields until its request finishes, then logs any error and calls the optional error or
 * success callback. Post turns an action into a URL through NetworkModel, parses the reply as JSON
 * and hands it to AppModel before its callback. PostHttp uses the action itself as the URL and
 * passes back the raw request. GetImage fetches by name from the image endpoint with the older WWW
 * class.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

using MiniJSON;

class EasyRequest {
    public static IEnumerator Post(string action, WWWForm formData,
                            Action<Dictionary<string, object>> onDone = null,
                            Action<UnityWebRequest> onError = null) {
        string url = NetworkModel.Instance.getEndpoint(action);

        UnityWebRequest req = UnityWebRequest.Post(url, formData);
        yield return req.SendWebRequest();

        // Both transport failures and HTTP error statuses go to onError, and the body is not
        // parsed in either case.
        if (req.isNetworkError || req.isHttpError) {
            Debug.Log("Got Error: " + req.error);

            if (onError != null) {
                onError(req);
            }
        }
        else {
            // The cast uses as, so a reply whose top level is not a JSON object becomes null, and
            // that null still goes to loadFromJson and onDone.
            Dictionary<string, object> resp = Json.Deserialize(req.downloadHandler.text) as Dictionary<string, object>;

            AppModel.Instance.loadFromJson(resp);
            if (onDone != null) {
                onDone(resp);
            }
        }
    }

    public static IEnumerator PostHttp(string action, WWWForm formData,
                            Action<UnityWebRequest> onDone = null,
                            Action<UnityWebRequest> onError = null) {
        UnityWebRequest req = UnityWebRequest.Post(action, formData);
        yield return req.SendWebRequest();

        // Only network errors count as failure here, so an HTTP error status still reaches onDone
        // and the caller must check the response code.
        if (req.isNetworkError) {
            Debug.Log("Got Error: " + req.error);

            if (onError != null) {
                onError(req);
            }
        }
        else {
            if (onDone != null) {
                onDone(req);
            }
        }
    }
    
    public static IEnumerator GetImage(string name,
                            Action<WWW, string> onDone = null,
                            Action<string, string> onError = null) {
        string url = NetworkModel.Instance.getImgEndpoint(name);

        WWW req = new WWW(url);
        yield return req;

        if (req.error != null) {
            Debug.Log("Got Error: " + req.error);

            if (onError != null) {
                // The name is passed back with the error so that one shared callback can tell
                // which image failed.
                onError(req.error, name);
            }
        }
        else {
            if (onDone != null) {
                onDone(req, name);
            }
        }
    }
}
