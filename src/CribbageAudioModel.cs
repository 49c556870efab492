/*
 * Adds cribbage clips to the inherited SolitaireAudioModel, grouped in Odin inspector foldouts.
 * The array fields suit the inherited array overloads of Play and PlayDelayed, which either pick a
 * random entry or clamp an index into range, so a score clip can vary per play or follow a count.
 */
using UnityEngine;
using Sirenix.OdinInspector;

public class CribbageAudioModel : SolitaireAudioModel {
	
	[FoldoutGroup("Game Done")] public AudioSource outOfCards;
	[FoldoutGroup("Game Done")] public AudioSource gameDoneOutOfCards;
	
	[FoldoutGroup("Scoring")] public AudioSource scoreGo;
	[FoldoutGroup("Scoring")] public AudioSource scoreLastCard;
	[FoldoutGroup("Scoring")] public AudioSource[] scoreScaleHand;
	[FoldoutGroup("Scoring")] public AudioSource[] scoreScaleCrib;
	[FoldoutGroup("Scoring")] public AudioSource[] scoreMugginsHand;
	[FoldoutGroup("Scoring")] public AudioSource[] scoreMugginsCrib;
	[FoldoutGroup("Scoring")] public AudioSource[] score15;
	[FoldoutGroup("Scoring")] public AudioSource[] score31;
	[FoldoutGroup("Scoring")] public AudioSource[] scorePair;
	[FoldoutGroup("Scoring")] public AudioSource[] scoreTriple;
	[FoldoutGroup("Scoring")] public AudioSource[] scoreQuad;
	[FoldoutGroup("Scoring")] public AudioSource[] scoreRun;
	[FoldoutGroup("Scoring")] public AudioSource[] scoreFlush;
	[FoldoutGroup("Scoring")] public AudioSource[] scoreNibs;
	[FoldoutGroup("Scoring")] public AudioSource[] scoreNobs; 
}
