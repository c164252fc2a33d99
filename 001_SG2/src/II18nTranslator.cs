/*
 * Contract for building a translated string from a dictionary plus format arguments.
 */
using System.Collections;

namespace SG2
{
    public interface II18nTranslator
    {
        string TranslateString(IDictionary dict, params object[] objects);
    }
}
