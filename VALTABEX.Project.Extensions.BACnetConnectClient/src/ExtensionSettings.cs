using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace VALTABEX.Project.Extensions.BACnetConnectClient
{
  /// <summary>
  /// Where the BACnetConnect server is reached and how often queued writes are sent, read from the
  /// assembly's .config file.
  /// </summary>
  public class ExtensionSettings
  {
    /// <summary>
    /// Milliseconds between two sends of the write queue.
    /// </summary>
    public int WriteQueueInterval { get; set; }
    /// <summary>
    /// Port of the server's HTTP calls; replaced by the port the server hands over.
    /// </summary>
    public int HttpPort { get; set; }
    public string VirtualPath { get; set; }
    public string ServerLocation { get; set; }
    /// <summary>
    /// Port of the server's B2Valtabex TCP adapter, which is asked for the HTTP port.
    /// </summary>
    public int B2ValtabexPort { get; set; }
    /// <summary>
    /// Take ServerLocation and B2ValtabexPort from the DPNetwork.ini of the installation.
    /// </summary>
    public bool UseDPNetworkIni { get; set; }

    /// <summary>
    /// A setting missing from the file keeps the default given here.
    /// </summary>
    public static ExtensionSettings BuildFromConfig()
    {
      XDocument configFile = XDocument.Load(Assembly.GetExecutingAssembly().EscapedCodeBase + ".config");

      return new ExtensionSettings
      {
        WriteQueueInterval = readSetting(configFile, nameof(WriteQueueInterval), 1000),
        HttpPort = readSetting(configFile, nameof(HttpPort), 8092),
        VirtualPath = readSetting(configFile, nameof(VirtualPath), "bacnet2b-con"),
        ServerLocation = readSetting(configFile, nameof(ServerLocation), "127.0.0.1"),
        B2ValtabexPort = readSetting(configFile, nameof(B2ValtabexPort), 55501),
        UseDPNetworkIni = readSetting(configFile, nameof(UseDPNetworkIni), false)
      };
    }

    private static T readSetting<T>(XDocument configFile, string settingName, T defaultValue)
    {
      var value = configFile
        .Descendants("applicationSettings")
          .Descendants(typeof(ExtensionSettings).Namespace + ".Properties.Settings")
            .Descendants("setting")
              .Where(setting => (string)setting.Attribute("name") == settingName)
                .Select(setting => setting.Element("value"))
                  .FirstOrDefault();

      return value != null ? (T)Convert.ChangeType(value.Value, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
    }
  }
}
