/*
 * Pairs a text id with its display text.
 */
using System;

namespace DarkQuestSilverlight
{
    public class TextHeader
    {
        public String Id;
        public String Text;
    }
}
