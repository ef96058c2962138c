/*
 * Stores the editor gadget settings in one registry key and shows them on an options page.
 * OnActivate copies each stored value into the page's control, and OnApply copies the control's
 * values back through the properties, whose setters write to the key, then raises the static
 * change event. Each property getter reads the key and, when GetOption reports no value, writes
 * the default back before returning it, so the first read seeds the key. The settings live in the
 * static key rather than in an instance, so the shared Instance and any page opened by the host
 * see the same values.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Design;
using System.Runtime.InteropServices;

using Microsoft.Win32;

using CalteBex.SubclassedEditor;
using CalteBex.SubclassedEditor.Animation;
using Microsoft.VisualStudio.Shell;

namespace CalteBex.Gadgets.EditorGadgets
{
    /// <summary>
    /// Holds a single shared instance reached through Instance; the private constructor keeps code
    /// outside the class from creating others.
    /// </summary>
    public class EditorGadgetsOptionsFactory
    {
        public static EditorGadgetsOptionsFactory Instance
        {
            get
            {
                return m_Instance;
            }
        }
        /// <summary>
        /// Created eagerly when the type is initialized, so Instance never returns null.
        /// </summary>
        private static readonly EditorGadgetsOptionsFactory m_Instance = new EditorGadgetsOptionsFactory();
        private EditorGadgetsOptionsFactory() { }
    }
    
	/// <summary>
	/// AutoDual gives COM clients a dual class interface, and the fixed Guid keeps the class
	/// identity the same across builds.
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual), Guid("E358FF40-C131-4e2f-83E4-BBC309630D3A")]
	public class OptionsPage : OptionsPageBase
	{
        /// <summary>
        /// Takes no arguments, so handlers must read the new values from the option properties
        /// themselves.
        /// </summary>
        public delegate void OptionsChangedHandler();
         
        /// <summary>
        /// Static, so a handler added through any instance, including the shared Instance, is
        /// raised by an apply on any page instance.
        /// </summary>
        private static event OptionsChangedHandler m_optionsChanged;
        
        /// <summary>
        /// Shared by all instances; every getter and setter reads and writes under this key, and
        /// OnActivate and OnApply copy nothing when it is null.
        /// </summary>
        private static RegistryKey m_OptionsRegistryKey = CommonUtility.GetPersistenceKey("EditorGadgets");

		/// <summary>
		/// Built through the private constructor, so no control is set up and m_Control stays null
		/// on it; only the option properties, which use the static key, work through this instance.
		/// </summary>
		private static OptionsPage m_Instance = new OptionsPage(false);
		
		/// <summary>
		/// Disposed together with the page when it is not null.
		/// </summary>
		private System.ComponentModel.Container components = null;
        
        /// <summary>
        /// The typed view of base.Control, used as the source in OnApply and the target in
        /// OnActivate.
        /// </summary>
        private OptionsPageControl m_Control;
        
		/// <summary>
		/// ControlType is set before base.Control is read at the end, and the cast there expects a
		/// control of the OptionsPageControl type assigned here.
		/// </summary>
		public OptionsPage()
		{
			ControlType = typeof(OptionsPageControl);
			
            InitializeComponent();
            
            m_Control = (OptionsPageControl)(base.Control);
		}
        /// <summary>
        /// Skips the control setup of the public constructor; the parameter only tells the two
        /// signatures apart.
        /// </summary>
        private OptionsPage(bool noCreate) { }

		/// <summary>
		/// Frees the components container only on an explicit dispose, then lets the base class
		/// release its own resources.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        #region Options Page Handlers

        /// <summary>
        /// Each assignment goes through a property setter, so every value is written to the
        /// registry at once. The event is raised a single time, after all the writes, so handlers
        /// read a complete set of options. When the key is null, nothing is stored and no event is
        /// raised.
        /// </summary>
        protected override void OnApply(PageApplyEventArgs e)
        {
            if (null != m_OptionsRegistryKey)
            {
                EditorOnTop = m_Control.EditorOnTop;
                EnableAnimatedGifs = m_Control.EnableAnimatedGifs;
                ShowRuler = m_Control.ShowRuler;
                ShowRulerTicks = m_Control.ShowRulerTicks;
                RulerBorderColor = m_Control.RulerBorderColor;
                RulerFillColor = m_Control.RulerFillColor;
                ShowIndentationGuide = m_Control.ShowIndentationGuide;
                AnimateIndentationGuide = m_Control.AnimateIndentationGuide;
                IndentationGuideSpeed = m_Control.IndentationGuideSpeed;
                IndentationGuideLineColor = m_Control.IndentationGuideLineColor;
                AutoCopySelection = m_Control.AutoCopySelection;
                DisplayImage = m_Control.DisplayImage;
                ImageFilename = m_Control.ImageFilename;
                TileImage = m_Control.TileImage;
                ImagePosition = m_Control.ImagePosition;
                LockImageLocation = m_Control.LockImageLocation;
                ImageTransparency = m_Control.ImageTransparency;
                ImageTransparencyValue = m_Control.ImageTransparencyValue;
                // Raising an event that has no subscribers would throw, so the null check comes
                // first.
                if (null != m_optionsChanged)
                {
                    m_optionsChanged();
                }
            }
        }

        /// <summary>
        /// Closing stores nothing; only OnApply writes the control's values.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
        }

        /// <summary>
        /// Cancel is never set here, so leaving the page is always allowed.
        /// </summary>
        protected override void OnDeactivate(CancelEventArgs e)
        {
        }

        /// <summary>
        /// Each getter reads the registry and writes defaults for missing values, so the first
        /// activation seeds the key with every option. Edits left in the control without an apply
        /// are overwritten by the stored values.
        /// </summary>
        protected override void OnActivate(CancelEventArgs e)
        {
            if (null != m_OptionsRegistryKey)
            {
                m_Control.EditorOnTop = EditorOnTop;
                m_Control.EnableAnimatedGifs = EnableAnimatedGifs;
                m_Control.ShowRuler = ShowRuler;
                m_Control.ShowRulerTicks = ShowRulerTicks;
                m_Control.RulerBorderColor = RulerBorderColor;
                m_Control.RulerFillColor = RulerFillColor;
                m_Control.ShowIndentationGuide = ShowIndentationGuide;
                m_Control.AnimateIndentationGuide = AnimateIndentationGuide;
                m_Control.IndentationGuideSpeed = IndentationGuideSpeed;
                m_Control.IndentationGuideLineColor = IndentationGuideLineColor;
                m_Control.AutoCopySelection = AutoCopySelection;
                m_Control.DisplayImage = DisplayImage;
                m_Control.ImageFilename = ImageFilename;
                m_Control.TileImage = TileImage;
                m_Control.ImagePosition = ImagePosition;
                m_Control.LockImageLocation = LockImageLocation;
                m_Control.ImageTransparency = ImageTransparency;
                m_Control.ImageTransparencyValue = ImageTransparencyValue;
            }
        }
        #endregion

        /// <summary>
        /// Gives code in the assembly access to the stored options without opening the page.
        /// </summary>
        internal static OptionsPage Instance
        {
            get
            {
                return m_Instance;
            }
        }
        #region Properties exposed via options

        
        /// <summary>
        /// GetDefaultValue is given this instance and the property name to find the default, which
        /// the attribute here sets to false. On a first read with nothing stored, the getter writes
        /// false to the key and returns it; later reads return the stored value.
        /// </summary>
        [DefaultValue(false)]
        public bool EnableAnimatedGifs
        {
            get { bool option; if (!GetOption(m_OptionsRegistryKey, "EnableAnimatedGifs", out option))
                            { bool defaultValue = (bool)GetDefaultValue(this,"EnableAnimatedGifs" ); SetOption(m_OptionsRegistryKey, "EnableAnimatedGifs", defaultValue); return defaultValue; } 
  return option; }
            
            set { SetOption(m_OptionsRegistryKey, "EnableAnimatedGifs", value); }
        }
        
        [DefaultValue(false)]
        public bool EditorOnTop
        {
            get { bool option; if (!GetOption(m_OptionsRegistryKey, "EditorOnTop", out option))
                            { bool defaultValue = (bool)GetDefaultValue(this,"EditorOnTop" ); SetOption(m_OptionsRegistryKey, "EditorOnTop", defaultValue); return defaultValue; } 
  return option; }
            
            set { SetOption(m_OptionsRegistryKey, "EditorOnTop", value); }
        }
        
        [DefaultValue(false)]
        public bool ShowRuler
        {
            get { bool option; if (!GetOption(m_OptionsRegistryKey, "ShowRuler", out option))
                            { bool defaultValue = (bool)GetDefaultValue(this,"ShowRuler" ); SetOption(m_OptionsRegistryKey, "ShowRuler", defaultValue); return defaultValue; } 
  return option; }
            
            set { SetOption(m_OptionsRegistryKey, "ShowRuler", value); }
        }
        
        [DefaultValue(true)]
        public bool ShowRulerTicks
        {
            get { bool option; if (!GetOption(m_OptionsRegistryKey, "ShowRulerTicks", out option))
                            { bool defaultValue = (bool)GetDefaultValue(this,"ShowRulerTicks" ); SetOption(m_OptionsRegistryKey, "ShowRulerTicks", defaultValue); return defaultValue; } 
  return option; }
            
            set { SetOption(m_OptionsRegistryKey, "ShowRulerTicks", value); }
        }
        
        /// <summary>
        /// Colors are stored as Int32 ARGB values. This property has no DefaultValue attribute, so
        /// its default is set in code: Color.Black is stored as 0xFF000000, which is -16777216 as a
        /// signed Int32.
        /// </summary>
        public Color RulerBorderColor
        {
            get { Int32 option; if (!GetOption(m_OptionsRegistryKey, "RulerBorderColor", out option))
                        { Color defaultValue = Color.Black; SetOption(m_OptionsRegistryKey, "RulerBorderColor", defaultValue.ToArgb()); return defaultValue; } 
  return Color.FromArgb(option); }
            
            set { SetOption(m_OptionsRegistryKey, "RulerBorderColor", value.ToArgb()); }
        }
        
        /// <summary>
        /// Stored like RulerBorderColor; the coded default is SteelBlue.
        /// </summary>
        public Color RulerFillColor
        {
            get { Int32 option; if (!GetOption(m_OptionsRegistryKey, "RulerFillColor", out option))
                        { Color defaultValue = Color.SteelBlue; SetOption(m_OptionsRegistryKey, "RulerFillColor", defaultValue.ToArgb()); return defaultValue; } 
  return Color.FromArgb(option); }
            
            set { SetOption(m_OptionsRegistryKey, "RulerFillColor", value.ToArgb()); }
        }
        
        /// <summary>
        /// Same read-or-seed pattern as the other bool options, with the attribute default of
        /// false.
        /// </summary>
        [DefaultValue(false)]
        public bool ShowIndentationGuide
        {
            get { bool option; if (!GetOption(m_OptionsRegistryKey, "ShowIndentationGuide", out option))
                            { bool defaultValue = (bool)GetDefaultValue(this,"ShowIndentationGuide" ); SetOption(m_OptionsRegistryKey, "ShowIndentationGuide", defaultValue); return defaultValue; } 
  return option; }
            
            set { SetOption(m_OptionsRegistryKey, "ShowIndentationGuide", value); }
        }

        /// <summary>
        /// Stored as ARGB like the ruler colors, with Black as the coded default.
        /// </summary>
        public Color IndentationGuideLineColor
        {
            get { Int32 option; if (!GetOption(m_OptionsRegistryKey, "IndentationGuideLineColor", out option))
                        { Color defaultValue = Color.Black; SetOption(m_OptionsRegistryKey, "IndentationGuideLineColor", defaultValue.ToArgb()); return defaultValue; } 
  return Color.FromArgb(option); }
            
            set { SetOption(m_OptionsRegistryKey, "IndentationGuideLineColor", value.ToArgb()); }
        }

        [DefaultValue(false)]
        public bool AnimateIndentationGuide
        {
            get { bool option; if (!GetOption(m_OptionsRegistryKey, "AnimateIndentationGuide", out option))
                            { bool defaultValue = (bool)GetDefaultValue(this,"AnimateIndentationGuide" ); SetOption(m_OptionsRegistryKey, "AnimateIndentationGuide", defaultValue); return defaultValue; } 
  return option; }
            
            set { SetOption(m_OptionsRegistryKey, "AnimateIndentationGuide", value); }
        }

        /// <summary>
        /// The enum is stored as its Int32 value. An out argument has to be assigned by GetOption,
        /// so the starting value of option is always replaced. When no value is stored, the default
        /// speed is written and returned.
        /// </summary>
        public AnimationSpeed IndentationGuideSpeed
        {
            get { Int32 option = (Int32)AnimationSpeed.Gadget_DefaultSpeed; if (GetOption(m_OptionsRegistryKey, "IndentationGuideSpeed", out option))
                        {
                            try { return (AnimationSpeed)option; }
                            catch { return AnimationSpeed.Gadget_DefaultSpeed; }
                        } 

                Int32 defaultValue = (Int32)AnimationSpeed.Gadget_DefaultSpeed; SetOption(m_OptionsRegistryKey, "IndentationGuideSpeed", defaultValue); return (AnimationSpeed)defaultValue; }
            
            set { SetOption(m_OptionsRegistryKey, "IndentationGuideSpeed", (Int32)value); }
        }

        /// <summary>
        /// Read-or-seed bool option with the attribute default of false.
        /// </summary>
        [DefaultValue(false)]
        public bool AutoCopySelection
        {
            get { bool option; if (!GetOption(m_OptionsRegistryKey, "AutoCopySelection", out option))
                            { bool defaultValue = (bool)GetDefaultValue(this,"AutoCopySelection" ); SetOption(m_OptionsRegistryKey, "AutoCopySelection", defaultValue); return defaultValue; } 
  return option; }
            
            set { SetOption(m_OptionsRegistryKey, "AutoCopySelection", value); }
        }

        /// <summary>
        /// Read-or-seed bool option with the attribute default of false.
        /// </summary>
        [DefaultValue(false)]
        public bool DisplayImage
        {
            get { bool option; if (!GetOption(m_OptionsRegistryKey, "DisplayImage", out option))
                            { bool defaultValue = (bool)GetDefaultValue(this,"DisplayImage" ); SetOption(m_OptionsRegistryKey, "DisplayImage", defaultValue); return defaultValue; } 
  return option; }
            
            set { SetOption(m_OptionsRegistryKey, "DisplayImage", value); }
        }

        /// <summary>
        /// The default comes from the attribute through GetDefaultValue, as for the bool options,
        /// and is stored on the first read.
        /// </summary>
        [DefaultValue("")]
        public string ImageFilename
        {
            get { string option; if (!GetOption(m_OptionsRegistryKey, "ImageFilename", out option))
                            { string defaultValue = (string)GetDefaultValue(this,"ImageFilename" ); SetOption(m_OptionsRegistryKey, "ImageFilename", defaultValue); return defaultValue; } 
  return option; }
            
            set { SetOption(m_OptionsRegistryKey, "ImageFilename", value); }
        }

        /// <summary>
        /// Read-or-seed bool option with the attribute default of false.
        /// </summary>
        [DefaultValue(false)]
        public bool TileImage
        {
            get { bool option; if (!GetOption(m_OptionsRegistryKey, "TileImage", out option))
                            { bool defaultValue = (bool)GetDefaultValue(this,"TileImage" ); SetOption(m_OptionsRegistryKey, "TileImage", defaultValue); return defaultValue; } 
  return option; }
            
            set { SetOption(m_OptionsRegistryKey, "TileImage", value); }
        }

        /// <summary>
        /// Stored as the Int32 value of ContentAlignment, with TopRight (4) as the default when
        /// nothing is stored.
        /// </summary>
        public ContentAlignment ImagePosition
        {
            get { Int32 option = (Int32)ContentAlignment.TopRight; if (GetOption(m_OptionsRegistryKey, "ImagePosition", out option))
                        {
                            try { return (ContentAlignment)option; } catch { return ContentAlignment.TopRight; }
                        } 

                Int32 defaultValue = (Int32)ContentAlignment.TopRight; SetOption(m_OptionsRegistryKey, "ImagePosition", defaultValue); return (ContentAlignment)defaultValue; }
            
            set { SetOption(m_OptionsRegistryKey, "ImagePosition", (Int32)value); }
        }

        /// <summary>
        /// Unlike most of the bool options here, this one defaults to true.
        /// </summary>
        [DefaultValue(true)]
        public bool LockImageLocation
        {
            get { bool option; if (!GetOption(m_OptionsRegistryKey, "LockImageLocation", out option))
                            { bool defaultValue = (bool)GetDefaultValue(this,"LockImageLocation" ); SetOption(m_OptionsRegistryKey, "LockImageLocation", defaultValue); return defaultValue; } 
  return option; }
            
            set { SetOption(m_OptionsRegistryKey, "LockImageLocation", value); }
        }

        /// <summary>
        /// Read-or-seed bool option with the attribute default of false.
        /// </summary>
        [DefaultValue(false)]
        public bool ImageTransparency
        {
            get { bool option; if (!GetOption(m_OptionsRegistryKey, "ImageTransparency", out option))
                            { bool defaultValue = (bool)GetDefaultValue(this,"ImageTransparency" ); SetOption(m_OptionsRegistryKey, "ImageTransparency", defaultValue); return defaultValue; } 
  return option; }
            
            set { SetOption(m_OptionsRegistryKey, "ImageTransparency", value); }
        }

        /// <summary>
        /// The attribute literal 50 is boxed as an int, which is why the (Int32) unboxing cast in
        /// the getter succeeds.
        /// </summary>
        [DefaultValue(50)]
        public int ImageTransparencyValue
        {
            get { Int32 option; if (!GetOption(m_OptionsRegistryKey, "ImageTransparencyValue", out option))
                            { Int32 defaultValue = (Int32)GetDefaultValue(this,"ImageTransparencyValue" ); SetOption(m_OptionsRegistryKey, "ImageTransparencyValue", defaultValue); return defaultValue; } 
  return option; }
            
            set { SetOption(m_OptionsRegistryKey, "ImageTransparencyValue", value); }
        }

        #endregion

        /// <summary>
        /// Adds and removes handlers on the static event. A subscription made through any instance
        /// therefore applies to all of them and stays referenced until it is removed.
        /// </summary>
        public event OptionsChangedHandler OptionsChanged
        {
            add { m_optionsChanged += value; }
            remove { m_optionsChanged -= value; }
        }
	}
}
