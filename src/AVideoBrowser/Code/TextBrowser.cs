/*
 * Splits a long text into pages and offers the first thirty to the Media Center UI as bindable
 * properties, raising change notifications through ModelItem. SetText clears the old pages and
 * collapses runs of line breaks. It then cuts pages of up to 5000 characters, ending each just
 * after a period where one exists, and announces each page as it is added. IsPages is announced
 * last. Clear empties the list and announces all thirty page slots. Page properties past the
 * stored count return an empty string, so unused slots show nothing.
 */
using System;
using System.Collections.Generic;
using Microsoft.MediaCenter.UI;

namespace AVideoBrowser.Code
{
    public class TextBrowser : ModelItem
    {
        /// <summary>
        /// Browser to paste long text on
        /// only 5000 charachters are loaded, so swipe down to get the rest
        /// </summary>
        private List<string> _Pages;

        /// <summary>
        /// True once SetText has stored at least one page.
        /// </summary>
        public bool IsPages { get { return _Pages.Count > 0; } }

        public string Page1 { get{if(_Pages.Count>0){return _Pages[0];}return "";}}
        public string Page2 { get { if (_Pages.Count > 1) { return _Pages[1]; } return ""; } }
        public string Page3 { get { if (_Pages.Count > 2) { return _Pages[2]; } return ""; } }
        public string Page4 { get { if (_Pages.Count > 3) { return _Pages[3]; } return ""; } }
        public string Page5 { get { if (_Pages.Count > 4) { return _Pages[4]; } return ""; } }
        public string Page6 { get { if (_Pages.Count > 5) { return _Pages[5]; } return ""; } }
        public string Page7 { get { if (_Pages.Count > 6) { return _Pages[6]; } return ""; } }
        public string Page8 { get { if (_Pages.Count > 7) { return _Pages[7]; } return ""; } }
        public string Page9 { get { if (_Pages.Count > 8) { return _Pages[8]; } return ""; } }
        public string Page10 { get { if (_Pages.Count > 9) { return _Pages[9]; } return ""; } }
        public string Page11 { get { if (_Pages.Count > 10) { return _Pages[10]; } return ""; } }
        public string Page12 { get { if (_Pages.Count > 11) { return _Pages[11]; } return ""; } }
        public string Page13 { get { if (_Pages.Count > 12) { return _Pages[12]; } return ""; } }
        public string Page14 { get { if (_Pages.Count > 13) { return _Pages[13]; } return ""; } }
        public string Page15 { get { if (_Pages.Count > 14) { return _Pages[14]; } return ""; } }
        public string Page16 { get { if (_Pages.Count > 15) { return _Pages[15]; } return ""; } }
        public string Page17 { get { if (_Pages.Count > 16) { return _Pages[16]; } return ""; } }
        public string Page18 { get { if (_Pages.Count > 17) { return _Pages[17]; } return ""; } }
        public string Page19 { get { if (_Pages.Count > 18) { return _Pages[18]; } return ""; } }
        public string Page20 { get { if (_Pages.Count > 19) { return _Pages[19]; } return ""; } }
        public string Page21 { get { if (_Pages.Count > 20) { return _Pages[20]; } return ""; } }
        public string Page22 { get { if (_Pages.Count > 21) { return _Pages[21]; } return ""; } }
        public string Page23 { get { if (_Pages.Count > 22) { return _Pages[22]; } return ""; } }
        public string Page24 { get { if (_Pages.Count > 23) { return _Pages[23]; } return ""; } }
        public string Page25 { get { if (_Pages.Count > 24) { return _Pages[24]; } return ""; } }
        public string Page26 { get { if (_Pages.Count > 25) { return _Pages[25]; } return ""; } }
        public string Page27 { get { if (_Pages.Count > 26) { return _Pages[26]; } return ""; } }
        public string Page28 { get { if (_Pages.Count > 27) { return _Pages[27]; } return ""; } }
        public string Page29 { get { if (_Pages.Count > 28) { return _Pages[28]; } return ""; } }
        public string Page30 { get { if (_Pages.Count > 29) { return _Pages[29]; } return ""; } }

        public TextBrowser()
        {
            _Pages = new List<string>();
        }

        public void SetText(String aText, bool IsWideScreen)
        {
            // Clearing first notifies every slot, so pages the new text does not reach go blank.
            Clear();
            int lPageCount = 0;

            // The longest runs are replaced first. Example: eight CRLFs become four after the
            // five-run replacement, then one after the four-run replacement.
            aText = aText.Replace("\r\n \r\n", "\r\n").Replace("\r\n\r\n\r\n\r\n\r\n", "\r\n").Replace("\r\n\r\n\r\n\r\n", "\r\n").Replace("\r\n\r\n\r\n", "\r\n").Replace("\r\n\r\n", "\r\n");

            //add some empty lines to the end of the text to be able to scroll to the end 

            int lCount = 5000;
            int lPos = 0;
            int lEndPos = 0;
            // The loop variable jumps to lEndPos, which is where the next page begins, the same
            // value lPos takes at the bottom.
            for (int i = 0; i < aText.Length; i = lEndPos)
            {
                // Jump 5000 characters ahead, then walk back to the nearest period on this page.
                lEndPos = lEndPos + lCount;
                //extend to break on end of sentence or EOL
                Boolean lextend = false;
                while (!lextend)
                {
                    // When less than a full page remains, the scan stops at once, and the rest of
                    // the text becomes the last page.
                    if (lEndPos >= aText.Length)
                    {
                        lextend = true;
                    }
                    else if (aText.Substring(lEndPos, 1) == ".")
                    {
                        lextend = true;
                    }
                    else if (lEndPos == lPos)
                    {
                        // No period on this page: it is cut at its full length.
                        lEndPos = lPos + lCount - 1;
                        lextend = true;
                    }
                    else
                    {
                        lEndPos--;
                    }
                }
                // Moves past the period so it ends this page. Example: lPos 0 with a period at
                // 4990 gives a page of 4991 characters, and the next page starts at 4991.
                lEndPos++;
                lPageCount++;
                // This is simply lEndPos below the text length. Otherwise the page takes all
                // remaining text and gets trailing blank lines so it can be scrolled to the end.
                if (lPos + (lEndPos - lPos) < aText.Length)
                {
                    _Pages.Add(aText.Substring(lPos, lEndPos - lPos));
                }
                else
                {
                    _Pages.Add(aText.Substring(lPos) + "\r\n \r\n ");
                }
                // Pages after the thirtieth are still added but have no property, so page 30
                // carries the truncation note when text follows it.
                if ((lPageCount == 30) && (lEndPos < aText.Length))
                {
                    _Pages[29] = _Pages[29] + "\r\nText too large, remaining is truncated\r\n";
                }
                FirePropertyChanged("Page" + lPageCount.ToString());
                lPos = lEndPos;
            }
            // Raised once after all pages are stored, so bindings on IsPages see the final count.
            FirePropertyChanged("IsPages");
        }

        /// <summary>
        /// Notifies every page slot and IsPages, so the bindings of the emptied pages are cleared.
        /// </summary>
        public void Clear()
        {
            _Pages.Clear();
            // 30 matches the number of page properties.
            for (int i = 1; i <= 30; i++)
                FirePropertyChanged("Page" + i.ToString());
            FirePropertyChanged("IsPages");
        }
    }
}
