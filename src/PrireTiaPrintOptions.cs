/*
 * Print output choices: none (0), HTML (1) or printer (2).
 */
namespace PrireTia
{
    public enum PrireTiaPrintOptions
    {
        No = 0,
        ToHTML = 1,
        ToPrinter = 2
    }
}
