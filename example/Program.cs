// The library's start: a short cash-register program. It points the driver at the CHDU on
// WORKDIR/ttyCHDU and at the eKasa service, initializes it (a new CHDU first gets its start block,
// the auth data and the identity from data/), then registers one receipt and prints it.
// Usage: mono Example.exe WORKDIR SERVICE_URL RECEIPT.xml
using System;
using System.IO;
using PrireTia;
using PrireTia.CHDU;

/// <summary>
/// Writes the port settings into the config file that Settings then names, tries Initialize once,
/// runs the setup writes only on a blank connected CHDU (letting the identity call's result replace
/// init), and sends the receipt only when the final init is OK.
/// </summary>
internal static class Example
{
    /// <summary>
    /// The same password goes to Settings.KeyStorePassword and to SetAuthDataFromFile.
    /// </summary>
    private const string KeyStorePassword = "heslo123";

    private static int Main(string[] args)
    {
        // The three arguments are read by index with no count check, so fewer than three ends in
        // IndexOutOfRangeException.
        string workDir = args[0];
        string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
        string configFile = Path.Combine(workDir, "driver.config");
        ConfigFileChdu config = new ConfigFileChdu(configFile);
        // Both port values are stored in driver.config before the driver exists;
        // Settings.ChduConfigFile below names the same file.
        config.SetValue("/EKasaDriver/Chdu/Inicialization/Port/PortName", Path.Combine(workDir, "ttyCHDU"));
        config.SetValue("/EKasaDriver/Chdu/Inicialization/Port/ReadTimeout", "2000");

        Settings settings = new Settings
        {
            ChduConfigFile = configFile,
            KeyStorePassword = KeyStorePassword,
            PrintTemplatesPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "PrintDefinitions"),
            FsServiceUrl = args[1],
            FsServiceTimeout = 10000
        };
        PrireTia.PrireTia driver = new PrireTia.PrireTia();
        PrireTiaInitResult init = driver.Initialize(settings);
        // ChduDriver is a static property read after Initialize, and it may be null, hence the
        // null test below.
        ChduDriver chdu = PrireTia.PrireTia.ChduDriver;
        // Setup runs only when Initialize failed on a connected CHDU with no used blocks; any
        // other failure goes straight to the report and ends with exit code 1.
        if (!init.OK && chdu != null && chdu.IsConnected && chdu.GetUsedBlockCount() == 0)
        {
            Console.WriteLine("New CHDU {0}: writing the start block, the auth and the identity data", chdu.GetSerialNumber());
            // The start block is built from the serial number and the used-block count, which is 0
            // in this branch; start block, auth data and identity are written in that order.
            chdu.WriteBytes(EMessageType.StartCHDU, InitializationDriverData.Create(chdu.GetSerialNumber(), chdu.GetUsedBlockCount()).GetBytes(), false);
            driver.SetAuthDataFromFile(Path.Combine(data, "auth.xml"), KeyStorePassword);
            // The result of SetAuthDataFromFile is not kept; the identity call's result replaces
            // init and so decides the check below.
            init = driver.SetIdentityDataFromFile(Path.Combine(data, "identity.xml"));
        }
        Console.WriteLine("Initialize: OK={0} error={1} warning={2} {3}", init.OK, init.ErrorCode, init.WarningCode, init.Message);
        if (!init.OK)
            return 1;

        PrireTiaSendResult result = driver.SendReceipt(new PrireTiaSendRequest { DataXml = File.ReadAllText(args[2]), Print = PrireTiaPrintOptions.ToPrinter });
        Console.WriteLine("Receipt id: {0}", result.ReceiptId);
        Console.WriteLine("QR: {0}", result.QRCode);
        Console.WriteLine("Error: {0} {1}", result.ErrorCode, result.ErrorMessage);
        Console.WriteLine("Warning: {0} {1}", result.WarningCode, result.WarningMessage);
        Console.WriteLine("Printed on the CHDU printer: {0}", Path.Combine(workDir, "printer.bin"));
        chdu.StopDevice();
        // ErrorCode 0 and ErrorCode 1002 both give exit code 0; any other code gives 1.
        return result.ErrorCode == 0 || result.ErrorCode == 1002 ? 0 : 1;
    }
}
