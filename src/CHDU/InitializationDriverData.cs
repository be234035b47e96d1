using System;
using System.Xml.Serialization;

namespace PrireTia.CHDU
{
    /// <summary>
    /// Данные для инициализации ЧДУ драйвера
    /// </summary>
    [Serializable()]
    [XmlRoot("CHDU")]
    public class InitializationDriverData
    {
        #region Constructors
        public InitializationDriverData()
        {
            Date = DateTime.Now;
        }
        #endregion

        #region Properties
        /// <summary>
        /// ID блока
        /// </summary>
        [XmlIgnore]
        public Int64 BlockID { get; set; }

        /// <summary>
        /// Ключ для подтверждения динициализации
        /// </summary>
        [XmlElement("KEY")]
        public string Key { get; set; }

        /// <summary>
        /// Дата инициализации
        /// </summary>
        [XmlElement("DT")]
        public DateTime Date { get; set; }
        #endregion

        #region Public methods
        /// <summary>
        /// Проверяет ключ инициализции
        /// </summary>
        /// <param name="passwd">Пароль</param>
        public bool IsValidKey(string passwd)
        {
            /*Ключ, должен быть равен пройденному количеству последнего блока, после инициализации + пароль*/
            if (!string.IsNullOrEmpty(Key))
            {
                // The decrypted key is expected to read "{BlockID - 1}#{password}".
                string[] chduKey = BFunctions.Decrypt(Key, passwd).Split('#');

                if (chduKey.Length >= 2)
                {
                    // BlockID must be set to match the blockCount used in Create, or the check
                    // fails.
                    if (chduKey[0] != (BlockID - 1).ToString())
                        return false;

                    // A password containing "#" is split into pieces, so this comparison fails for
                    // it.
                    if (chduKey[1] != passwd)
                        return false;

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Создаёт инициализирующую структуру
        /// </summary>
        public static InitializationDriverData Create(string passwd, Int64 blockCount)
        {
            InitializationDriverData init = new InitializationDriverData();
            init.Date = DateTime.Now;

            /*Ключ, должен быть равен пройденному количеству последнего блока, после инициализации + пароль*/
            init.Key = BFunctions.Encrypt((blockCount - 1) + "#" + passwd, passwd);

            return init;
        }

        /// <summary>
        /// Преобразует этот объект в массив байт
        /// </summary>
        public byte[] GetBytes()
        {
            return BConvert.GetObjectBytes(this);
        }

        #endregion
    }
}
