/*
 * Parses a cash register's identity XML into company identifiers, a registered address, a
 * business-premises address and cash register data, then exposes them through getters, flag
 * properties and GetParam, which maps print template keys to values. Parsing reads the XML once. A
 * flag set by the OrganizationUnit start tag and cleared by its end tag routes the shared address
 * element names into either the organization-unit fields or the main ones. Construction fails
 * unless both DIC and cash register code were found. DataMessage.SetIdentityData copies the
 * identifiers from here into a receipt.
 */
using System;
using System.Xml;
using System.IO;
using PrireTia.CHDU;

namespace PrireTia.WebClient
{
    /// <summary>
    /// Identity data ekasa objektu
    /// </summary>
    public class IdentityData
    {
        /// <summary>
        /// DIC cislo organizacie
        /// </summary>
        private String dic;
        /// <summary>
        /// ICO cislo organizacie
        /// </summary>
        private String ico;
        /// <summary>
        /// ICDPH cislo organizacie
        /// </summary>
        private String icDph;
        /// <summary>
        /// Obchodne meno organizacie
        /// </summary>
        private String corporateBodyFullName;
        /// <summary>
        /// Obchodne meno prevadzkarne
        /// </summary>
        private String organizationUnitName;
        /// <summary>
        /// Cislo EKASA objektu
        /// </summary>
        private String cashRegisterCode;
        /// <summary>
        /// typ registroveho pokladne
        /// </summary>
        private String cashRegisterType;
        /// <summary>
        /// Krajina
        /// </summary>
        private String country;
        /// <summary>
        /// Obec
        /// </summary>
        private String municipality;
        /// <summary>
        /// Nazov ulice
        /// </summary>
        private String streetName;
        /// <summary>
        /// Cislo budovy
        /// </summary>
        private String buildingNumber;
        /// <summary>
        /// Cislo orientacne
        /// </summary>
        private String propertyRegistrationNumber;
        /// <summary>
        /// psc
        /// </summary>
        private String postalCode;
        /// <summary>
        /// Obec pre miesto podnikania
        /// </summary>
        private String organizationUnitMunicipality;
        /// <summary>
        /// Nazov ulice pre miesto podnikania
        /// </summary>
        private String organizationUnitStreetName;
        /// <summary>
        /// Cislo budovy pre miesto podnikania
        /// </summary>
        private String organizationUnitBuildingNumber;
        /// <summary>
        /// Cislo orientacne pre miesto podnikania
        /// </summary>
        private String organizationUnitPropertyRegistrationNumber;
        /// <summary>
        /// psc pre miesto podnikania
        /// </summary>
        private String organizationUnitPostalCode;
        /// <summary>
        /// Krajina pre miesto podnikania
        /// </summary>
        private String organizationUnitCountry;
        /// <summary>
        /// Logo
        /// </summary>
        public PrireTiaPicture Logo;
        /// <summary>
        /// Vytvori IdentityData
        /// </summary>
        /// <param name="xml">XML ktore sa ma naparsovat na identity data</param>
		public IdentityData(String xml)
        {
            // Any XML or reader error is wrapped as an InputParseError with the message "Identity
            // data"; unlike DataMessage, the XML text is not attached.
            try
            {
                using (var sr = new StringReader(xml))
                {
                    using (var r = new XmlTextReader(sr))
                    {

                        r.WhitespaceHandling = WhitespaceHandling.None;
                        // A null resolver keeps the reader from fetching external entities or
                        // DTDs.
                        r.XmlResolver = null;

                        // True between the OrganizationUnit start and end tags; address elements
                        // read then fill the organizationUnit fields instead of the main address.
                        bool isInOrganizationUnit = false;

                        while (r.Read())
                        {
                            if (r.NodeType == XmlNodeType.Element)
                            {
                                // Elements are matched by local name only, so any namespace prefix
                                // is accepted.
                                switch (r.LocalName)
                                {
                                    case "Dic":
                                        // Steps to the text node; an empty element keeps its own
                                        // empty value, so the next node is not consumed.
                                        if (!r.IsEmptyElement) r.Read();
                                        dic = r.Value;
                                        break;
                                    case "Ico":
                                        if (!r.IsEmptyElement) r.Read();
                                        ico = r.Value;
                                        break;
                                    case "IcDph":
                                        if (!r.IsEmptyElement) r.Read();
                                        icDph = r.Value;
                                        break;
                                    // Only the flag changes here; the unit's child elements are
                                    // handled by the cases below as the loop reaches them.
                                    case "OrganizationUnit":
                                        isInOrganizationUnit = true;
                                        break;
                                    // The name and cash register elements fill the same field
                                    // inside or outside OrganizationUnit; a later occurrence
                                    // overwrites an earlier one.
                                    case "CorporateBodyFullName":
                                        if (!r.IsEmptyElement) r.Read();
                                        corporateBodyFullName = r.Value;
                                        break;
                                    case "OrganizationUnitName":
                                        if (!r.IsEmptyElement) r.Read();
                                        organizationUnitName = r.Value;
                                        break;
                                    case "CashRegisterCode":
                                        if (!r.IsEmptyElement) r.Read();
                                        this.cashRegisterCode = r.Value;
                                        break;
                                    case "CashRegisterType":
                                        if (!r.IsEmptyElement) r.Read();
                                        cashRegisterType = r.Value;
                                        break;
                                    // Each address element below goes to the organization-unit
                                    // copy while the flag is set and to the main address
                                    // otherwise.
                                    case "PropertyRegistrationNumber":
                                        if (!r.IsEmptyElement) r.Read();
                                        if (isInOrganizationUnit)
                                        {
                                            organizationUnitPropertyRegistrationNumber = r.Value;
                                        }
                                        else
                                        {
                                            propertyRegistrationNumber = r.Value;
                                        }
                                        break;
                                    // Country follows the same routing: inside OrganizationUnit it
                                    // becomes the business-premises country.
                                    case "Country":
                                        if (!r.IsEmptyElement) r.Read();
                                        if (isInOrganizationUnit)
                                        {
                                            organizationUnitCountry = r.Value;
                                        }
                                        else
                                        {
                                            country = r.Value;
                                        }
                                        break;
                                    case "Municipality":
                                        if (!r.IsEmptyElement) r.Read();
                                        if (isInOrganizationUnit)
                                        {
                                            organizationUnitMunicipality = r.Value;
                                        }
                                        else
                                        {
                                            municipality = r.Value;
                                        }
                                        break;
                                    case "StreetName":
                                        if (!r.IsEmptyElement) r.Read();
                                        if (isInOrganizationUnit)
                                        {
                                            organizationUnitStreetName = r.Value;
                                        }
                                        else
                                        {
                                            streetName = r.Value;
                                        }
                                        break;
                                    case "BuildingNumber":
                                        if (!r.IsEmptyElement) r.Read();
                                        if (isInOrganizationUnit)
                                        {
                                            organizationUnitBuildingNumber = r.Value;
                                        }
                                        else
                                        {
                                            buildingNumber = r.Value;
                                        }
                                        break;
                                    case "PostalCode":
                                        if (!r.IsEmptyElement) r.Read();
                                        if (isInOrganizationUnit)
                                        {
                                            organizationUnitPostalCode = r.Value;
                                        }
                                        else
                                        {
                                            postalCode = r.Value;
                                        }
                                        break;
                                }
                            }
                            else if (r.NodeType == XmlNodeType.EndElement)
                            {
                                // Leaving OrganizationUnit sends later address elements back to
                                // the main address fields.
                                if (r.LocalName == "OrganizationUnit")
                                {
                                    isInOrganizationUnit = false;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new PrireTiaWebClientException(
                    PrireTiaErrorCode.WebClient.InputParseError,
                    "Identity data", e);
            }

            // This check is outside the try, so it throws PrireTiaException directly instead of a
            // wrapped web client exception; an empty Dic or CashRegisterCode element counts as
            // missing.
            if (string.IsNullOrEmpty(dic) || string.IsNullOrEmpty(cashRegisterCode))
            {
                throw new PrireTiaException((int)PrireTiaErrorCode.WebClient.InputParseError,
                                    "Nesprávne nainicializované Identity data");
            }
        }

        /// <summary>
        /// OP keys read the main address, MD keys the organization-unit address, and any unknown
        /// key gives null.
        /// </summary>
        public string GetParam(string param)
        {
            switch (param)
            {
                case "DKP":
                    return cashRegisterCode;
                case "ICO":
                    return ico;
                case "DIC":
                    return dic;
                case "ICDPH":
                    return icDph;
                case "OP_NAZOV":
                    return corporateBodyFullName;
                case "OP_ULICA":
                    // Joins the two numbers with a slash and trims slashes and spaces from both
                    // ends: street Hlavna with numbers 12 and 3 gives "Hlavna 12/3", with only
                    // building number 3 gives "Hlavna 3", and with neither gives "Hlavna " with a
                    // trailing space.
                    return streetName + " " + (propertyRegistrationNumber + "/" + buildingNumber).Trim(new char[]{'/',' '});
                case "OP_MESTO":
                    return municipality;
                case "OP_PSC":
                    return postalCode;
                case "OP_KRAJINA":
                    return country;
                case "MD_NAZOV":
                    return organizationUnitName;
                case "MD_ULICA":
                    // Same joining and trimming rule as OP_ULICA, applied to the organization-unit
                    // street and numbers.
                    return organizationUnitStreetName + " " + (organizationUnitPropertyRegistrationNumber + "/" + organizationUnitBuildingNumber).Trim(new char[]{'/',' '});
                case "MD_MESTO":
                    return organizationUnitMunicipality;
                case "MD_PSC":
                    return organizationUnitPostalCode;
                case "MD_KRAJINA":
                    return organizationUnitCountry;
                // Appends the flags in a fixed order; because each pair is mutually exclusive, the
                // result names one VAT status and one register kind, such as "PLATCA DPH
                // STACIONARNA" or "NEPLATCA DPH MOBILNA".
                case "DEBUG":
                    return (JePlatca ? "PLATCA DPH " : String.Empty)
                        + (JeNeplatca ? "NEPLATCA DPH " : String.Empty)
                        + (JeMobilna ? "MOBILNA" : String.Empty)
                        + (JeStacionarna ? "STACIONARNA" : String.Empty);
                default:
                    return null;
            }
        }

        /// <summary>
        /// A non-empty IC DPH marks a VAT payer; JeNeplatca is its exact negation.
        /// </summary>
        public bool JePlatca
        {
            get { return !String.IsNullOrEmpty(icDph); }
        }

        public bool JeNeplatca
        {
            get { return String.IsNullOrEmpty(icDph); }
        }

        /// <summary>
        /// Only the exact text PORTABLE counts as mobile; any other value, including null, counts
        /// as stationary through JeStacionarna.
        /// </summary>
        public bool JeMobilna
        {
            get { return this.cashRegisterType == "PORTABLE"; }
        }

        public bool JeStacionarna
        {
            get { return this.cashRegisterType != "PORTABLE"; }
        }

        /// <summary>
        /// After construction dic and cashRegisterCode are never null or empty, since the
        /// constructor throws otherwise and no setters exist.
        /// </summary>
        public string getDic()
        {
            return dic;
        }

        public String getIco()
        {
            return ico;
        }

        /// <summary>
        /// Null or empty when the XML had no IcDph element, which makes JePlatca false.
        /// </summary>
        public String getIcDph()
        {
            return icDph;
        }

        public String getCorporateBodyFullName()
        {
            return corporateBodyFullName;
        }

        public String getOrganizationUnitName()
        {
            return organizationUnitName;
        }

        public String getCashRegisterCode()
        {
            return cashRegisterCode;
        }

        /// <summary>
        /// Holds the raw CashRegisterType text that JeMobilna and JeStacionarna compare against
        /// PORTABLE.
        /// </summary>
        public String getCashRegisterType()
        {
            return cashRegisterType;
        }

        public String getCountry()
        {
            return country;
        }

        public String getMunicipality()
        {
            return municipality;
        }

        public String getStreetName()
        {
            return streetName;
        }

        public String getBuildingNumber()
        {
            return buildingNumber;
        }

        public String getPropertyRegistrationNumber()
        {
            return propertyRegistrationNumber;
        }

        public String getPostalCode()
        {
            return postalCode;
        }
    }
}
