/*
 * Shows an icon that switches to an error image when any registered parameter reports an error,
 * with a hover tooltip listing those errors. Callers register named lists of ParameterData with
 * AddBrowserData and drop them all with ResetBrowserData. A one-second timer polls every item,
 * refreshing each item's tooltip and swapping the icon only when the overall error state changes.
 * On hover, the tooltip text is rebuilt from the same lists, one wrapped entry per error.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace PvGUIDotNet
{
    internal class ErrorControl : UserControl
    {
        private const int maximumSingleLineTooltipLength = 120;
        private IContainer components;
        private ImageList errorImageList;
        private System.Windows.Forms.ToolTip toolTip;
        private Timer timer;
        private PictureBox pictureBox;
        /// <summary>
        /// The lists are stored by reference, so items the caller adds or changes later are picked
        /// up on the next tick or hover.
        /// </summary>
        private List<BrowserData> mData = new List<BrowserData>();
        /// <summary>
        /// Starts false to match the no-error image the constructor shows.
        /// </summary>
        private bool mShowingError = false;

        public ErrorControl()
        {
            InitializeComponent();
            pictureBox.Image = errorImageList.Images[0];
        }

        internal void AddBrowserData(string aName, List<ParameterData> aData)
        {
            mData.Add(new BrowserData(aName, aData));
        }

        public void ResetBrowserData()
        {
            mData.Clear();
        }

        /// <summary>
        /// Each entry reads "[group, item] description", or "[item] description" when the group
        /// name is empty, so "Main", "Gain" and "Out of range" give "[Main, Gain] Out of range".
        /// The text stops after sixteen entries with a final "..." line.
        /// </summary>
        private string ToolTip
        {
            get
            {
                StringBuilder stringBuilder = new StringBuilder();
                int count = 0;
                bool isFirst = true;
                foreach (var group in mData)
                {
                    foreach (var item in group.mItems)
                    {
                        if (item.Error)
                        {
                            // The separator goes before every entry except the first, so there is
                            // no trailing newline.
                            if (!isFirst)
                            {
                                stringBuilder.Append(Environment.NewLine);
                            }
                            string errorString = "[";
                            if (group.mName.Length > 0)
                            {
                                errorString += group.mName;
                                errorString += ", ";
                            }
                            errorString += item.Name;
                            errorString += "] ";
                            errorString += item.ErrorDescription;
                            errorString = AddNewLinesForToolTip(errorString);
                            stringBuilder.Append(errorString);
                            isFirst = false;
                            count++;
                            if (count >= 16)
                            {
                                stringBuilder.Append(Environment.NewLine + "...");
                                return stringBuilder.ToString();
                            }
                        }
                    }
                }

                return stringBuilder.ToString();
            }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            bool showError = false;
            foreach (var group in mData)
            {
                foreach (var item in group.mItems)
                {
                    // Uses |= rather than stopping at the first error, so every item still gets
                    // its tooltip updated.
                    showError |= item.Error;
                    item.UpdateToolTip();
                }
            }
            // Image 0 means no error and image 1 means an error, matching the key names set in
            // InitializeComponent. The image list makes a new image on each read, so the image
            // is replaced only when the state changes.
            if (showError != mShowingError)
            {
                mShowingError = showError;
                // The old image is kept so it can be disposed after the new one is shown.
                Image lastImage = pictureBox.Image;
                pictureBox.Image = errorImageList.Images[showError ? 1 : 0];
                lastImage.Dispose();
            }
        }

        private void pictureBox_MouseHover(object sender, EventArgs e)
        {
            // The text is rebuilt on each hover, so it shows the errors as they are now.
            toolTip.SetToolTip(pictureBox, ToolTip);
        }

        /// <summary>
        /// Line breaks are removed first; text under 120 characters is returned unchanged. Longer
        /// text breaks at the first whitespace after 120 counted characters, and whitespace at the
        /// start of each line is dropped.
        /// </summary>
        private static string AddNewLinesForToolTip(string text)
        {
            text = text.Replace("\r\n", " ");
            if (text.Length < maximumSingleLineTooltipLength)
            {
                // Text is fine as is. No breaks needed
                return text;
            }
            var result = new StringBuilder();
            int length = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (length >= maximumSingleLineTooltipLength && char.IsWhiteSpace(text[i]))
                {
                    result.Append(Environment.NewLine);
                    length = 0;
                }
                if (length == 0)
                {
                    // Skip leading whitespaces
                    for (; i < text.Length && char.IsWhiteSpace(text[i]); i++)
                    {
                    }
                }
                // The skip loop can run to the end of the text, so i must be checked again before
                // indexing.
                if (i < text.Length)
                {
                    result.Append(text[i]);
                }
                length++;
            }
            return result.ToString();
        }

        /// <summary>
        /// The container owns the image list, tooltip and timer, so disposing it stops the polling.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ErrorControl));
            errorImageList = new ImageList(components);
            toolTip = new System.Windows.Forms.ToolTip(components);
            timer = new Timer(components);
            pictureBox = new PictureBox();
            ((ISupportInitialize)pictureBox).BeginInit();
            SuspendLayout();
            // 
            // errorImageList
            // 
            errorImageList.ImageStream = (ImageListStreamer)resources.GetObject("errorImageList.ImageStream");
            errorImageList.TransparentColor = Color.White;
            errorImageList.Images.SetKeyName(0, "x_disabled.bmp");
            errorImageList.Images.SetKeyName(1, "x.bmp");
            // 
            // timer
            // 
            timer.Enabled = true;
            timer.Interval = 1000;
            timer.Tick += new EventHandler(timer_Tick);
            // 
            // pictureBox
            // 
            pictureBox.Location = new Point(-2, -3);
            pictureBox.Name = "pictureBox";
            pictureBox.Size = new Size(45, 31);
            pictureBox.TabIndex = 0;
            pictureBox.TabStop = false;
            pictureBox.MouseHover += new EventHandler(pictureBox_MouseHover);
            // 
            // ErrorControl
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(pictureBox);
            Name = "ErrorControl";
            Size = new Size(25, 23);
            ((ISupportInitialize)pictureBox).EndInit();
            ResumeLayout(false);
        }

        private class BrowserData
        {
            public string mName = "";
            public List<ParameterData> mItems;

            public BrowserData(string aName, List<ParameterData> aItems)
            {
                mName = aName;
                mItems = aItems;
            }
        }
    }
}
