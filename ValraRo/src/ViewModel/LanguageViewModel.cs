/*
 * One entry of the settings window's language list: the language it stands for and the name the
 * list shows.
 */
using CalviRa;

namespace ValraRo.ViewModel
{
    public class LanguageViewModel
    {
        public LanguageViewModel(LanguageInfo languageInfo)
        {
            LanguageInfo = languageInfo;
        }

        public LanguageInfo LanguageInfo { get; private set; }

        public string Name
        {
            get { return LanguageInfo.LanguageName; }
        }
    }
}
