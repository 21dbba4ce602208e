/*
 * The texts of AbGui, filled by LanguageFactory.FillInstance from the current language file under
 * Prefix, else from the DefaultValue or, in German, the German attribute. The shared instance is
 * rebuilt when G raises CurrentLanguageChanged.
 */
using System.ComponentModel;
using AbSettings;

namespace AbGui
{
    public class LanguageStrings
    {
        public const string Prefix = "AbCore.AbGui.";

        private static LanguageStrings _instance;
        public static LanguageStrings Instance
        {
            get
            {
                if (_instance == null)
                {
                    ResetInstance();
                    G.CurrentLanguageChanged += delegate { ResetInstance(); };
                }
                return _instance;
            }
        }

        public static void ResetInstance()
        {
            var strings = new LanguageStrings();
            LanguageFactory.FillInstance(typeof(LanguageStrings), strings, Prefix);
            _instance = strings;
        }

        [DefaultValue("The service is being maintained at the moment. Please try again later.")]
        [German("Der Dienst wird gerade gewartet. Bitte versuchen Sie es später noch einmal.")]
        public string MaintainanceMessage { get; set; }
    }
}
