/*
 * Resolves text keys to localized strings through CTextResources, accepting either a LabelID or
 * its name as a string, and tests whether a string names a LabelID.
 */
using System;

namespace IXNOTOR
{
    /// <summary>
    /// A helper application class for use Label Dictionary in the code
    /// </summary>
    public static class CLabel
    {
        public static string getLabel(LabelID label)
        {
            return CTextResources.Instance.getLabel(label);
        }

        public static string getLabel(string str)
        {
            try
            {
                // Parsing ignores case, and a numeric string such as "9999" parses without error
                // even when no member has that value, hence the IsDefined check; unknown names and
                // null, whose ArgumentNullException is an ArgumentException, reach the catch and
                // return the input unchanged.
                LabelID label = (LabelID)System.Enum.Parse(typeof(LabelID), str,true); 
                if (Enum.IsDefined(typeof(LabelID), label))
                {
                    return CTextResources.Instance.getLabel(label);
                }else
                {
                    return str;
                }
            }
            catch (ArgumentException)
            { 
                return str;
            }
        }

        // return true if the string is a text resource
        public static bool isLabel(string str)
        {
            try
            {
                // Same parse and checks as getLabel, so "9999", an unknown name or null all give
                // false.
                LabelID label = (LabelID)System.Enum.Parse(typeof(LabelID), str,true);
                if (Enum.IsDefined(typeof(LabelID), label))
                {
                    return true;
                }else
                {
                    return false;
                }
            }
            catch (ArgumentException)
            { 
                return false;
            }
        }

    }

}
