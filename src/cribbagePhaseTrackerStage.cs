using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

#if facebook
using Facebook.Unity;
#endif




public class CribbagePhaseTrackerStage : MonoBehaviour 
{
    public TMPro.TMP_Text label;
    public Image image;
    
    public float animTime = 0.2f;
    public Anims.Modes animMode = Anims.Modes.EaseInOut;
    
    public Color colorDefault = Colors.white( 0.5f );
    public float scaleDefault = 0.8f;
    
    public Color colorSelected = Colors.white( 1f );
    public float scaleSelected = 1.0f;
    
    private Transform mTransform;

    private bool selected;

    void Awake()
    {
        mTransform = transform;

        selected = false;
        if ( label != null ) { label.color = colorDefault; }
        if ( image != null ) { image.color = colorDefault; }
        
        mTransform.localScale = Vector3.one * scaleDefault;
    }



    public Vector3 getPosition()
    {
        if ( mTransform == null ) { mTransform = transform; }
        return mTransform.position;
    }


    public void setSelected( bool newSel, bool forced = false )
    {
        if ( forced == false && selected == newSel ) { return; }
        selected = newSel;

        
        
        float endScale;
        Color endColor;
        if ( selected )
        {
            endColor = colorSelected;
            endScale = scaleSelected;
        }
        else
        {
            endColor = colorDefault;
            endScale = scaleDefault;
        }
        
        if ( label != null ) { label.color = endColor; }
        if ( image != null ) { image.color = endColor; }

        StartCoroutine( Anims.scale( mTransform, mTransform.localScale.x, endScale, animTime, 0f, animMode ) );
    }

}
