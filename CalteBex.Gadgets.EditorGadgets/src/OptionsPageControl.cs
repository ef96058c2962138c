/*
 * Builds a settings panel entirely in code and exposes each setting as a property that reads or
 * writes the control holding it. The panel has three group boxes plus one check box below them.
 * The constructor fills the two drop-down lists and then sets which controls are enabled. Every
 * check box made by NewCheckBox re-runs UpdateEnabled when it changes, so controls that depend on
 * an option stay greyed out while it is off. Colours live in the Tag of their chooser buttons, and
 * the file name and colours are edited through the standard dialogs. Image position and guide
 * speed fall back to a remembered or default value when their list has nothing selected.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using CalteBex.SubclassedEditor.Animation;

namespace CalteBex.Gadgets.EditorGadgets
{
    /// <summary>
    /// The view of the Editor Gadgets options page: background image, ruler, indentation guide
    /// and auto-copy. OptionsPage copies its properties from and to the registry.
    /// </summary>
    public class OptionsPageControl : UserControl
    {
        /// <summary>
        /// One entry of the speed list: the speed, shown by its Description text.
        /// </summary>
        private class SpeedItem
        {
            public AnimationSpeed Speed;
            public string Text;

            /// <summary>
            /// A ComboBox shows an item by calling ToString, so the list displays the Description
            /// text, not the enum name.
            /// </summary>
            public override string ToString()
            {
                return Text;
            }
        }

        /// <summary>
        /// All controls are created in InitializeComponent, which must run before anything reads
        /// these fields.
        /// </summary>
        private GroupBox m_imageGroup;
        private CheckBox m_displayImage;
        private Label m_imageFileLabel;
        private TextBox m_imageFilename;
        private Button m_browseImage;
        private CheckBox m_tileImage;
        private Label m_imagePositionLabel;
        private ComboBox m_imagePosition;
        private CheckBox m_lockImageLocation;
        private CheckBox m_enableAnimatedGifs;
        private CheckBox m_imageTransparency;
        private NumericUpDown m_imageTransparencyValue;
        private CheckBox m_editorOnTop;

        private GroupBox m_rulerGroup;
        private CheckBox m_showRuler;
        private CheckBox m_showRulerTicks;
        private Label m_rulerBorderLabel;
        private Button m_rulerBorderColor;
        private Label m_rulerFillLabel;
        private Button m_rulerFillColor;

        private GroupBox m_guideGroup;
        private CheckBox m_showIndentationGuide;
        private Label m_guideColorLabel;
        private Button m_indentationGuideLineColor;
        private CheckBox m_animateIndentationGuide;
        private Label m_guideSpeedLabel;
        private ComboBox m_indentationGuideSpeed;

        private CheckBox m_autoCopySelection;

        /// <summary>
        /// Kept for a stored position that names none of the listed ones.
        /// </summary>
        private ContentAlignment m_otherImagePosition = ContentAlignment.TopRight;

        public OptionsPageControl()
        {
            // Runs first, because the loops below fill lists created there and UpdateEnabled reads
            // its check boxes.
            InitializeComponent();

            // Each ContentAlignment value is added boxed as the enum itself, so the ImagePosition
            // setter can find a stored value with Items.IndexOf.
            foreach (ContentAlignment alignment in Enum.GetValues(typeof(ContentAlignment)))
            {
                m_imagePosition.Items.Add(alignment);
            }

            // Only the named speeds are listed, by their Description text.
            foreach (FieldInfo field in typeof(AnimationSpeed).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                // GetFields with Public and Static returns the enum's named members only; those
                // without a DescriptionAttribute get no list entry.
                DescriptionAttribute description = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
                if (description != null)
                {
                    SpeedItem item = new SpeedItem();
                    // Enum members are static fields, so no instance is passed.
                    item.Speed = (AnimationSpeed)field.GetValue(null);
                    item.Text = description.Description;
                    m_indentationGuideSpeed.Items.Add(item);
                }
            }

            // All check boxes start unchecked, so this first call disables every dependent
            // control.
            UpdateEnabled();
        }

        #region Properties copied by the options page

        /// <summary>
        /// Like the other bool properties, this has no copy of its own; setting a new value raises
        /// CheckedChanged, which re-runs UpdateEnabled.
        /// </summary>
        public bool EditorOnTop
        {
            get { return m_editorOnTop.Checked; }
            set { m_editorOnTop.Checked = value; }
        }

        public bool EnableAnimatedGifs
        {
            get { return m_enableAnimatedGifs.Checked; }
            set { m_enableAnimatedGifs.Checked = value; }
        }

        public bool ShowRuler
        {
            get { return m_showRuler.Checked; }
            set { m_showRuler.Checked = value; }
        }

        public bool ShowRulerTicks
        {
            get { return m_showRulerTicks.Checked; }
            set { m_showRulerTicks.Checked = value; }
        }

        public Color RulerBorderColor
        {
            // The colour is the one stored in the button's Tag, which keeps its alpha; the button
            // shows it opaque.
            get { return GetColor(m_rulerBorderColor); }
            set { SetColor(m_rulerBorderColor, value); }
        }

        public Color RulerFillColor
        {
            get { return GetColor(m_rulerFillColor); }
            set { SetColor(m_rulerFillColor, value); }
        }

        public bool ShowIndentationGuide
        {
            get { return m_showIndentationGuide.Checked; }
            set { m_showIndentationGuide.Checked = value; }
        }

        public bool AnimateIndentationGuide
        {
            get { return m_animateIndentationGuide.Checked; }
            set { m_animateIndentationGuide.Checked = value; }
        }

        public AnimationSpeed IndentationGuideSpeed
        {
            get
            {
                SpeedItem item = m_indentationGuideSpeed.SelectedItem as SpeedItem;
                // With nothing selected, for example after setting a speed that no listed item
                // has, Gadget_DefaultSpeed is returned.
                return item == null ? AnimationSpeed.Gadget_DefaultSpeed : item.Speed;
            }
            set
            {
                // Clearing first means an unmatched value leaves no selection, not the previous
                // speed. The loop does not stop at a match, so if two named members share a value,
                // the later one ends up selected.
                m_indentationGuideSpeed.SelectedIndex = -1;
                foreach (SpeedItem item in m_indentationGuideSpeed.Items)
                {
                    if (item.Speed == value)
                    {
                        m_indentationGuideSpeed.SelectedItem = item;
                    }
                }
            }
        }

        public Color IndentationGuideLineColor
        {
            get { return GetColor(m_indentationGuideLineColor); }
            set { SetColor(m_indentationGuideLineColor, value); }
        }

        public bool AutoCopySelection
        {
            get { return m_autoCopySelection.Checked; }
            set { m_autoCopySelection.Checked = value; }
        }

        public bool DisplayImage
        {
            get { return m_displayImage.Checked; }
            set { m_displayImage.Checked = value; }
        }

        public string ImageFilename
        {
            get { return m_imageFilename.Text; }
            set { m_imageFilename.Text = value; }
        }

        public bool TileImage
        {
            get { return m_tileImage.Checked; }
            set { m_tileImage.Checked = value; }
        }

        public ContentAlignment ImagePosition
        {
            get
            {
                // With nothing selected, the last value given to the setter is returned.
                if (m_imagePosition.SelectedItem == null)
                {
                    return m_otherImagePosition;
                }
                return (ContentAlignment)m_imagePosition.SelectedItem;
            }
            set
            {
                // Remembered before the lookup, so a value missing from the list (IndexOf gives -1
                // and clears the selection), such as TopLeft | BottomRight, comes back unchanged
                // from the getter.
                m_otherImagePosition = value;
                m_imagePosition.SelectedIndex = m_imagePosition.Items.IndexOf(value);
            }
        }

        public bool LockImageLocation
        {
            get { return m_lockImageLocation.Checked; }
            set { m_lockImageLocation.Checked = value; }
        }

        public bool ImageTransparency
        {
            get { return m_imageTransparency.Checked; }
            set { m_imageTransparency.Checked = value; }
        }

        /// <summary>
        /// Percent, 0 to 100; a stored value outside is shown at the nearer end.
        /// </summary>
        public int ImageTransparencyValue
        {
            get { return (int)m_imageTransparencyValue.Value; }
            // NumericUpDown rejects a Value outside Minimum to Maximum with an exception, so the
            // value is clamped first: 150 becomes Min(100, 150) = 100, and -5 becomes Max(0, -5) =
            // 0.
            set { m_imageTransparencyValue.Value = Math.Max(m_imageTransparencyValue.Minimum, Math.Min(m_imageTransparencyValue.Maximum, value)); }
        }

        #endregion

        #region Colour choosers

        private static Color GetColor(Button chooser)
        {
            // Unboxes the Tag, so it only works on buttons whose Tag SetColor has set, as
            // NewColorChooser does for each chooser.
            return (Color)chooser.Tag;
        }

        private static void SetColor(Button chooser, Color color)
        {
            chooser.Tag = color;
            // The Tag keeps the full colour, but the button shows it with alpha forced to 255:
            // ARGB (128, 255, 0, 0) is stored as given and shown as (255, 255, 0, 0).
            chooser.BackColor = Color.FromArgb(255, color);
        }

        /// <summary>
        /// One handler serves all three choosers, and the sender tells which one was clicked. The
        /// dialog opens at its current colour, and Cancel leaves that colour as it was.
        /// </summary>
        private void ColorChooser_Click(object sender, EventArgs e)
        {
            Button chooser = (Button)sender;
            using (ColorDialog dialog = new ColorDialog())
            {
                dialog.Color = GetColor(chooser);
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    SetColor(chooser, dialog.Color);
                }
            }
        }

        #endregion

        private void BrowseImage_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "Images (*.bmp;*.gif;*.jpg;*.jpeg;*.png)|*.bmp;*.gif;*.jpg;*.jpeg;*.png|All files (*.*)|*.*";
                // The dialog starts from the current text, and Cancel leaves the text unchanged.
                dialog.FileName = m_imageFilename.Text;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    m_imageFilename.Text = dialog.FileName;
                }
            }
        }

        /// <summary>
        /// The settings of a gadget can be changed only while the gadget is on.
        /// </summary>
        private void UpdateEnabled()
        {
            // The three options that drive the others, plus the editor-on-top and auto-copy boxes,
            // are never disabled here. Labels are left enabled too.
            bool image = m_displayImage.Checked;
            m_imageFilename.Enabled = image;
            m_browseImage.Enabled = image;
            m_tileImage.Enabled = image;
            // These two need the image on and tiling off; with both Display image and Tile image
            // checked, both are disabled.
            m_imagePosition.Enabled = image && !m_tileImage.Checked;
            m_lockImageLocation.Enabled = image;
            m_enableAnimatedGifs.Enabled = image && !m_tileImage.Checked;
            m_imageTransparency.Enabled = image;
            // The number is editable only when both the image and the Transparency box are
            // checked.
            m_imageTransparencyValue.Enabled = image && m_imageTransparency.Checked;

            m_showRulerTicks.Enabled = m_showRuler.Checked;
            m_rulerBorderColor.Enabled = m_showRuler.Checked;
            m_rulerFillColor.Enabled = m_showRuler.Checked;

            m_indentationGuideLineColor.Enabled = m_showIndentationGuide.Checked;
            m_animateIndentationGuide.Enabled = m_showIndentationGuide.Checked;
            // The speed needs both the guide and its animation turned on.
            m_indentationGuideSpeed.Enabled = m_showIndentationGuide.Checked && m_animateIndentationGuide.Checked;
        }

        private void Option_CheckedChanged(object sender, EventArgs e)
        {
            // Wired by NewCheckBox to every check box, including ones no other control depends on.
            UpdateEnabled();
        }

        #region Controls and layout

        private CheckBox NewCheckBox(Control parent, string text, int x, int y, int width)
        {
            CheckBox box = new CheckBox();
            box.Text = text;
            box.Location = new Point(x, y);
            box.Size = new Size(width, 22);
            // This wiring is why UpdateEnabled follows every check box, including changes made
            // through the property setters.
            box.CheckedChanged += new EventHandler(Option_CheckedChanged);
            parent.Controls.Add(box);
            return box;
        }

        private Label NewLabel(Control parent, string text, int x, int y, int width)
        {
            Label label = new Label();
            label.Text = text;
            // Placed 4 pixels below the y given; callers pass the same y as the control beside the
            // label.
            label.Location = new Point(x, y + 4);
            label.Size = new Size(width, 18);
            parent.Controls.Add(label);
            return label;
        }

        private Button NewColorChooser(Control parent, int x, int y)
        {
            Button chooser = new Button();
            chooser.Location = new Point(x, y);
            chooser.Size = new Size(50, 22);
            chooser.FlatStyle = FlatStyle.Flat;
            // Each chooser starts black with a Color already in its Tag, so GetColor works before
            // any colour property is set.
            SetColor(chooser, Color.Black);
            chooser.Click += new EventHandler(ColorChooser_Click);
            parent.Controls.Add(chooser);
            return chooser;
        }

        /// <summary>
        /// Fixed pixel layout with the groups stacked: the image box spans 4 to 184, the ruler box
        /// 188 to 264, the guide box 268 to 344, and the auto-copy box sits at 350, inside the 530
        /// by 380 control. An ampersand in a text marks the next letter as its access key.
        /// ResumeLayout(false) ends the batch without forcing an immediate layout pass.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();

            m_imageGroup = new GroupBox();
            m_imageGroup.Text = "Background image";
            m_imageGroup.Location = new Point(4, 4);
            m_imageGroup.Size = new Size(520, 180);
            m_displayImage = NewCheckBox(m_imageGroup, "&Display image", 10, 18, 200);
            m_imageFileLabel = NewLabel(m_imageGroup, "Image &file:", 10, 44, 70);
            m_imageFilename = new TextBox();
            m_imageFilename.Location = new Point(84, 44);
            m_imageFilename.Size = new Size(384, 22);
            m_imageGroup.Controls.Add(m_imageFilename);
            m_browseImage = new Button();
            m_browseImage.Text = "...";
            m_browseImage.Location = new Point(474, 43);
            m_browseImage.Size = new Size(36, 24);
            m_browseImage.Click += new EventHandler(BrowseImage_Click);
            m_imageGroup.Controls.Add(m_browseImage);
            m_tileImage = NewCheckBox(m_imageGroup, "&Tile image", 10, 72, 150);
            m_imagePositionLabel = NewLabel(m_imageGroup, "&Position:", 250, 72, 70);
            m_imagePosition = new ComboBox();
            m_imagePosition.DropDownStyle = ComboBoxStyle.DropDownList;
            m_imagePosition.Location = new Point(324, 72);
            m_imagePosition.Size = new Size(186, 22);
            m_imageGroup.Controls.Add(m_imagePosition);
            m_lockImageLocation = NewCheckBox(m_imageGroup, "&Lock image location (the text scrolls over it)", 10, 98, 330);
            m_enableAnimatedGifs = NewCheckBox(m_imageGroup, "&Animate GIF images", 10, 124, 200);
            m_imageTransparency = NewCheckBox(m_imageGroup, "T&ransparency (%):", 250, 124, 150);
            m_imageTransparencyValue = new NumericUpDown();
            m_imageTransparencyValue.Minimum = 0;
            m_imageTransparencyValue.Maximum = 100;
            m_imageTransparencyValue.Location = new Point(404, 124);
            m_imageTransparencyValue.Size = new Size(60, 22);
            m_imageGroup.Controls.Add(m_imageTransparencyValue);
            m_editorOnTop = NewCheckBox(m_imageGroup, "Draw the editor's te&xt on top of the gadgets", 10, 150, 330);

            m_rulerGroup = new GroupBox();
            m_rulerGroup.Text = "Ruler";
            m_rulerGroup.Location = new Point(4, 188);
            m_rulerGroup.Size = new Size(520, 76);
            m_showRuler = NewCheckBox(m_rulerGroup, "Show r&uler on the caret's line", 10, 18, 230);
            m_showRulerTicks = NewCheckBox(m_rulerGroup, "Show tic&k marks", 250, 18, 200);
            m_rulerBorderLabel = NewLabel(m_rulerGroup, "&Border colour:", 10, 44, 100);
            m_rulerBorderColor = NewColorChooser(m_rulerGroup, 114, 44);
            m_rulerFillLabel = NewLabel(m_rulerGroup, "F&ill colour:", 250, 44, 80);
            m_rulerFillColor = NewColorChooser(m_rulerGroup, 334, 44);

            m_guideGroup = new GroupBox();
            m_guideGroup.Text = "Indentation guide";
            m_guideGroup.Location = new Point(4, 268);
            m_guideGroup.Size = new Size(520, 76);
            m_showIndentationGuide = NewCheckBox(m_guideGroup, "Show indentation &guide", 10, 18, 230);
            m_guideColorLabel = NewLabel(m_guideGroup, "Li&ne colour:", 250, 18, 80);
            m_indentationGuideLineColor = NewColorChooser(m_guideGroup, 334, 18);
            m_animateIndentationGuide = NewCheckBox(m_guideGroup, "Ani&mate indent changes", 10, 44, 230);
            m_guideSpeedLabel = NewLabel(m_guideGroup, "&Speed:", 250, 44, 80);
            m_indentationGuideSpeed = new ComboBox();
            m_indentationGuideSpeed.DropDownStyle = ComboBoxStyle.DropDownList;
            m_indentationGuideSpeed.Location = new Point(334, 44);
            m_indentationGuideSpeed.Size = new Size(130, 22);
            m_guideGroup.Controls.Add(m_indentationGuideSpeed);

            m_autoCopySelection = NewCheckBox(this, "&Copy text selected with the mouse; middle click pastes", 14, 350, 420);

            Controls.Add(m_imageGroup);
            Controls.Add(m_rulerGroup);
            Controls.Add(m_guideGroup);
            Name = "OptionsPageControl";
            Size = new Size(530, 380);
            ResumeLayout(false);
        }

        #endregion
    }
}
