/*
 * Holds one receipt line with its print styling; by default the text is empty and the font size is
 * large.
 */
namespace MelveDex.Plugin.SytaRen.PAX.Droid.PAX
{
    internal class NeptuneReceipt
    {
        public string Line { get; set; } = string.Empty;

        public bool Bold { get; set; }

        public TextAlign Align { get; set; }

        public FontSize FontSize { get; set; } = FontSize.LARGE;
    }
}
