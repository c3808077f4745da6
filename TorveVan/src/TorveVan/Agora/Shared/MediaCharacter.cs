/*
 * Filters a string down to the characters listed in LegalCharacters and keeps them in their
 * original order.
 */
using System;

namespace TorveVan.Agora.Shared
{
    public static class MediaCharacter
    {

        public static string LegalCharacters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789!#$%&()+,-:;<=.>?@[]^_`{|}~";

        public static string UpdateToLegalMediaString(string value)
        {
            string sResult = string.Empty;
            foreach (var item in value)
            {

                // Characters not in the list are dropped, so "a b" becomes "ab" because space is
                // not listed; a null value throws at the foreach.
                if (MediaCharacter.LegalCharacters.IndexOf(item) < 0)
                {
                    continue;
                }
                else
                {
                    sResult = string.Format("{0}{1}", sResult, item);
                }
            }
            return sResult;
        }
    }
}
