/*
 * Plays Ride the Bus once at a built table with real coins, then drives RideTheBusEngine directly
 * with fixed decks. Hand seats one player (id 1) with a 100 stake and starts the hand, and Pick
 * locks a choice by its label and ends the round. Between them they check each round's rule, ties,
 * cash-outs, timeouts and payout parsing.
 */
using System.Linq;
using Xunit;

namespace NorvaDor.Tests
{
    public class RideTheBusTests
    {
        [Fact]
        public void ARightFirstPickThatIsNotFollowedUpCashesOutAtTheFirstMultiple()
        {
            Play.Fresh(1000);
            var table = Play.Build("Ride the Bus Table");
            Play.Look(table);
            Play.Sit();
            // The first card is random, so up to 30 hands are tried until a Red pick is right;
            // each miss costs the stake, and coins go back to 1000 so every try starts the same.
            for (int hand = 0; hand < 30 && !Play.Saw("correct!"); hand++)
            {
                Play.Shown.Clear();
                Play.Use();
                // The 100 stake is taken when the hand is joined: 1000 becomes 900.
                Assert.Equal(900, Play.Coins);
                Play.Wait(CasinoPlugin.LobbySeconds.Value + 1);
                Assert.Equal("Red | Black | Close", Play.Buttons());
                StandIn.Ui.Click("Red");
                Play.Wait(5f);
                if (!Play.Saw("correct!"))
                {
                    Assert.True(Play.Saw("You picked RED and lost 100 coins."));
                    Play.SetCoins(1000);
                }
            }
            // A right first pick offers cash-out at x2, and letting the pick timer run out takes
            // it: 900 + 100 × 2 = 1100.
            Assert.Contains("Cash out x2", Play.Buttons());
            Play.Wait(CasinoPlugin.PickSeconds.Value + 1);
            Assert.True(Play.Saw("Out of time - you cashed out. 200 coins paid."));
            Assert.Equal(1100, Play.Coins);
        }

        // Cards: rank = card % 13 (0 ace, high), suit = card / 13 (spades, hearts, diamonds, clubs).
        const int Hearts = 13, Clubs = 39;

        static RideTheBusEngine Hand(params int[] deck)
        {
            // Cards are dealt in the order given.
            var engine = new RideTheBusEngine(deck, RideTheBusEngine.DefaultPayouts);
            engine.AddSeat(1, "Ana", 100);
            engine.StartHand();
            return engine;
        }

        static RideRoundOutcome Pick(RideTheBusEngine engine, string label)
        {
            // FindIndex gives -1 for an unknown label, which fails the Locked check.
            Assert.Equal(RidePickResult.Locked, engine.Pick(1, engine.Options.FindIndex(o => o.Label == label)));
            return engine.EndRound();
        }

        [Fact]
        public void EachRoundHasItsRuleAndTiesLose()
        {
            // 5 of Hearts is red; the 9 of Clubs is higher; the 3 of Spades (card 2) is outside 5
            // to 9; the Queen of Hearts matches the suit pick. Four right picks on 100 pay 1200.
            var engine = Hand(Hearts + 4, Clubs + 8, 2, Hearts + 11);
            Assert.Equal("Round 1: 5 of Hearts (RED).", Pick(engine, "Red").Headline);
            Assert.Equal("Higher or Lower than 5 of Hearts?", engine.Question());
            Assert.Single(Pick(engine, "Higher").Advanced);
            Assert.Equal("Inside or Outside 5 of Hearts to 9 of Clubs?", engine.Question());
            Assert.Single(Pick(engine, "Outside").Advanced);
            Assert.Equal(new[] { "Spades", "Hearts", "Diamonds", "Clubs" }, engine.Options.Select(o => o.Label));
            var last = Pick(engine, "Hearts");
            Assert.True(last.HandOver);
            Assert.Equal(1200, engine.TakeSettlements().Single().Payout);

            // 7 of Hearts, then the 7 of Spades: equal rank, so Lower loses, since a tie busts.
            var tie = Hand(Hearts + 6, 6, 0);
            Pick(tie, "Red");
            var busted = Pick(tie, "Lower");
            Assert.Single(busted.Busted);
            Assert.Equal("The card is the 7 of Spades. You picked LOWER and lost 100 coins.", tie.TakeSettlements().Single().Note);

            // 2 and 9 of Spades, then the 9 of Hearts: a card on the edge of the range is not
            // Inside.
            var onTheEdge = Hand(1, 8, Hearts + 8);
            Pick(onTheEdge, "Black");
            Pick(onTheEdge, "Higher");
            Assert.Single(Pick(onTheEdge, "Inside").Busted);

            // The lowest rank, a 2, leaves Higher as the only choice.
            Assert.Equal(new[] { "Higher" }, RideTheBusEngine.BuildOptions(2, new[] { 1 }).Select(o => o.Label));
            // 5 of Spades then the 6 of Hearts: no rank lies strictly between them, so only
            // Outside is offered.
            var adjacent = Hand(4, Hearts + 5);
            Pick(adjacent, "Black");
            Pick(adjacent, "Higher");
            Assert.Equal(new[] { "Outside" }, adjacent.Options.Select(o => o.Label));
        }

        [Fact]
        public void CashingOutPaysTheMultipleReachedAndAMissedPickSettles()
        {
            // One past the last option is the cash-out index; after two right picks it pays 100 ×
            // 2.5 = 250.
            var engine = Hand(Hearts + 4, Clubs + 8);
            Pick(engine, "Red");
            Pick(engine, "Higher");
            Assert.Equal(RidePickResult.CashedOut, engine.Pick(1, engine.Options.Count));
            Assert.Equal("You cashed out. 250 coins paid.", engine.TakeSettlements().Single().Note);

            var firstRound = Hand(Hearts + 4);
            // Cash-out isn't allowed in round 1; ending that round with no pick ends the hand and
            // returns the stake.
            Assert.Equal(RidePickResult.Invalid, firstRound.Pick(1, firstRound.Options.Count));
            Assert.True(firstRound.EndRound().HandOver);
            Assert.Equal("No pick in time - stake returned. 100 coins paid.", firstRound.TakeSettlements().Single().Note);

            // Spaces are allowed. Three entries, a non-number, a multiple below 1, a decreasing
            // list and null all return the very same DefaultPayouts instance.
            Assert.Equal(new[] { 1.5, 2, 4, 20 }, RideTheBusEngine.ParsePayouts("1.5, 2, 4, 20"));
            foreach (var malformed in new[] { "2,2.5,3.5", "2,x,3.5,12", "0.5,2,3,4", "2,3,2.5,12", null })
                Assert.Same(RideTheBusEngine.DefaultPayouts, RideTheBusEngine.ParsePayouts(malformed));
        }
    }
}
