/*
 * Shows a sheet of options that slides up and fades in, and reports a picked option index or a
 * cancel to a delegate. show sets the delegate and plays the entrance, optionSelected and cancel
 * pass the result to whichever delegate is set, and hide plays the exit and then deactivates the
 * object. A shown flag stops repeated show or hide calls from replaying their animation.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


/// <summary>
/// Receives the sheet's result, which is either an option index or a cancel.
/// </summary>
public interface IActionSheetDelegate
{
    void actionSheetSelected( int index );
    void actionSheetCanceled();
}

public class ActionSheet : MonoBehaviour
{
    public IActionSheetDelegate del;

    public CanvasGroup canvasGroup;
    public Transform dialogTransform;

    public GameObject buttonPrefab; 

    public Text header;

    public float animSpeedIn = 0.6f;
    public float animSpeedOut = 0.3f;
    
    bool shown = false;

    void Awake()
    {
        // Replaces any inspector-assigned group with the one on this object; the animation lambdas
        // check it for null.
        canvasGroup = gameObject.GetComponent<CanvasGroup>();
    }

    public void setup(string[] options)
    {
        // remove existing options first
        foreach (Transform child in transform)
        {
            // Every child except the header is destroyed, and Unity defers the actual destruction
            // to the end of the frame.
            if ( child.gameObject != header.gameObject)
            {
                GameObject.Destroy(child.gameObject);
            }
        }
    }

    public void optionSelected( int index )
    {
        // Neither this method nor cancel hides the sheet.
        if ( del != null )
            del.actionSheetSelected(index);
    }

    public void cancel()
    {
        if ( del != null )
            del.actionSheetCanceled();
    }

    public void show( bool animated, IActionSheetDelegate delIn = null )
    {
        // The delegate is replaced before the shown check, so calling show on a visible sheet
        // swaps the receiver without replaying the animation.
        del = delIn;
        gameObject.SetActive(true);
        
        if (shown) return;

        shown = true;
        
        if (animated)
        {
            // The dialog starts 100 units below its resting position and slides up to it while
            // alpha rises with pct.
            Vector3 start = dialogTransform.position + new Vector3(0, -100, 0);
            Vector3 end = dialogTransform.position;
            
            StartCoroutine(Anims.interp(animSpeedIn, 0, Anims.Modes.EaseOut, (float pct) =>
                                        {
                                            if (canvasGroup != null)
                                            {
                                                canvasGroup.alpha = pct;
                                            }

                                            dialogTransform.position = Vector3.Lerp(start, end, pct);
                                        }));
        }
        else if (canvasGroup != null)
        {
            canvasGroup.alpha = 1f;
        }
    }

    public void hide( bool animated )
    {
        if ( !shown ) return;

        shown = false;

        if (animated)
        {
            Vector3 start = dialogTransform.position;
            Vector3 end = dialogTransform.position + new Vector3(0, -100, 0);
            
            StartCoroutine(Anims.interp(animSpeedOut, 0, Anims.Modes.EaseIn, (float pct) =>
                                        {
                                            if (canvasGroup != null)
                                            {
                                                canvasGroup.alpha = 1f-pct;
                                            }

                                            dialogTransform.position = Vector3.Lerp(start, end, pct);
                                        },
                                        null,
                                        ( () =>
                                          {
                                              // Restores the resting position so the next animated
                                              // show measures its 100-unit offset from the right
                                              // place.
                                              dialogTransform.position = start;
                                              gameObject.SetActive(false);
                                          } )));
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
