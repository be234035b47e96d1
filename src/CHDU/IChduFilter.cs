/*
 * Decides per ChduMessage whether it matches and whether searching should stop.
 */
namespace PrireTia.CHDU
{
    public interface IChduFilter
    {
        bool IsFilterSuccess(ChduMessage message);
        bool StopSearch(ChduMessage message);
    }
}
