/*
 * Adds one clip array per poker hand rank on top of SolitaireAudioModel, so clearing a stack can
 * sound different for each hand. copyFrom lets this model take its shared solitaire clips from
 * another model.
 */
using UnityEngine;

public class PokerAudioModel : SolitaireAudioModel {
	public AudioSource[] clearStackHighCard;
	public AudioSource[] clearStackOnePair;
	public AudioSource[] clearStackTwoPair;
	public AudioSource[] clearStackThreeOfAKind;
	public AudioSource[] clearStackStraight;
	public AudioSource[] clearStackFlush;
	public AudioSource[] clearStackFullHouse;
	public AudioSource[] clearStackFourOfAKind;
	public AudioSource[] clearStackStraightFlush;
	public AudioSource[] clearStackRoyalFlush;
	
	/// <summary>
	/// Assigns each listed inherited field from other. The clearStack arrays for each hand rank,
	/// the AudioModel settings such as pitch steps and fades, and the cached base volumes keep this
	/// model's own values.
	/// </summary>
	public void copyFrom(SolitaireAudioModel other) {
		deckDealt = other.deckDealt;
		draw3 = other.draw3;
		draw3Undo = other.draw3Undo;
		dropCard = other.dropCard;
		dropStack = other.dropStack;
		endgameHide = other.endgameHide;
		endgameShow = other.endgameShow;
		flipCard = other.flipCard;
		matchSolved = other.matchSolved;
		outOfMoves = other.outOfMoves;
		outOfTime = other.outOfTime;
		gameDoneComplete = other.gameDoneComplete;
		gameDoneManual = other.gameDoneManual;
		gameDoneNoMoves = other.gameDoneNoMoves;
		gameDoneTimeout = other.gameDoneTimeout;
		
		highlightCard = other.highlightCard;
		matchCards = other.matchCards;
		moveCard = other.moveCard;
		moveCollideStart = other.moveCollideStart;
		moveCollideReturn = other.moveCollideReturn;
		moveCollideHit = other.moveCollideHit;
		moveStack = other.moveStack;
		moveToFoundation = other.moveToFoundation;
		
		clearStack = other.clearStack;
		music = other.music;
		pairCards = other.pairCards;
		pickupCard = other.pickupCard;
		placeCard = other.placeCard;
		placeStack = other.placeStack;
		redrawWaste = other.redrawWaste;
		rejectMove = other.rejectMove;
		selectCard = other.selectCard;
		shakeCard = other.shakeCard;
		throwCard = other.throwCard;
		bustedStack = other.bustedStack;
	}
}
