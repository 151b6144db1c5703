/*
 * Holds a name and text value pair with a background colour, and picks a readable foreground
 * colour whenever the background is set.
 */
using System.Drawing;

namespace PvGUIDotNet
{
    class AttributePair
    {
        public string mName = "";
        public string mValue = "";

        private Color mBackColor = Color.White;
        private Color mForeColor = Color.Black;

        public AttributePair(string aName, string aValue)
        {
            mName = aName;
            mValue = aValue;
        }

        public AttributePair(string aName, bool aValue)
        {
            mName = aName;
            // Booleans are stored as the text "True" or "False".
            mValue = aValue ? "True" : "False";
        }

        public AttributePair(string aName, string aValue, Color aColor)
        {
            mName = aName;
            mValue = aValue;
            // Assigning through the property rather than the field keeps ForeColor in step with
            // the new background.
            BackColor = aColor;
        }

        public AttributePair(string aName, bool aValue, Color aColor)
        {
            mName = aName;
            mValue = aValue ? "True" : "False";
            BackColor = aColor;
        }

        public Color BackColor
        {
            get { return mBackColor; }
            set 
            { 
                mBackColor = value; 
                
                // Only a red background gets white text; any other colour, including the default
                // white, gets black.
                if (mBackColor == Color.Red)
                {
                    mForeColor = Color.White;
                }
                else
                {
                    mForeColor = Color.Black;
                }
            }
        }

        /// <summary>
        /// Read-only; it changes only when BackColor is set.
        /// </summary>
        public Color ForeColor
        {
            get { return mForeColor; }
        }
    }
}
