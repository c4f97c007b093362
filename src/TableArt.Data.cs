namespace NorvaDor
{
    /// <summary>
    /// Placeholder art for the tables: the painted felts and coin faces are not part of this
    /// source, so each is the blank, transparent 1x1 PNG of SlotArt until the art is supplied.
    /// </summary>
    public static partial class TableArt
    {
        static TableArt()
        {
            Data_BlackjackFelt = new[] { SlotArt.Blank };
            Data_RideBusFelt = new[] { SlotArt.Blank };
            Data_CoinFlipFelt = new[] { SlotArt.Blank };
            Data_CoinHeads = new[] { SlotArt.Blank };
            Data_CoinTails = new[] { SlotArt.Blank };
        }
    }
}
