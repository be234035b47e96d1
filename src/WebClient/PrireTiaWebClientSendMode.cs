/*
 * Production or test sending. NotSet is zero, the default value.
 */
namespace PrireTia.WebClient
{
    public enum PrireTiaWebClientSendMode
    {
        NotSet,
        Prod,
        Test
    }
}
