namespace NorvaDor
{
    /// <summary>
    /// Placeholder art for the slot machine: the painted sheets and reel symbols are not part of
    /// this source, so each is a blank, transparent 1x1 PNG until the art is supplied.
    /// </summary>
    public static partial class SlotArt
    {
        internal const string Blank = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=";
        private const string Data_Front = Blank;
        private const string Data_Gable = Blank;
        private const string Data_ReelBack = Blank;
        private const string Data_Symbol_stag = Blank;
        private const string Data_Symbol_raven = Blank;
        private const string Data_Symbol_axe = Blank;
        private const string Data_Symbol_rune = Blank;
        private const string Data_Symbol_odin = Blank;
    }
}
