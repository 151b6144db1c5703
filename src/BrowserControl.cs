/*
 * Turns a parameter array into a two-column list of categories and the parameters filed under
 * them, then lets the user read and change the selected one. SetGenParameterArray first releases
 * what was shown. It then builds a CategoryData per category and a ParameterData per parameter
 * whose Category names one of them, adds the category rows, and writes each parameter's value text
 * through OnNotifyUpdate, the same handler NotifyUpdate points to. Selecting a row shows its
 * summary and, for a writable parameter, the one editor that fits its type, and Apply or the
 * command button writes through mEdited. Release undoes all of this before each new array and on
 * disposal.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PvDotNet;

namespace PvGUIDotNet
{
    /// <summary>
    /// Lists a device's parameters by category with their values, describes the selected one and
    /// edits it when it is writable; a red mark shows while any of them reports an error.
    /// </summary>
    public class BrowserControl : UserControl
    {
        internal delegate void NotifyUpdateHandler(ParameterData aParameterData);

        /// <summary>
        /// Posted by a ParameterData, with itself as the argument, when its shown value changed.
        /// </summary>
        internal NotifyUpdateHandler NotifyUpdate;

        private List<CategoryData> mCategories = new List<CategoryData>();
        private List<ParameterData> mParameters = new List<ParameterData>();
        /// <summary>
        /// The parameter whose editor is showing; it is null when none is, which makes Apply do
        /// nothing.
        /// </summary>
        private ParameterData mEdited;
        private ListView listView;
        private Panel editorPanel;
        private TextBox textBox;
        private NumericUpDown numericUpDown;
        private ComboBox comboBox;
        private Button commandButton;
        /// <summary>
        /// The four editors, of which at most one shows at a time.
        /// </summary>
        private Control[] mEditors;
        private Button applyButton;
        private ErrorControl errorControl;
        private DescriptionControl descriptionControl;

        public BrowserControl()
        {
            InitializeComponent();
            // Bound before any parameter array can be set, so every ParameterData built later with
            // this control finds a handler.
            NotifyUpdate = new NotifyUpdateHandler(OnNotifyUpdate);
        }

        /// <summary>
        /// Whether parameters are listed by display name; takes effect with the next parameter array.
        /// </summary>
        public bool UseDisplayNames { get; set; }

        /// <summary>
        /// Shows these parameters, releasing those shown before; null empties the browser.
        /// </summary>
        public void SetGenParameterArray(PvGenParameterArray aParameters)
        {
            Release();
            if (aParameters == null)
            {
                return;
            }

            // Keyed by category name: if two categories share a name, both get rows, but all their
            // parameters go to the later one.
            var categories = new Dictionary<string, CategoryData>();
            for (uint i = 0; i < aParameters.Count; i++)
            {
                PvGenCategory category = aParameters.Get(i) as PvGenCategory;
                if (category != null)
                {
                    var cd = new CategoryData(category, 0, UseDisplayNames);
                    categories[category.Name] = cd;
                    mCategories.Add(cd);
                }
            }
            // A second pass lets a parameter listed before its category still find it; a parameter
            // whose Category names no category in the array is skipped and never shown.
            for (uint i = 0; i < aParameters.Count; i++)
            {
                PvGenParameter parameter = aParameters.Get(i);
                if (!(parameter is PvGenCategory) && categories.ContainsKey(parameter.Category))
                {
                    var pd = new ParameterData(this, parameter, 1, UseDisplayNames);
                    pd.Update();
                    categories[parameter.Category].Content.Add(pd);
                    mParameters.Add(pd);
                }
            }

            var items = new List<ListViewItem>();
            foreach (var cd in mCategories)
            {
                cd.AddToList(items, false);
            }
            listView.Items.AddRange(items.ToArray());
            // Rows exist only for what the categories added, and OnNotifyUpdate skips any
            // parameter without a ListViewItem.
            foreach (var pd in mParameters)
            {
                OnNotifyUpdate(pd);
            }
            errorControl.AddBrowserData("", mParameters);
        }

        private void Release()
        {
            // Hiding the editors first clears mEdited, so no Apply can reach a parameter released
            // below.
            ShowEditor(null);
            errorControl.ResetBrowserData();
            listView.Items.Clear();
            descriptionControl.Reset();
            foreach (var pd in mParameters)
            {
                pd.Release();
            }
            mParameters = new List<ParameterData>();
            mCategories.Clear();
        }

        private void OnNotifyUpdate(ParameterData aParameterData)
        {
            if (aParameterData.ListViewItem != null)
            {
                // Column 1 is Value, the second column that InitializeComponent adds.
                aParameterData.ListViewItem.SubItems[1].Text = aParameterData.GetValue(true);
            }
        }

        private void listView_DoubleClick(object sender, EventArgs e)
        {
            // Only category rows toggle; double-clicking a parameter row leaves the list as it is.
            CategoryData cd = listView.SelectedItems.Count > 0 ? listView.SelectedItems[0].Tag as CategoryData : null;
            if (cd == null)
            {
                return;
            }
            if (cd.Expanded)
            {
                cd.Collapse();
            }
            else
            {
                cd.Expand(listView, false);
            }
        }

        private void listView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The Tag is a CategoryData or a ParameterData; for a category the cast passed to
            // ShowEditor gives null, so every editor hides.
            BrowserData bd = listView.SelectedItems.Count > 0 ? listView.SelectedItems[0].Tag as BrowserData : null;
            descriptionControl.Reset();
            if (bd != null)
            {
                descriptionControl.AddText(bd.Summary);
            }
            ShowEditor(bd as ParameterData);
        }

        /// <summary>
        /// Shows the editor that fits a writable parameter, configured by it, and hides the others.
        /// </summary>
        private void ShowEditor(ParameterData aParameterData)
        {
            // A read-only parameter gets no editor, the same as when nothing is selected.
            mEdited = aParameterData != null && aParameterData.IsWritable ? aParameterData : null;
            Control editor = null;
            if (mEdited != null)
            {
                switch (mEdited.Type)
                {
                    case PvGenType.String:
                        editor = textBox;
                        break;
                    case PvGenType.Integer:
                        // Integers that hold an IP or MAC address are edited as text instead of as
                        // a number.
                        editor = mEdited.IsIPAddress || mEdited.IsMACAddress ? (Control)textBox : numericUpDown;
                        break;
                    case PvGenType.Float:
                        editor = numericUpDown;
                        break;
                    case PvGenType.Enumeration:
                    case PvGenType.Boolean:
                        editor = comboBox;
                        break;
                    case PvGenType.Command:
                        editor = commandButton;
                        break;
                }
            }
            if (editor == textBox)
            {
                mEdited.ConfigureTextBox(textBox);
            }
            else if (editor == numericUpDown)
            {
                mEdited.ConfigureNumericUpDown(numericUpDown);
            }
            else if (editor == comboBox)
            {
                mEdited.ConfigureCombo(comboBox);
            }
            else if (editor == commandButton)
            {
                mEdited.ConfigureButton(commandButton);
            }
            // A type not in the switch leaves editor null, so all four editors and Apply hide.
            foreach (Control c in mEditors)
            {
                c.Visible = c == editor;
            }
            // A command runs from its own button, so Apply shows only beside the other three
            // editors.
            applyButton.Visible = editor != null && editor != commandButton;
        }

        /// <summary>
        /// Writes the editor's value through the parameter; a refusal from the device is reported
        /// and the row keeps its value.
        /// </summary>
        private void applyButton_Click(object sender, EventArgs e)
        {
            if (mEdited == null)
            {
                return;
            }
            try
            {
                // The command button is wired to this handler too; otherwise the one visible
                // editor tells which value to write.
                if (sender == commandButton)
                {
                    mEdited.ApplyButton(commandButton);
                }
                else if (textBox.Visible)
                {
                    mEdited.ApplyTextBox(textBox);
                }
                else if (numericUpDown.Visible)
                {
                    mEdited.ApplyNumericUpDown(numericUpDown);
                }
                else if (comboBox.Visible)
                {
                    mEdited.ApplyCombo(comboBox);
                }
            }
            catch (PvException ex)
            {
                // Only a PvException is caught here; its message, after Utils.TrimFilename, is
                // shown as a warning, and mEdited stays selected.
                MessageBox.Show(Utils.TrimFilename(ex.Message), "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Parameters are released only on an explicit dispose; a finalizer pass skips
                // this.
                Release();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Must run before ShowEditor can be used, since it builds mEditors. All four editors share
        /// the slot at (3, 4) with width 220, so whichever one shows sits left of Apply at x 229.
        /// Docking runs from the last added control back, so the description takes the bottom, the
        /// editor panel sits above it and the list fills the rest.
        /// </summary>
        private void InitializeComponent()
        {
            listView = new ListView();
            editorPanel = new Panel();
            textBox = new TextBox();
            numericUpDown = new NumericUpDown();
            comboBox = new ComboBox();
            commandButton = new Button();
            applyButton = new Button();
            errorControl = new ErrorControl();
            descriptionControl = new DescriptionControl();
            SuspendLayout();
            // 
            // listView
            // 
            listView.Columns.Add("Name", 200);
            listView.Columns.Add("Value", 160);
            listView.Dock = DockStyle.Fill;
            listView.FullRowSelect = true;
            listView.GridLines = true;
            listView.HideSelection = false;
            listView.MultiSelect = false;
            listView.Name = "listView";
            listView.ShowItemToolTips = true;
            listView.View = View.Details;
            listView.DoubleClick += new EventHandler(listView_DoubleClick);
            listView.SelectedIndexChanged += new EventHandler(listView_SelectedIndexChanged);
            // 
            // editorPanel: one editor at a time, with Apply, and the error mark at the right
            // 
            editorPanel.Dock = DockStyle.Bottom;
            editorPanel.Height = 30;
            editorPanel.Name = "editorPanel";
            mEditors = new Control[] { textBox, numericUpDown, comboBox, commandButton };
            foreach (Control c in mEditors)
            {
                c.Location = new Point(3, 4);
                c.Width = 220;
                c.Visible = false;
                editorPanel.Controls.Add(c);
            }
            textBox.Name = "textBox";
            numericUpDown.Name = "numericUpDown";
            comboBox.Name = "comboBox";
            comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            commandButton.Name = "commandButton";
            commandButton.Click += new EventHandler(applyButton_Click);
            applyButton.Location = new Point(229, 3);
            applyButton.Name = "applyButton";
            applyButton.Text = "Apply";
            applyButton.Visible = false;
            applyButton.Click += new EventHandler(applyButton_Click);
            editorPanel.Controls.Add(applyButton);
            errorControl.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            errorControl.Location = new Point(editorPanel.Width - 28, 3);
            errorControl.Name = "errorControl";
            editorPanel.Controls.Add(errorControl);
            // 
            // descriptionControl
            // 
            descriptionControl.Dock = DockStyle.Bottom;
            descriptionControl.Height = 150;
            descriptionControl.Name = "descriptionControl";
            descriptionControl.ReadOnly = true;
            // 
            // BrowserControl
            // 
            Controls.Add(listView);
            Controls.Add(editorPanel);
            Controls.Add(descriptionControl);
            Name = "BrowserControl";
            Size = new Size(380, 500);
            ResumeLayout(false);
        }
    }
}
