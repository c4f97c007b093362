/*
 * Shared values for the casino games: result and status enums for blackjack and ride rounds, sound
 * cues, craps bet kinds, ranked video poker hands, a record holding a card number with its key and
 * placement values, and the roulette wheel's X constant. None of these carry logic of their own.
 */
namespace NorvaDor
{

    public enum BjActionResult
    {
        NotSeated = 0,
        Ignored = 1,
        Acted = 2,
        NotAllowed = 3,
    }

    public enum BjStatus
    {
        Playing = 0,
        Stood = 1,
        Bust = 2,
        Blackjack = 3,
    }

    public struct CardSpot
    {
        public string Key;
        public int Card;
        public float X;
        public float Z;
        public float Yaw;
        public float W;
        public float H;
        public int Layer;
    }

    public enum CasinoSound
    {
        Bet = 0,
        Card = 1,
        Select = 2,
        LockIn = 3,
        Win = 4,
        BigWin = 5,
        Lose = 6,
        CoinToss = 7,
        CoinLand = 8,
        Lever = 9,
        ReelStop = 10,
        Jackpot = 11,
        Dice = 12,
    }

    public enum CrapsBet
    {
        Pass = 0,
        DontPass = 1,
        PassOdds = 2,
        DontOdds = 3,
        Field = 4,
        Place6 = 5,
        Place8 = 6,
        Hard4 = 7,
        Hard6 = 8,
        Hard8 = 9,
        Hard10 = 10,
    }


    /// <summary>
    /// Values rise with hand strength and double as indexes: VideoPokerRules compares hands with
    /// &gt;= and indexes its Names and payout arrays by (int)hand, so reordering these shifts names
    /// and payouts.
    /// </summary>
    public enum PokerHand
    {
        Nothing = 0,
        JacksOrBetter = 1,
        TwoPair = 2,
        ThreeOfAKind = 3,
        Straight = 4,
        Flush = 5,
        FullHouse = 6,
        FourOfAKind = 7,
        StraightFlush = 8,
        RoyalFlush = 9,
    }

    public enum RidePickResult
    {
        NotSeated = 0,
        Ignored = 1,
        Invalid = 2,
        Locked = 3,
        CashedOut = 4,
    }

    public enum RideStatus
    {
        Riding = 0,
        CashedOut = 1,
        Bust = 2,
        SatOut = 3,
    }

    public static class RouletteTableGeometry
    {
        public const float WheelX = -0.9f;
    }

}
