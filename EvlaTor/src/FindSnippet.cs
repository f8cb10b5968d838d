using System;

namespace EvlaTor
{
    /// <summary>
    /// Start and end are static, so concurrent callers overwrite each other's positions; MarkTag
    /// reuses whatever the last MarkTagOne left.
    /// </summary>
    public class FindSnippet
    {
        private static int start;
        private static int end;

        /// <summary>Getter Start position</summary>
        public static int Start { get => start; set => start = value; }

        /// <summary>Getter End position</summary>
        public static int End { get => end; set => end = value; }

        /// <summary>Finds the first block between the start and end tag and parses it</summary>
        /// <param name="xmlDoc">xml document to search</param>
        public static string MarkTagOne(string xmlDoc, string tag)
        {
            string StartTag = "<" + tag + ">";
            string EndTag = "</" + tag + ">";
            int taglength = EndTag.Length;
            // A missing tag yields index 0, not -1, so a missing start tag makes the snippet begin
            // at the start of the document.
            start = TagIndex(xmlDoc, StartTag);
            // When the end tag is missing, end is just the end-tag length; where that falls before
            // start or past the document, the snippet is empty and parses as "na".
            end = TagIndex(xmlDoc, EndTag) + taglength;
            if (end < start || end > xmlDoc.Length)
            {
                end = start;
            }
            return ParseSnippet.ParsePageSnippet(xmlDoc.Substring(start, end - start),tag);
        }


        /// <summary>
        /// Parses the snippet between the Start and End positions
        /// </summary>
        /// <param name="xmlDoc">xml document to search</param>
        /// <param name="tag">tag whose text is parsed</param>
        /// <returns></returns>
        public static string MarkTag(string xmlDoc, string tag)
        {
            int length = xmlDoc.Length;
            string value = "";
            try
            {// try for the exceptions
                // Clamps end to the document length so a shorter document still yields a snippet
                // from start onward.
                if (length >= end)
                {
                    value = xmlDoc.Substring(start, end - start);

                }
                else
                {
                    value = xmlDoc.Substring(start, length - start);
                }

            }
            catch (Exception)
            {
                // Only documents of at least 23 characters are logged; shorter ones fail silently
                // and give an empty value.
                if (xmlDoc.Length >= 23)
                {
                    string ASIN = ParseSnippet.ParsePageSnippet(xmlDoc, "ASIN");
                    string RequestId = ParseSnippet.ParsePageSnippet(xmlDoc, "RequestId");
                    if (ASIN.Equals("na"))
                    {
                        Logger.WriteToLog("Requestid: " + RequestId + " Tag: " + tag + " Asin: " + ASIN + " xmlDoc: " + xmlDoc.Length.ToString() + " \r\nxmlDoc: " + xmlDoc);
                    }
                    else
                    {
                        Logger.WriteToLog("Requestid: " + RequestId + " Tag: " + tag + " Asin: " + ASIN + " xmlDoc: " + xmlDoc.Length.ToString());
                    }
                }
            }
            // On failure value stays empty, so the parser is called on "".
            return ParseSnippet.ParsePageSnippet(value, tag);
        }

        /// <param name="xmlDoc">xml document to search</param>
        /// <param name="tag">tag text to find</param>
        /// <returns></returns>
        public static int TagIndex(string xmlDoc, string tag)
        {
            // Returns 0 both when the tag is found at position 0 and when it is not found.
            int start = 0;
            if (xmlDoc.IndexOf(tag) > -1)
            {
                start = xmlDoc.IndexOf(tag);
            }
            return start;
        }

        /// <param name="tag">tag name, without brackets</param>
        /// <returns></returns>
        public static int TagLength(string tag)
        {
            tag = "</" + tag + ">";
            int end = tag.Length;
            return end;
        }


    }
}
