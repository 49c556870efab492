using UnityEngine;
using UnityEngine.SceneManagement;

#if UNITY_IOS
using UnityEngine.iOS;
#endif

public class TetherSkillzDelegateCommon : MonoBehaviour, SkillzMatchDelegate
{

	public static TetherSkillzDelegateCommon instance;

	// Should contain matchInfo passed from Skillz
	public static SkillzSDK.Match lastMatchInfo;

	// Skillz will always call this before matchWillBegin(). This delegate function
	// is where you should save matchInfo so it is accessible to your game after matchWillBegin() is called.
	public void matchWillBegin(SkillzSDK.Match matchInfo)
	{
		lastMatchInfo = matchInfo;

		SceneManager.LoadScene(AppModel.GameScene(AppModel.ActiveConfig));
	}

	/* Tells the game it needs to return to the Skillz lobby after the match is over. Call exitTo() here*/
	public void skillzWillExit()
	{
		lastMatchInfo = null;
		SceneManager.LoadScene(AppModel.HomeScene);
		Application.Quit();
	}

	void Awake()
	{
		if (instance == null)
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
			register();
		}
		else
		{
			Destroy(gameObject);
		}
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	public void register()
	{
		instance = this;
		SkillzDelegate.AssignSkillzDelegate(this);
	}
}
