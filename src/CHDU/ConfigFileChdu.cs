namespace PrireTia.CHDU {
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.IO.Ports;
	using System.Linq;
	using System.Text;
	using System.Xml.XPath;
	using global::PrireTia;

	/// <summary>
	/// Provides a strongly-typed class for accessing the CHDU specific configuration items.
	/// </summary>
	public class ConfigFileChdu : ConfigFile {

		#region Constructors (1) 

		/// <summary>
		/// Initializes a new instance of the <see cref="ConfigFileChdu"/> class.
		/// </summary>
		/// <param name="fileName">The complete absolute path to the config file.</param>
		public ConfigFileChdu(string fileName)
			: base(fileName, true) {
		}

		#endregion Constructors 

		#region Methods (14) 

		// Protected Methods (1) 

		/// <summary>
		/// Creates the default config at the specified file.
		/// </summary>
		/// <param name="fileName">The complete absolute path to the config file.</param>
		protected override bool CreateDefaultConfig(string fileName) {
			bool result = false;
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			// The element names here, including "Inicialization", must match the XPath used by the
			// getters. The sections are left empty, so every getter returns its built-in default.
			sb.AppendLine("<EKasaDriver>");
			sb.AppendLine("  <Chdu>");
			sb.AppendLine("    <Inicialization>");
			sb.AppendLine("      <Port>");
			sb.AppendLine("      </Port>");
			sb.AppendLine("      <Printer>");
			sb.AppendLine("      </Printer>");
			sb.AppendLine("      <EBox>");
			sb.AppendLine("      </EBox>");
			sb.AppendLine("    </Inicialization>");
			sb.AppendLine("    <Cache>");
			sb.AppendLine("    </Cache>");
			sb.AppendLine("  </Chdu>");
			sb.AppendLine("</EKasaDriver>");
			try {
				// This overwrites any existing file; any failure is swallowed and reported only as
				// false.
				using (TextWriter tw = new StreamWriter(fileName, false)) {
					tw.Write(sb.ToString());
				}
				result = true;
			} catch (Exception) {
			}
			return result;
		}

		// Public Methods (13) 

		/// <summary>
		/// Determines whether the string is like the comparison text using the specified the comparison type.
		/// </summary>
		/// <param name="input">The string instance.</param>
		/// <param name="compareText">The text to compare with.</param>
		/// <param name="comparisonType">Type of the comparison.</param>
		/// <returns></returns>
		public bool LikeString(string input, string compareText, StringComparison comparisonType) {
			// A leading '%' makes the pattern match the end of the input, a trailing one the
			// start, and both any substring. For example, "Silicon Labs%" matches "Silicon Labs
			// CP210x USB to UART Bridge (COM3)".
			bool startPercent = compareText.StartsWith("%");
			bool endPercent = compareText.EndsWith("%");
			if (startPercent) {
				compareText = compareText.Substring(1);
			}
			if (endPercent && compareText.Length > 0) {
				compareText = compareText.Substring(0, compareText.Length - 1);
			}
			if (startPercent && endPercent) {
				return input.IndexOf(compareText, comparisonType) >= 0;
			} else if (startPercent) {
				return input.EndsWith(compareText, comparisonType);
			} else if (endPercent) {
				return input.StartsWith(compareText, comparisonType);
			}
			return input.Equals(compareText, comparisonType);
		}

		/// <summary>
		/// Gets the port description.
		/// </summary>
		/// <returns></returns>
		public string GetPortDescription() {
			string result = GetValue("/EKasaDriver/Chdu/Inicialization/Port/PortDescription");
			if (string.IsNullOrEmpty(result)) {
				result = "Silicon Labs CP210x USB to UART Bridge";
			}
			return result;
		}

		/// <summary>
		/// Gets the name of the port.
		/// </summary>
		/// <returns></returns>
		public string GetPortName() {
			string result = GetValue("/EKasaDriver/Chdu/Inicialization/Port/PortName");
			// An empty value or "default" (any case) means the port is looked up by its
			// description instead of being named.
			if (string.IsNullOrEmpty(result) || result.Equals("default", StringComparison.CurrentCultureIgnoreCase)) {
				string description = this.GetPortDescription();
				foreach (PortDeviceInfo device in Devices.GetSerialDevices()) {
					// Only the first device whose description matches is used; if none matches,
					// the empty or "default" value is returned unchanged.
					if (LikeString(device.Description, description, StringComparison.CurrentCultureIgnoreCase)) {
						return device.DeviceID;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Gets the baud rate.
		/// </summary>
		/// <returns></returns>
		public int GetBaudRate() {
			int baudRate;
			// A missing or non-numeric value falls back to the default. A parsed value is returned
			// without any range check, so zero or negative numbers pass through.
			if (int.TryParse(GetValue("/EKasaDriver/Chdu/Inicialization/Port/BaudRate"), out baudRate)) {
				return baudRate;
			}
			return 115200;
		}

		/// <summary>
		/// Gets the stop bits.
		/// </summary>
		/// <returns></returns>
		public StopBits GetStopBits() {
			return BConvert.ConvertToEnum(GetValue("/EKasaDriver/Chdu/Inicialization/Port/StopBits"), StopBits.One);
		}

		/// <summary>
		/// Gets the parity.
		/// </summary>
		/// <returns></returns>
		public Parity GetParity() {
			return BConvert.ConvertToEnum(GetValue("/EKasaDriver/Chdu/Inicialization/Port/Parity"), Parity.None);
		}

		/// <summary>
		/// Gets the data bits.
		/// </summary>
		/// <returns></returns>
		public int GetDataBits() {
			int dataBits;
			if (int.TryParse(GetValue("/EKasaDriver/Chdu/Inicialization/Port/DataBits"), out dataBits)) {
				return dataBits;
			}
			return 8;
		}

		/// <summary>
		/// Gets the read timeout.
		/// </summary>
		/// <returns></returns>
		public int GetReadTimeout() {
			int readTimeout;
			if (int.TryParse(GetValue("/EKasaDriver/Chdu/Inicialization/Port/ReadTimeout"), out readTimeout)) {
				return readTimeout;
			}
			return 200;
		}

		/// <summary>
		/// Gets the write timeout.
		/// </summary>
		/// <returns></returns>
		public int GetWriteTimeout() {
			int writeTimeout;
			if (int.TryParse(GetValue("/EKasaDriver/Chdu/Inicialization/Port/WriteTimeout"), out writeTimeout)) {
				return writeTimeout;
			}
			// -1 equals SerialPort.InfiniteTimeout, so writes wait without limit when no value is
			// set.
			return -1;
		}

		/// <summary>
		/// Gets the printer's baud rate.
		/// </summary>
		/// <returns></returns>
		public int GetPrinterBaudRate() {
			int baudRate;
			if (int.TryParse(GetValue("/EKasaDriver/Chdu/Inicialization/Printer/BaudRate"), out baudRate)) {
				return baudRate;
			}
			// -1 is returned when no integer is configured.
			return -1;
		}

        /// <summary>
        /// Gets if the printer should be check.
        /// </summary>
        /// <returns></returns>
        public int GetPrinterCheckReady() {
            int check;
            if (int.TryParse(GetValue("/EKasaDriver/Chdu/Inicialization/Printer/CheckReady"), out check)) {
                return check;
            }
            return -1;
        }

		/// <summary>
		/// Gets the size of the block - the maximum data size to be transfered via SetBlock/GetBlock commands.
		/// </summary>
		/// <returns></returns>
		public int GetBlockSize() {
			int blockSize;
			if (int.TryParse(GetValue("/EKasaDriver/Chdu/Inicialization/EBox/BlockSize"), out blockSize)) {
				return blockSize;
			}
			return 500;
		}

		/// <summary>
		/// Gets the advanced initializations.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<KeyValuePair<string, string>> GetAdvancedInitializations() {
			// This runs lazily, so the config is read only when the result is enumerated.
			foreach (var item in GetValues("/EKasaDriver/Chdu/Inicialization/Advanced")) {
				yield return item;
			}
		}

		#endregion Methods 
	}
}
