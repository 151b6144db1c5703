/*
 * Appends text runs to a rich text box in a normal, bold or enlarged bold font. AddText splits a
 * string at <b> and </b> markers and alternates between plain and bold runs. AddTextInFont writes
 * each run at the end of the text and then resets the insertion font to normal.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace PvGUIDotNet
{
    /// <summary>
    /// Rich Text control with bold font.
    /// </summary>
    class DescriptionControl : RichTextBox
    {
        private Font mFont;
        private Font mBold;
        private Font mHeader;
        public DescriptionControl()
        {
            mFont = this.Font;
            mBold = new Font(this.Font, FontStyle.Bold);
            // The header font is bold and 1.33 times the base size.
            mHeader = new Font(this.Font.Name, this.Font.Size * 1.33f, FontStyle.Bold, GraphicsUnit.Point, 0);
        }

        public void Reset()
        {
            this.Text = "";
        }

        /// <summary>
        /// For "Type: &lt;b&gt;Category&lt;/b&gt;", the first search finds &lt;b&gt; and writes
        /// "Type: " normally, and the next finds &lt;/b&gt; and writes "Category" in bold. An
        /// unclosed &lt;b&gt; makes the rest bold, and a lone &lt;/b&gt; in plain text is printed
        /// as is.
        /// </summary>
        public void AddText(string aText)
        {
            bool lBold = false;
            int lPos = 0;
            while (lPos < aText.Length)
            {
                string lTag = lBold ? "</b>" : "<b>";
                int lEndReadPos = aText.IndexOf(lTag, lPos);
                if (lEndReadPos < 0)
                {
                    // end of text
                    lEndReadPos = aText.Length;
                }
                string lTextToAdd = aText.Substring(lPos, lEndReadPos - lPos);
                if (lBold)
                {
                    AddTextBold(lTextToAdd);
                }
                else
                {
                    AddTextNormal(lTextToAdd);
                }
                lBold = !lBold;
                // When no tag is left, lPos passes the end and the loop stops.
                lPos = lEndReadPos + lTag.Length;
            }
        }

        private void AddTextNormal(string aText)
        {
            AddTextInFont(aText, mFont);
        }

        private void AddTextBold(string aText)
        {
            AddTextInFont(aText, mBold);
        }

        public void AddTextBig(string aText)
        {
            AddTextInFont(aText, mHeader);
        }

        private void AddTextInFont(string aText, Font aFont)
        {
            // The start is recorded before insertion so that the reselection below covers exactly
            // the new run.
            int lStart = this.Text.Length;
            Select(this.Text.Length, 0);
            this.SelectionFont = aFont;
            this.SelectedText = aText;
            // Mono's RichTextBox styles only selected text, so the inserted run is selected and
            // given its font.
            Select(lStart, aText.Length);
            this.SelectionFont = aFont;
            // The caret returns to the end with the normal font, so that later text does not take
            // on this run's font.
            Select(this.Text.Length, 0);
            this.SelectionFont = mFont;
        }
    }
}
