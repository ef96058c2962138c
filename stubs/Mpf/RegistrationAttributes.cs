// Stand-ins for the MPF's registration attributes (see Package.cs). The host reads them where it
// needs to: ProvideMenuResource (the package has a command table), ProvideToolWindow,
// ProvideOptionPage (Tools > Options pages), InstalledProductRegistration.
using System;

namespace Microsoft.VisualStudio.Shell
{
    /// <summary>
    /// Each of these derives straight from Attribute and only keeps its arguments, with no Register
    /// or Unregister. The MPF's versions derive from RegistrationAttribute and write the package's
    /// registry entries when the package is registered.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class DefaultRegistryRootAttribute : Attribute
    {
        public DefaultRegistryRootAttribute(string root) { Root = root; }
        public string Root { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class ProvideMenuResourceAttribute : Attribute
    {
        public ProvideMenuResourceAttribute(short resourceID, int version) { ResourceID = resourceID.ToString(); Version = version; }
        public ProvideMenuResourceAttribute(string resourceID, int version) { ResourceID = resourceID; Version = version; }
        public string ResourceID { get; private set; }
        public int Version { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class ProvideToolWindowAttribute : Attribute
    {
        public ProvideToolWindowAttribute(Type toolType) { ToolType = toolType; }
        public Type ToolType { get; private set; }
        public VsDockStyle Style { get; set; }
        public bool MultiInstances { get; set; }
        public string Orientation { get; set; }
        public string Window { get; set; }
        public bool Transient { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class ProvideLoadKeyAttribute : Attribute
    {
        public ProvideLoadKeyAttribute(string minimumEdition, string productVersion, string productName, string companyName, short resourceId)
        {
            MinimumEdition = minimumEdition; ProductVersion = productVersion; ProductName = productName;
            CompanyName = companyName; ResourceId = resourceId;
        }
        public string MinimumEdition { get; private set; }
        public string ProductVersion { get; private set; }
        public string ProductName { get; private set; }
        public string CompanyName { get; private set; }
        public short ResourceId { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class ProvideAutoLoadAttribute : Attribute
    {
        public ProvideAutoLoadAttribute(string cmdUiContextGuid) { LoadGuid = new Guid(cmdUiContextGuid); }
        public Guid LoadGuid { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class ProvideOptionPageAttribute : Attribute
    {
        public ProvideOptionPageAttribute(Type pageType, string categoryName, string pageName, short categoryResourceID, short pageNameResourceID, bool supportsAutomation)
        {
            PageType = pageType; CategoryName = categoryName; PageName = pageName;
            CategoryResourceID = categoryResourceID; PageNameResourceID = pageNameResourceID;
            SupportsAutomation = supportsAutomation;
        }
        public Type PageType { get; private set; }
        public string CategoryName { get; private set; }
        public string PageName { get; private set; }
        public short CategoryResourceID { get; private set; }
        public short PageNameResourceID { get; private set; }
        public bool SupportsAutomation { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class InstalledProductRegistrationAttribute : Attribute
    {
        public InstalledProductRegistrationAttribute(bool useInterface, string productName, string productDetails, string productId)
        {
            UseInterface = useInterface; ProductName = productName; ProductDetails = productDetails; ProductId = productId;
        }
        public bool UseInterface { get; private set; }
        public string ProductName { get; private set; }
        public string ProductDetails { get; private set; }
        public string ProductId { get; private set; }
        public int IconResourceID { get; set; }
    }
}
