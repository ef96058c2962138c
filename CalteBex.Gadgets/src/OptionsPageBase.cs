using System;
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Microsoft.VisualStudio.Shell;
using DesignerSerializationVisibility = System.ComponentModel.DesignerSerializationVisibility;
using DTE = EnvDTE;
using Microsoft.Win32;

namespace CalteBex.Gadgets
{
	/// <summary>
	/// This class provides base functionality for tools options dialogs.
	/// </summary>
	public abstract class OptionsPageBase : DialogPage
	{
		private UserControl m_Control = null;
		private Type m_ControlType = null;

		public OptionsPageBase()
		{
			DTE.DTE dte = Package.GetGlobalService(typeof(DTE.DTE)) as DTE.DTE;
			// DialogPage loads and saves its public properties under SettingsRegistryPath. This
			// points it at the running environment's registry root.
			this.SettingsRegistryPath = dte.RegistryRoot;
		}

		/// <summary>
		/// Release the window object
		/// </summary>
		/// <param name="disposing">set if any additional resource were used with the page</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && m_Control != null)
				m_Control.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// This property is used to set the type of the user control for the property grid
		/// </summary>
		public Type ControlType
		{
			get
			{
				return m_ControlType;
			}
			set
			{
				m_ControlType = value;
			}
		}

		/// <summary>
		/// This property returns the user control of the property grid
		/// </summary>
		public UserControl Control
		{
			get
			{
				return m_Control;
			}
		}

		/// <summary>
		/// Get the default value of the passed in option.
		/// 
		/// optionsPage - the object of the property grid that contains the options
		/// optionName - the name of the property of the grid that has a default value
		/// </summary>
		protected static object GetDefaultValue(object optionsPage, string optionName)
		{
			PropertyDescriptorCollection objProperties;
			PropertyDescriptor propDesc;
			AttributeCollection loAttributes;
			DefaultValueAttribute objPropDefValAttr;

			// Get the collection of properties
			objProperties = TypeDescriptor.GetProperties(optionsPage);

			if (objProperties == null)
			{
				return null;
			}
			
			// Get the property description
			propDesc = objProperties.Find(optionName, false);

			if( propDesc == null)
			{
				return null;
			}

			loAttributes = propDesc.Attributes;

			// Get the attribute for "default value"
			objPropDefValAttr = loAttributes[typeof(DefaultValueAttribute)] as DefaultValueAttribute;

			if (objPropDefValAttr == null)
			{
				return null;
			}

			return objPropDefValAttr.Value;
		}

		/// <summary>
		/// Returns false only for a null key. SetValue stores an int as DWORD and most other
		/// values, such as a bool, as their ToString text.
		/// </summary>
		protected static bool SetOption(RegistryKey rootKey, string name, object data)
		{
			if (rootKey == null)
			{
				return false;
			}

			rootKey.SetValue(name, data);

			return true;
		}

		protected static object GetOption(RegistryKey rootKey, string name)
		{
			if (rootKey == null)
			{
				return null;
			}

			return rootKey.GetValue(name);
		}

		/// <summary>
		/// Only string values count. The text must read "True" or "False" in any case, matching
		/// what SetValue writes for a bool.
		/// </summary>
		protected static bool GetOption(RegistryKey rootKey, string name, out bool value)
        {
			string temp = GetOption(rootKey, name) as string;

			if (temp == null)
            {
				value = false;
				return false;
			}

			return bool.TryParse(temp, out value);
		}

		/// <summary>
		/// Accepts a DWORD or numeric text. The out value is 0 whenever false is returned.
		/// </summary>
		protected static bool GetOption(RegistryKey rootKey, string name, out int value)
		{
			object data = GetOption(rootKey, name);
			if (data == null)
			{
				value = 0;
				return false;
			}

			try
			{
				value = Convert.ToInt32(data);
			}
			catch (Exception)
			{
				value = 0;
				return false;
			}
			return true;
		}

		/// <summary>
		/// A float saved with SetValue is stored as text, so reading it back depends on the current
		/// culture's decimal separator.
		/// </summary>
		protected static bool GetOption(RegistryKey rootKey, string name, out float value)
		{
			object data = GetOption(rootKey, name);
			if (data == null)
			{
				value = 0.0f;
				return false;
			}

			try
			{
				value = Convert.ToSingle(data);
			}
			catch (Exception)
			{
				value = 0.0f;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Non-string values such as DWORDs return false with a null out value.
		/// </summary>
		protected static bool GetOption(RegistryKey rootKey, string name, out string value)
		{
			value = GetOption(rootKey, name) as string;

			if (value == null)
			{
				return false;
			}

			return true;
		}

		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden), Browsable(false)]
		protected override IWin32Window Window
		{
			get
			{
				// The environment hosts the page through this window. InitializeComponent must
				// already have created the control.
				m_Control.Location = new Point(0, 0);
				return m_Control;
			}
		}

		/// <summary>
		/// ControlType must have a public parameterless constructor. When ControlType is unset, no
		/// control is created.
		/// </summary>
		protected void InitializeComponent()
		{
			// We use a null value to retain backwards compatibility.
			if (m_ControlType != null)
			{
				ConstructorInfo ci = m_ControlType.GetConstructor(Type.EmptyTypes);
					m_Control = (UserControl) ci.Invoke(null);
			}
		}
	}
}
