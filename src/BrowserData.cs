/*
 * Builds and caches one list row per browsed item so that a single flat ListView can show
 * categories and parameters together. Subclasses fill the protected name, tooltip and type fields
 * in their constructors. AddToList creates the row on first use and reuses it afterwards.
 * RemoveFromList takes the row out of its view and drops the cached row.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace PvGUIDotNet
{
    /// <summary>
    /// Base class of a data object (feature, category ...), parent of ParameterData and CategoryData
    /// Allows for a uniform List Of Items in a ListViewControl.
    /// </summary>
    class BrowserData
    {
        protected string mName = "";
        protected string mNameSpace = "";
        protected string mToolTip = "";
        protected string mDisplayName = "";
        protected string mTypeString = "";

        // Internal
        protected bool mUseDisplayNames;
        protected int mLevel;
        protected ListViewItem mListViewItem;

        public BrowserData()
        {
        }

        public string Name
        {
            get { return mName; }
        }

        public string NameSpace
        {
            get { return mNameSpace; }
        }

        public string ToolTip
        {
            get { return mToolTip; }
        }

        public string DisplayName
        {
            get { return mDisplayName; }
        }

        public string TypeString
        {
            get { return mTypeString; }
        }

        public int Level
        {
            get { return mLevel; }
        }

        public virtual string Summary
        {
            get { return ""; }
        }

        public ListViewItem ListViewItem
        {
            get { return mListViewItem; }
        }

        public virtual void AddToList(List<ListViewItem> aList, bool aForceAll)
        {
            if (mListViewItem == null)
            {
                ListViewItem lvi = new ListViewItem(Name);
                // The second column starts empty.
                lvi.SubItems.Add("");
                // Tag points back to this object, so a selected row leads to its data;
                // CategoryData.Expand relies on this to find parameter rows.
                lvi.Tag = this;
                lvi.ToolTipText = ToolTip;
                mListViewItem = lvi;
            }
            // The cached row is appended on every call; aForceAll is ignored here and only matters
            // to overrides.
            aList.Add(mListViewItem);
        }

        public virtual void RemoveFromList()
        {
            if (mListViewItem != null)
            {
                mListViewItem.Remove();
                // Clearing the cache makes the next AddToList build a new row instead of reusing
                // the removed one.
                mListViewItem = null;
            }
        }
    }
}
