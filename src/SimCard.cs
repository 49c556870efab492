/// <summary>
/// Card plus a face-up flag; copying from a PlayingCard keeps its face state, copying from a Card
/// sets it face down, and ToString adds the suit letter.
/// </summary>
public class SimCard : Card
{
    public bool faceUp;

    public void copy(PlayingCard card)
    {
        this.faceUp = card.faceUp;
        val = card.model.val;
        suit = card.model.suit;
    }

    public void copy(Card card)
    {
        this.faceUp = false;
        val = card.val;
        suit = card.suit;
    }

    public override string ToString()
    {
        return base.ToString() + this.SuitString();
    }
}
