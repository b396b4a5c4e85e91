/*
 * Maps live-casino provider names to short codes; each call builds a new dictionary, and its
 * default comparer makes the keys case-sensitive.
 */
using System.Collections.Generic;

namespace Daltetec.Contract.Models.Type
{
    public class LiveCasinoNameLookUp
    {
        public static Dictionary<string, string> GetDictionary()
        {
            return new Dictionary<string, string>
            {
                { "SaGaming", "sa" },
                { "AG", "ag" },
                { "AllBet", "allbet" },
                { "EBet", "ebet" }
            };
        }
    }
}
