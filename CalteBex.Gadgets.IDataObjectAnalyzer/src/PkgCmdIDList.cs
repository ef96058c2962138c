/*
 * Holds the numeric menu and command IDs that the package pairs with its command-set GUIDs when
 * registering handlers; RefreshCommandStatus keys its checked state on cmdidToggleClipSpy.
 */
namespace CalteBex.Gadgets.IDataObjectAnalyzer
{
  using System.Diagnostics.CodeAnalysis;

  /// <summary>
  /// Helper class that exposes all command IDs used across VS Package.
  /// </summary>
  /// 

    internal static class PkgCmdIDList
    {
      public const uint mnidIDataObjectAnalyzerMenu	 = 0x131;
      public const uint mnidIDataObjectAnalyzerContextMenu = 0x132;
      public const uint cmdidShowWindow				 = 0x101;
      public const uint cmdidSaveData				 = 0x103;
	  public const uint cmdidToggleClipSpy			 = 0x104;
	  public const uint cmdidGenerateHandler		 = 0x105;
	  public const uint cmdidOpenDataFile			 = 0x106;
      /// <summary>
      /// Context-menu IDs reuse the save, generate and open callbacks of 0x103, 0x105 and 0x106.
      /// </summary>
      public const uint cmdidContextSaveData				 = 0x107;
      public const uint cmdidContextGenerateHandler		 = 0x108;
      public const uint cmdidContextOpenDataFile			 = 0x109;
	};
};
