/*
 * Key strings for configuration sections and settings, kept in one class so every reader spells
 * them alike. As const values they are copied into the code that uses them, so changing one means
 * rebuilding that code. The string value, not the field name, is the text any lookup compares, and
 * several values do not match their field names.
 */
namespace PrireFen.Tools.Config
{
	public class ConstConfig
	{
		/// <summary>
		/// Casing is not uniform: some values are mixed case and most are upper case, so a new key
		/// has to match the exact text that is stored.
		/// </summary>
		public const string UserDetails = "UserDetails";
		public const string UserName = "UserName";
		/// <summary>
		/// NTLogin maps to the all upper-case NTLOGIN.
		/// </summary>
		public const string NTLogin = "NTLOGIN";
		public const string Config = "CONFIG";
		/// <summary>
		/// Contains a space, as ValidComponents does below.
		/// </summary>
		public const string UserSettings = "USER SETTINGS";
		public const string Tracking = "TRACKING";
		public const string Database = "DATABASE";
        public const string FlashDatabase = "FLASHDATABASE";
		public const string DataSource = "DATASOURCE";
		public const string InitialCatalog = "INITIALCATALOG";
		public const string LogButton = "LOGBUTTON";
		public const string LogButtonList = "LOGBUTTONLIST";
        public const string LogManager = "LOGMANAGER";
        public const string LogFile = "LOGFILE";
		public const string CDSSocket = "CDSSOCKET";
		public const string RiskSocket = "RISKSOCKET";
		public const string SaveLayoutOnExit = "SAVELAYOUTONEXIT";
        /// <summary>
        /// These three cleanup keys are mixed case, unlike the upper-case keys around them.
        /// </summary>
        public const string CleanupAutoCleanDate = "CleanupAutoCleanDate";
        public const string CleanupCutOffDate = "CleanupCutOffDate";
        public const string CleanupCutOffSize = "CleanupCutOffSize";
		public const string IMMRoleDate = "IMMRoleDate";
		public const string AllowOverrideBook = "AllowOverrideBook";
		public const string AllowOverridePricing = "AllowOverridePricing";
		public const string SendDiscountFactors = "SendDiscountFactors";
		public const string DefBndOTRSubject = "DefBndOTRSubject";
		public const string DefBndOTRType = "DefBndOTRType";
		public const string DefCDSOTRSubject = "DefCDSOTRSubject";
		public const string DefCDSOTRType = "DefCDSOTRType";
		public const string BondPricingSocket = "BONDPRICINGSOCKET";
		public const string BondPriceRefSocket = "BONDPRICEREFSOCKET";
		public const string BondPositionSocket = "BONDPOSITIONSOCKET";
		public const string MarketDataSocket = "MARKETDATASOCKET";

		public const string ValidComponents = "VALID COMPONENTS";

		/// <summary>
		/// These five values are the field names in upper case.
		/// </summary>
		public const string Host = "HOST";
		public const string PortRange = "PORTRANGE";
		public const string Ports = "PORTS";
		public const string StaleDisconnect = "STALEDISCONNECT";
		public const string Retries = "RETRIES";

		/// <summary>
		/// CDS and CDSOwner share a prefix, so each must be matched by its exact text.
		/// </summary>
		public const string CDS = "CDS";
		public const string MarketData = "MARKETDATA";
		public const string Common = "COMMON";
		public const string Bond = "BOND";
		public const string CDSOwner = "CDSOWNER";
		public const string XML = "XML";
		
		public const string RegionCode = "REGIONCODE";
		public const string RegionDescription = "REGIONDESCRIPTION";

		/// <summary>
		/// LogChannel is mixed case, while the keys after it are upper case.
		/// </summary>
		public const string LogChannel="LogChannel";
		public const string MinSeverity="MINSEVERITY";		// I / W / E
		public const string History="HISTORY";
		public const string Server="SERVER";
		public const string UserID="USERID";
		public const string Password="PASSWORD";

        // Spreadsheet Exports
		public const string TMinus1="TMinus1";	
	    // Publish Filters
        public const string RiskBondRiskFilter = "BondRiskFilter";
        /// <summary>
        /// For the four filter keys the value drops the Risk prefix of the field name, so
        /// RiskCDSViewFilter holds CDSViewFilter.
        /// </summary>
        public const string RiskBondBookFilter = "BondBookFilter";
        public const string RiskCDSRiskFilter  = "CDSRiskFilter";
        public const string RiskCDSViewFilter  = "CDSViewFilter";

		public const string ViewExDblClckIsNewWindow = "ViewExDblClckIsNewWindow";
        public const string DefaultEmail = "DefaultEmail";

		public const string ManageChains = "ManageChains";

		public const string SystemName = "SystemName";
		public const string ReutersSystemName = "ReutersSystemName";
		public const string ChainService = "ChainService";
		public const string SimChainService = "SimChainService";
		public const string LogBloomberg = "LogBloomberg";
		public const string LogReuters = "LogReuters";

        /// <summary>
        /// Book-name lists and current-owner values are separate keys, one pair for closing and one
        /// for research.
        /// </summary>
        public const string ClosingBookNames = "CLOSINGBOOKNAMES";
		public const string CurrentClosingOwner = "CURRENTCLOSINGOWNER";
        public const string ResearchBookNames = "RESEARCHBOOKNAMES";
		public const string CurrentResearchOwner = "CURRENTRESEARCHOWNER";

		public const string ResearchUser = "RESEARCHUSER";
		public const string ResearchTrader = "RESEARCHTRADER";
	}
}
