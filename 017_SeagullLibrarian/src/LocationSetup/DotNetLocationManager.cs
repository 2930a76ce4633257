/*
 * Sets default locations for the settings kept in a locations file. The constructor hands the file
 * path to the base class and then registers each default with InitSetting, as two names and a
 * path. Each path starts with an «appdata», «docs» or «pictures» token rather than a fixed folder.
 */
using System.Collections.Generic;

namespace Seagull.Librarian.LocationSetup
{
  public class DotNetLocationManager : LocationManager
  {
    public DotNetLocationManager()
      : base(@"«appdata»\Seagull\Locations.xml")
    {
      // This runs after the base constructor, so the base is set up before any default is
      // registered.
      InitializeSettings();
    }

    private void InitializeSettings()
    {
      // The first argument is BarTender for every entry except Task Lists.
      InitSetting("BarTender", "Database Connections", @"«appdata»\Seagull\Database Connections");
      InitSetting("BarTender", "Integrations", @"«docs»\BarTender\Integrations");
      InitSetting("BarTender", "Label Formats", @"«docs»\BarTender\BarTender Documents");
      InitSetting("BarTender", "Pictures", @"«pictures»");
      InitSetting("BarTender", "BarTender Process Files", @"«docs»\BarTender\Process Files");
      // Some defaults name a single file, such as this XML depot, rather than a folder.
      InitSetting("BarTender", "Scale Setup", @"«appdata»\Seagull\BarTender\ScalesDepot.xml");
      InitSetting("BarTender", "Scale Models Setup", @"«appdata»\Seagull\BarTender\ScaleModelsDepot.xml");
      // Shares its default path with Pictures.
      InitSetting("BarTender", "Background Pictures", @"«pictures»");
      InitSetting("BarTender", "XML Scripts", @"«docs»\BarTender\BTXML Scripts");
      InitSetting("BarTender", "Toolbox Components", @"«docs»\BarTender\Components");
      InitSetting("BarTender", "RFID Antenna Images", @"«appdata»\Seagull\BarTender\Stocks\RFID\Antennas");
      InitSetting("BarTender", "Script Libraries", @"«appdata»\Seagull\Script Libraries");
      InitSetting("BarTender", "SAP IDoc Definition Setup", @"«appdata»\Seagull\BarTender\SAP");
      InitSetting("BarTender", "AdvancedPrinterAndDriverSetup", @"«appdata»\Seagull\BarTender\AdvancedPrinterAndDriverSettings.xml");
      InitSetting("BarTender", "VerifierSetup", @"«appdata»\Seagull\BarTender\VerifierSettings.xml");
      InitSetting("BarTender", "License Management", @"«appdata»\Seagull\BarTender\BTLM.ini");
      InitSetting("BarTender", "Message Setup", @"«appdata»\Seagull\BarTender\Messages.btm");
      InitSetting("BarTender", "Custom Stocks", @"«appdata»\Seagull\BarTender\CustomStock.stk");
      InitSetting("BarTender", "Custom Print Systems", @"«appdata»\Seagull\BarTender\PrinterTemplateCustom.xml");
      InitSetting("BarTender", "Data Builder Databases", @"«docs»\BarTender\Data Builder\Databases");
      InitSetting("BarTender", "Data Builder Mapped Databases", @"«appdata»\Seagull\Data Builder\Databases\Mapped");
      // This is the only Commander entry.
      InitSetting("Commander", "Task Lists", @"«docs»\BarTender\Task List");
      InitSetting("BarTender", "BarTender Batch Files", @"«docs»\BarTender\Batch Files");
    }
  }
}
