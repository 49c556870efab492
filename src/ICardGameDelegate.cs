/*
 * The card game implements this contract so that playing cards can report pickup, drag, drop and
 * tap, and can ask whether dragging is allowed.
 */
using UnityEngine;

public interface ICardGameDelegate
{
	bool pickupCard(PlayingCard card, bool forced = false);
    void dropCard(PlayingCard card, bool onlyToParent = false);
    void dragCard(PlayingCard card);
    bool tapCard(PlayingCard card);

    bool dragAllowed();
    bool isDraggingCard();
    PlayingCard getDragCard();

    void cardFinishedDrop(PlayingCard card);
}
