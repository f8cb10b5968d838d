/*
 * Extracts the text between two literal markers with a regular expression. It returns the first
 * match trimmed and with every "$" removed, or "na" when nothing matches. One overload builds the
 * markers from a tag name, and the other takes them whole, as Offers does for the price amounts.
 */
using System;
using System.Text.RegularExpressions;

namespace EvlaTor
{
    public class ParseSnippet
    {
        public static string ParsePageSnippet(string snippet, string tag)
        {
            // For tag "Amount" the markers are "<Amount>" and "</Amount>", so an opening tag that
            // carries attributes does not match.
            string tagOne = "<" + tag + ">";
            string tagTwo = "</" + tag + ">";

            string found = "";

            // Tags are escaped, so they match literally. Lazy matching with Singleline takes the
            // first, shortest span, even across newlines.
            Regex r = new Regex(Regex.Escape(tagOne.Trim())
               + "(?<match>.*?)" + Regex.Escape(tagTwo.Trim()),
               RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Match m = r.Match(snippet);
            if (m.Success)
            {
                found = m.Groups["match"].Value.Trim().Replace("$","");
            }
            else
            {
                found = "na";
            }
            return found;
        }

        public static string ParsePageSnippet(string snippet, string tagStart, string tagEnd)
        {
            string found = "";

            // The markers are trimmed before escaping, so spaces at their ends are ignored.
            Regex r = new Regex(Regex.Escape(tagStart.Trim())
               + "(?<match>.*?)" + Regex.Escape(tagEnd.Trim()),
               RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Match m = r.Match(snippet);
            if (m.Success)
            {
                found = m.Groups["match"].Value.Trim().Replace("$", "");
            }
            else
            {
                found = "na";
            }
            return found;
        }
    }
}
