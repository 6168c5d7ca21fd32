/*
 * Defines print text alignments and font sizes, each size carrying a fixed integer value.
 */
namespace MelveDex.Plugin.SytaRen.PAX.Droid.PAX
{
    enum TextAlign
    {
        LEFT, RIGHT, CENTER
    }

    enum FontSize
    {
        SMALL = 13, MEDIUM = 15, LARGE = 26, BIG = 36
    }
}
