/*
 * Pops a dialog in by fading it in and scaling it from 0.9 to full size, and on hide reverses that
 * before deactivating it. Showing also starts a countdown on every child button that has a
 * ButtonFuse, and a fuse that runs out invokes that button's onClick as if it were tapped. Hiding
 * stops the fuses before anything else. A shown flag stops repeated show or hide calls from
 * replaying animations.
 */
using UnityEngine;
using UnityEngine.UI;

public class AlertDialog : MonoBehaviour
{
    public CanvasGroup canvasGroup;
    public Transform dialogTransform;

    public float animSpeed = 0.25f;
    private float scale = 0.9f;

    bool shown = false;

    void Awake()
    {
        canvasGroup = gameObject.GetComponent<CanvasGroup>();
    }
    
    /// <summary>
    /// Only children that carry both a ButtonFuse and a Button get a fuse, and
    /// GetComponentsInChildren skips inactive children by default.
    /// </summary>
    void startFuses(float delay = 0f)
    {
        ButtonFuse[] buttons = gameObject.GetComponentsInChildren<ButtonFuse>();
        if (buttons.Length > 0 )
        {
            foreach (ButtonFuse button in buttons )
            {
                Button btn = button.gameObject.GetComponent<Button>();
                if (btn != null )
                {
                    button.startFuse(delay,
                                     () => { btn.onClick.Invoke(); } );
                }
            }
        }
    }

    void stopFuses()
    {
        ButtonFuse[] buttons = gameObject.GetComponentsInChildren<ButtonFuse>();
        if (buttons.Length > 0 )
        {
            foreach (ButtonFuse button in buttons )
                button.stopFuse();
        }
    }

    public void show( bool animated = true )
    {
        gameObject.SetActive(true);

        if (shown) return;

        shown = true;
        
        if (animated)
        {
            StartCoroutine(Anims.interp(animSpeed, 0f, Anims.Modes.EaseOut, (float pct) =>
                                        {
                                            if (canvasGroup != null)
                                            {
                                                canvasGroup.alpha = pct;
                                            }
                                            
                                            dialogTransform.localScale = Vector3.Lerp(Vector3.one*scale, Vector3.one, pct);
                                        }));
        }
        else
        {
            // Halts any fade that is still running, such as an unfinished hide, before snapping
            // alpha to full.
            StopAllCoroutines();
            canvasGroup.alpha = 1;
        }

        // A delay of 0 makes each ButtonFuse fall back to its own default delay.
        startFuses(0);
    }

    public void hide( bool animated = true )
    {
        if ( !shown ) return;

        shown = false;

        // The fuses are stopped before the fade-out so a fuse cannot click a button on a dialog
        // that is closing.
        stopFuses();

        if (animated)
        {
            StartCoroutine(Anims.interp(animSpeed, 0f, Anims.Modes.EaseIn, (float pct) =>
                                        {
                                            if (canvasGroup != null)
                                            {
                                                canvasGroup.alpha = 1f-pct;
                                            }
                                            
                                            dialogTransform.localScale = Vector3.Lerp(Vector3.one, Vector3.one*scale, pct);
                                        },
                                        null,
                                        ( () =>
                                          {
                                              // Scale returns to 1 so a later non-animated show
                                              // displays the dialog at full size.
                                              dialogTransform.localScale = Vector3.one;
                                              gameObject.SetActive(false);
                                          } )));
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
