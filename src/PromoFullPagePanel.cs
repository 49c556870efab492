/*
 * Drives a pull-down promo panel with a newsletter form. togglePanel alternates between sliding
 * the main panel in over a fading background and sliding it back out. The out position is taken
 * once, from where the panel sits at the first toggle. The signup button posts the typed email
 * with fixed form fields through EasyRequest and shows a response message colored by the HTTP
 * status.
 */
using System.Collections;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;

public class PromoFullPagePanel : MonoBehaviour {
    [FoldoutGroup("Refs")]
    public GameObject background;
    [FoldoutGroup("Refs")]
    public RectTransform mainPanel;
    [FoldoutGroup("Refs")]
    public RectTransform showBtnTransform;
    [FoldoutGroup("Refs")]
    public GameObject newsletter;

    [FoldoutGroup("Newsletter")]
    public TMP_InputField emailInputField;
    [FoldoutGroup("Newsletter")]
    public TMP_Text emailResponseLabel;
    [FoldoutGroup("Newsletter")]
    public Color emailColorError;
    [FoldoutGroup("Newsletter")]
    public Color emailColorGood;

    [FoldoutGroup("Animation")]
    [Title("Animate In")]
    public float moveInTime = 0.5f;
    [FoldoutGroup("Animation")]
    public Anims.Modes moveInMode = Anims.Modes.EaseOut;
    [FoldoutGroup("Animation")]
    public float moveInFadeTime = 0.3f;
    [FoldoutGroup("Animation")]
    [Title("Animate Out")]
    public float moveOutTime = 0.5f;
    [FoldoutGroup("Animation")]
    public Anims.Modes moveOutMode = Anims.Modes.EaseOut;
    [FoldoutGroup("Animation")]
    public float moveOutFadeTime = 0.3f;

    private bool shouldShow;
    private bool panelComputed = false;

    private Vector3 posOut;
    private Vector3 posIn;

    /// <summary>
    /// Cleared by togglePanel and set again when the started slide finishes.
    /// </summary>
    private bool inputActive = true;

    // Use this for initialization
    void Start () {
        background.Deactivate();
    }

    public void signupForNewsletter() {
        string email = emailInputField.text;
        Debug.LogFormat("Sort, Totally signed up: {0} for email",email);
        string url = "http://cms.newsletter.example/emailsignup";
        WWWForm signupForm = new WWWForm();
        signupForm.AddField("email_address", email);
        signupForm.AddField("referrer", "brightfield_xpromo_pulldown");
        signupForm.AddField("email_list", "brightfield_studios");
        signupForm.AddField("app_title", AppModel.AppTitle(AppModel.ActiveConfig));
        StartCoroutine(EasyRequest.PostHttp(url, signupForm, (request) =>
            {
                OnSignupFormResponse(request);
            }, (request) =>
            {
                OnSignupFormFail(request);
            }));
        // The Send trigger fires right after the request starts, without waiting for its response.
        newsletter.GetComponent<Animator>().SetTrigger("Send");


    }

    public void OnSignupFormResponse(UnityWebRequest request)
    {
        var success = false;
        string responseString;
        // Any 2xx status counts as success and 4xx is shown as a bad address. Every other code,
        // including 1xx and 3xx, gets the retry-later message.
        if (request.responseCode >= 200 && request.responseCode < 300)
        {
            success = true;
            responseString = "Thank you!";
        }
        else if (request.responseCode >= 400 && request.responseCode < 500)
        {
            success = false;
            responseString = "Please enter a valid email address";
        }
        else
        {
            success = false;
            responseString = "Whoops! Please try again later";
        }

        if (success)
        {
            emailResponseLabel.text = responseString;
            emailResponseLabel.color = emailColorGood;
            // The thanks message stays for 5 s and fades over 0.5 s, then is cleared and its color
            // reset for the next response. Error messages stay until the panel opens again.
            StartCoroutine(Anims.fadeOut(emailResponseLabel, .5f, 5f, Anims.Modes.EaseInOut, () =>
            {
                emailResponseLabel.text = string.Empty;
                emailResponseLabel.color = emailColorGood;
            }));
            return;
        }

        emailResponseLabel.text = responseString;
        emailResponseLabel.color = emailColorError;
    }

    public void OnSignupFormFail(UnityWebRequest request)
    {
        // Only logs; the response label is left unchanged.
        Debug.LogError("The http form request failed");
    }

    public void togglePanel () {
        shouldShow = !shouldShow;
        inputActive = false;
        if (shouldShow) {
            StartCoroutine (animateIn ());
        } else {
            StartCoroutine (animateOut ());
        }
    }

    private void computePanelSize () {
        if (panelComputed) {
            return;
        }

        panelComputed = true;

        // Set in position
        posIn = new Vector3 (0.0f, 0.0f, 0.0f);
        // Only the first call gets here. It captures the panel's current world position as the
        // hidden place, so the panel must sit there at the first toggle; posIn is the zero vector.
        posOut = mainPanel.position;
    }

    private IEnumerator animateIn () {
        computePanelSize();

        // Clears any message left from an earlier signup.
        emailResponseLabel.text = string.Empty;

        background.Activate();
        StartCoroutine (Anims.fadeIn (background, moveInFadeTime, 0.0f));

        // Animate main panel
        yield return Anims.move (mainPanel, posOut, posIn, moveInTime, 0.0f, moveInMode);

        inputActive = true;
    }

    private IEnumerator animateOut () {
        computePanelSize();

        // Animate main panel
        StartCoroutine (Anims.fadeOut (background, moveOutFadeTime, moveOutTime - moveOutFadeTime));
        // The background fade started just above waits moveOutTime minus moveOutFadeTime, so it
        // ends with the move: with 0.5 and 0.3 it starts at 0.2 s and ends at 0.5 s.
        yield return Anims.move (mainPanel, posIn, posOut, moveOutTime, 0.0f, moveOutMode);

        // Deactivated only after the move, so the background stays up during the slide.
        background.Deactivate();
        inputActive = true;
    }
}
