/*
 * Plays a royal flush on the video poker machine inside the Mead Bar after arming it from the
 * console, then checks VideoPokerRules on fixed hands. Card numbers are suit × 13 + rank, with the
 * ace at rank 0. The checks cover hand ranking, payout parsing and the hold mask SuggestHolds
 * returns.
 */
using Xunit;

namespace NorvaDor.Tests
{
    public class VideoPokerTests
    {
        [Fact]
        public void ARoyalArmedByTheConsoleIsDealtHeldDrawnAndPaid()
        {
            Play.Fresh(100);
            var bar = Play.Build("Mead Bar");
            // The machine is a child transform of the bar named PokerMachine0; true also searches
            // inactive children.
            var machine = System.Array.Find(bar.GetComponentsInChildren<UnityEngine.Transform>(true), t => t.name == "PokerMachine0").gameObject;
            Play.Look(machine);
            Play.Sit();
            // Without an argument only usage is printed; "royal" arms the deal.
            Play.Console("casino_poker");
            Assert.True(Play.Saw("Usage: casino_poker royal"));
            Play.Console("casino_poker royal");
            Play.Look(machine);
            Play.Use();
            Play.Wait(0.5f);
            // The bet is 10: 100 becomes 90.
            Assert.Equal(90, Play.Coins);
            Assert.Contains("Qs", Play.Buttons());
            StandIn.Ui.Click("Draw");
            Play.Wait(3f);
            // 250 × 10 = 2500 is paid and reported as a 2,490 gain: 90 + 2500 = 2590.
            Assert.True(Play.Saw("Royal Flush! You won 2,490 coins."));
            Assert.Equal(2590, Play.Coins);
            Assert.Contains("Viking: Royal Flush", Play.Look(machine));
        }

        static int[] Hand(params int[] cards) => cards;
        const int Spades = 0, Hearts = 13, Diamonds = 26, Clubs = 39;
        const int Ace = 0, Ten = 9, Jack = 10, Queen = 11, King = 12;

        [Fact]
        public void HandsRankFromJacksOrBetterToRoyalFlush()
        {
            // With no suit added, every card is a spade.
            Assert.Equal(PokerHand.RoyalFlush, VideoPokerRules.Evaluate(Hand(Ten, Jack, Queen, King, Ace)));
            Assert.Equal(PokerHand.StraightFlush, VideoPokerRules.Evaluate(Hand(Hearts + 4, Hearts + 5, Hearts + 6, Hearts + 7, Hearts + 8)));
            Assert.Equal(PokerHand.FourOfAKind, VideoPokerRules.Evaluate(Hand(2, Hearts + 2, Diamonds + 2, Clubs + 2, King)));
            Assert.Equal(PokerHand.FullHouse, VideoPokerRules.Evaluate(Hand(2, Hearts + 2, Diamonds + 2, Clubs + 5, 5)));
            Assert.Equal(PokerHand.Flush, VideoPokerRules.Evaluate(Hand(Clubs + 1, Clubs + 4, Clubs + 6, Clubs + 8, Clubs + Jack)));
            // The ace plays low in A-2-3-4-5 and high in 10-J-Q-K-A, so both are straights.
            Assert.Equal(PokerHand.Straight, VideoPokerRules.Evaluate(Hand(Ace, Hearts + 1, 2, Clubs + 3, 4)));
            Assert.Equal(PokerHand.Straight, VideoPokerRules.Evaluate(Hand(Ten, Hearts + Jack, Queen, King, Clubs + Ace)));
            Assert.Equal(PokerHand.ThreeOfAKind, VideoPokerRules.Evaluate(Hand(6, Hearts + 6, Diamonds + 6, 1, King)));
            Assert.Equal(PokerHand.TwoPair, VideoPokerRules.Evaluate(Hand(3, Hearts + 3, 7, Clubs + 7, King)));
            Assert.Equal(PokerHand.JacksOrBetter, VideoPokerRules.Evaluate(Hand(Jack, Hearts + Jack, 2, Clubs + 5, 7)));
            // A pair of tens is below jacks.
            Assert.Equal(PokerHand.Nothing, VideoPokerRules.Evaluate(Hand(Ten, Hearts + Ten, 2, Clubs + 5, 7)));
            // J-Q-K-A-2 doesn't wrap around, so it is no straight.
            Assert.Equal(PokerHand.Nothing, VideoPokerRules.Evaluate(Hand(Jack, Hearts + Queen, King, Clubs + Ace, 1)));
            // One multiple per hand, from Nothing (0) up to Royal Flush (250); malformed text
            // parses the same as empty text.
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 6, 9, 25, 50, 250 }, VideoPokerRules.ParsePayouts(VideoPokerRules.DefaultPayouts));
            Assert.Equal(VideoPokerRules.ParsePayouts(""), VideoPokerRules.ParsePayouts("250,50,25,9,6,4,3,2,x"));
        }

        [Fact]
        public void SuggestedHoldsKeepMadeHandsPairsFourFlushesThenHighCards()
        {
            // Bit i holds card i; a made straight holds all five.
            Assert.Equal(VideoPokerRules.HoldAll, VideoPokerRules.SuggestHolds(Hand(Ace, Hearts + 1, 2, Clubs + 3, 4)));
            // Keeps the four 3s and discards the King.
            Assert.Equal(0b01111, VideoPokerRules.SuggestHolds(Hand(2, Hearts + 2, Diamonds + 2, Clubs + 2, King)));
            // A low pair is held ahead of an ace and a king.
            Assert.Equal(0b00011, VideoPokerRules.SuggestHolds(Hand(3, Hearts + 3, Ace, Clubs + King, 7)));
            // Keeps the four hearts in bits 1 to 4 and drops the club ace.
            Assert.Equal(0b11110, VideoPokerRules.SuggestHolds(Hand(Clubs + Ace, Hearts + 1, Hearts + 4, Hearts + 8, Hearts + Queen)));
            // Only the Jack and the Ace, bits 0 and 4, are held as high cards.
            Assert.Equal(0b10001, VideoPokerRules.SuggestHolds(Hand(Jack, Hearts + 1, Diamonds + 4, Clubs + 6, Ace)));
            // No pair, no four-flush and no card of Jack or higher, so nothing is held; a Ten
            // doesn't count.
            Assert.Equal(0, VideoPokerRules.SuggestHolds(Hand(1, Hearts + 3, Diamonds + 5, Clubs + 7, Ten)));
        }
    }
}
