/*
 * Holds base64 text split across readonly string arrays and decodes it into byte arrays on
 * request, next to float constants grouped by table. Each accessor joins its array's pieces in
 * order before decoding.
 */
namespace NorvaDor
{
    public static partial class TableArt
    {
        private static readonly string[] Data_BlackjackFelt;
        private static readonly string[] Data_RideBusFelt;
        private static readonly string[] Data_CoinFlipFelt;
        private static readonly string[] Data_CoinHeads;
        private static readonly string[] Data_CoinTails;

        // ---- Blackjack
        public const float BlackjackRadius = 1.2f;
        public const float BlackjackDepth = 0.45f;
        public const float BlackjackCorner = 0.14f;
        /// <summary>
        /// Each call concatenates and decodes again, returning a new array; a FormatException comes
        /// from FromBase64String if the joined text is not valid base64.
        /// </summary>
        public static byte[] BlackjackFelt() => System.Convert.FromBase64String(string.Concat(Data_BlackjackFelt));

        // ---- Ride the Bus
        public static byte[] RideBusFelt() => System.Convert.FromBase64String(string.Concat(Data_RideBusFelt));
        public const float ShipHalfWidth = 0.95f;
        public const float ShipHalfLength = 1.5f;

        // ---- Coin Toss
        public static byte[] CoinFlipFelt() => System.Convert.FromBase64String(string.Concat(Data_CoinFlipFelt));
        public static byte[] CoinHeads() => System.Convert.FromBase64String(string.Concat(Data_CoinHeads));
        public static byte[] CoinTails() => System.Convert.FromBase64String(string.Concat(Data_CoinTails));

        public const float CoinFlipRadius = 1.1f;
    }
}
