using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;

#if facebook
using Facebook.Unity;
#endif




public class CribbagePhaseTracker : MonoBehaviour 
{
    public float moveTime = 0.3f;
    public float moveDelay = 0.2f;
    public Anims.Modes moveMode = Anims.Modes.EaseInOut;
    
    
    public CribbagePhaseTrackerStage[] stages;
    public GameObject highlight;
    public GameObject helpParent;
    public GameObject[] stageHelp;//covers, raws, flips, peg, hand
    private Transform highlightTransform;
    private bool helpActive;
    private int helpIndex;
    private Coroutine helpFade;
    
    public enum Phase
    {
        Drawing = 0,
        Discard = 1,
        Playing = 2,
        CountHand = 3,
        CountCrib = 4,
    }
    private bool firstPhase = true;

    void Awake()
    {
        highlightTransform = highlight.transform;
        highlight.setAlpha( 0f );
        highlightTransform.position = stages[(int)Phase.Drawing].getPosition();
        
        helpParent.Deactivate();
    }


    private CribbagePhaseTracker.Phase phase;
    private bool isVisible;
    

    public void hide( bool animated )
    {
        isVisible = false;
        if ( animated )
        {
            StartCoroutine( Anims.fadeOut( highlight, 0.3f, 0f, Anims.Modes.EaseInOut ) );    
        }
        else
        {
            highlight.setAlpha( 0f );
        }
        
    }
    public void show()
    {
        isVisible = true;
        StartCoroutine( Anims.fadeIn( highlight, 0.3f, 0f, Anims.Modes.EaseInOut ) );
    }

    public void setPhase( Phase newPhase )
    {
        if ( !isVisible )
        {
            show();
        }

        if ( firstPhase == false && phase == newPhase ) { return; }
        firstPhase = false;
        
        
        
        int prev = (int)phase;
        int next = (int)newPhase;
        phase = newPhase;
        
        
        
        StartCoroutine( animatePhase( prev, next ) );
    }


    IEnumerator animatePhase( int oldIndex, int newIndex )
    {
        if ( oldIndex >= 0 )
        {
            stages[oldIndex].setSelected( false );
        }
        Vector3 starting = stages[oldIndex].getPosition();
        Vector3 ending = stages[newIndex].getPosition();
        
        StartCoroutine( Anims.move( highlightTransform, starting, ending, moveTime, 0f, moveMode ) );

        yield return new WaitForSeconds( moveDelay );
        stages[newIndex].setSelected( true );
    }
    
    public void showHelp()
    {
        if ( helpActive ) { hideHelp(); }
        if ( helpFade != null )
        {
            StopCoroutine( helpFade );
            helpFade = null;
            stageHelp[helpIndex].Deactivate();
        }
        helpActive = true;
        helpParent.Activate();
        
        int index = (int)phase;
        helpIndex = index;
        if ( stageHelp[index] != null )
        {
            stageHelp[index].Activate();        
            StartCoroutine( Anims.fadeIn( stageHelp[index] ) );
        }
    }
    
    public void hideHelp()
    {
        helpActive = false;
        int index = helpIndex;
        if ( stageHelp[index] != null )
        {
            helpFade = StartCoroutine( Anims.fadeOut( stageHelp[index], delegate
            {
                helpFade = null;
                stageHelp[index].Deactivate();
                helpParent.Deactivate();
            } ));    
        }
    }

}
