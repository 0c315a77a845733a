/*
 * Holds the app's process-wide settings as static members of one class. Product names, web
 * addresses and file names are read by Log and WindowController. The numbered Check fields, the
 * b-prefixed flags and the lists hold mutable values that any code can assign. None of the fields
 * is readonly, so a value set in one place is seen everywhere in the process until it is changed
 * again. The const strings and numbers at the end are fixed at compile time.
 */
using System;
using System.Collections.Generic;

namespace MsgViewer
{
	public class Constants
	{
		/// <summary>
		/// Every member is static, so an instance made with this constructor carries no state of
		/// its own; all reads and writes go through the class name.
		/// </summary>
		public Constants ()
		{
		}
		/// <summary>
		/// Used in the config folder path (user home + "/OLMAddExtractor") and in the log folder
		/// under Desktop/TalsaTix. The error log file becomes "OLMAddExtractorErrorLog.txt".
		/// </summary>
		public static string PRODUCTNAMEDIR = "OLMAddExtractor";
		/// <summary>
		/// WindowController.TalsaTixClick passes this to Process.Start with UseShellExecute, so it
		/// must be something the system can open with its default handler.
		/// </summary>
		public static string WEBSITE = "https://www.vendor.example";
		/// <summary>
		/// HelpClick opens this value and BuyClick opens BUYURL, which holds the same string;
		/// changing one does not change the other.
		/// </summary>
		public static string HELPURL = "https://www.vendor.example/extract-email-addresses/olm/";
		public static string SUPPORTURL = "https://www.vendor.example/support.html";
		public static string BUYURL = "https://www.vendor.example/extract-email-addresses/olm/";
		public static string PRODUCTNAMEFORIMAGE1 = "TalsaTix OLM Email Address Extractor";
		public static string ABOUTUS_VERSION = "TalsaTix OLM Email Address Extractor 25.12.1";
		public static string ABOUTUS_COPYRIGHT = "Copyright (C) 2025 TalsaTix";
		/// <summary>
		/// ReadEntryFromConfigFile joins this name to the user profile folder plus PRODUCTNAMEDIR
		/// and reads the file line by line.
		/// </summary>
		public static string CONFIGFILE = "Config.plist";
		/// <summary>
		/// Passed as the key to Security.Decrypt for each line of the config file that
		/// WindowController.ReadEntryFromConfigFile reads.
		/// </summary>
		public static string ENC_DEC_KEY = "ENC_DEC_KEY_PLACEHOLDER";
		public static string STANDARD_PRODUCTNAME = "TalsaTix OLM Email Address Extractor v25.12.1";
		/// <summary>
		/// This name contains the "(Demo)" text that WindowController.PrepareForSegue looks for in
		/// the window title before it wires the activation dialog. STANDARD_PRODUCTNAME does not,
		/// so a title equal to it skips that wiring.
		/// </summary>
		public static string PRODUCTNAMEDEMO = "TalsaTix OLM Email Address Extractor v25.12.1 (Demo)";
		public static int HASHCODE1 = 828;
		public static int flag = 0;
		public static int AttSaveType = 1;
		public static int FilterRoot = 0;
		/// <summary>
		/// The numbered Check ints start at 0 and the matching Check*Text strings start empty. As
		/// statics they keep whatever a caller stored until it is reassigned, so a new pass sees
		/// the previous pass's values unless they are reset.
		/// </summary>
		public static int Check1 = 0;
		public static int Check11 = 0;
		public static int Check2 = 0;
		public static int Check21 = 0;
		public static int Check3 = 0;
		public static int Check31 = 0;
		public static int Check4 = 0;
		public static int Check41 = 0;
		public static int Check5 = 0;
		public static int Check51 = 0;
		public static int Check6 = 0;
		public static int Check7 = 0;
		public static int Check8 = 0;
		public static int Check9 = 0;
		public static int Check91 = 0;
		public static string Check1Text = "";
		public static string Check2Text = "";
		public static string Check3Text = "";
		public static string Check4Text = "";
		public static string Check5Text = "";
		public static string Check9Text = "";
		public static int Check4Size = 0;
		/// <summary>
		/// Unlike the int Check fields, this double defaults to 1024, as does
		/// Check63SizeDoubleAtt2, while Check63SizeDoubleAtt1 defaults to 0.
		/// </summary>
		public static double Check6SizeDouble = 1024;
		public static int Check6SizeType = 0;

		public static int iAppInstance = 0;
		public static int Check63SizeAtt1 = 0;
		public static double Check63SizeDoubleAtt1 = 0;
		public static int Check63SizeTypeAtt1 = 0;
		public static int Check63SizeAtt2 = 0;
		public static double Check63SizeDoubleAtt2 = 1024;
		public static int Check63SizeTypeAtt2 = 0;
		public static int Check8SY = 0;
		public static int Check8SM = 0;
		public static int Check8SD = 0;
		public static int Check8EY = 0;
		public static int Check8EM = 0;
		public static int Check8ED = 0;
		/// <summary>
		/// Neither date has an initializer, so both hold default(DateTime), which is
		/// DateTime.MinValue, until some code assigns them.
		/// </summary>
		public static DateTime Check8SDate;
		public static DateTime Check8EDate;
		public static int sizeType = 0;
		public static bool filterCheck = false;
		public static bool filterCheckAtt1 = false;
		public static bool filterCheckAtt2 = false;
		public static string savingDestPath="";
		/// <summary>
		/// The help strings embed "\n " in the text, so wherever they are shown the second sentence
		/// starts on a new line with a leading space.
		/// </summary>
		public static string Cc_HELP = "User can also specify filter text for \"Cc\" field. " +
			"In case you don't specify any filter text, all email ids from \"Cc\" field will be considered. \n " +
			"User can specify multiple cc email addresses seperated by coma. eg- \"test1@test1.com, test2@test2.com\". User can also specify multiple search string. eg- \" Bill Gates, Steve Jobs\"";
		public static string Bcc_HELP = "User can also specify filter text for \"Bcc\" field. " +
			"In case you don't specify any filter text, all email ids from \"Bcc\" field will be considered. \n " +
			"User can specify multiple bcc email addresses seperated by coma. eg- \"test1@test1.com, test2@test2.com\". User can also specify multiple search string. eg- \" Bill Gates, Steve Jobs\"";
		public static string From_HELP = "User can also specify filter text for \"From\" field. " +
			"In case you don't specify any filter text, all email ids from \"From\" field will be considered.";
		public static string Body_HELP = "User can also specify filter text for \"Email Body\". " +
			"In case you don't specify any filter text, all email ids from \"Email Message Body\" will be considered.";
		public static string To_HELP = "User can specify multiple recipients email addresses seperated by coma. eg- \"test1@test1.com, test2@test2.com\". User can also specify multiple search string. eg- \" Bill Gates, Steve Jobs\"";
		/// <summary>
		/// Each list is created once, when the class is first used, and is never replaced here.
		/// Items added in one pass therefore stay for the next unless a caller clears the list.
		/// </summary>
		public static List<string> extList = new List<string>();		
		public static List<string> ToList = new List<string>();
		public static List<string> FilterExt = new List<string>();
		public static List<string> CcList = new List<string>();
		public static List<string> BccList = new List<string>();
		public static  string extStr = "User defined extension";
		public static bool bFilterRoot = false;

		public static bool bFromCheck = false;
		public static bool bFromCheckText = false;
		public static bool bFromHelp = false;
		public static bool bBodyCheck = false;
		public static bool bBodyCheckText = false;
		public static bool bBodyHelp = false;
		public static bool bToCheck = false;
		public static bool bToCheckText = false;
		public static bool bToHelp = false;
		public static bool bCcCheck = false;
		public static bool bCcCheckText = false;
		public static bool bCcHelp = false;
		public static bool bBccCheck = false;
		public static bool bBccCheckText = false;
		public static bool bBccHelp = false;
		public static bool bSubCheck = false;
		public static bool bSubCheckText = false;
		public static bool bSizeCheck = false;
		public static bool bSizeCheckText = false;
		public static bool bSizePopup = false;
		public static bool bSizeLabel = false;
		public static bool bDateCheck = false;
		public static bool bSDLabel = false;
		public static bool bSD = false;
		public static bool bSM = false;
		public static bool bSY = false;
		public static bool bEDLabel = false;
		public static bool bED = false;
		public static bool bEM = false;
		public static bool bEY = false;
		public static bool bAttExtCheck = false;
		public static bool bDocExt = false;
		public static bool bXlsExt = false;
		public static bool bPdfExt = false;
		public static bool bUserExt = false;
		public static bool bUserExtText = false;
		public static bool bExtHelp = false;
		public static bool bAttSizeCheck = false;
		public static bool bAttSizeText1 = false;
		public static bool bAttSizeText2 = false;
		public static bool bAttSizePop1 = false;
		public static bool bAttSizePop2 = false;
		public static int iContinueFlag = 0;
		public static bool bScanThread = false;
		/// <summary>
		/// WindowController.MainWindowDelegate.WindowShouldClose sets this to 1 when the user
		/// confirms with Ok and back to 0 on cancel, so it records the answer to the latest close
		/// prompt.
		/// </summary>
		public static int EXIT_STATUS = 0;
		public static int iBKModeG = 1;
		public static string strProdTypeG = "1";
		/// <summary>
		/// Literals that ReadXMLFile uses by name; ReadXMLFileToMessage spells the same values inline.
		/// FROM and TO are the mail titles of the table's second and third columns.
		/// </summary>
		public const string GLOBAL_CONSTANTS_FROM = "From";
		/// <summary>
		/// These are const, so their values are copied into the code that uses them at compile
		/// time; a change here takes effect only in code that is rebuilt.
		/// </summary>
		public const string GLOBAL_CONSTANTS_TO = "To";
		public const string GLOBAL_CONSTANTS_EMPTY = "";
		public const string GLOBAL_CONSTANTS_DOUBLEQUOTES = "\"";
		public const string GLOBAL_CONSTANTS_SPACE = " ";
		public const string GLOBAL_CONSTANTS_ANGLELEFTBRACKET = "<";
		public const string GLOBAL_CONSTANTS_ANGLERIGHTBRACKET = ">";
		/// <summary>
		/// Holds the same "&gt;" text as GLOBAL_CONSTANTS_ANGLERIGHTBRACKET.
		/// </summary>
		public const string GLOBAL_CONSTANTS_GREATERTHAN = ">";
		public const string GLOBAL_CONSTANTS_DOT_CHAR = ".";
		public const string GLOBAL_CONSTANTS_FORWARDSLASH = "/";
		public const string GLOBAL_CONSTANTS_FALSE_SMALL = "false";
		public const string GLOBAL_CONSTANTS_TRUE_SMALL = "true";
		public const int GLOBAL_CONSTANTS_INT_0 = 0;
		public const int GLOBAL_CONSTANTS_INT_1 = 1;
		public const int GLOBAL_CONSTANTS_INT_5 = 5;
	}
}
