/*
 * Looks up user-facing text in English or Dutch. A single VVLabels dictionary is built when the
 * factory type is initialised. It holds a VVTranslation for every VVString value, and each
 * translation maps a language to its text. The static Language field, set by SetLanguageFromID,
 * chooses which text GetLabel returns, and it applies to all callers at once.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace IxreLio.Common.UI
{
    [ClassInterface(ClassInterfaceType.None)]
    public static class VVLabelsFactory
    {
        private static readonly VVLabels _instance = new VVLabels();

        internal static Language Language = Language.English;

        public static string GetLabel(VVString v) 
        {
            if (_instance == null) { return "Translation not supported"; }
            else { return _instance.GetLabel(v); }
        }
        public static void SetLanguageFromID(string id)
        {
            // Only the exact id "nl" selects Dutch. Any other value, including null, "NL" or a
            // form with a region, falls back to English.
            if (id == "nl")
            {
                Language = Language.Dutch;
            }
            else
            {
                Language = Language.English;
            }
        }
    }

    [ClassInterface(ClassInterfaceType.None)]
    public class VVLabels : Dictionary<VVString, VVTranslation>
    {
        public VVLabels()
        {
            // Enum.GetValues lists every member, so each VVString gets an entry and the lookup in
            // GetLabel finds it.
            foreach(var value in System.Enum.GetValues(typeof(VVString)))
            {
                this.Add((VVString)value, new VVTranslation((VVString)value));
            }
        }
        public string GetLabel(VVString v)
        {
            if (this.TryGetValue(v, out VVTranslation translation))
            {
                return translation.GetString(VVLabelsFactory.Language);
            }
            else { return "Translation not supported"; }
        }

        /// <summary>
        /// These strings are fixed in English and ignore the selected Language.
        /// </summary>
        public static string UpdateSelection => "Refresh Selection";
        public static string UpdateAll => "Refresh All";
        public static string UpdateCurrentPage => "Refresh Page";
        public static string UpdateCurrentSlide => "Refresh Slide";
    }
    [ClassInterface(ClassInterfaceType.None)]
    public class VVTranslation : Dictionary<Language, string>
    {
        public VVTranslation(VVString s)
        {
            switch (s)
            {
                // Only these four strings carry text. Every other VVString gets an empty
                // translation, so GetString returns "Language not supported" for it.
                case VVString.LogIn:
                    Add(Language.Dutch, "Inloggen");
                    Add(Language.English, "Log in");
                    break;
                case VVString.LogOut:
                    Add(Language.Dutch, "Uitloggen");
                    Add(Language.English, "Log out");
                    break;
                case VVString.ErrorMessageExcelClosed:
                    Add(Language.Dutch, "Open Excel om deze functie te gebruiken");
                    Add(Language.English, "Excel needs to be open for this function to work properly.");
                    break;
                case VVString.ErrorMessagePPClosed:
                    Add(Language.Dutch, "Open ten minste één PowerPoint presentatie om deze functie te gebruiken.");
                    Add(Language.English, "Please open at least one PowerPoint presentation before using this feature.");
                    break;
                default:
                    break;
            }
        }

        internal string GetString(Language l)
        {
            if(this.TryGetValue(l, out string s))
            {
                return s;
            }
            else { return "Language not supported"; }
        }
    }


}
