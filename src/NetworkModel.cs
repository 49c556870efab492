/*
 * Builds URL strings for the backend API, website and image hosts through one shared, lazily
 * created instance. On construction the host and scheme are picked from whether the build is a
 * debug build. The serverDev flag then drives both the API host and whether API URLs use http or
 * https.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using MiniJSON;

public class NetworkModel
{
	private static NetworkModel instance = null;
	
	public static NetworkModel Instance {
		get {
			// Created on first access; later calls return the same object.
			if (instance == null) {
				instance = new NetworkModel();
			}
			return instance;
		}
	}

    private bool serverDev;
    /// <summary>
    /// Scheme-relative, so getEndpoint and getRawEndpoint prepend http: or https:.
    /// </summary>
    private string serverURL = "//api.backend.example/";

	private NetworkModel()
	{
        setupEndpoints();
	}
	
	public void selectServer(bool dev)
	{
		if (dev) {
			serverURL = "//dev.backend.example/";  
		} 
		else {
			serverURL = "//api.backend.example/";
		}
	}

    public string getWebsite(string endpoint = "") {
        return "http://www.website.example/" + endpoint;
    }

	public string getEndpoint(string action, bool https = false)
	{
        if (serverDev == true) {
            return "http:" + serverURL + "v1/" + action;
        }
		return "https:" + serverURL + "v1/" + action;
	}

    /// <summary>
    /// Same as getEndpoint but without the v1/ prefix.
    /// </summary>
    public string getRawEndpoint(string action, bool https = false)
    {
        if (serverDev == true)
        {
            return "http:" + serverURL + action;
        }
        return "https:" + serverURL + action;
    }

    public string getImgEndpoint(string img) {
        return "http://images.backend.example/" + img;
    }

    public string getProfileEndpoint(string url) {
        return "http://images.backend.example/" + url;
    }

    public void setupEndpoints() {
        serverDev = false;
        if (UnityEngine.Debug.isDebugBuild) {
            serverDev = true;     
        }
        selectServer(serverDev);
    }

    /** 
     * Careful with this!
     * Only call this manually
     * Not in release code path
     */
    public void toggleServerMode() {
        // Flips the scheme and host together, since selectServer uses the same flag.
        serverDev = !serverDev;
        selectServer(serverDev);
    }
}
