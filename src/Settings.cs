using PrireTia;

namespace PrireTia
{
    /// <summary>
    /// Driver settings. DEFAULT is a shared mutable instance, so changes to it are seen by every
    /// caller that reads it.
    /// </summary>
    public class Settings
    {
        public static Settings DEFAULT = new Settings();

        public Settings()
        {
            // Default service timeout; the unit is not fixed here, callers interpret it.
            FsServiceTimeout = 2000;
        }
 
        public string DKP               { get; set; }
        public string KeyStorePassword  { get; set; }
        public string PrintTemplatesPath{ get; set; }
        public string ChduConfigFile    { get; set; }
        public int FsServiceTimeout    { get; set; }
        /// <summary>
        /// Address of the eKasa service; when empty, the address for the send mode is used.
        /// </summary>
        public string FsServiceUrl      { get; set; }
        public string OutputhReportPath { get; set; }
        public bool Vynimka48{ get; set; }
    }
}
