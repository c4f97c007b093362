/*
 * Checks blackjack at a table driven through the Play host, and in BlackjackEngine fed a rigged
 * deck through Dealt. In the engine tests Ana sits alone with 100 staked, and Settle gets 2.5, the
 * return for a natural: 100 × 2.5 = 250.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace NorvaDor.Tests
{
    public class BlackjackTests
    {
        [Fact]
        public void TheRavenArrivesWithAHandAndLeavesWhenThePlayerWalksAway()
        {
            Play.Fresh(1000);
            var table = Play.Build("Blackjack Table");
            Play.Look(table);
            Play.Sit();
            Play.Use();
            Assert.True(Play.Saw("[animation] flyin") || Play.Saw("[animation] teleportin"));
            // Standing up and walking 20 units off sends the raven away.
            Play.Player.AttachStop();
            Play.Goto(0f, 20f);
            Assert.True(Play.Saw("[animation] flyaway") || Play.Saw("[animation] poff"));
        }

        [Fact]
        public void SittingInDealsAHandThatIsDoubledWithKAndPaid()
        {
            Play.Fresh(1000);
            var table = Play.Build("Blackjack Table");
            Play.Look(table);
            Play.Sit();
            // The deal is random, so rounds repeat, at most 20, until a doubled hand has been
            // seen.
            for (int round = 0; round < 20 && !Play.Saw("(doubled)"); round++)
            {
                int before = Play.Coins;
                Play.Shown.Clear();
                Play.Use();
                Assert.Equal(before - 100, Play.Coins);
                Play.Wait(CasinoPlugin.LobbySeconds.Value + 1);
                Assert.True(Play.Saw("Cards are out! Dealer shows"));
                // There is a turn only when the hand is shown and the dealer hasn't finished; the
                // table's hover text then offers Double down, taken with K.
                if (Play.Saw("Your hand:") && !Play.Saw("Dealer finishes"))
                {
                    Assert.Contains("Hit", Play.Buttons());
                    StandIn.Ui.Click("Close");
                    Assert.Contains("Double down", Play.Look(table));
                    Play.Key(KeyCode.K);
                }
                Play.Wait(CasinoPlugin.TurnSeconds.Value + 1);
                var note = Play.Shown.Last(s => s.Contains("Dealer ") && s.Contains(", you "));
                // Notes carry the net result: with 100 staked, 'WIN +100' means 200 returned, so
                // coins end at before + 100; a push counts 0.
                int net = note.Contains("WIN +") ? int.Parse(note.Substring(note.IndexOf("WIN +") + 5))
                        : note.Contains("LOSE -") ? -int.Parse(note.Substring(note.IndexOf("LOSE -") + 6)) : 0;
                Assert.Equal(before + net, Play.Coins);
            }
            Assert.True(Play.Saw("(doubled)"));
        }

        // Cards 0..51: rank = card % 13 (0 is the ace, 9 the ten, 12 the king).
        const int A = 0, Two = 1, Three = 2, Five = 4, Six = 5, Seven = 6, Eight = 7, Nine = 8, Ten = 9, K = 12;

        /// <summary>An engine whose cards come out in the given order: seat, dealer, seat, dealer, then draws.</summary>
        static BlackjackEngine Dealt(params int[] order)
        {
            // Reversed, so the first card named is the last element of the list the engine gets.
            var engine = new BlackjackEngine(order.Reverse().ToList());
            engine.AddSeat(1, "Ana", 100);
            engine.Deal();
            return engine;
        }

        [Fact]
        public void HandValuesCountAcesSoftWhileTheyFit()
        {
            // Aces count 11 while that fits: A+Six is 17 soft, plus Ten it is 1+6+10 = 17, and two
            // aces and a nine make 11+1+9 = 21. Busts come back uncapped, 25.
            Assert.Equal(17, BlackjackEngine.Total(new List<int> { A, Six }));
            Assert.Equal(17, BlackjackEngine.Total(new List<int> { A, Six, Ten }));
            Assert.Equal(21, BlackjackEngine.Total(new List<int> { A, A + 13, Nine }));
            Assert.Equal(25, BlackjackEngine.Total(new List<int> { K, Ten, Five }));
        }

        [Fact]
        public void DealerDrawsToSeventeenAndStandsOnSoftSeventeen()
        {
            // Seat 20 against the dealer's soft 17 (A, Six): standing leaves the dealer on two
            // cards, with Five undrawn.
            var soft = Dealt(Ten, A, Ten + 13, Six, Five);
            Assert.Equal(BjActionResult.Acted, soft.Act(1, false));
            Assert.Equal(17, soft.Settle(2.5f).DealerTotal);
            Assert.Equal(2, soft.Dealer.Count);

            // Dealer 16 draws Seven to 23; the seat's 19 gets 100 back plus 100.
            var hard = Dealt(Ten, Ten + 13, Nine, Six, Seven);
            hard.Act(1, false);
            var result = hard.Settle(2.5f);
            Assert.Equal(23, result.DealerTotal);
            Assert.Equal("Dealer finishes on 23 (bust).", result.DealerText);
            Assert.Equal(200, result.Payments[0].Payout);
        }

        [Fact]
        public void NaturalsBustsAndPushesSettle()
        {
            var natural = Dealt(A, Ten, K, Nine);
            Assert.Equal(BjStatus.Blackjack, natural.Seats[0].Status);
            Assert.Equal(250, natural.Settle(2.5f).Payments[0].Payout);

            var both = Dealt(A, A + 13, K, K + 13);
            Assert.True(both.Seats[0].Status == BjStatus.Blackjack);
            Assert.Equal(100, both.Settle(2.5f).Payments[0].Payout);

            var dealerNatural = Dealt(Ten, A, K, K + 13);
            Assert.Equal(0, dealerNatural.Settle(2.5f).Payments[0].Payout);

            // Ten, Six hits K to 26; the dealer stays on 16 and K+13 is never drawn.
            var bust = Dealt(Ten, Ten + 13, Six, Six + 13, K, K + 13);
            bust.Act(1, true);
            Assert.Equal(BjStatus.Bust, bust.Seats[0].Status);
            var busted = bust.Settle(2.5f);
            Assert.Equal(16, busted.DealerTotal);
            Assert.Equal("Dealer 16, you 26: LOSE -100", busted.Payments[0].Note);

            var push = Dealt(Ten, Ten + 13, Eight, Eight + 13);
            push.StandAll();
            Assert.Equal("Dealer 18, you 18: PUSH", push.Settle(2.5f).Payments[0].Note);
        }

        [Fact]
        public void DoubleTakesOneCardOnTwoAndSplitPlaysTwoHands()
        {
            // 11 against 17: doubling draws exactly one card, K for 21, and stakes 200; a second
            // double is ignored. Win: 200 + 200 = 400.
            var doubled = Dealt(Five, Ten, Six, Seven, K, K + 13);
            Assert.Equal(BjActionResult.Acted, doubled.Double(1));
            Assert.Equal(BjActionResult.Ignored, doubled.Double(1));
            Assert.Equal(200, doubled.Seats[0].Staked);
            var paid = doubled.Settle(2.5f);
            Assert.Equal("Dealer 17, you 21: WIN +200", paid.Payments[0].Note);
            Assert.Equal(400, paid.Payments[0].Payout);

            var split = Dealt(Eight, Ten, Eight + 13, Nine, Three, K, Ten + 26);
            // A ten and a king match in value, not rank, and may not be split.
            Assert.False(split.CanSplit(Dealt(Ten, Two, K, Two + 13).Seats[0]));
            Assert.Equal(BjActionResult.Acted, split.Split(1));
            Assert.Equal(2, split.Seats[0].Hands.Count);
            split.Act(1, false);
            split.Act(1, false);
            var result = split.Settle(2.5f);
            Assert.Equal("Dealer 19. hand 1 11 LOSE -100, hand 2 18 LOSE -100. Overall: LOSE -200", result.Payments[0].Note);

            // Split aces get one card each, K (21) and Nine+13 (20), and stand at once; beating
            // 19, they pay as plain wins, 200 each.
            var aces = Dealt(A, Ten, A + 13, Nine, K, Nine + 13);
            aces.Split(1);
            Assert.All(aces.Seats[0].Hands, h => Assert.Equal(BjStatus.Stood, h.Status));
            Assert.Equal(400, aces.Settle(2.5f).Payments[0].Payout);
        }
    }
}
