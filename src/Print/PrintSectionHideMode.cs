/*
 * Print-section hide conditions as distinct power-of-two values, combinable bitwise.
 */
namespace PrireTia.Print
{
    public enum PrintSectionHideMode
    {
        None = 0,
        Mobilna = 1,
        Stacionarna = 2,
        Platca = 4,
        Neplatca = 8,
        JeParagon = 16,
        NieJeParagon = 32
    }
}
