using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PrireTia.Tools;

namespace PrireTia.CHDU
{
    /// <summary>
    /// Conversions between the device's bytes and the driver's values. Numbers inside commands and
    /// replies are big-endian; stored objects are compact XML in UTF-8.
    /// </summary>
    public static class BConvert
    {
        public static long BytesToLong(IEnumerable<byte> bytes)
        {
            long value = 0;
            foreach (byte b in bytes)
                value = (value << 8) | b;
            return value;
        }

        public static byte[] LongToBytes(long value, int count)
        {
            byte[] bytes = new byte[count];
            for (int i = count - 1; i >= 0; i--, value >>= 8)
                bytes[i] = (byte)(value & 0xFF);
            return bytes;
        }

        public static uint BytesToInt(byte[] bytes)
        {
            return (uint)BytesToLong(bytes);
        }

        public static byte[] IntToBytes(uint value, int count)
        {
            return LongToBytes(value, count);
        }

        public static string BytesToString(IEnumerable<byte> bytes)
        {
            return Encoding.UTF8.GetString(bytes.ToArray());
        }

        /// <summary>
        /// The object as XML without declaration, namespaces or indentation, so a stamp fits in
        /// one block.
        /// </summary>
        public static byte[] GetObjectBytes(object o)
        {
            return Encoding.UTF8.GetBytes(StringSerializer.Serialize(o, true));
        }

        /// <summary>
        /// Empty data gives null; data that is not the type's XML throws.
        /// </summary>
        public static object GetObject(List<byte> data, Type type)
        {
            if (data == null || data.Count == 0)
                return null;
            return StringSerializer.Deserialize(BytesToString(data), type);
        }

        public static T ConvertToEnum<T>(string value, T defaultValue) where T : struct
        {
            T result;
            return Enum.TryParse(value, true, out result) ? result : defaultValue;
        }

        /// <summary>
        /// Hex, Decimal and Binary write every byte followed by the separator; Text writes the
        /// bytes as UTF-8 text.
        /// </summary>
        public static string BytesToSaveOptionMode(byte[] bytes, string separator, EChduSaveOptionsMode mode)
        {
            if (mode == EChduSaveOptionsMode.Text)
                return BytesToString(bytes);

            StringBuilder sb = new StringBuilder();
            foreach (byte b in bytes)
            {
                if (mode == EChduSaveOptionsMode.Decimal)
                    sb.Append(b.ToString());
                else if (mode == EChduSaveOptionsMode.Binary)
                    sb.Append(Convert.ToString(b, 2).PadLeft(8, '0'));
                else
                    sb.Append(b.ToString("X2"));
                sb.Append(separator);
            }
            return sb.ToString();
        }
    }
}
