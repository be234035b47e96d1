/*
 * Holds print templates keyed by their Type, loaded from the xml files of one directory.
 * LoadFromDirectory matches print_settings.xml case-insensitively and loads it into Settings.
 * Every other xml file becomes a PrintDefinition. A duplicate type throws, and so does a directory
 * without a settings file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace PrireTia.Print
{
    public class PrintDefinitions : Dictionary<string, PrintDefinition>
    {
        public PrintSettings Settings { get; set; }
        public void LoadFromDirectory(string path)
        {
            DirectoryInfo di = new DirectoryInfo(path);
            foreach (FileInfo fi in di.GetFiles("*.xml"))
            {
                string upperFilename = fi.Name.ToUpper();
                if (upperFilename == "PRINT_SETTINGS.XML")
                {
                    // Uloz print settings
                    Settings = new PrintSettings(File.ReadAllText(fi.FullName));
                }
                else
                {
                    PrintDefinition pd = new PrintDefinition(fi.FullName, File.ReadAllText(fi.FullName));
                    // Store it.
                    if (this.ContainsKey(pd.Type)) // Duplikoval sa typ!
                    {
                        string firstFilename = this[pd.Type].FileName;
                        throw new PrireTiaException((int)PrireTiaErrorCode.PrintEngine.DuplicateDefinitionFile, "Duplicitný definičný súbor pre typ " + pd.Type + "(" + upperFilename + " vs " + firstFilename + ")");
                    }

                    this.Add(pd.Type, pd);
                }
            }
            // This check runs only after the loop, so a directory with templates but no
            // print_settings.xml still reads and adds them before it throws.
            if (Settings == null)
            {
                throw new PrireTiaException((int)PrireTiaErrorCode.PrintEngine.MissingSettingsFile, "Chýba definičný súbor print_settings.xml");
            }
        }
        public string GetTemplateFromResources(string fileName)
        {
            string content = String.Empty;
            // Reads an embedded resource whose name starts with
            // PrireTia.Resources.PrintDefinitions. If no such resource exists, the stream is null
            // and the StreamReader constructor throws ArgumentNullException.
            using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("PrireTia.Resources.PrintDefinitions." + fileName))
            {
                using (StreamReader sr = new StreamReader(s))
                {
                    content = sr.ReadToEnd();
                }
            }
            return content;
        }
        public PrintDefinition GetUnsentDefinition(string type)
        {
            // Example: type PD looks up UNSENT_PD.
            string unsentType = "UNSENT_" + type;
            if (ContainsKey(unsentType))
            {
                return this[unsentType];
            }
            throw new PrireTiaException((int)PrireTiaErrorCode.PrintEngine.DefinitionNotExist, "Neexistuje definícia pre typ " + unsentType);
        }
    }
}
