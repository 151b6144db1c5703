/*
 * Wraps a device parameter category as a row in the browser list and manages the rows of its
 * children. Content holds the children, which may be parameters or nested categories. The expanded
 * flag decides whether AddToList emits the children right after the category's own row. Collapse
 * removes the children's rows from the view, and Expand rebuilds them and inserts them just below
 * the category row. Summary builds text with bold markers that DescriptionControl.AddText renders.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using PvDotNet;

namespace PvGUIDotNet
{
    /// <summary>
    /// Class holding category content.
    /// </summary>
    class CategoryData : BrowserData
    {
        private PvGenCategory mCategory;

        /// <summary>
        /// Categories start expanded, so the first AddToList shows all children.
        /// </summary>
        private bool mExpanded = true;
        public List<BrowserData> Content = new List<BrowserData>();

        public CategoryData(PvGenCategory aCategory, int aLevel, bool aUseDisplayNames)
        {
            mCategory = aCategory;
            mLevel = aLevel;
            mUseDisplayNames = aUseDisplayNames;
            
            // The shown name follows the display-name setting, while DisplayName is always filled
            // separately below.
            if (mUseDisplayNames)
            {
                aCategory.GetDisplayName(out mName);
            }
            else
            {
                aCategory.GetName(out mName);
            }

            mToolTip = "";
            mCategory.GetToolTip(out mToolTip);

            mDisplayName = "";
            mCategory.GetDisplayName(out mDisplayName);
        
            mNameSpace = "";
            PvGenNameSpace lPvGenNameSpace = (PvGenNameSpace)(999);
            mCategory.GetNameSpace(ref lPvGenNameSpace);
            mNameSpace = lPvGenNameSpace.ToString();

            mTypeString = "Category";
        }

        public bool Expanded
        {
            get { return mExpanded; }
        }

        public override string Summary
        {
            get
            {
                string desc;
                mCategory.GetDescription(out desc);

                // With the newline added below, a non-empty description is followed by a blank
                // line; an empty description leaves one leading newline.
                if (desc.Length > 0)
                {
                    desc += "\n";
                }

                desc += "\n";
                desc += "Category Name: <b>" + mName + "</b>\nType: <b>Category</b>\nName Space<b>: " + mNameSpace + "</b>";
                return desc;
            }
        }

        public void Collapse()
        {
            if (!mExpanded)
            {
                return;
            }

            // Nested categories remove their whole subtree but keep their own expanded flag, so a
            // later Expand restores them as they were.
            foreach (var bd in Content)
            {
                bd.RemoveFromList();
            }

            mExpanded = false;
        }

        public void Expand(ListView aListView, bool aForceAll)
        {
            if (mExpanded)
            {
                return;
            }


            List<ListViewItem> items = new List<ListViewItem>();

            foreach (var bd in Content)
            {
                bd.AddToList(items, aForceAll);
            }

            // Children go in directly after this row in order; a category at index 4 with three
            // children puts them at 5, 6 and 7.
            int index = aListView.Items.IndexOf(ListViewItem);
            foreach (var li in items)
            {
                aListView.Items.Insert(++index, li);

                ParameterData pd = li.Tag as ParameterData;
                if (pd != null)
                {
                    // Parameter rows are refreshed once they are in the view.
                    pd.UpdateDisplay();
                }
            }
            mExpanded = true;
        }

        public override void AddToList(List<ListViewItem> aList, bool aForceAll)
        {
            base.AddToList(aList, aForceAll);
            foreach (var bd in Content)
            {
                // aForceAll adds every child whatever the state and marks the category expanded,
                // so a later Expand returns at once; an empty Content leaves the flag unchanged.
                if (Expanded || aForceAll)
                {
                    bd.AddToList(aList, aForceAll);
                }
                if (aForceAll)
                {
                    mExpanded = true;
                }
            }
        }

        public override void RemoveFromList()
        {
            // Removal recurses through nested categories, clearing the rows of the whole subtree.
            base.RemoveFromList();
            foreach (var bd in Content)
            {
                bd.RemoveFromList();
            }
        }
    }
}
