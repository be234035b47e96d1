using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;

namespace PrireTia.CHDU
{
    /// <summary>
    /// XML settings file that is loaded lazily and written back to disk after every successful
    /// change.
    /// </summary>
    public class ConfigFile
    {
        #region Fields

        private XmlDocument configuration;

        #endregion

        #region Constructors

        public ConfigFile(string fileName) : this(fileName, false)
        { }

        public ConfigFile(string fileName, bool createDefault)
        {
            // With no name given, the file sits next to this assembly with a .config extension.
            if (string.IsNullOrEmpty(fileName))
                fileName = Path.ChangeExtension(GetType().Assembly.Location, "config");

            // The base CreateDefaultConfig writes nothing, so a missing file stays missing unless
            // a subclass creates it, and loading then fails.
            if (!File.Exists(fileName))
                CreateDefaultConfig(fileName);

            ConfigPath = fileName;
            // Clearing the cache forces the next read of Config to load from ConfigPath.
            Config = null;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Полный путь к xml-файлу конфигурации драйвера
        /// </summary>
        public string ConfigPath { get; private set; }

        /// <summary>
        /// Конфигурация
        /// </summary>
        private XmlDocument Config
        {
            get
            {
                // A failed load leaves the cache null, so every later access tries the file again
                // and callers see null.
                if (configuration == null)
                {
                    try { configuration = Load(); }
                    catch (Exception) { }
                }

                return configuration;
            }
            set { configuration = value; }
        }
        #endregion

        #region Private methods

        private XmlDocument Load()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(ConfigPath);
            return doc;
        }

        private XmlDocument LoadFromString(string xmlData)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlData);
            return doc;
        }

        protected virtual bool CreateDefaultConfig(string fileName)
        {
            return true;
        }

        private XmlNode GetNode(string key)
        {
            XmlNode ret = null;
            try { ret = Config.SelectSingleNode(key); }
            catch (Exception) { }

            return ret;
        }
        private XmlNodeList GetNodes(string key)
        {
            XmlNodeList ret = null;
            try { ret = Config.SelectNodes(key); }
            catch (Exception) { }

            return ret;
        }
        #endregion

        /// <summary>
        /// Возвращает параметр из первого узла по указанному пути
        /// </summary>
        public string GetValue(string key)
        {
            string ret = string.Empty;

            // A missing node, bad XPath or unloaded file all return an empty string. The text is
            // returned as SetValue stored it.
            try { ret = Config.SelectSingleNode(key).InnerText; }
            catch (Exception) { }

            return ret;
        }

        /// <summary>
        /// Устанавливает значение параметра, находящегося по указанному пути
        /// </summary>
        public void SetValue(string key, string value)
        {
            // Without a loaded document nothing can be written, and the call returns silently.
            if (Config == null)
                return;

            bool isChanged = false;
            try
            {
                // Key is an XPath whose last segment is the element holding the value, e.g.
                // "Root/Port/Name" gives parent "Root/Port" and element "Name".
                if (key.Contains("/"))
                {
                    string keyNode = key.Substring(0, key.LastIndexOf('/'));
                    string keyValue = key.Substring(key.LastIndexOf('/') + 1);

                    XmlNode node = GetNode(keyNode);
                    if (node != null)
                    {
                        XmlNode domNodeValue = node.SelectSingleNode(keyValue);
                        if (domNodeValue != null)
                        {
                            domNodeValue.InnerText = value;
                        }
                        else
                        {
                            // A missing leaf under an existing parent is created.
                            XmlNode addValue = Config.CreateNode(XmlNodeType.Element, keyValue, string.Empty);
                            addValue.InnerText = value;
                            node.AppendChild(addValue);
                        }

                        isChanged = true;
                    }
                    else
                    {
                        // Проверяем объекты для создания
                        bool isFindNode = true;

                        // Разбиваем строку пути на узлы
                        IList<string> keysPath = key.Split('/').ToList();
                        // Leading slashes yield empty segments, which are dropped so "/Root/A/B"
                        // reads as Root, A, B.
                        while (keysPath.Count > 0 && string.IsNullOrEmpty(keysPath[0]))
                            keysPath.RemoveAt(0);  // Пропуск пустого узла

                        // Missing paths are built only when they start at the document element and
                        // have at least one level below it.
                        if (keysPath.Count > 1 && keysPath[0] == Config.DocumentElement.Name)
                        {
                            // Проверка и создаём, если необходимо segment path
                            XmlNode nodeNext = Config.DocumentElement;
                            for (int i = 1; i < keysPath.Count - 1; i++)
                            {
                                if (!string.IsNullOrEmpty(keysPath[i]))
                                {
                                    XmlNodeList nodeList = null;
                                    // Once one segment has been created its children cannot exist,
                                    // so searching stops and the remaining segments are created.
                                    if (isFindNode)
                                    {
                                        nodeList = nodeNext.SelectNodes(keysPath[i]);
                                    }

                                    if (nodeList != null && nodeList.Count > 0)
                                    {
                                        nodeNext = nodeList[0];
                                    }
                                    else
                                    {
                                        // запрещаем далььнейший поиск нового, так как он будет создавать новый
                                        isFindNode = false;
                                        // node path not found, segment make and return new
                                        XmlNode addSegment = Config.CreateNode(XmlNodeType.Element, keysPath[i], string.Empty);
                                        nodeNext.AppendChild(addSegment);
                                        nodeNext = addSegment;
                                    }
                                }
                            }

                            // если body node
                            if (nodeNext != null && nodeNext != Config.DocumentElement)
                            {
                                // create node element
                                XmlNode addValue = Config.CreateNode(XmlNodeType.Element, keyValue, string.Empty);
                                addValue.InnerText = value;
                                nodeNext.AppendChild(addValue);
                                isChanged = true;
                            }

                        }
                    }
                }
                else
                {
                    // A key without "/" is a child of the root; it is created only when missing.
                    XmlNode domNodeKey = Config.DocumentElement.SelectSingleNode(key);
                    if (domNodeKey == null)
                    {
                        domNodeKey = Config.CreateNode(XmlNodeType.Element, key, string.Empty);
                        Config.DocumentElement.AppendChild(domNodeKey);
                    }
                    domNodeKey.InnerText = value;

                    isChanged = true;
                }

                // The whole document is saved, and every failure, including save errors, is
                // swallowed.
                if (isChanged)
                    Config.Save(ConfigPath);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Unlike SetValue, this method does not catch exceptions, so a missing file or a bad XPath
        /// throws.
        /// </summary>
        public void Remove(string key)
        {
            bool isChanged = false;

            // Удаление Вложенных данных
            if (key.Contains("/"))
            {
                XmlNode node = GetNode(key);
                if (node != null)
                {
                    node.ParentNode.RemoveChild(node);

                    isChanged = true;
                }
            }
            else
            {
                // A key without "/" is looked up relative to the root element.
                XmlNode node = Config.DocumentElement.SelectSingleNode(key);
                if (node != null)
                {
                    Config.DocumentElement.RemoveChild(node);

                    isChanged = true;
                }
            }

            if (isChanged)
                Config.Save(ConfigPath);
        }

        /// <summary>
        /// Возвращает все параметры, находящиеся по указанному пути
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> GetValues(string key)
        {
            // Enumeration is deferred; the node is looked up only when the caller iterates.
            XmlNode node = GetNode(key);
            if (node != null)
            {
                foreach (XmlNode child in node.ChildNodes)
                {
                    yield return new KeyValuePair<string, string>(child.Name, child.InnerText);
                }
            }
        }

        /// <summary>
        /// Получает значение из конфигурации и для получения реального значения производит его дешифровку
        /// </summary>
        /// <param name="key">Путь к конечному узлу параметра</param>
        /// <param name="cryptKey">Пароль для дешифровки</param>
        public string GetDecryptValue(string key, string cryptKey)
        {
            string value = GetValue(key);
            // A value that fails to decrypt or fails the length check comes back as an empty
            // string.
            return DecryptValue(value, string.Empty, cryptKey);
        }

        /// <summary>
        /// Шифрует значения перед записью в конфигурационный файл, добавляя в начало строки длину шифруемой строки
        /// после дешифрирования из зашифрованного значения выделяется первые символы вплоть до ``#``, создаётся подстрока,
        /// которая дешифрируется, полученное значение сравнивает с указанной в префиксе длинной, если они совпадают, возвращается
        /// результат, если нет, то считается, что дешифрирование не верное
        /// </summary>
        /// <param name="key">Путь для записи</param>
        /// <param name="value">Значение для записи</param>
        /// <param name="cryptKey">Пароль для шифрации</param>
        public void SetCryptValue(string key, string value, string cryptKey)
        {
            SetValue(key, CryptValue(value, cryptKey));
        }

        #region Encrypt/Decrypt

        protected string CryptValue(string value, string cryptKey)
        {
            // A length prefix lets decryption be checked, e.g. "abc" is stored as encrypted
            // "3#abc".
            value = value.Length.ToString() + "#" + value;
            return BFunctions.Encrypt(value, cryptKey);
        }

        protected string DecryptValue(string value, string defaultValue, string cryptKey)
        {
            string ret = defaultValue;

            try
            {
                string val = BFunctions.Decrypt(value, cryptKey);
                int index = val.IndexOf("#");
                // Only the first "#" splits the prefix, so the value itself may contain "#".
                if (index > 0)
                {
                    int length;
                    // A prefix that does not parse or a length that does not match yields
                    // defaultValue, and so does any exception from Decrypt.
                    if (int.TryParse(val.Substring(0, index), out length))
                        ret = (length == val.Substring(index + 1).Length) ? val.Substring(index + 1) : defaultValue;
                }
            }
            catch (Exception) { }

            return ret;
        }

        #endregion
    }
}
