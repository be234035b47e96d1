/*
 * Exercises ConfigFileChdu against a new file in a fresh test folder. Constructing it creates the
 * file and exposes defaults. Values written through SetValue are read back by a second instance on
 * the same path. Encrypted values come back only with the password they were written with.
 */
using System.IO;
using System.IO.Ports;
using System.Linq;
using PrireTia.CHDU;
using Xunit;

namespace PrireTia.Tests
{
    public class ConfigFileTests
    {
        [Fact]
        public void NewConfigGivesDefaultsAndKeepsSetValues()
        {
            string path = Path.Combine(TestData.NewFolder(), "driver.config");
            // The file does not exist yet, so the constructor writes it, which is why File.Exists
            // holds before any SetValue call.
            ConfigFileChdu config = new ConfigFileChdu(path);
            Assert.True(File.Exists(path));
            Assert.Equal(115200, config.GetBaudRate());
            Assert.Equal(Parity.None, config.GetParity());
            Assert.Equal(500, config.GetBlockSize());
            Assert.Equal(-1, config.GetPrinterBaudRate());

            config.SetValue("/EKasaDriver/Chdu/Inicialization/Port/PortName", "/dev/ttyCHDU");
            config.SetValue("/EKasaDriver/Chdu/Inicialization/Port/Parity", "even");
            config.SetValue("/EKasaDriver/Chdu/Inicialization/Port/StopBits", "Two");
            config.SetValue("/EKasaDriver/Chdu/Inicialization/Advanced/Mode/Fast", "1");

            ConfigFileChdu reread = new ConfigFileChdu(path);
            Assert.Equal("/dev/ttyCHDU", reread.GetPortName());
            Assert.Equal(Parity.Even, reread.GetParity());
            Assert.Equal(StopBits.Two, reread.GetStopBits());
            Assert.Equal("Fast", reread.GetValues("/EKasaDriver/Chdu/Inicialization/Advanced/Mode").Single().Key);

            // A relative key such as "Note" ends up under /EKasaDriver. Setting it twice keeps a
            // single value, the later one.
            reread.SetValue("Note", "a");
            reread.SetValue("Note", "b");
            Assert.Equal("b", reread.GetValue("/EKasaDriver/Note"));

            reread.Remove("/EKasaDriver/Chdu/Inicialization/Port/Parity");
            // After Remove, a plain ConfigFile on the same path returns an empty string for the
            // missing key rather than throwing.
            Assert.Equal(string.Empty, new ConfigFile(path).GetValue("/EKasaDriver/Chdu/Inicialization/Port/Parity"));
        }

        [Fact]
        public void CryptedValueNeedsItsPassword()
        {
            string path = Path.Combine(TestData.NewFolder(), "driver.config");
            ConfigFileChdu config = new ConfigFileChdu(path);
            config.SetCryptValue("/EKasaDriver/Chdu/Cache/Pin", "12#34", "heslo");

            Assert.DoesNotContain("12#34", File.ReadAllText(path));
            Assert.Equal("12#34", config.GetDecryptValue("/EKasaDriver/Chdu/Cache/Pin", "heslo"));
            // A wrong password yields an empty string, not an exception.
            Assert.Equal(string.Empty, config.GetDecryptValue("/EKasaDriver/Chdu/Cache/Pin", "ine"));
        }
    }
}
