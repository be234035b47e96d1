/*
 * Converts between DateTime and two text forms, the request pattern yyyy-MM-dd'T'HH:mm:sszzz and
 * the display pattern d.M.yyyy H:mm:ss. Parsing uses ParseExact, which throws FormatException on
 * text that does not fit.
 */
using System;
using System.Globalization;

namespace PrireTia.WebClient
{
	public class MessageUtils
	{
		public static DateTime getDatetimeFromNormalizedString(String time)
		{
			return DateTime.ParseExact(time, "yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.CurrentCulture);
		}
		public static String getDatetimeAsNormalizedString(DateTime time)
		{
			String result = time.ToString("yyyy-MM-dd'T'HH:mm:sszzz");
			// zzz appends a 6-character offset such as +05:30 after 19 characters of date and
			// time. Keeping 22 characters and appending :00 turns it into +05:00.
			result = result.Substring(0, 22) + ":00";
			return result;
		}
		public static String getDatetimeAsNormalizedString()
		{
			return getDatetimeAsNormalizedString(DateTime.Now);
		}
		public static long getNormalizedDatetimeAsLong(String dttm)
		{
			throw new Exception("Neimplementovane");
		}
		public static String getNormalizedDatetimeAsString(String dttm)
		{
			return DateTime.ParseExact(dttm, "yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.CurrentCulture).ToString("d.M.yyyy H:mm:ss");
		}
		public static String getDatetimeAsString(DateTime time)
		{
			return time.ToString("d.M.yyyy H:mm:ss");
		}

		public static String getDatetimeAsString()
		{
			return getDatetimeAsString(DateTime.Now);

		}
	}
}
