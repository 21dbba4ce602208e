/*
 * Makes a string property offer the entries of LanguageSelection.possibleLanguages as a fixed
 * dropdown in a property grid. The values are the raw display strings in the "Name [code]" form
 * that LanguageSelection parses back into culture and subculture.
 */
using System.ComponentModel;
using AlbeLix.Language;

namespace AlbeLix.Language
{
    /// <summary>
    /// shows the selection of available languages for the WokFlow Designer.
    /// </summary>
    public class LanguageSelectionConverter : StringConverter
    {
        /// <summary>
        /// Shows a selection of available languages
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            // Shows a list of possible languages
            return true;
        }
        /// <summary>
        /// Declares the available languages
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Returns Collection of StandardValues for the type Culture
            return new StandardValuesCollection(LanguageSelection.possibleLanguages);
        }
        /// <summary>
        /// States that this list of possible languages is exclusive
        /// so that the user cannot type in values that are not in
        /// the list.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            // True makes the list exclusive, so only the entries of possibleLanguages are offered
            // as values and free text is not.
            return true;
        }
    }


}
