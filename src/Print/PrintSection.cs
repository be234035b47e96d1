using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;
using System.Xml;
using PrireTia.WebClient;

namespace PrireTia.Print
{
    /// <summary>
    /// A part of a template: markup whose parameters {NAME}, {NAME,width} or {NAME,width:format}
    /// are filled from the item, the receipt and the identity, in that order. A positive width
    /// aligns right, a negative one left, and a longer value is cut to the width. The Hide
    /// attribute lists PrintSectionHideMode values; the section is left out when one of them holds.
    /// </summary>
    public class PrintSection
    {
        private static readonly Regex ParamRegex = new Regex(@"\{([A-Za-z_][A-Za-z0-9_]*)(?:,(-?\d+))?(?::([^}]*))?\}");

        private readonly string Content;
        private readonly PrintSectionHideMode Hide;

        /// <summary>
        /// Reads the element the reader stands on and leaves the reader after it.
        /// </summary>
        public PrintSection(XmlTextReader xr)
        {
            string hide = xr.GetAttribute("Hide");
            Hide = string.IsNullOrEmpty(hide) ? PrintSectionHideMode.None : (PrintSectionHideMode)Enum.Parse(typeof(PrintSectionHideMode), hide);
            Content = xr.ReadInnerXml();
        }

        public virtual string GetContent(PrintDefinition pd, DataMessage dataMessage, ReceiptItem receiptItem, IdentityData identityData, PrintSettings printSettings, bool kopia, bool neplatnyDoklad)
        {
            if (IsHidden(dataMessage, identityData))
                return string.Empty;
            return ParamRegex.Replace(Content, m =>
            {
                string format = m.Groups[3].Success ? m.Groups[3].Value : null;
                string value = GetValue(m.Groups[1].Value, format, dataMessage, receiptItem, identityData) ?? string.Empty;
                if (m.Groups[2].Success)
                {
                    int width = int.Parse(m.Groups[2].Value);
                    if (value.Length > Math.Abs(width))
                        value = value.Substring(0, Math.Abs(width));
                    value = width < 0 ? value.PadRight(-width) : value.PadLeft(width);
                }
                return SecurityElement.Escape(value);
            });
        }

        private static string GetValue(string param, string format, DataMessage dataMessage, ReceiptItem receiptItem, IdentityData identityData)
        {
            string value = receiptItem == null ? null : receiptItem.GetParam(param);
            if (value == null && dataMessage != null)
                value = dataMessage.GetParam(param, format);
            if (value == null && identityData != null)
                value = identityData.GetParam(param);
            return value;
        }

        private bool IsHidden(DataMessage dataMessage, IdentityData identityData)
        {
            return (Hide.HasFlag(PrintSectionHideMode.Mobilna) && identityData.JeMobilna)
                || (Hide.HasFlag(PrintSectionHideMode.Stacionarna) && identityData.JeStacionarna)
                || (Hide.HasFlag(PrintSectionHideMode.Platca) && identityData.JePlatca)
                || (Hide.HasFlag(PrintSectionHideMode.Neplatca) && identityData.JeNeplatca)
                || (Hide.HasFlag(PrintSectionHideMode.JeParagon) && dataMessage.JeParagon)
                || (Hide.HasFlag(PrintSectionHideMode.NieJeParagon) && dataMessage.NieJeParagon);
        }

        /// <summary>
        /// The required parameters that the section does not use, separated by commas; empty when
        /// it uses them all.
        /// </summary>
        public string validate(string[] required)
        {
            HashSet<string> used = new HashSet<string>(ParamRegex.Matches(Content).Cast<Match>().Select(m => m.Groups[1].Value));
            return string.Join(", ", required.Where(p => !used.Contains(p)));
        }
    }
}
