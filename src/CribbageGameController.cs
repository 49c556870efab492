using System;
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CribbageGameController : TimedGameController, ICardGameDelegate, IInstructionViewDelegate, IGameControllerDelegate
{
	public static CribbageGameController instance;

	#region Enums
	public enum State
	{
		DrawingDeck,        //stock pile --> deel stack; flop stack gets a free card
		DealingRound,       //animtating cards from drawing stack to player stacks (4 cards each)
		DealingFinalRound,  //animtating cards from drawing stack to player stacks (4 cards each)
		DiscardingCrib,     //Player is picking 2 cards to discard
		PlayingCardsPlayer, //Player & CPU are playing cards
		PlayingCardsCPU,    //CPU is playing a card	
		CountingHand,       //Player is counting up the hand
		MugginsHand,        //Playing is sreaming about the missed point, need to confirm
		CountingCrib,       //Player is counting up the crib
		MugginsCrib,        //Playing is screaming about the missed point, need to confirm
	}
	#endregion                                                

	#region Editor Generated Vars
	[FoldoutGroup("Refs")] public InstructionsView helpView;
	[FoldoutGroup("Refs")] public CribbageScoreSummaryView scoreSummaryView;
	[FoldoutGroup("Refs")] public AlertDialog endGameDialog;
	[FoldoutGroup("Refs")] public AlertDialog pauseGameDialog;
	[FoldoutGroup("Refs")] public CribbageGameSession game;
	[FoldoutGroup("Refs")] public CribbageTimerView cribbageTimerView;
	[FoldoutGroup("Refs")] public CribbageHandSummaryView handSummaryView;
	[FoldoutGroup("Refs")] public CribbageAudioModel audioModel;
	[FoldoutGroup("Refs")] public AudioPanel audioPanel;
	[FoldoutGroup("Refs")] public CribbagePhaseTracker phaseTracker;
	[FoldoutGroup("Refs")] public CribbageStageTipView tipView;
	CribbageSolver solver;

	[FoldoutGroup("Settings")] public bool reuseFlopCard = true; //reuse flop card as first card in your crib pile
	[FoldoutGroup("Settings")] public Color nextBtnColorOn;
	[FoldoutGroup("Settings")] public Color nextBtnColorOff;
	[FoldoutGroup("Refs")] public Graphic nextBtnLabel;
	[FoldoutGroup("Refs")] public Graphic nextBtnIcon;
	[FoldoutGroup("Refs")] public Button nextBtn;
	[FoldoutGroup("Refs")] public Button undoBtn;
	[FoldoutGroup("Refs")] public Transform animationPanel;
	[FoldoutGroup("Refs")] public GameObject roundParent;
	[FoldoutGroup("Refs")] public GameObject[] roundMarkers;
	[FoldoutGroup("Refs")] public TMP_Text roundLabel;
	[FoldoutGroup("Refs")] public TMP_Text labelInfoTop;
	[FoldoutGroup("Refs")] public TMP_Text labelInfoSide;

	[FoldoutGroup("Refs")]
	[Title("Turn Indicators")]
	public GameObject parentTurnPlayer;
	[FoldoutGroup("Refs")] public GameObject parentTurnCPU;

	[FoldoutGroup("Sizing")] public float stackWidthPct = 95;
	[FoldoutGroup("Sizing")] public float stackHeightPct = 100;
	[FoldoutGroup("Sizing")] public float fitCardVCount = 10;
	[FoldoutGroup("Sizing")] public float fitCardHCount = 6;
	[FoldoutGroup("Sizing")] public float cardW;
	[FoldoutGroup("Sizing")] public float cardH;
	[FoldoutGroup("Sizing")] public RectTransform cardFillSpace;

	public CardDeck deck;

	[FoldoutGroup("Stacks")] public TMP_Text drawStackRemain;
	[FoldoutGroup("Stacks")] public CardStack dealStack;
	[FoldoutGroup("Stacks")] public CardStack drawStack;
	[FoldoutGroup("Stacks")] public CardStack doneStack;
	[FoldoutGroup("Stacks")] public CardStack dragStack;
	[FoldoutGroup("Stacks")] public CardStack flopStack;
	[FoldoutGroup("Stacks")] public CardStack handStack;
	[FoldoutGroup("Stacks")] public CardStack cpuStack;
	[FoldoutGroup("Stacks")] public CardStack playStackPlayer;
	[FoldoutGroup("Stacks")] public CardStack playStackCPU;
	[FoldoutGroup("Stacks")] public RectTransform playArea;
	#endregion

	#region Animation Variables
	[FoldoutGroup("Settings")] public Color transitionColor = Colors.green();   //transition color

	[FoldoutGroup("Anims")]
	[Title("Dealing")]
	public float dealCardDelay = 0.01f;       //delay between cards being dealt

	[FoldoutGroup("Anims")]
	[Title("Drawing")]
	public float drawCardDelay = 0.2f;           //delay between drawing cards when dealing a new round

	[FoldoutGroup("Anims")] public float postDrawFlip = 0.5f;       //flip all cards now in hand after this delay
	[FoldoutGroup("Anims")] public float postDrawFlipWait = 0.1f;   //waiting between flipping cards over

	[FoldoutGroup("Anims")]
	[Title("Playing Cards Cards")]
	public float playedCardFlipDelay = 0.0667f;  //delay between cards being turned over after end of round

	[FoldoutGroup("Anims")]
	public float showPlayCardEffectDelay = 0.25f; //delay to show cards that are being scored from playing step

	[FoldoutGroup("Anims")]
	public float showPlayCardEffectStepDelay = 0.05f; //delay between cards being hilited for scoring

	[FoldoutGroup("Anims")]
	[Title("Counting Cards")]
	public float postCountingScoreDelay = 0.333f;   //delay heading into countng a hand or crib

	[FoldoutGroup("Anims")] public float mugginsShowDelay = 1.0f; //wait delay while showing the score
	[FoldoutGroup("Anims")] public float mugginsFadeDelay = 0.2f; //wait delay after from fading cards out when done

	[FoldoutGroup("Anims")]
	public float mugginsDoneDelay = 0.5f; //wait delay after from fading cards out when done

	[FoldoutGroup("Anims")]
	[Title("Discarding")]
	public float cardReturnDelay = 0.0666f;         //delay between cards being returned to deck after a round

	[FoldoutGroup("Anims")] public float roundDoneDelay = 0.5f;            //delay after last card is played to turn over cards on playing stack
	[FoldoutGroup("Anims")] public float handDoneDelay = 0.5f;              //wait after the last card playing to start scoring the hand

	[FoldoutGroup("Anims")]
	[Title("Turn Indicators")]
	public float turnIndicatorFadeTime = 0.2f; //amount of time the your turn or cpu turn indicator take to fade between

	[FoldoutGroup("Anims")]
	[Title("Game Complete")]
	public float gameCompleteDelay = 1; //amount of time the game is paused after all the rounds were played

	[FoldoutGroup("Anims")]
	public float gameEndDelay = 2; //amount of time the game if paused after no possible moves/outta time--- player has to click Make Latest Move

	[FoldoutGroup("Anims")]
	[Title("State Info Labels")]
	public float stageInfoAlphaMax = 0.5f; //max alpha for each info label during the different state, most likley 50%

	[FoldoutGroup("Anims")] public float stageInfoDelay = 2.0f; //delay after starting a new state to show the instructions
	[FoldoutGroup("Anims")] public float stageInfoFadeTime = 0.5f;  //how long after to fade out full
	[FoldoutGroup("Anims")] public Anims.Modes stageInfoFadeMode = Anims.Modes.EaseInOut; //mode to fade out the instructions
	[FoldoutGroup("Anims")] public Vector2 stageInfoScaleRange = new Vector2(0.5f, 1f); //the min scale and max scale
	[FoldoutGroup("Anims")] public float stageInfoScaleDelay = 2.0f;//delay after starting a new state to show the instructions
	[FoldoutGroup("Anims")] public float stageInfoScaleTime = 0.5f;  //how long after to fade out full
	[FoldoutGroup("Anims")] public Anims.Modes stageInfoScaleMode = Anims.Modes.EaseInOut; //mode to fade out the instructions

	[FoldoutGroup("Anims")]
	[Title("Round Labels")]
	public float roundMarkerDelay = 0.25f; //amount of time between marker spawns

	[FoldoutGroup("Anims")] public float roundLabelFadeTime = 0.4f;  //amount of time it takes for the round label to completely fade in
	[FoldoutGroup("Anims")] public float roundLabelFadeOutTime = 0.3f; //amount of time it takes for the round label to completely fade out
	[FoldoutGroup("Anims")] public float roundLabelScaleOutMin = 0.5f;  //score to scale down based on helpIconFadeOutMode
	[FoldoutGroup("Anims")] public float roundLabelScaleOutTime = 0.4f;     //overall time to scroll down
	[FoldoutGroup("Anims")] public Anims.Modes roundLabelScaleOutMode = Anims.Modes.EaseIn; //scale down based on method
	#endregion

	#region Private Variables
	[FoldoutGroup("Debug")] public State state;      //current state
	float stateTime;                       //current time in the current state, used for alpha fading
	#endregion

	#region Unity Lifecycle
	void Awake()
	{
		instance = this;

		//Since we use touch input to interact with cards, disable multitouch support by default.
		Input.multiTouchEnabled = false;

		audioModel.ResumeListener();

		if (CribbageGameSession.ActiveGame == null)
			CribbageGameSession.ActiveGame = new CribbageGameSession();

		game = CribbageGameSession.ActiveGame;
		game.setDefaultParams();

		AudioModel.loadSettings();
		audioPanel.init(null);
		solver = new CribbageSolver();
		solver.setupStacks(game);

		Analytics.track("game Start", "mode", "Cribbage");

		prepareView();

		//make sure the weighted behaviors from touches are set on the card controller
		PlayingCard.setPickupTapTimeFast(true);
		PlayingCard.setSpringHardness(true);
		TransitionView.HideBlocker();

	}

	//the start of the game board
	void Start()
	{
		cribbageTimerView.warmup();

		getGameParameters();
		computeCardSize();
		spawnCards();   //setup instance of all the cards for use in this game
		if (showInstructions)
		{
			Debug.Log("Showing FTUE instructions");
			viewHelp(true);
		}
		else
		{
			hideHelp(false);    //hide the instructions overlay
			inputPause();       //pause all inputs
			StartCoroutine(delayedDeal(1));
		}

	}

	public void instructionsDone()
	{
		//the first-time instructions hold the deal until they close
		if (dealStack.numCards() > 0)
			StartCoroutine(delayedDeal(0));
	}

	#endregion

	#region Instructions
	public void hideHelp(bool animated)
	{
		if (helpView == null)
			return;

		helpView.hideInstructions();
	}
	//hook into the UI to see the help view
	bool showInstructions;

	public void viewHelp(bool forced = false)
	{
		// make sure the game is in a playable state
		if (helpView == null || (!isInputActive() && !forced))
			return;

		// Opening help also opens the end-game dialog if it is not already showing, which pauses
		// input and the timer.
		if (!endGameDialog.gameObject.activeInHierarchy)
			requestEndGame();

		LoadingScreenView.Hide();
		// The view count goes up on every help opening; getGameParameters shows instructions only
		// while it is 0 or below.
		int seen = PlayerPrefs.GetInt("FTUE_seen_Cribbage");
		PlayerPrefs.SetInt("FTUE_seen_Cribbage", seen + 1);
		showInstructions = false;
		helpView.showInstructions(this);

	}
	#endregion

	#region General Game Setup
	//reset all the variables
	bool gameDone;
	bool finishedGameCalled;
	bool firstInput;
	int topScoreToday;
	bool allowPauseOnly;


	//prepare the view in the start state
	void prepareView()
	{
		prepareDeck();  //setup the stock deck from teh list of cards
		labelInfoTop.text = string.Empty;
		labelInfoSide.text = string.Empty;
		hideTurnIndicators(false);
		phaseTracker.hide(false);

		roundParent.Deactivate();
		helpView.gameObject.Deactivate();

		timerView.setScore(0, false);
		setRoundTime(game.roundTime);
		timerReset();

	}

	override protected void timeout()
	{
		inputPause();
		timerPause();

		audioModel.Play(audioModel.outOfTime);
		AudioModel.TriggerImpact(AudioModel.Impact.Light);

		timerView.spawnTimesUp();
		StartCoroutine(Anims.delay(gameEndDelay, () => confirmEndGame(0)));
	}

	override protected void appPaused()
	{
		// No pause while the game is done or while an ad is showing, so ads can cover the board
		// without opening the pause dialog.
		if (gameDone || Ads.Instance.adVisible)
			return;

		base.appPaused();

		if (AppModel.SkillzEnabled)
		{
			if (!scoreSummaryView.gameObject.activeInHierarchy && !helpView.gameObject.activeInHierarchy)
			{
				pauseGameDialog.gameObject.SetActive(true);
				pauseGameDialog.show(animated: false);
			}
		}

		audioModel.PauseMusic(false);
	}

	override protected void appResumed()
	{
		if (helpView.gameObject.activeInHierarchy)
			return;

		if (AppModel.SkillzEnabled)
		{
			// In online matches the timer and input stay paused after returning, so play resumes
			// only through the pause dialog.
			timeResumeOnForeground = false;
			inputResumeOnForeground = false;
		}

		base.appResumed();
	}

	public void pauseGame()
	{
		//no need to pause if the game isnt active
		if (!isInputActive()) return;   //ignore inputs when not in play

		inputPause();
		timerPause();

		audioModel.PauseMusic(false);

		pauseGameDialog.gameObject.SetActive(true);
		pauseGameDialog.show();
	}

	public void unpauseGame()
	{
		inputStart();
		timerStart();

		audioModel.ResumeMusic();

		if (endGameDialog.gameObject.activeInHierarchy)
			endGameDialog.hide(animated: false);

		pauseGameDialog.hide();
	}

	public bool isPauseInputActive()
	{
		return allowPauseOnly;
	}

	/// <summary>
	/// Sets the pause only input.
	/// </summary>
	public void setPauseOnlyInput()
	{
		allowPauseOnly = true;
	}

	/// <summary>
	/// Clears the pause only input.
	/// </summary>
	public void clearPauseOnlyInput()
	{
		allowPauseOnly = false;
	}

	protected override void inputStart()
	{
		base.inputStart();
		allowPauseOnly = false;
	}

	void resetGame()
	{
		//reset all the game variables
		gameDone = false;
		finishedGameCalled = false;
		firstInput = false;

		timerReset();       //be safe and reset the timer
		game.resetScore();  //reset scoring variables on the game session

		cribbageTimerView.setScoreAndUpdatePegs(game.score, false, Vector3.zero); //reset scoring variables on the timer view
		cribbageTimerView.setMaxStrikes(3);
		cribbageTimerView.setStrikes(0);

		handSummaryView.gameObject.Deactivate();  //make sure the summary view is hidden

		audioModel.PlayMusic(audioModel.music);

		drawStackRemain.text = string.Empty;
	}

	//setup deck of standard playing cards
	public void prepareDeck()
	{
		if (deck == null)
			deck = new CardDeck();

		deck.shuffle();
	}
	/// <summary>
	/// Gets the visible card and updates the size and position to inherit from the animationPanel
	/// </summary>
	/// <returns>The visible card.</returns>
	/// <param name="card">Card.</param>
	PlayingCard prepareVisibleCard(Card card)
	{
		if (card == null) return null;

		//fit the card exactly to stack cards
		Vector2 ps = new Vector2(cardW, cardH);

		//spawn the card visual
		GameObject cardObj = VisibleCards.instance.getCard(this, card);

		//reset params
		if (cardObj != null)
		{
			cardObj.transform.SetParent(animationPanel);
			PlayingCard pc = cardObj.GetComponent<PlayingCard>();
			if (pc != null)
			{
				pc.setBaseSize();   //reset size for preset scale factor when dragging
				pc.scaleToSize(ps); //fit the card
				return pc;  //return the card
			}
		}
		return null;    //safety failsafe from making cards
	}

	public void spawnCards()
	{
		//Dealing Stack
		bool done = false;
		// Draws until the deck yields no visible card, so one PlayingCard exists for every card
		// the deck deals.
		do
		{
			Card c = deck.deal();
			PlayingCard pc = prepareVisibleCard(c);
			if (pc == null)
			{
				done = true;
			}
			else
			{
				pc.hideFace();
				dealStack.addCard(pc);

				//have to raise the card above the game board
				pc.pickup(animationPanel, setSibling: 0);
				pc.drop(dealStack, animated: false);
			}
		} while (!done);
	}

	//reset visible cards to the deck
	void resetStackCards(CardStack stack)
	{
		bool done = false;
		do
		{
			PlayingCard pc = stack.topCard();
			if (pc == null)
			{
				done = true;
			}
			else
			{
				//reset its peroperties
				pc.setMoveable(false);
				pc.hideFace();
				pc.clearForcedIndex();

				//have to move the card back to the opening card
				if (pc.parentStack != null)
					pc.parentStack.removeCard(pc);

				dealStack.addCard(pc);

				pc.pickup(animationPanel, setSibling: 0);
				pc.drop(dealStack, animated: false);
			}
		} while (!done);
	}


	public void resetAllCards()
	{
		resetStackCards(handStack);
		resetStackCards(cpuStack);
		resetStackCards(playStackPlayer);
		resetStackCards(playStackCPU);
		resetStackCards(dragStack);
		resetStackCards(drawStack);
		resetStackCards(doneStack);
		resetStackCards(flopStack);
		// Every visible card is returned face down to the deal stack, which is then sorted to
		// match the freshly shuffled deck before dealing.
		dealStack.sortToDeck(deck);
	}
	#endregion

	#region Gameplay Play Logic
	//reset the game stacks and draw cards to start a new game
	public void shuffleAndDeal()
	{
		deck.shuffle();
		resetAllCards();
		StartCoroutine(delayedDeal());
	}

	IEnumerator delayedDeal(float time = 0)
	{
		resetGame();
		setState(State.DrawingDeck);

		if (time > 0)
		{
			yield return new WaitForSeconds(time);
		}

		yield return dealToDrawStack();
		yield return drawToHands();

		timerStart();
	}

	/// <summary>
	/// Pulls the top card from the draw stack and adds it to the given stack, then surges it forward at a start position
	/// </summary>
	/// <returns><c>true</c>, if more cards were drawable, <c>false</c> otherwise.</returns>
	/// <param name="stack">The stock where the card will be added to</param>
	bool drawCardToStack(CardStack stack)
	{
		PlayingCard pc;

		//draw from the flop stack
		if (flopStack.numCards() > 0)
		{
			pc = flopStack.topCard();
		}
		//draw from the draw stack
		else if (drawStack.numCards() > 0)
		{
			pc = drawStack.topCard();
		}
		//draw from the discard if there is no shuffle
		else
		{
			// When both flop and draw stacks are empty, the card comes from the done stack.
			pc = doneStack.topCard();
		}

		if (pc != null)
		{
			audioModel.PlayRandomPitch(audioModel.dropCard);
			AudioModel.TriggerImpact(AudioModel.Impact.Light);

			stack.addCard(pc);

			//have to raise the card above the game board
			pc.pickup(animationPanel);

			pc.drop(stack, true);

			drawStackRemain.text = Formatter.commaSep(drawStack.numCards());

			return true;
		}
		return false;
	}
	/// <summary>
	/// Pulls the top card from the draw stack and adds it to the given stack, then surges it forward at a start position
	/// </summary>
	/// <returns><c>true</c>, if more cards were drawable, <c>false</c> otherwise.</returns>
	/// <param name="stack">The stock where the card will be added to</param>
	bool burnDrawCard(CardStack stack)
	{
		PlayingCard pc;

		//draw from the flop stack
		if (flopStack.numCards() > 0)
		{
			pc = flopStack.topCard();
		}
		//draw from the draw stack
		else if (drawStack.numCards() > 0)
		{
			pc = drawStack.topCard();
		}
		//draw from the discard if there is no shuffle
		else
		{
			pc = doneStack.topCard();
		}

		if (pc != null)
		{
			audioModel.PlayRandomPitch(audioModel.dropCard);
			AudioModel.TriggerImpact(AudioModel.Impact.Light);

			// Burned cards are flipped face down without animation before being moved onto the
			// done stack.
			pc.hideFace(false);
			stack.addCard(pc);

			//have to raise the card above the game board
			pc.pickup(animationPanel);

			pc.drop(stack, true);

			drawStackRemain.text = Formatter.commaSep(drawStack.numCards());

			return true;
		}
		return false;
	}

	void showNextRound()
	{
		game.nextStage();

		// Once the stage reaches stageMax the label reads FINAL ROUND instead of a number.
		if (game.stage >= game.stageMax)
			roundLabel.text = "FINAL\nROUND";
		else
			roundLabel.text = "ROUND " + game.stage.ToString();

		for (int i = 0; i < game.stage; i++)
		{
			roundMarkers[i].Activate();
			// Markers appear one after another, each roundMarkerDelay later than the one before;
			// markers past the current stage are hidden.
			StartCoroutine(Anims.scale(roundMarkers[i].transform, 0, 1, 1, roundMarkerDelay * i));
		}

		for (int i = game.stage; i < roundMarkers.Length; i++)
		{
			roundMarkers[i].Deactivate();
		}

		roundParent.Activate();
		StartCoroutine(Anims.fadeIn(roundParent, roundLabelFadeTime));

		roundParent.transform.localScale = Vector3.one;
	}

	void hideNextRound()
	{
		StartCoroutine(Anims.fadeOut(roundParent, roundLabelFadeOutTime));
		StartCoroutine(Anims.scale(roundParent.transform, 1, roundLabelScaleOutMin, roundLabelScaleOutTime, 0, roundLabelScaleOutMode, () =>
		{
			roundParent.Deactivate();
		}));
	}

	//Initial Deal, no scoring
	IEnumerator drawToHands()
	{
		setState(State.DealingRound);

		phaseTracker.show();
		phaseTracker.setPhase(CribbagePhaseTracker.Phase.Drawing);

		showNextRound();
		var throwWait = new WaitForSeconds(drawCardDelay);

		//deal 6 cards to the player and 2 to the crib
		drawCardToStack(handStack);
		yield return throwWait;

		drawCardToStack(handStack);
		yield return throwWait;

		drawCardToStack(handStack);
		yield return throwWait;

		drawCardToStack(cpuStack);
		yield return throwWait;

		drawCardToStack(cpuStack);
		yield return throwWait;

		drawCardToStack(handStack);
		yield return throwWait;

		drawCardToStack(handStack);
		yield return throwWait;

		drawCardToStack(handStack);
		yield return throwWait;

		//burn 4 cards
		burnDrawCard(doneStack);
		yield return throwWait;

		burnDrawCard(doneStack);
		yield return throwWait;

		burnDrawCard(doneStack);
		yield return throwWait;

		burnDrawCard(doneStack);
		yield return throwWait;

		//move flip card to the flop stack
		drawCardToStack(flopStack);
		yield return throwWait;

		//reset sort order on both hand stacks
		handStack.updateCards();
		cpuStack.updateCards();

		//flip over the cards for each player
		yield return new WaitForSeconds(postDrawFlip);

		// This assumes the hand holds exactly 6 cards; a deck too short to deal them would index
		// past the list.
		for (int i = 0; i < 6; i++)
		{
			audioModel.PlayRandomPitch(audioModel.flipCard);
			handStack.cards[i].showFace();
			yield return new WaitForSeconds(postDrawFlipWait);
		}

		hideNextRound();

		setState(State.DiscardingCrib);
		phaseTracker.setPhase(CribbagePhaseTracker.Phase.Discard);

		inputStart();
		//waiting for player to select crib cards
	}

	/// <summary>
	/// Does a delayed call to playing a card from the CPU
	/// </summary>
	IEnumerator playCPUCard()
	{
		float delayFirstCardPlayed = 0.5f;
		float cpuCardPlayedDelay = 0.5f;

		setState(State.PlayingCardsCPU);
		showTurnIndicators();

		yield return new WaitForSeconds(delayFirstCardPlayed);

		//find the card that you can play most efficeintly
		int cpuCardNum = cpuStack.numCards();
		for (int i = 0; i < cpuCardNum; i++)
		{
			PlayingCard card = cpuStack.cards[i];
			if (solver.canPlay(card))
			{
				//move the card
				updateSharedStackGaps(false, card);
				moveCard(card, playStackCPU, true);
				adjustStack(playStackPlayer);

				//update score
				playPlayerCard(card);
				labelInfoSide.text = Formatter.commaSep(game.playedCardValue);

				yield return new WaitForSeconds(cpuCardPlayedDelay);
				break;
			}
		}

		// 71 points ends the game straight away during play, without discarding the hand, because
		// the cards are still on the play stacks.
		if (game.score >= 71)
			StartCoroutine(finishGame(false));
		else
			StartCoroutine(animateAdvanceTurnPlaying(false));
	}

	/// <summary>
	/// Move from Playing to Scoring Hand
	/// </summary>
	IEnumerator beginCountingHand()
	{
		inputPause();

		setState(State.CountingHand);
		phaseTracker.setPhase(CribbagePhaseTracker.Phase.CountHand);

		hideTurnIndicators(true);
		clearSharedStackGaps();

		//any cards in progress need to be dropped
		for (int i = playStackCPU.cards.Count - 1; i >= 0; i--)
		{
			PlayingCard card = playStackCPU.cards[i];
			card.clearForcedIndex();
			moveCard(card, cpuStack, false, false);
			audioModel.PlayRandomPitch(audioModel.pickupCard);
			yield return new WaitForSeconds(cardReturnDelay);
		}

		for (int i = playStackPlayer.cards.Count - 1; i >= 0; i--)
		{
			PlayingCard card = playStackPlayer.cards[i];
			card.clearForcedIndex();
			moveCard(card, handStack, true, false);
			audioModel.PlayRandomPitch(audioModel.pickupCard);
			yield return new WaitForSeconds(cardReturnDelay);
		}

		solver.prepareHandCounting(handStack, flopStack.topCard(false), false);
		game.markCount();

		handSummaryView.gameObject.Activate();
		handSummaryView.reset();
		handSummaryView.setModeScoringHand();
		inputStart();

		enableNextBtn(true);

		//now waiting on a player to select cards to hilite
	}

	/// <summary>
	/// Scores the hands...
	/// </summary>
	/// <returns>The missing points.</returns>
	IEnumerator beginMugginsHand()
	{
		setState(State.MugginsHand);
		inputPause();

		enableNextBtn(false);
		// Entering muggins always costs one strike, whatever the number of points missed.
		game.scoreStrike();
		cribbageTimerView.setStrikes(game.strikes);

		handSummaryView.reset();
		handSummaryView.setModeMugginsHand();

		List<PlayingCard> solverCards = solver.getCribCards();
		int len = solver.cribResults.Count;
		for (int resIndex = 0; resIndex < len; resIndex++)
		{
			CribbageGameSession.CribResult res = solver.cribResults[resIndex];

			//hilite
			for (int crdIndex = 0; crdIndex < res.numCards; crdIndex++)
			{
				PlayingCard card = solverCards[res.cards[crdIndex]];
				card.setSecondaryHighlight(true);
				VisibleCards.instance.spawnCardMuggins(card.getPosition());
			}

			float score = game.scoreCribResult(solver.cribResults[resIndex], true);
			handSummaryView.addScoreToSum(Mathf.RoundToInt(score), res, true);

			// resIndex is passed to the audio call so each missed combination can sound different.
			audioModel.Play(audioModel.scoreMugginsHand, resIndex);
			AudioModel.TriggerImpact(AudioModel.Impact.Light);
			yield return new WaitForSeconds(mugginsShowDelay);

			//clear highlight
			for (int crdIndex = 0; crdIndex < res.numCards; crdIndex++) solverCards[res.cards[crdIndex]].clearSecondaryHighlight(true);

			yield return new WaitForSeconds(mugginsFadeDelay);
		}

		yield return new WaitForSeconds(mugginsDoneDelay);

		// Three strikes end the game with reason 1 through strikeout, skipping the remaining crib
		// or round.
		if (game.strikes >= 3) strikeout();
		else requestNextMuggins();                                      //wait for user input
	}

	/// <summary>
	/// Moves from Scoring Hand to Scoring Crib
	/// </summary>
	IEnumerator beginCountingCrib()
	{
		inputPause();
		enableNextBtn(false);

		setState(State.CountingCrib);
		phaseTracker.setPhase(CribbagePhaseTracker.Phase.CountCrib);

		//get all the crib cards and put the back into the center pile
		for (int i = handStack.cards.Count - 1; i >= 0; i--)
		{
			moveCard(handStack.cards[i], doneStack, false, false);
			audioModel.PlayRandomPitch(audioModel.pickupCard);
			yield return new WaitForSeconds(cardReturnDelay);
		}

		//get all the CPU cards and put them in the hand
		for (int i = cpuStack.cards.Count - 1; i >= 0; i--)
		{
			moveCard(cpuStack.cards[i], handStack, true, false);
			audioModel.PlayRandomPitch(audioModel.pickupCard);
			yield return new WaitForSeconds(cardReturnDelay);
		}

		// The last argument is true for the crib and false for the hand, letting the solver score
		// crib rules differently.
		solver.prepareHandCounting(handStack, flopStack.topCard(false), true);
		game.markCount();

		handSummaryView.reset();
		handSummaryView.setModeScoringCrib();
		inputStart();

		enableNextBtn(true);

		//now waiting for to select cards from player
	}
	/// <summary>
	/// Scores the hands...
	/// </summary>
	/// <returns>The missing points.</returns>
	IEnumerator beginMugginsCrib()
	{
		inputPause();
		enableNextBtn(false);

		setState(State.MugginsCrib);
		handSummaryView.reset();
		handSummaryView.setModeMugginsCrib();
		game.scoreStrike();
		cribbageTimerView.setStrikes(game.strikes);

		List<PlayingCard> solverCards = solver.getCribCards();
		int len = solver.cribResults.Count;
		for (int resIndex = 0; resIndex < len; resIndex++)
		{
			CribbageGameSession.CribResult res = solver.cribResults[resIndex];

			//hilite
			for (int crdIndex = 0; crdIndex < res.numCards; crdIndex++)
			{
				PlayingCard card = solverCards[res.cards[crdIndex]];
				card.setSecondaryHighlight(true);
				VisibleCards.instance.spawnCardMuggins(card.getPosition());
			}

			float score = game.scoreCribResult(solver.cribResults[resIndex], true);
			handSummaryView.addScoreToSum(Mathf.RoundToInt(score), res, true);

			audioModel.Play(audioModel.scoreMugginsCrib, resIndex);
			AudioModel.TriggerImpact(AudioModel.Impact.Light);

			yield return new WaitForSeconds(mugginsShowDelay);

			//clear highlight
			for (int crdIndex = 0; crdIndex < res.numCards; crdIndex++) solverCards[res.cards[crdIndex]].clearSecondaryHighlight(true);

			yield return new WaitForSeconds(mugginsFadeDelay);
		}

		yield return new WaitForSeconds(mugginsDoneDelay);

		if (game.strikes >= 3) strikeout();
		else requestNextMuggins();                                      //wait for user input
	}

	void strikeout()
	{
		gameDone = true;

		inputPause();
		timerPause();

		audioModel.Play(audioModel.outOfMoves);
		AudioModel.TriggerImpact(AudioModel.Impact.Medium);

		cribbageTimerView.spawnOutOfMoves(null);
		StartCoroutine(Anims.delay(gameEndDelay, () => showGameSummary(1)));
	}
	/// <summary>
	/// Scores the cards in the Hand or Crib
	/// </summary>
	IEnumerator scoreCribResults()
	{
		handSummaryView.gameObject.Activate();

		switchToSecondaryHighlights();
		int cribResultLen = solver.cribResults.Count;
		for (int resIndex = 0; resIndex < cribResultLen; resIndex++)
		{
			CribbageGameSession.CribResult res = solver.cribResults[resIndex];
			float score = game.scoreCribResult(solver.cribResults[resIndex], false);
			handSummaryView.addScoreToSum(Mathf.RoundToInt(score), res, false);
		}

		//show scoring sum and play sound
		if (cribResultLen > 0)
		{
			if (state == State.CountingHand)
				audioModel.Play(audioModel.scoreScaleHand, handSummaryView.getScoringCount());
			else
				audioModel.Play(audioModel.scoreScaleCrib, handSummaryView.getScoringCount());

			AudioModel.TriggerImpact(AudioModel.Impact.Light);
			cribbageTimerView.showPreviewScore(handSummaryView.getScore());
		}

		// Inputs come back before the short delay, but primary selections are cleared only after
		// it; a tap inside that window can be wiped too.
		inputStart();
		yield return new WaitForSeconds(postCountingScoreDelay);
		clearSelectedCards(primary: false);
	}

	void switchToSecondaryHighlights()
	{
		int handNum = handStack.numCards();
		for (int i = 0; i < handNum; i++)
		{
			PlayingCard card = handStack.cards[i];
			if (card.selected)
			{
				card.clearSelected();
				card.setSecondaryHighlight(false);
				VisibleCards.instance.spawnCardScored(card.getPosition());
			}
		}

		int cpuNum = cpuStack.numCards();
		for (int i = 0; i < cpuNum; i++)
		{
			PlayingCard card = cpuStack.cards[i];
			if (card.selected)
			{
				card.clearSelected();
				card.setSecondaryHighlight(false);
				VisibleCards.instance.spawnCardScored(card.getPosition());
			}
		}

		int flopNum = flopStack.numCards();
		for (int i = 0; i < flopNum; i++)
		{
			PlayingCard card = flopStack.cards[i];
			if (card.selected)
			{
				card.clearSelected();
				card.setSecondaryHighlight(false);
				VisibleCards.instance.spawnCardScored(card.getPosition());
			}
		}
	}

	void clearSelectedCards(bool primary = true, bool secondary = true)
	{
		int handNum = handStack.numCards();
		for (int i = 0; i < handNum; i++)
		{
			if (primary) handStack.cards[i].clearSelected();
			if (secondary) handStack.cards[i].clearSecondaryHighlight(true);
		}

		int cpuNum = cpuStack.numCards();
		for (int i = 0; i < cpuNum; i++)
		{
			if (primary) cpuStack.cards[i].clearSelected();
			if (secondary) cpuStack.cards[i].clearSecondaryHighlight(true);
		}

		int flopNum = flopStack.numCards();
		for (int i = 0; i < flopNum; i++)
		{
			if (primary) flopStack.cards[i].clearSelected();
			if (secondary) flopStack.cards[i].clearSecondaryHighlight(true);
		}
	}

	void requestNextCountingCrib()
	{
		inputPause();
		enableNextBtn(false);

		clearSelectedCards();

		// Reaching 71 while counting clamps the score to the last peg before the pegs update, then
		// ends the game without another discard.
		if (game.score >= 71)
		{
			game.clampScoreToMaxPeg();
			cribbageTimerView.setScoreAndUpdatePegs(game.score, true, handStack.getPosition());
			StartCoroutine(finishGame(false));
			return;
		}

		//update the score on the timer view --- hook into CribbageTimerView
		cribbageTimerView.setScoreAndUpdatePegs(game.score, true, handStack.getPosition());

		// Missed points count as a strike and trigger muggins before moving on. With no crib
		// cards, meaning the discards went to the done stack, the game goes straight from hand to
		// finish.
		if (state == State.CountingHand)
		{
			//needing to report the missing points
			if (solver.checkMissed())
			{
				StartCoroutine(beginMugginsHand());
			}
			//valid game or no crib
			else if (cpuStack.numCards() > 0)
			{
				StartCoroutine(beginCountingCrib());
			}
			else
			{
				StartCoroutine(finishGame());
			}

		}
		else if (state == State.CountingCrib)
		{
			//needing to report the missing points
			if (solver.checkMissed())
			{
				StartCoroutine(beginMugginsCrib());
			}
			//valid game & still cards in the deck
			else
			{
				handSummaryView.hide();
				// A new round is dealt until the last stage; the stock keeps 3 cards after round 4
				// when the starter is reused, which is not enough for a fifth round.
				if (game.stage < game.stageMax)
				{
					StartCoroutine(finishRound());
				}
				else
				{
					StartCoroutine(finishGame());
				}
			}
		}
	}

	//need to move the game forard from Muggins report
	void requestNextMuggins()
	{
		inputPause();
		enableNextBtn(false);

		// After hand muggins the crib is counted next when crib cards exist.
		if (state == State.MugginsHand && cpuStack.numCards() > 0)
		{
			StartCoroutine(beginCountingCrib());
			return;
		}

		handSummaryView.hide();
		if (game.stage < game.stageMax) StartCoroutine(finishRound());
		else StartCoroutine(finishGame());
	}

	//need to discard all the cards in play and deal new hands
	IEnumerator discardHand()
	{
		//clear the hand/crib
		for (int i = handStack.cards.Count - 1; i >= 0; i--)
		{
			PlayingCard card = handStack.cards[i];
			card.clearSecondaryHighlight(false);
			moveCard(card, doneStack, false, false);
			audioModel.Play(audioModel.pickupCard);
			yield return new WaitForSeconds(cardReturnDelay);
		}

		for (int i = cpuStack.cards.Count - 1; i >= 0; i--)
		{
			PlayingCard card = cpuStack.cards[i];
			card.clearSecondaryHighlight(false);
			moveCard(card, doneStack, false, false);
			audioModel.Play(audioModel.pickupCard);
			yield return new WaitForSeconds(cardReturnDelay);
		}

		if (!reuseFlopCard)
		{
			for (int i = flopStack.cards.Count - 1; i >= 0; i--)
			{
				PlayingCard card = flopStack.cards[i];
				card.clearSecondaryHighlight(false);
				moveCard(card, doneStack, false, false);
				audioModel.Play(audioModel.pickupCard);
				yield return new WaitForSeconds(cardReturnDelay);
			}
		}
	}

	//start up a new round
	IEnumerator finishRound()
	{
		yield return discardHand();
		StartCoroutine(drawToHands());
	}

	//flag to make sure only called 1 time when game finished
	IEnumerator finishGame(bool shouldDiscardHand = true)
	{
		// finishGame can be started from play, counting, muggins and undo, so the flag lets only
		// the first call run the end sequence.
		if (!finishedGameCalled)
		{
			finishedGameCalled = true;

			timerPause();
			inputPause();
			enableNextBtn(false);

			float delay;
			int reason;
			// Reason 4 means the deck ran out below 71 and reason 3 means 71 was reached;
			// showGameSummary maps 3 to Complete and 4 to NoMoves. The strike-free bonus differs
			// between the two paths.
			if (game.score < 71)
			{
				audioModel.Play(audioModel.outOfCards);
				AudioModel.TriggerImpact(AudioModel.Impact.Medium);

				cribbageTimerView.spawnOutOfCards(null);
				delay = gameEndDelay;
				reason = 4;

				if (game.strikes <= 0)
				{
					game.scoreNoBustGame();
					cribbageTimerView.setScoreWithEndGameBonus(game.score, playStackPlayer.getPosition(), false);
				}

			}
			else
			{
				audioModel.Play(audioModel.matchSolved);
				AudioModel.TriggerImpact(AudioModel.Impact.Medium);

				cribbageTimerView.spawnGameComplete(null);
				delay = gameCompleteDelay;
				reason = 3;

				if (game.strikes <= 0)
				{
					game.scorePerfectGame();
					cribbageTimerView.setScoreWithEndGameBonus(game.score, playStackPlayer.getPosition(), true);
				}
			}

			// finishGame(false) is used when the cards are still out on the board, or were
			// returned during counting, so the flop card and hands are only swept when the game
			// ends between phases.
			if (shouldDiscardHand)
			{
				//on Counting Hand/Crib, already discarded
				for (int i = flopStack.cards.Count - 1; i >= 0; i--)
				{
					moveCard(flopStack.cards[i], doneStack, false);
					audioModel.Play(audioModel.pickupCard);
					yield return new WaitForSeconds(cardReturnDelay);
				}

				yield return discardHand();
			}

			yield return new WaitForSeconds(delay);
			confirmEndGame(reason);
		}
	}
	#endregion

	#region Card Functions
	//called when the deal button is touched
	public IEnumerator dealToDrawStack()
	{
		audioModel.Play(audioModel.deckDealt);

		var drawWait = new WaitForSeconds(dealCardDelay);
		PlayingCard pc;

		// Loops until dealStack.topCard() yields null, which the bool cast treats as false, moving
		// every card face down onto the draw stack.
		while ((bool)(pc = dealStack.topCard()))
		{
			//put in draw stack
			pc.hideFace();
			drawStack.addCard(pc, true, true, false);

			//have to raise the card above the game board
			pc.pickup(animationPanel);
			pc.drop(drawStack, true);
			yield return drawWait;
		}
	}

	//grab card
	public bool pickupCard(PlayingCard card, bool forced = false)
	{
		//if not our turn or the card can't move
		if (!forced)
			if (!isInputActive() || !card.moveable) return false;

		//can only move cards from hand during gameplay
		if (state == State.PlayingCardsPlayer && card.parentStack != handStack) return false;

		firstInput = true;
		tipView.hide();

		//if we happen ot already have a card being dragged for some reason, return it
		if (dragStack.numCards() > 0)
		{
			// A leftover dragged card is returned to its own stack first, so the drag stack never
			// holds more than one card.
			PlayingCard oldPc = dragStack.cards[0];
			print("Dropping drag stack to pickup a new one");
			dropCardToParent(oldPc);
		}

		audioModel.PlayRandomPitch(audioModel.pickupCard);

		// The drag stack is moved to the card's position only when the card is not already
		// parented to it, so a re-grab does not make the card jump.
		if (card.mTransform.parent != dragStack.mTransform)
		{
			dragStack.copyStackOffsets(card.parentStack);

			//shift the position of the drag stack to make sure the cards are dragging in the right places
			dragStack.mTransform.position = new Vector3(card.mTransform.position.x, card.mTransform.position.y, 0);
		}

		dragStack.addCard(card, false, false, false);

		//raise the pickup cards above the board
		foreach (PlayingCard pc in dragStack.cards)
			pc.pickup(dragStack.mTransform, 0);

		// The reorder request and card refresh run after the pickup loop, so every dragged card is
		// already parented to the drag stack.
		dragStack.requestReorder(2);
		dragStack.updateCards(0, false, null, false);
		return true;
	}

	bool isDroppingToPlayArea(PlayingCard card)
	{
		// Any card whose world y is at or above the play area's pivot counts as dropped into play;
		// no x check is made.
		return card.mTransform.position.y >= playArea.position.y;
	}

	void dropCardToParent(PlayingCard card)
	{
		audioModel.Play(audioModel.dropCard);
		// The card may still be listed in its parent stack from a pickup that never removed it, so
		// it is only added when missing, to avoid a duplicate entry.
		if (!card.parentStack.cards.Contains(card))
			card.parentStack.addCard(card, false, false, false);

		card.drop(null, true, 0, animationPanel);
		updateCardsMoved();
	}

	//multiple casse for dropping cards are handled here for catering the logic
	public void dropCard(PlayingCard card, bool onlyToParent = false)
	{
		if (onlyToParent)
		{
			dropCardToParent(card);
			return;
		}

		switch (state)
		{
			case State.DiscardingCrib:
				dropCardDiscardingCrib(card);
				break;
			case State.PlayingCardsPlayer:
				dropCardPlayerPlaying(card);
				break;
			default:
				dropCardToParent(card);
				break;

		}
		dragStack.removeAll();
		updateCardsMoved();
	}

	void dropCardDiscardingCrib(PlayingCard card)
	{
		if (isDroppingToPlayArea(card))
		{
			//dragged back onto same stack dont move
			if (card.parentStack == playStackPlayer)
			{
				dropCardToParent(card);
				return;
			}

			//dragged onto new stack, check to see if there is a card there
			if (playStackPlayer.numCards() >= 2)
			{
				//the closest card will swap back to the hand on drop impact
				Vector3 dropPosition = card.getPosition();
				Vector3 a = dropPosition - playStackPlayer.cards[0].getPosition();
				Vector3 b = dropPosition - playStackPlayer.cards[1].getPosition();
				if (a.sqrMagnitude <= b.sqrMagnitude)
				{
					moveCard(playStackPlayer.cards[0], handStack, true);
				}
				else
				{
					moveCard(playStackPlayer.cards[1], handStack, true);
				}
			}

			// The card is added here without being removed from its old stack; removal is left to
			// the card and stack code.
			playStackPlayer.addCard(card);
			card.drop(playStackPlayer, true, 0, animationPanel);
			audioModel.Play(audioModel.placeCard);
			return;
		}

		//otherwise, drop it back into the main player stack
		if (card.parentStack == handStack)
		{
			dropCardToParent(card);
			return;
		}

		handStack.addCard(card);
		card.drop(handStack, true, 0, animationPanel);
		audioModel.Play(audioModel.placeCard);
	}

	void updateSharedStackGaps(bool addGapToCPU, PlayingCard card)
	{
		if (addGapToCPU)
			playStackCPU.addGap();
		else
			playStackPlayer.addGap();

		// The forced index is the current child count of the CPU play stack, so the newly played
		// card renders above every card already played this count, whichever side played it.
		card.forceParentIndex(playStackCPU.cardTransform.childCount);
		// Both play stacks are offset by the number of cards played so far plus one, so the two
		// rows line up in play order. Example: after 3 played cards both stacks reserve 4 offset
		// slots.
		int forceOffsets = game.playedCards.Count + 1;
		playStackCPU.forceStackOffsets(forceOffsets);
		playStackPlayer.forceStackOffsets(forceOffsets);
	}

	void clearSharedStackGaps()
	{
		playStackCPU.clearGaps();
		playStackCPU.forceStackOffsets(0);
		playStackPlayer.clearGaps();
		playStackPlayer.forceStackOffsets(0);
	}

	void dropCardPlayerPlaying(PlayingCard card)
	{
		//player chose an invalid card, return it to the parent stack
		if (solver.canPlay(card) == false || isDroppingToPlayArea(card) == false)
		{
			dropCardToParent(card);
			return;
		}

		//move the card
		updateSharedStackGaps(true, card);
		moveCard(card, playStackPlayer, true, true);
		adjustStack(playStackCPU);

		//update score
		playPlayerCard(card);

		if (game.score >= 71)
		{
			StartCoroutine(finishGame(false));
			return;
		}

		StartCoroutine(animateAdvanceTurnPlaying(true));
	}

	IEnumerator animateAdvanceTurnPlaying(bool playerPlayedLast)
	{
		bool roundDone = false;
		//scored the round
		if (game.playedCardValue >= 31)
		{
			roundDone = true;
			inputPause();
			yield return new WaitForSeconds(roundDoneDelay);
			yield return turnOverRoundCards();
		}
		//check for Go after the player's card
		else if (playerPlayedLast)
		{
			//cpu can play
			if (checkPlayableCards(cpuStack))
			{
				StartCoroutine(playCPUCard());
			}
			//cpu cant play, but player can
			else if (checkPlayableCards(handStack))
			{
				cribbageTimerView.spawnGo(flopStack.getPosition(), false);
				audioModel.Play(audioModel.scoreGo);
				AudioModel.TriggerImpact(AudioModel.Impact.Light);
			}
			else
			{
				//last card
				game.scoreLastCard(true);
				audioModel.Play(audioModel.scoreLastCard);
				AudioModel.TriggerImpact(AudioModel.Impact.Light);
				StartCoroutine(showPlayScoreCards(1));
				cribbageTimerView.setScoreWithPlayBonus(game.score, labelInfoSide.transform.position, new CribbageGameSession.PlayResult(CribbageGameSession.PlayScoreType.PlayLastCard));
				roundDone = true;
				if (game.score >= 71)
				{
					StartCoroutine(finishGame(false));
					yield break;
				}

			}
		}
		//player can play after the cpu
		else if (checkPlayableCards(handStack))
		{
			beginPlayingCards();
		}
		//player cant play, but cpu can
		else if (checkPlayableCards(cpuStack))
		{
			cribbageTimerView.spawnGo(flopStack.getPosition(), true);
			audioModel.Play(audioModel.scoreGo);
			AudioModel.TriggerImpact(AudioModel.Impact.Light);
			StartCoroutine(playCPUCard());
		}
		else
		{
			roundDone = true;
		}

		//wait for scoring results to finish, then turn over cards
		if (roundDone)
		{
			yield return new WaitForSeconds(roundDoneDelay);
			yield return turnOverRoundCards();
			bool handDone = false;
			if (playerPlayedLast)
			{
				if (checkPlayableCards(cpuStack))
				{
					StartCoroutine(playCPUCard());
				}
				else if (checkPlayableCards(handStack))
				{
					beginPlayingCards();
				}
				else
				{
					handDone = true;
				}
			}
			else if (checkPlayableCards(handStack))
			{
				beginPlayingCards();
			}
			else if (checkPlayableCards(cpuStack))
			{
				StartCoroutine(playCPUCard());
			}
			else
			{
				handDone = true;
			}

			if (handDone)
			{
				yield return new WaitForSeconds(handDoneDelay);
				StartCoroutine(beginCountingHand());
			}
			else
			{
				//free the pegs
				playStackCPU.addGap();
				playStackPlayer.addGap();
			}
		}
	}

	//flip over the cards that have been played after a round
	IEnumerator turnOverRoundCards()
	{
		clearSharedStackGaps();
		int len = game.playedCards.Count;
		for (int i = 0; i < len; i++)
		{
			PlayingCard card = game.playedCards[i];
			card.dropAndFlip(card.parentStack, 0, false);
			audioModel.PlayRandomPitch(audioModel.pickupCard);
			yield return new WaitForSeconds(playedCardFlipDelay);
		}

		game.playedCards.Clear();
		game.playedCardValue = 0;
	}

	bool checkPlayableCards(CardStack stack)
	{
		int len = stack.cards.Count;
		for (int i = 0; i < len; i++)
		{
			if (solver.canPlay(stack.cards[i])) return true;
		}

		return false;
	}

	void playPlayerCard(PlayingCard card)
	{
		//trigger solver algo
		if (solver.playCard(card))
		{
			int resNum = solver.playResults.Count;
			for (int i = 0; i < resNum; i++)
			{
				CribbageGameSession.PlayResult result = solver.playResults[i];

				switch (result.type)
				{
					case CribbageGameSession.PlayScoreType.Play15:
						game.score15();
						audioModel.Play(audioModel.score15);
						AudioModel.TriggerImpact(AudioModel.Impact.Light);
						StartCoroutine(showPlayScoreCards(game.playedCards.Count));
						break;
					case CribbageGameSession.PlayScoreType.Play31:
						game.score31();
						audioModel.Play(audioModel.score31);
						AudioModel.TriggerImpact(AudioModel.Impact.Light);
						StartCoroutine(showPlayScoreCards(1));
						break;
					case CribbageGameSession.PlayScoreType.PlayPair:

						if (result.count == 4)
						{
							game.scoreQuad();
							audioModel.Play(audioModel.scoreQuad);
							AudioModel.TriggerImpact(AudioModel.Impact.Light);
							StartCoroutine(showPlayScoreCards(4));
						}
						else if (result.count == 3)
						{
							game.scoreTriple();
							audioModel.Play(audioModel.scoreTriple);
							AudioModel.TriggerImpact(AudioModel.Impact.Light);
							StartCoroutine(showPlayScoreCards(3));
						}
						else if (result.count == 2)
						{
							game.scorePair();
							audioModel.Play(audioModel.scorePair);
							AudioModel.TriggerImpact(AudioModel.Impact.Light);
							StartCoroutine(showPlayScoreCards(2));
						}
						break;
					case CribbageGameSession.PlayScoreType.PlayRun:
						game.scoreRun(true, false, result.count);
						audioModel.Play(audioModel.scoreRun, result.count);
						AudioModel.TriggerImpact(AudioModel.Impact.Light);
						StartCoroutine(showPlayScoreCards(result.count));
						break;
				}
				cribbageTimerView.setScoreWithPlayBonus(game.score, labelInfoSide.transform.position, result);
			}

		}


		labelInfoSide.text = Formatter.commaSep(game.playedCardValue);
	}

	IEnumerator showPlayScoreCards(int num)
	{
		yield return new WaitForSeconds(showPlayCardEffectDelay);

		int len = game.playedCards.Count;
		// Highlights the last num played cards. The bounds check covers a list cleared by
		// turnOverRoundCards during the delay, but not a list that has shrunk.
		for (int i = len - num; i < len; i++)
		{
			//clear the cards that were scored
			if (i >= game.playedCards.Count) break;

			PlayingCard card = game.playedCards[i];
			card.clearSelected();
			card.setSecondaryHighlight(false);
			VisibleCards.instance.spawnCardScored(card.getPosition());

			yield return new WaitForSeconds(showPlayCardEffectStepDelay);
		}
	}

	//update the dragging
	public void dragCard(PlayingCard card)
	{
		card.drag();
		shiftHandStack(card);
	}

	//when in discard state, the players hand fans dynamically as the pointer hovers to help indicate the drag destination
	void shiftHandStack(PlayingCard card)
	{
		//make sure the card dragging is in the hand
		if (card == null) return;
		if (card.parentStack == handStack)
		{
			//get current hover position of card
			Vector3 cardPos = card.getPosition();

			//get closest stack position
			int closestIndex = 0;
			float lastDistanceSqr = float.MaxValue;
			int len = handStack.numCards();
			for (int i = 0; i < len; i++)
			{
				Vector3 a, b;
				handStack.nthPosition(i, out a, out b);
				float nextDistance = (cardPos - a).sqrMagnitude;
				if (lastDistanceSqr > nextDistance)
				{
					lastDistanceSqr = nextDistance;
					closestIndex = i;
				}
			}

			//shift the hand stack if index is diffferent
			int currIndex = handStack.cards.IndexOf(card);
			// Only the dragged card and the nearest slot are swapped, so the fan reorders one
			// position per move instead of shifting the whole hand.
			if (currIndex != closestIndex)
			{
				Tools.Swap(handStack.cards, currIndex, closestIndex);
				handStack.updateCards(skipCard: card);
			}
		}
	}

	public bool tapCard(PlayingCard card)
	{
		//ignore tap if we are paused
		if (!isInputActive()) return false;

		firstInput = true;
		tipView.hide();

		switch (state)
		{
			case State.DiscardingCrib:
				return tapCardDiscardingCrib(card);
			case State.CountingHand:
			case State.CountingCrib:
				return tapCardCountingHand(card);
			case State.PlayingCardsPlayer:
				return tapCardPlayingCard(card);
			default:
				//can only drag a card during discard & gameplay states
				return false;
		}
	}

	bool tapCardPlayingCard(PlayingCard card)
	{
		//only allow taps on cards in hand
		if (card.parentStack != handStack) return false;

		//solver verifies if there is at least 1 move left to play in the game
		if (!solver.canPlay(card)) return false;

		updateSharedStackGaps(true, card);
		moveCard(card, playStackPlayer, true, true);
		adjustStack(playStackCPU);
		playPlayerCard(card);

		if (game.score >= 71)
			StartCoroutine(finishGame(false));
		else
			StartCoroutine(animateAdvanceTurnPlaying(true));

		return true;
	}

	bool tapCardDiscardingCrib(PlayingCard card)
	{
		if (card.parentStack == handStack)
		{
			//move to empty crib spot, if there are cards, move the second to your hand & move this card to the empty spot
			if (playStackPlayer.numCards() < 2)
			{
				moveCard(card, playStackPlayer, true);
			}
			else
			{
				// Tapping a hand card with both slots full always swaps out the second slot card,
				// unlike dragging, which swaps the nearest one.
				moveCard(playStackPlayer.cards[1], handStack, true);
				moveCard(card, playStackPlayer, true);
			}
		}
		else if (card.parentStack == playStackPlayer)
		{
			moveCard(card, handStack, true); //just send back to hand
		}

		updateCardsMoved();
		return true;
	}

	//selection happens when counting hand or crib
	bool tapCardCountingHand(PlayingCard card)
	{
		//can only tap if your in your handStack or the shared flop stack
		if (card.parentStack != handStack && card.parentStack != flopStack) return false;

		//update hilite status
		bool wasSelected = card.selected;
		// The card is re-dropped in place without sound or flip so a tap during counting does not
		// move it.
		card.drop(card.parentStack, true, 0, null, false, false);
		if (wasSelected)
		{
			card.clearSelected();
		}
		else
		{
			card.setSelected();
		}

		//check all the working cards in the hand to see if there is a pair or 15
		solver.checkSelectedSet(handStack);

		// Any non-empty result set is scored right away, and inputs stay paused until
		// scoreCribResults restarts them, so no second tap lands mid-score.
		if (solver.cribResults.Count > 0)
		{
			//found a valid hilite set --- need to pause inputs while scoring the cards
			inputPause();
			StartCoroutine(scoreCribResults());
		}

		return true;
	}

	//if user is currently dragging a card
	public bool dragAllowed()
	{
		switch (state)
		{
			case State.DiscardingCrib:
			case State.PlayingCardsPlayer:
			case State.CountingHand:
			case State.CountingCrib:
				return true;
			default:
				return false;
		}
	}

	public bool isDraggingCard()
	{
		return dragStack.numCards() > 0;
	}

	public PlayingCard getDragCard()
	{
		return (dragStack.numCards() > 0) ? dragStack.cards[0] : null;
	}

	public void cardFinishedDrop(PlayingCard card)
	{
	}

	//move card to another stack
	void moveCard(PlayingCard cardToMove, CardStack stack, bool faceUp, bool playSound = true)
	{
		//remove it from one stack
		cardToMove.parentStack.removeCard(cardToMove);
		stack.addCard(cardToMove);

		//drop it on the destination stack
		if (playSound) audioModel.Play(audioModel.placeCard);
		adjustStack(stack, cardToMove, faceUp);

	}

	//drop the cards of a stack back into place
	void adjustStack(CardStack stack, PlayingCard cardToMove = null, bool faceUp = true)
	{
		//resort all the cards to face the right direction
		int len = stack.numCards();
		for (int i = 0; i < len; i++)
		{
			PlayingCard c = stack.cards[i];
			// Cards already dropping into this stack are left alone, so their animation does not
			// restart; only the moved card is flipped when its facing must change.
			if (c.state != PlayingCard.CardState.DroppingToStack || c.parentStack != stack)
			{
				Transform animParent = (c == cardToMove) ? animationPanel : null;
				c.pickup(animParent, 0);
				if (c == cardToMove && c.faceUp != faceUp)
					c.dropAndFlip(stack, 0, faceUp);
				else
					c.drop(stack, true, 0, null, false, false);
			}
		}
	}
	/// <summary>
	/// logic to determine if the proper amout of cards have been switched to the play deck
	/// </summary>
	void updateCardsMoved()
	{
		switch (state)
		{
			case State.DiscardingCrib:
				updateCardsMovedDiscardingCrib();
				break;
		}
	}

	void updateCardsMovedDiscardingCrib()
	{
		//enable next button if both crib cards are in the new stack
		if (playStackPlayer.numCards() == 2)
		{
			enableNextBtn(true);
		}
		else
		{
			enableNextBtn(false);
		}
	}
	#endregion

	#region  Next Logic
	//called by next button
	public void requestNext()
	{
		// Inputs can arrive behind an ad in online matches, so the button is ignored while input
		// is paused.
		if (!isInputActive()) return;  //ignore if paused, as we allow inputs behind ad in skillz

		switch (state)
		{
			case State.DiscardingCrib:
				StartCoroutine(requestNextDiscardingCrib());
				return;
			case State.CountingHand:
			case State.CountingCrib:
				requestNextCountingCrib();
				return;
			case State.MugginsHand:
			case State.MugginsCrib:
				requestNextMuggins();
				return;
			case State.PlayingCardsPlayer:
			case State.PlayingCardsCPU:
				//we can only go next once the player & CPU no longer have valid cards to play
				return;
		}
	}

	IEnumerator requestNextDiscardingCrib()
	{
		//if both card are in the play siot
		if (playStackPlayer.numCards() == 2)
		{
			enableNextBtn(false);

			// A non-empty cpuStack here means the second dealt pair is meant for the crib: the
			// discards join it face up and play begins. Otherwise the discards are buried and play
			// is skipped, going straight to counting.
			if (cpuStack.numCards() > 0)
			{
				//move cards for their new status
				moveCard(playStackPlayer.cards[1], cpuStack, true);
				yield return new WaitForSeconds(drawCardDelay);
				moveCard(playStackPlayer.cards[0], cpuStack, true);
				yield return new WaitForSeconds(drawCardDelay);
				// The starter card is only turned face up after the discards, so it stays hidden
				// while cards are being picked.
				flopStack.topCard(false).showFace();
				audioModel.PlayRandomPitch(audioModel.pickupCard);
				yield return new WaitForSeconds(drawCardDelay);
				beginPlayingCards(true);
			}
			else
			{
				moveCard(playStackPlayer.cards[1], doneStack, false);
				yield return new WaitForSeconds(drawCardDelay);
				moveCard(playStackPlayer.cards[0], doneStack, false);
				yield return new WaitForSeconds(drawCardDelay);
				flopStack.topCard(false).showFace();
				audioModel.PlayRandomPitch(audioModel.pickupCard);
				yield return new WaitForSeconds(drawCardDelay);
				StartCoroutine(beginCountingHand());
			}


		}
	}

	void beginPlayingCards(bool resetScore = false)
	{
		if (resetScore)
		{
			game.playedCards.Clear();
			game.playedCardValue = 0;
			clearSharedStackGaps();
		}

		setState(State.PlayingCardsPlayer);
		phaseTracker.setPhase(CribbagePhaseTracker.Phase.Playing);

		showTurnIndicators();
		inputStart();
	}

	void Update()
	{//update or dragging player card
		// Until the first tap or drag the time buffer is kept at two frames, which likely keeps
		// the timer from running down before the player acts; this rests on the base class.
		if (!firstInput)
			timeBuffer = Time.deltaTime * 2;

		// State label fading only advances while the timer runs, so the labels freeze while
		// paused.
		if (timeFlowing)
		{
			updateTimer();
			updateState();
		}

		if (Input.GetKeyDown("space"))
		{

			Debug.Break();
		}
	}
	#endregion

	#region Internal State Management
	private void setState(State newState)
	{
		switch (newState)
		{
			case State.DrawingDeck:
				labelInfoTop.text = string.Empty;
				labelInfoSide.text = string.Empty;
				break;
			case State.DiscardingCrib:
				enableNextBtn(false);
				// With crib cards dealt the prompt says crib, otherwise discard, matching the
				// branch in requestNextDiscardingCrib.
				if (cpuStack.numCards() > 0)
				{
					labelInfoTop.text = "<size=80%>Pick 2 cards for\n</size>YOUR CRIB";
				}
				else
				{
					labelInfoTop.text = "<size=80%>Pick 2 cards\n</size>to DISCARD";
				}
				labelInfoSide.text = string.Empty;
				break;
			case State.PlayingCardsPlayer:
				labelInfoTop.text = "<size=80%>Tap any card\n</size>to PLAY";
				break;
			case State.PlayingCardsCPU:
				labelInfoTop.text = string.Empty;
				break;
			case State.CountingHand:
				labelInfoTop.text = string.Empty;
				labelInfoSide.text = string.Empty;
				break;
			case State.CountingCrib:
				labelInfoTop.text = string.Empty;
				labelInfoSide.text = string.Empty;
				break;
			case State.MugginsHand:
			case State.MugginsCrib:
				labelInfoTop.text = "You missed something";
				labelInfoSide.text = string.Empty;
				break;
			default:
				labelInfoTop.text = string.Empty;
				labelInfoSide.text = string.Empty;
				break;
		}

		// The label fade restarts only on a real state change, so re-entering the same state keeps
		// it visible.
		if (state != newState)
		{
			resetState();
		}

		state = newState;
		tipView.showState(newState);
	}

	void resetState()
	{
		stateTime = 0;
		labelInfoTop.color = Colors.alpha(labelInfoTop.color, 0);
		labelInfoTop.transform.localScale = Vector3.one * stageInfoScaleRange.x;
	}

	void updateState()
	{
		stateTime += Time.deltaTime;

		// Both the fade and the scale start only after their delays; before that the values are
		// read from getPct with a negative time.
		var alpha = Anims.getPct(stateTime - stageInfoDelay, stageInfoFadeTime, stageInfoFadeMode);
		labelInfoTop.color = Colors.alpha(labelInfoTop.color, alpha);

		var scale = Anims.getPct(stateTime - stageInfoScaleDelay, stageInfoScaleTime, stageInfoScaleMode);
		labelInfoTop.transform.localScale = Vector3.one * Mathf.Lerp(stageInfoScaleRange.x, stageInfoScaleRange.y, scale);
	}

	//shows and hides turn indicators based on the State
	void showTurnIndicators()
	{
		//show player turn
		if (state == State.PlayingCardsPlayer)
		{
			if (parentTurnCPU.activeSelf)
				StartCoroutine(Anims.fadeOut(parentTurnCPU, turnIndicatorFadeTime, mode: Anims.Modes.EaseInOut, complete: () =>
				{
					parentTurnCPU.Deactivate();
				}));

			if (!parentTurnPlayer.activeSelf)
			{
				parentTurnPlayer.Activate();
				StartCoroutine(Anims.fadeIn(parentTurnPlayer, turnIndicatorFadeTime, mode: Anims.Modes.EaseInOut));
			}
		}
		//show cpu turn
		else if (state == State.PlayingCardsCPU)
		{

			if (!parentTurnCPU.activeSelf)
			{
				parentTurnCPU.Activate();
				StartCoroutine(Anims.fadeIn(parentTurnCPU, turnIndicatorFadeTime, mode: Anims.Modes.EaseInOut));
			}

			if (parentTurnPlayer.activeSelf)
				StartCoroutine(Anims.fadeOut(parentTurnPlayer, turnIndicatorFadeTime, mode: Anims.Modes.EaseInOut, complete: () =>
				{
					parentTurnPlayer.Deactivate();
				}));

		}
		else
		{
			hideTurnIndicators(true);
		}
	}
	//hide the turn indicators
	void hideTurnIndicators(bool animated)
	{
		if (animated)
		{
			if (parentTurnCPU.activeSelf)
				StartCoroutine(Anims.fadeOut(parentTurnCPU, turnIndicatorFadeTime, mode: Anims.Modes.EaseInOut, complete: () =>
				{
					parentTurnCPU.Deactivate();
				}));

			if (parentTurnPlayer.activeSelf)
				StartCoroutine(Anims.fadeOut(parentTurnPlayer, turnIndicatorFadeTime, mode: Anims.Modes.EaseInOut, complete: () =>
				{
					parentTurnPlayer.Deactivate();
				}));
		}
		else
		{
			parentTurnCPU.Deactivate();
			parentTurnPlayer.Deactivate();
		}
	}

	void computeCardSize()
	{
		//get ratio for base size
		float cardRatio = 0.72015655f;

		//Size area cards have to fit within
		var fillSpace = cardFillSpace.rect;
		var maxCardW = Mathf.Clamp01(stackWidthPct / 100f) * fillSpace.width;
		var maxCardH = Mathf.Clamp01(stackHeightPct / 100f) * fillSpace.height;

		//target width
		cardW = maxCardW / fitCardHCount;
		float maxGW = cardW / cardRatio;

		//target height
		cardH = maxCardH / fitCardVCount;
		float maxGH = cardH * cardRatio;

		//scale card to the most amount of columns in the stack
		float ogW = cardW / maxGH;
		float ogH = cardH / maxGW;

		// Whichever side would overflow is shrunk to keep the card ratio. Example: 600x1000 space
		// with 6 and 10 cards gives 100x100; ogW = 100/72.0 ≈ 1.39 and ogH = 100/138.9 = 0.72, so
		// cardW becomes 72.0 and cardH stays 100.
		bool adjustW = ogW < ogH;
		if (adjustW) cardH = maxGW;
		else cardW = maxGH;

		Vector2 newSize = new Vector2(cardW, cardH);

		//resize stacks
		handStack.updateCardSize(newSize);
		cpuStack.updateCardSize(newSize);
		playStackPlayer.updateCardSize(newSize);
		playStackCPU.updateCardSize(newSize);
		flopStack.updateCardSize(newSize);
		drawStack.updateCardSize(newSize);
		doneStack.updateCardSize(newSize);

		//resize drag hub to keep offset from pasteboard since it follows the touch
		var dealRt = (RectTransform)dealStack.mTransform;
		// The deal and drag stacks are sized to exactly one card around their pivot, so a dragged
		// card stays centred on the touch.
		dealRt.offsetMax = newSize * 0.5f;
		dealRt.offsetMin = -dealRt.offsetMax;

		var dragRt = (RectTransform)dragStack.mTransform;
		dragRt.offsetMax = dealRt.offsetMax;
		dragRt.offsetMin = dealRt.offsetMin;
	}
	#endregion

	#region Top Bar
	public void goBack()
	{
		TransitionView.LoadScene(false, AppModel.HomeScene);
	}

	void enableNextBtn(bool en)
	{
		nextBtn.interactable = en;
		var color = en ? nextBtnColorOn : nextBtnColorOff;
		nextBtnLabel.color = color;
		nextBtnIcon.color = color;
	}

	public void requestUndo()
	{
		if (!isInputActive()) return;  //ignore if paused, as we allow inputs behind ad in skillz

		bool reselect = false;

		switch (state)
		{
			case State.CountingCrib:
			case State.MugginsCrib:
				game.undoCount();
				// Undo from crib puts handStack back into cpuStack face down before recounting,
				// because beginCountingCrib moves the hand out and cpuStack in again.
				for (int i = handStack.cards.Count - 1; i >= 0; i--)
				{
					moveCard(handStack.cards[i], cpuStack, false);
				}

				StartCoroutine(beginCountingCrib());
				reselect = true;
				break;
			case State.CountingHand:
			case State.MugginsHand:
				game.undoCount();
				StartCoroutine(beginCountingHand());
				reselect = true;
				break;
			case State.DiscardingCrib:
				//cant undo the initial discard state
				if (game.stage < game.stageMax)
					StartCoroutine(finishRound());
				else
					StartCoroutine(finishGame());
				break;
		}

		if (reselect) //reset any selected with a secondary color
		{
			int handNum = handStack.numCards();
			for (int i = 0; i < handNum; i++)
			{
				handStack.cards[i].clearSelected();
			}
			// This assumes the flop stack holds a card, which is true once play has begun.
			flopStack.cards[0].clearSelected();
		}
	}

	public void requestEndGame()
	{
		//ignore statements during game end animation
		if (!isInputActive()) return;

		inputPause();
		timerPause();

		audioModel.Play(audioModel.endgameShow);

		endGameDialog.gameObject.SetActive(true);
		endGameDialog.show();
	}

	public void cancelEndGame()
	{
		inputStart();
		timerStart();

		audioModel.Play(audioModel.endgameHide);

		endGameDialog.hide();
	}

	public void confirmEndGame(int reasonCode)
	{
		//hide dialog if active
		if (endGameDialog.gameObject.activeSelf)
			endGameDialog.hide();

		inputPause();
		timerPause();

		//prevent from being called twice
		if (!gameDone)
		{
			gameDone = true;
			showGameSummary(reasonCode);
		}
	}
	#endregion

	#region Debug Only
	[Button]
	void clearHighScore()
	{
		var highScore = PlayerPrefs.GetInt("CRIBBAGE_71_TopScore");
		var highToday = PlayerPrefs.GetInt("CRIBBAGE_71_TopScoreToday");
		Debug.LogFormat("Deleting High score {0} and Today {1}", highScore, highToday);
		PlayerPrefs.DeleteKey("CRIBBAGE_71_TopScore");
		PlayerPrefs.DeleteKey("CRIBBAGE_71_TopScoreToday");
		PlayerPrefs.DeleteKey("CRIBBAGE_71_TopScoreTodayDay");
		PlayerPrefs.DeleteKey("CRIBBAGE_71_TopScoreTodayYear");
	}

	int recordHiScore()
	{
		//update the hi score
		int topScore = PlayerPrefs.GetInt("CRIBBAGE_71_TopScore", 0);
		int score = Mathf.RoundToInt(game.score);
		if (topScore < score)
		{
			topScore = score;
			// The all-time best is only written when beaten, and the method returns the stored
			// best even when this game scored less.
			PlayerPrefs.SetInt("CRIBBAGE_71_TopScore", score);
		}

		var now = DateTime.Now;
		var savedDay = PlayerPrefs.GetInt("CRIBBAGE_71_TopScoreTodayDay", -1);
		var savedYear = PlayerPrefs.GetInt("CRIBBAGE_71_TopScoreTodayYear", -1);
		// The daily best resets when either day-of-year or year differs from the saved values; the
		// defaults of -1 force a reset on first use.
		if (now.DayOfYear != savedDay || now.Year != savedYear)
		{
			topScoreToday = 0;
		}
		else
		{
			topScoreToday = PlayerPrefs.GetInt("CRIBBAGE_71_TopScoreToday");
		}
		//update the hi score
		if (topScoreToday < score)
		{
			topScoreToday = score;
			PlayerPrefs.SetInt("CRIBBAGE_71_TopScoreToday", topScoreToday);
			PlayerPrefs.SetInt("CRIBBAGE_71_TopScoreTodayDay", now.DayOfYear);
			PlayerPrefs.SetInt("CRIBBAGE_71_TopScoreTodayYear", now.Year);
		}

		return topScore;
	}

	void showGameSummary(int reasonCode)
	{
		// The base score is multiplied before the time bonus is added, so the bonus itself is not
		// multiplied.
		game.multiplyBaseScore();
		cribbageTimerView.setScore(game.score, false, timerView.tm_timer.transform.position);

		//the bonus is computed from the cards in the discard pile
		int remainingCards = doneStack.numCards();

		//if not in legacy time mode, the bonus is always based on max amount of time, not actual time because it doens't give credit for moving fast through the deck
		if (game.useLegacyTimeBonus == false && reasonCode == 3)
			remainingCards = 52;

		game.scoreBonusTime(remainingCards, timeNow, timeMax);
		cribbageTimerView.setScore(game.score, true, timerView.tm_timer.transform.position);
		gameDone = true;

		ScoreSummaryView.EndGameReason reason;

		switch (reasonCode)
		{
			case 0:
				audioModel.Play(audioModel.gameDoneTimeout);
				reason = ScoreSummaryView.EndGameReason.Timeout;
				break;
			case 1:
				audioModel.Play(audioModel.gameDoneNoMoves);
				reason = ScoreSummaryView.EndGameReason.NoMoves;
				break;
			case 2:
				audioModel.Play(audioModel.gameDoneManual);
				reason = ScoreSummaryView.EndGameReason.Manual;
				break;
			case 3:
				audioModel.Play(audioModel.gameDoneComplete);
				reason = ScoreSummaryView.EndGameReason.Complete;
				break;
			case 4:
				audioModel.Play(audioModel.gameDoneOutOfCards);
				reason = ScoreSummaryView.EndGameReason.NoMoves;
				break;
			default:
				audioModel.Play(audioModel.gameDoneManual);
				reason = ScoreSummaryView.EndGameReason.Unknown;
				break;
		}

		audioModel.PauseMusic(true);

		var hiScore = recordHiScore();

		scoreSummaryView.gameObject.SetActive(true);
		scoreSummaryView.showAnimated(this, reason, game, Mathf.RoundToInt(game.score), Mathf.RoundToInt(game.scoreFromTime), hiScore, topScoreToday);

		var isCash = false;
		var entryFee = 0.0f;
		if (TetherSkillzDelegateCommon.lastMatchInfo != null)
		{
			if(TetherSkillzDelegateCommon.lastMatchInfo.IsCash.HasValue)
			{
				isCash = TetherSkillzDelegateCommon.lastMatchInfo.IsCash.Value;
			}
			
			if (isCash)
			{
				if (TetherSkillzDelegateCommon.lastMatchInfo.EntryCash.HasValue)
				{
					// Entry amounts are scaled by 100 and then truncated to an int string, so a
					// cash fee of 0.6 is reported as "60".
					entryFee = (float)TetherSkillzDelegateCommon.lastMatchInfo.EntryCash.Value * 100.0f;
				}
			}
			else
			{
				if (TetherSkillzDelegateCommon.lastMatchInfo.EntryPoints.HasValue)
				{
					entryFee = TetherSkillzDelegateCommon.lastMatchInfo.EntryPoints.Value * 100.0f;
				}
			}
		}
		
		var data = new Dictionary<string, object>();
		data.Add("multiplayer", (game.multiplayer) ? 1 : 0);
		data.Add("score", Mathf.RoundToInt(game.score));
		data.Add("reason", reason.ToString());
		data.Add("isCash", isCash);
		data.Add("entryFee", ((int)entryFee).ToString());

		Analytics.track("game Done Cribbage", data);

	}
	#endregion

	#region Next State
	//Saves the current state of the game so the user can resume where they left off
	public void saveGame()
	{
		//set the game session that was created
		StopAllCoroutines();
		audioModel.StopMusic();

		var session = game;
		CribbageGameSession.ActiveGame = session;
		GameSession.ActiveGame = session;

		//in a skillz match, report the score
		if (MultiplayerModel.IsMatchInProgress())
		{
			// In an online match the score is reported once the blocker is shown, and no scene is
			// loaded here.
			TransitionView.ShowBlocker(transitionColor, () =>
			{
				audioModel.StopTrailingSounds();

				//Skillz 2.0 is ok with us reporting a score AFTER then end game event, but would rather us do it sooner so we can detect if we aren't
				MultiplayerModel.ReportScore(Mathf.RoundToInt(game.score));
			});
		}
		//Not in a skillz match, load home and continue playing
		else
		{
			audioModel.StopTrailingSounds();
			TransitionView.LoadScene(true, AppModel.HomeScene, transitionColor);
		}
	}

	//reloads the game controller
	public void startNewGame()
	{
		StopAllCoroutines();
		shuffleAndDeal();
	}
	#endregion

	#region Params

	void getGameParameters()
	{
		//See if there is a skillz game session active with game parameters
		if (MultiplayerModel.IsMatchInProgress())
		{
			var rules = MultiplayerModel.GetMatchRules();
			if (rules != null)
			{
				// A missing rule comes back as -1, presumably so addParams keeps the default for
				// that value.
				var roundTime = Tools.getFloat("RoundTime", rules, -1);
				var score15 = Tools.getFloat("Score15", rules, -1);
				var score31 = Tools.getFloat("Score31", rules, -1);
				var scoreLastCard = Tools.getFloat("ScoreLastCard", rules, -1);
				var scoreRun = Tools.getFloat("ScoreRun", rules, -1);
				var scorePair = Tools.getFloat("ScorePair", rules, -1);
				var scoreTriple = Tools.getFloat("ScoreTriple", rules, -1);
				var scoreQuad = Tools.getFloat("ScoreQuad", rules, -1);
				var scoreFlush = Tools.getFloat("ScoreFlush", rules, -1);
				var scoreNibs = Tools.getFloat("ScoreNibs", rules, -1);
				var scoreNobs = Tools.getFloat("ScoreNobs", rules, -1);
				var scoreTimeRemain = Tools.getFloat("ScoreTimeRemain", rules, -1);
				var useLegacyTimeBonus = Tools.getInt("UseLegacyTimeBonus", rules, -1);

				game.addParams(roundTime, score15, score31, scoreLastCard, scoreRun, scorePair, scoreTriple, scoreQuad, scoreFlush, scoreNibs, scoreNobs, scoreTimeRemain, useLegacyTimeBonus);
			}
		}

		//set timer view text
		setRoundTime(game.roundTime);

		var seen = PlayerPrefs.GetInt("FTUE_seen_Cribbage");
		showInstructions = seen <= 0;
	}
	#endregion
}
