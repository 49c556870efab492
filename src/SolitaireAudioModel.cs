/*
 * Holds the AudioSource references for solitaire sound events, set in the inspector and grouped
 * into Odin foldouts for cards, game end, scoring and music. Other code plays them through the
 * AudioModel base. The one override, StopTrailingSounds, silences the game-done result clips.
 */
using Sirenix.OdinInspector;
using UnityEngine;

public class SolitaireAudioModel : AudioModel
{
    [FoldoutGroup("Cards")]
    public AudioSource deckDealt;
    [FoldoutGroup("Cards")]
    public AudioSource draw3;
    [FoldoutGroup("Cards")]
    public AudioSource draw3Undo;
    [FoldoutGroup("Cards")]
    public AudioSource dropCard;
    [FoldoutGroup("Cards")]
    public AudioSource dropStack;
    [FoldoutGroup("Game Done")]
    public AudioSource endgameHide; 
    [FoldoutGroup("Game Done")]
    public AudioSource endgameShow;
    [FoldoutGroup("Cards")]
    public AudioSource flipCard;
    [FoldoutGroup("Game Done")]
    public AudioSource matchSolved;
    [FoldoutGroup("Game Done")]
    public AudioSource outOfMoves;
    [FoldoutGroup("Game Done")]
    public AudioSource outOfTime;
    [FoldoutGroup("Game Done")]
    public AudioSource gameDoneComplete;
    [FoldoutGroup("Game Done")]
    public AudioSource gameDoneManual;
    [FoldoutGroup("Game Done")]
    public AudioSource gameDoneNoMoves;
    [FoldoutGroup("Game Done")]
    public AudioSource gameDoneTimeout;
    [FoldoutGroup("Cards")]
    public AudioSource highlightCard;
    [FoldoutGroup("Scoring")]
    public AudioSource matchCards;
    [FoldoutGroup("Cards")]
    public AudioSource moveCard;
    [FoldoutGroup("Cards")]
    public AudioSource moveCollideStart;
    [FoldoutGroup("Cards")]
    public AudioSource moveCollideReturn;
    [FoldoutGroup("Cards")]
    public AudioSource moveCollideHit;
    [FoldoutGroup("Cards")]
    public AudioSource moveStack;
    /// <summary>
    /// Arrays hold several sources for one event; the caller decides which one plays.
    /// </summary>
    [FoldoutGroup("Scoring")]
    public AudioSource[] moveToFoundation;
    [FoldoutGroup("Scoring")]
    public AudioSource[] clearStack;
    [FoldoutGroup("Music")]
    public AudioSource music;
    [FoldoutGroup("Cards")]
    public AudioSource pairCards;
    [FoldoutGroup("Cards")]
    public AudioSource pickupCard;
    [FoldoutGroup("Cards")]
    public AudioSource placeCard;
    [FoldoutGroup("Cards")]
    public AudioSource placeStack;
    [FoldoutGroup("Cards")]
    public AudioSource redrawWaste;
    [FoldoutGroup("Cards")]
    public AudioSource rejectMove;
    [FoldoutGroup("Cards")]
    public AudioSource selectCard;
    [FoldoutGroup("Cards")]
    public AudioSource shakeCard;
    [FoldoutGroup("Cards")]
    public AudioSource throwCard;

    // Blitz stuff
    [FoldoutGroup("Scoring")]
    public AudioSource bustedStack;
    [FoldoutGroup("Scoring")]
    public AudioSource solvedStack;
    [FoldoutGroup("Game Done")]
    public AudioSource gameCompleteBonus;

    /// <summary>
    /// Stops only the four game-done result clips; the endgame show and hide, the completion bonus
    /// and the other sounds are not stopped here.
    /// </summary>
    public override void StopTrailingSounds()
    {
        Stop(gameDoneComplete);
        Stop(gameDoneManual);
        Stop(gameDoneNoMoves);
        Stop(gameDoneTimeout);
    }
}
