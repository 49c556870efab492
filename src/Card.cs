using System;
using System.Linq;

	// Represents a card
	public class Card {

		/// <summary>
		/// Clubs and Spades are Black; the suitColor getter maps every other suit to Red.
		/// </summary>
		public enum SuitColor {
			Red,
			Black
		};

		public enum Suit {
			Clubs, 
			Diamonds, 
			Hearts,
			Spades
		};

        // Note that Ace starts at one in this enum
        public enum Value
        {
            Ace = 1, // remove one from card value to get the index (Ace is 0)
            Two,
            Three,
            Four,
            Five,
            Six,
            Seven,
            Eight,
            Nine,
            Ten,
            Jack,
            Queen,
            King
        };

        public Card.Value val;
		public Card.Suit suit;

		public Card() {
		}
		
		public Card(Card.Value newVal, Card.Suit newSuit) {
			this.val = newVal;
			this.suit = newSuit;
		}

		// Returns the color of the suit
		public Card.SuitColor suitColor {
  			get {
				switch(this.suit)
				{
                    case Card.Suit.Clubs:
                    case Card.Suit.Spades:
                        return Card.SuitColor.Black;

                    default:
                        return Card.SuitColor.Red;
                }
            }
        }

		/// <summary>
		/// Blackjack value: Ace counts 1 and the face cards count 10.
		/// </summary>
		public int BlackjackValue {
			get {
				switch(this.val)
				{
					case Card.Value.Ace:
						return 1;

					case Card.Value.Ten:
					case Card.Value.Jack:
					case Card.Value.Queen:
					case Card.Value.King:
						return 10;

					default:
						return (int)this.val;
					}
				}
		}
		
		/// <summary>
		/// Poker value puts the Ace high at 14, so the range is 2..14.
		/// </summary>
		public int PokerValue {
			get {
				if (this.val == Card.Value.Ace)
				{
					// Ace becomes 14
					return 14;
				}
				else {
					return (int)this.val;
				}
			}
		}

		public int CribbageValue {
			get {
				switch(this.val)
				{
					case Card.Value.Ace:
						return 1;
					
					case Card.Value.Ten:
					case Card.Value.Jack:
					case Card.Value.Queen:
					case Card.Value.King:
						return 10;
					
					default:
						return (int)this.val;
				}
			}
		}

		// Comparison functions
		public static int GetPokerValue(Value val)
		{
			if (val == Card.Value.Ace)
			{
				// Ace becomes 14
				return 14;
			}
			else {
				return (int)val;
			}
		}

		// Returns whether or not the cards are equal
		public bool Equals(Card other) {
			return ((this.val == other.val) && (this.suit == other.suit));
		}

		// Returns whether or not the cards pair with each other
		public bool PairsWith(Card other) {
			return (this.val == other.val);
		}

        public override string ToString()
        {
            return ToString(this.val);
        }

        public static string ToString(Value val)
        {
            switch (val)
            {
                case Value.Ace:
                    return "A";

                case Value.Two:
                    return "2";

                case Value.Three:
                    return "3";

                case Value.Four:
                    return "4";

                case Value.Five:
                    return "5";

                case Value.Six:
                    return "6";

                case Value.Seven:
                    return "7";

                case Value.Eight:
                    return "8";

                case Value.Nine:
                    return "9";

                case Value.Ten:
                    return "10";

                case Value.Jack:
                    return "J";

                case Value.Queen:
                    return "Q";

                case Value.King:
                    return "K";
            }

            // Only reached for values outside the enum.
            return string.Empty;
        }

        /// <summary>
        /// Accepts 'T' for ten; any unrecognised character becomes Ace.
        /// </summary>
        public static Card.Value StringToVal(char c)
        {
            switch (c)
            {
                case '2':
                    return Value.Two;

                case '3':
                    return Value.Three;

                case '4':
                    return Value.Four;

                case '5':
                    return Value.Five;

                case '6':
                    return Value.Six;

                case '7':
                    return Value.Seven;

                case '8':
                    return Value.Eight;

                case '9':
                    return Value.Nine;

                case 'A':
                case 'a':
                    return Value.Ace;

                case 'T':
                case 't':
                    return Value.Ten;

                case 'J':
                case 'j':
                    return Value.Jack;

                case 'Q':
                case 'q':
                    return Value.Queen;

                case 'K':
                case 'k':
                    return Value.King;
            }

            return Value.Ace;
        }

        public string SuitString()
        {
            switch (this.suit)
            {
                case Suit.Hearts:
                    return "H";

                case Suit.Diamonds:
                    return "D";

                case Suit.Clubs:
                    return "C";

                case Suit.Spades:
                    return "S";
            }

            return string.Empty;
        }

        /// <summary>
        /// Any unrecognised character becomes Spades.
        /// </summary>
        public static Suit StringToSuit(char c)
        {
            switch (c)
            {
                case 'H':
                case 'h':
                    return Suit.Hearts;

                case 'D':
                case 'd':
                    return Suit.Diamonds;

                case 'C':
                case 'c':
                    return Suit.Clubs;

                case 'S':
                case 's':
                    return Suit.Spades;
            }

            return Suit.Spades;
        }

        // Compares two cards by poker value and returns the base compare result
        public static int CompareByValue(Card a, Card b)
        {
            int aVal = a.PokerValue;
            int bVal = b.PokerValue;

            // == here is reference equality. Two distinct cards of the same value return 0,
            // so the result is symmetric and usable as a sort comparer.
            if (a == b)
            {
                return 0;
            }
            else
            {
                // Compare other stuff
                if (aVal == bVal)
                {
                    return 0; // Same value, so neither card is bigger
                }
                else
                {
                    if (aVal > bVal)
                    {
                        return 1; // a bigger
                    }
                    else if (aVal < bVal)
                    {
                        return -1; // b bigger
                    }
                }
            }

            // Don't know why we're here
            return 0;
        }

        // Compares two values by poker value, with the ace high
        public static int CompareValue(Card.Value a, Card.Value b)
        {
	        int aVal = Card.GetPokerValue(a);
	        int bVal = Card.GetPokerValue(b);

	        // Compare other stuff
	        if (aVal > bVal)
	        {
		        return 1; // a bigger
	        }
	        else if (aVal < bVal)
	        {
		        return -1; // b bigger
	        }

            // Don't know why we're here
	        return 0;
        }

        // Compares two cards by raw value, with the ace low
        public static int CompareValueStrict(Card a, Card b)
        {
	        int aVal = (int)a.val;
	        int bVal = (int)b.val;

	        if (a == b)
	        {
		        return 0;
	        }
	        else
	        {
		        // Compare other stuff
		        if (aVal == bVal)
		        {
			        return 0; // Same value, so neither card is bigger
		        }
		        else
		        {
			        if (aVal > bVal)
			        {
				        return 1; // a bigger
			        }
			        else if (aVal < bVal)
			        {
				        return -1; // b bigger
			        }
		        }
	        }

	        // Don't know why we're here
	        return 0;
        }
}
