/*
 * Pulls LowestOfferListing elements out of response text and keeps positions in static Start, End
 * and Len, shared by all callers. The First and Rest methods copy positions to and from
 * FindSnippet's static Start and End, so Rest continues from whatever an earlier call left there.
 */
using System;

namespace EvlaTor
{
    public class LowestOfferListings
    {

        private static int start;

        public static int Start
        {
            get { return LowestOfferListings.start; }
            set { LowestOfferListings.start = value; }
        }
        private static int end;

        public static int End
        {
            get { return LowestOfferListings.end; }
            set { LowestOfferListings.end = value; }
        }
        private static int len;

        public static int Len
        {
            get { return LowestOfferListings.len; }
            set { LowestOfferListings.len = value; }
        }

        /// <summary>
        /// The start parameter hides the static field and is overwritten at once, so only End and
        /// Len change here. An opening tag at 10 and a closing tag at 50 give Substring(10, 61),
        /// ending after the 21-character close tag.
        /// </summary>
        public static string LowestOfferListing(string section, int start)
        {
            string TagLowestOfferListingBegin = "<LowestOfferListing>";
            string TagLowestOfferListingClose = "</LowestOfferListing>";

            start = TagIndex(section, TagLowestOfferListingBegin);
            end = TagIndex(section, TagLowestOfferListingClose);
           
            string listing = section.Substring(start, end - start + TagLowestOfferListingClose.Length );
            len = listing.Length;
            return listing;
 
        }

        /// <summary>
        /// Returns 0 both for a missing tag and for one at the very start of the text.
        /// </summary>
        public static int TagIndex(string section, string tag)
        {
            int indexOfTag = 0;
            if (section.IndexOf(tag) > -1)
            {
                indexOfTag = section.IndexOf(tag);
             }
            return indexOfTag;
        }

        public static string LowestOfferListingFirst(string xmlDoc)
        {
            string returnValue;
            returnValue = FindSnippet.MarkTagOne(xmlDoc, "LowestOfferListing");
            start = FindSnippet.Start;
            end = FindSnippet.End;
            return returnValue;
        }

        public static string LowestOfferListingRest(string xmlDoc)
        {
            FindSnippet.Start = start;
            FindSnippet.End = end;
            string returnValue = FindSnippet.MarkTag(xmlDoc, "LowestOfferListing");
            start = FindSnippet.Start - FindSnippet.TagLength("LowestOfferListing");
            end = FindSnippet.End - FindSnippet.TagLength("LowestOfferListing");
            return returnValue;
        }
    }
}
