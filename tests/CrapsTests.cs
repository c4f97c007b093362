/*
 * Checks craps at a table through the Play host, pressing its buttons by label, and CrapsEngine
 * directly with 10-coin bets for one player. Click waits a moment after each press and returns the
 * refusal text, or null if the press went through; Throw also waits six seconds after pressing.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace NorvaDor.Tests
{
    public class CrapsTests
    {
        static string Click(string label) { string refused = StandIn.Ui.Click(label); Play.Wait(0.2f); return refused; }
        static void Throw() { Click("Throw the dice"); Play.Wait(6f); }

        [Fact]
        public void PassLineAndOddsRideThePointUntilItIsMadeOrSevenedOut()
        {
            Play.Fresh(1000);
            var table = Play.Build("Craps Table");
            Play.Look(table);
            Play.Sit();
            Play.Use();
            Play.Wait(0.2f);
            // Each press lays a 25-coin chip, up to CrapsMaxChips; after that the button can't be
            // pressed.
            for (int i = 0; i < CasinoPlugin.CrapsMaxChips.Value; i++) Assert.Null(Click("Pass Line"));
            Assert.Contains("can't be pressed now", Click("Pass Line"));
            Assert.Equal(1000 - 25 * CasinoPlugin.CrapsMaxChips.Value, Play.Coins);
            Click("Take my bets back");
            // Both asserts together hold only with ten chips: 1000 - 250 + 225 = 975, with one
            // chip staying on the Pass Line.
            Assert.True(Play.Saw("Picked up 225 coins."));
            Assert.Equal(975, Play.Coins);

            Match point = Match.Empty;
            for (int roll = 0; roll < 40 && !point.Success; roll++)
            {
                if (!Play.Buttons().Contains("Pass Line  ")) Click("Pass Line");
                int before = Play.Coins;
                Play.Shown.Clear();
                Throw();
                // A come-out natural returns the 25 chip plus 25.
                if (Play.Saw("a natural! The Pass Line wins.")) Assert.Equal(before + 50, Play.Coins);
                point = Regex.Match(string.Join("\n", Play.Shown), @"the point is (\d+)\.");
            }
            Assert.True(point.Success);
            for (int i = 0; i < CrapsEngine.MaxOddsMultiple; i++) Assert.Null(Click("Odds behind the Pass Line"));
            Assert.Contains("can't be pressed now", Click("Odds behind the Pass Line"));
            int n = int.Parse(point.Groups[1].Value), held = Play.Coins;
            for (int roll = 0; roll < 200 && !Play.Saw("the point is made") && !Play.Saw("seven out"); roll++) Throw();
            // Odds of three 25 chips, 75, pay 2:1 on 4 or 10 (150), 3:2 on 5 or 9 (112.5, kept as
            // 112) and 6:5 on 6 or 8 (90); a made point also returns the line's 50 and the 75 odds
            // stake.
            int odds = n == 4 || n == 10 ? 150 : n == 5 || n == 9 ? 112 : 90;
            Assert.Equal(held + (Play.Saw("the point is made") ? 50 + 75 + odds : 0), Play.Coins);
        }

        static CrapsEngine WithBets(params CrapsBet[] bets)
        {
            var engine = new CrapsEngine();
            foreach (var bet in bets) engine.Bet(1, "Ana", bet, 10);
            return engine;
        }

        [Fact]
        public void ComeOutNaturalsWinCrapsLosesAndTwelvePushesDontPass()
        {
            var natural = WithBets(CrapsBet.Pass).Roll(5, 6);
            Assert.True(natural.ComeOut);
            // Paid counts stake plus win: 10 + 10.
            Assert.Equal(20, natural.Outcomes[0].Paid);
            var craps = WithBets(CrapsBet.Pass, CrapsBet.DontPass).Roll(1, 2);
            Assert.Equal(new[] { "Pass Line -10", "Don't Pass +10" }, craps.Outcomes[0].Lines);
            // Twelve pays the Field double and pushes Don't Pass: 30 + 10 = 40 back.
            var twelve = WithBets(CrapsBet.DontPass, CrapsBet.Field).Roll(6, 6);
            Assert.Equal(new[] { "Field +20", "Don't Pass pushes" }, twelve.Outcomes[0].Lines);
            Assert.Equal(40, twelve.Outcomes[0].Paid);
        }

        [Fact]
        public void APointIsMadeOrSevenedOutAndOddsPayTrueOdds()
        {
            var engine = WithBets(CrapsBet.Pass);
            Assert.Equal(4, engine.Roll(1, 3).NewPoint);
            Assert.Equal("Odds can only be taken once there is a point.", new CrapsEngine().WhyNot(1, CrapsBet.PassOdds, 10, 10, 10));
            // With a point of 4 set, 30 in odds on the 10 line bet passes and 40 is refused.
            Assert.Null(engine.WhyNot(1, CrapsBet.PassOdds, 30, 10, 10));
            Assert.Equal("Odds are limited to 3 times your line bet.", engine.WhyNot(1, CrapsBet.PassOdds, 40, 10, 10));
            Assert.Equal("Line bets go down before the come-out roll.", engine.WhyNot(1, CrapsBet.Pass, 10, 10, 10));
            engine.Bet(1, "Ana", CrapsBet.PassOdds, 30);
            engine.Bet(1, "Ana", CrapsBet.Hard4, 10);
            engine.Bet(1, "Ana", CrapsBet.Place6, 12);
            var hard = engine.Roll(2, 2);
            Assert.True(hard.PointMade);
            // Hard 4 pays 7:1 and Pass Odds 2:1 on 30. Paid takes in the 70 Hard win without its
            // stake, plus 20 for the line and 90 for the odds; Place 6 isn't touched by a 4.
            Assert.Equal(new[] { "Hard 4 +70", "Pass Line +10", "Pass Odds +60" }, hard.Outcomes[0].Lines);
            Assert.Equal(70 + 20 + 90, hard.Outcomes[0].Paid);
            Assert.Equal(0, engine.Point);

            var dont = WithBets(CrapsBet.DontPass);
            // Three and three sets a point of 6.
            dont.Roll(3, 3);
            dont.Bet(1, "Ana", CrapsBet.DontOdds, 12);
            dont.Bet(1, "Ana", CrapsBet.Place8, 12);
            var placed = dont.Roll(4, 4);
            // Place 8 pays 7:6 on 12, which is 14.
            Assert.Equal(new[] { "Place 8 +14" }, placed.Outcomes[0].Lines);
            var sevenOut = dont.Roll(3, 4);
            Assert.True(sevenOut.SevenOut);
            // The seven wins Don't Pass and the laid odds (5:6 on 12 = 10), returning 20 and 22,
            // and loses Place 8.
            Assert.Equal(new[] { "Don't Pass +10", "Don't Pass Odds +10", "Place 8 -12" }, sevenOut.Outcomes[0].Lines);
            Assert.Equal(20 + 22, sevenOut.Outcomes[0].Paid);
        }
    }
}
