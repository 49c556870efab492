using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;

#if facebook
using Facebook.Unity;
#endif




public class CribbageHandSummaryView : MonoBehaviour 
{
    
    public Color activeColor = Colors.green( 1f );
    public Color mugginsColor = Colors.orangeLt( 1f );
    public TMPro.TMP_Text scoreLabel;
    public Transform formulaParent;
    
    public TMPro.TMP_Text[] formulaRows;
    public TMPro.TMP_Text instructionRow;
    public GameObject newRowPrefab; //particles!
    public GameObject mugginsRowPrefab;
    
    
    private PrefabPool prefabPool;
    
    List<CribbageGameSession.CribResult> shownResults = new List<CribbageGameSession.CribResult>();
    List<int> shownResultVals = new List<int>();
    private int runningScore;

    int[] lastShownScore = new int[8]; //we look for the scores associated with each label. We will only pop when the value changes.

    //different states. 
    public GameObject parentMugginsHand;
    public GameObject parentMugginsCrib;
    public GameObject parentScoringCrib;
    public GameObject parentScoringHand;

    private Color currentColor;
    
    void Awake()
    {
        prefabPool = new PrefabPool( transform );
        prefabPool.warmup( newRowPrefab, 1 );
        prefabPool.warmup( mugginsRowPrefab, 1 );
        
        //hide all the formula rows
        int rowCount = formulaRows.Length;
        for (int i = 0; i < rowCount; i++)
        {
            formulaRows[i].gameObject.Deactivate();
        }

        instructionRow.gameObject.Deactivate();

        rowCount = lastShownScore.Length;
        for (int i = 0; i < rowCount; i++)
        {
            lastShownScore[i] = 0;
        }
    }
    
    
    
    
    
    
    public int getScore() { return runningScore; }
    public int getScoringCount() { return shownResults.Count; }
    public void reset()
    {
        scoreLabel.text = string.Empty;
        shownResults.Clear();
        shownResultVals.Clear();
        runningScore = 0;
        
        parentMugginsHand.Deactivate();
        parentMugginsCrib.Deactivate();
        parentScoringCrib.Deactivate();
        parentScoringHand.Deactivate();
        
        //hide all the formula rows
        int rowCount = formulaRows.Length;
        for (int i = 0; i < rowCount; i++)
        {
            formulaRows[i].gameObject.Deactivate();
        }

        rowCount = lastShownScore.Length;
        for (int i = 0; i < rowCount; i++)
        {
            lastShownScore[i] = 0;
        }

        instructionRow.gameObject.Deactivate();
    }
    
    
    
    public void hide()
    {
        StartCoroutine(Anims.fadeOut( gameObject, delegate
            {
                
                gameObject.Deactivate();
                gameObject.setAlpha( 1f );
                prefabPool.deactivateAll( newRowPrefab );
                prefabPool.deactivateAll( mugginsRowPrefab );
            }
        )) ;
    }


    public void setModeScoringHand()
    {
        parentMugginsHand.Deactivate();
        parentMugginsCrib.Deactivate();
        parentScoringCrib.Deactivate();
        parentScoringHand.Activate();
        
        instructionRow.gameObject.Activate();
        instructionRow.text = "<size=80%>Count your\n</size>HAND points";
        
        currentColor = activeColor;
        scoreLabel.color = currentColor;
    }
    public void setModeScoringCrib()
    {
        parentMugginsHand.Deactivate();
        parentMugginsCrib.Deactivate();
        parentScoringCrib.Activate();
        parentScoringHand.Deactivate();
        
        instructionRow.gameObject.Activate();
        instructionRow.text = "<size=80%>Count your\n</size>CRIB points";

        currentColor = activeColor;
        scoreLabel.color = currentColor;
    }

    public void setModeMugginsHand()
    {
        parentMugginsHand.Activate();
        parentMugginsCrib.Deactivate();
        parentScoringCrib.Deactivate();
        parentScoringHand.Deactivate();
        
        instructionRow.gameObject.Deactivate();

        currentColor = mugginsColor;
        scoreLabel.color = currentColor;

    }
    public void setModeMugginsCrib()
    {
        parentMugginsHand.Deactivate();
        parentMugginsCrib.Activate();
        parentScoringCrib.Deactivate();
        parentScoringHand.Deactivate();
        
        instructionRow.gameObject.Deactivate();
        
        currentColor = mugginsColor;
        scoreLabel.color = currentColor;
    }

    
    
    
    public void addScoreToSum( int delta, CribbageGameSession.CribResult result, bool isMuggins = false )
    {
        runningScore += delta;
        shownResults.Add( result );
        shownResultVals.Add( delta );
            
        scoreLabel.text = Formatter.commaSep( runningScore );

        buildScoreRows( isMuggins );
    }
    

    IEnumerator spawnEffectForRow( int rowIndex, bool isMuggins = false )
    {
        yield return null;
        GameObject prefab = isMuggins ? mugginsRowPrefab : newRowPrefab;
        GameObject spawned = prefabPool.getInstance( prefab );
        
        //we want it to end up location at the score position of the row, so we take the row position and x-offset it by the left of the container.
        RectTransform targetRow = (RectTransform)formulaRows[rowIndex].transform;
        Vector3 newPos = targetRow.position;
        newPos.x -= targetRow.sizeDelta.x * 0.5f;
        spawned.transform.position = newPos;
    }
    
    
    private void buildScoreRows( bool isMuggins )
    {
        int maxRows = formulaRows.Length;
        //create the string for the formula and a string for the formula we need to reveal
        if ( shownResults.Count <= 0 ) { for (int i = 0; i < maxRows; i++) { formulaRows[i].gameObject.Deactivate(); } return; }
        
        instructionRow.gameObject.Deactivate();
        
        string htmlStart = "<color=#" + ColorUtility.ToHtmlStringRGB( currentColor ) + ">";
        
        int xCount, xScore, xEach;
        if ( countCribScores( CribbageGameSession.CribScoreType.Crib15, out xCount, out xScore, out xEach ) ) 
        {
            int rowIndex = 0;
            var row = formulaRows[rowIndex];
            row.gameObject.Activate();
            if ( lastShownScore[rowIndex] != xCount )
            {
                lastShownScore[rowIndex] = xCount;
                StartCoroutine( spawnEffectForRow( rowIndex, isMuggins ) );
            }

            if ( xCount > 1 )
            {
                //show count * each
                row.text = htmlStart + xCount.ToString() + "</color> fifteens for " + htmlStart + xScore.ToString(); 
            }
            else
            {
                //count == 1, don't show count
                row.text = "fifteen for " + htmlStart + xScore.ToString();  
            }
            
            
        } 
        
        //check pair
        if ( countCribScores( CribbageGameSession.CribScoreType.CribPair, out xCount, out xScore, out xEach ) )
        {
            int rowIndex = 1;
            var row = formulaRows[rowIndex];
            row.gameObject.Activate();
            if ( lastShownScore[rowIndex] != xCount )
            {
                lastShownScore[rowIndex] = xCount;
                StartCoroutine( spawnEffectForRow( rowIndex, isMuggins ) );
            }

            if ( xCount > 1 )
            {
                //show count * each
                row.text = htmlStart + xCount.ToString() + "</color> pairs for " + htmlStart + xScore.ToString(); 
            }
            else
            {
                //count == 1, don't show count
                row.text = "pair for " + htmlStart + xScore.ToString();  
            }
            
        } 
        
        if ( countCribScores( CribbageGameSession.CribScoreType.CribTrip, out xCount, out xScore, out xEach ) ) 
        {
            int rowIndex = 2;
            var row = formulaRows[rowIndex];
            row.gameObject.Activate();
            if ( lastShownScore[rowIndex] != xScore )
            {
                lastShownScore[rowIndex] = xScore;
                StartCoroutine( spawnEffectForRow( rowIndex, isMuggins ) );
            }

            row.text = "3 of a kind for " + htmlStart + xScore.ToString(); 
        } 
        if ( countCribScores( CribbageGameSession.CribScoreType.CribQuad, out xCount, out xScore, out xEach ) ) 
        {
            int rowIndex = 3;
            var row = formulaRows[rowIndex];
            row.gameObject.Activate();
            if ( lastShownScore[rowIndex] != xScore )
            {
                lastShownScore[rowIndex] = xScore;
                StartCoroutine( spawnEffectForRow( rowIndex, isMuggins ) );
            }

            row.text = "4 of a kind for " + htmlStart + xScore.ToString(); 
        }   
        if ( countCribScores( CribbageGameSession.CribScoreType.CribRun, out xCount, out xScore, out xEach ) ) 
        {
            int rowIndex = 4;
            var row = formulaRows[rowIndex];
            row.gameObject.Activate();
            if ( lastShownScore[rowIndex] != xCount )
            {
                lastShownScore[rowIndex] = xCount;
                StartCoroutine( spawnEffectForRow( rowIndex, isMuggins ) );
            }

            if ( xCount > 1 )
            {
                //show count * each
                row.text = htmlStart + xCount.ToString() + "</color> runs of " + htmlStart + xEach.ToString() + "</color> for " + htmlStart + xScore.ToString(); 
            }
            else
            {
                //count == 1, don't show count
                row.text = "run of " + htmlStart + xEach.ToString() + "</color> for " + htmlStart + xScore.ToString();  
            }
            
        }       
        if ( countCribScores( CribbageGameSession.CribScoreType.CribFlush, out xCount, out xScore, out xEach ) ) 
        {
            int rowIndex = 5;
            var row = formulaRows[rowIndex];
            row.gameObject.Activate();
            if ( lastShownScore[rowIndex] != xScore )
            {
                lastShownScore[rowIndex] = xScore;
                StartCoroutine( spawnEffectForRow( rowIndex, isMuggins ) );
            }

            row.text = "flush for " + htmlStart + xScore.ToString(); 
        } 
        if ( countCribScores( CribbageGameSession.CribScoreType.CribNibs, out xCount, out xScore, out xEach ) ) 
        {
            //nibs effectively counts as total score
            int rowIndex = 6;
            var row = formulaRows[rowIndex];
            row.gameObject.Activate();
            if ( lastShownScore[rowIndex] != xScore )
            {
                lastShownScore[rowIndex] = xScore;
                StartCoroutine( spawnEffectForRow( rowIndex, isMuggins ) );
            }

            row.text = "nibs for " + htmlStart + xScore.ToString();
        }
        if ( countCribScores( CribbageGameSession.CribScoreType.CribNobs, out xCount, out xScore, out xEach ) ) 
        {
            int rowIndex = 7;
            var row = formulaRows[rowIndex];
            row.gameObject.Activate();
            if ( lastShownScore[rowIndex] != xScore )
            {
                lastShownScore[rowIndex] = xScore;
                StartCoroutine( spawnEffectForRow( rowIndex, isMuggins ) );
            }
            
            row.text = "nobs for " + htmlStart + xScore.ToString();
        }
    }
    
    

    private bool countCribScores( CribbageGameSession.CribScoreType type, out int found, out int score, out int count )
    {
        found = 0; score = 0; count = 0;
        int szC = shownResults.Count;
        for ( int i = 0; i < szC; i++ )
        {
            if ( shownResults[i].type == type ) 
            {
                found++;
                score += shownResultVals[i];
                count = shownResults[i].count; //only the last one counts.
            }
        }
        
        return found > 0;
    }
    
}
