using System;
using System.IO;

namespace VALTABEX.Project.Extensions.BACnetConnectClient
{
  /// <summary>
  /// Reads values from an ini file: "[Section]" lines open a section, "Key=Value" lines give its
  /// values; section and key names compare without regard to case.
  /// </summary>
  public class IniFile
  {
    public IniFile(string path)
    {
      Path = path;
    }

    public string Path { get; private set; }

    public bool Exists
    {
      get { return File.Exists(Path); }
    }

    /// <summary>
    /// The value of the first matching key of the section, trimmed; the default when there is none.
    /// </summary>
    public string ReadValue(string section, string key, string defaultValue)
    {
      string currentSection = null;

      foreach (string line in File.ReadAllLines(Path))
      {
        string text = line.Trim();
        int separator = text.IndexOf('=');

        if (text.StartsWith("[") && text.EndsWith("]"))
        {
          currentSection = text.Substring(1, text.Length - 2).Trim();
        }
        else if (separator > 0 && string.Equals(currentSection, section, StringComparison.OrdinalIgnoreCase)
                 && string.Equals(text.Substring(0, separator).Trim(), key, StringComparison.OrdinalIgnoreCase))
        {
          return text.Substring(separator + 1).Trim();
        }
      }
      return defaultValue;
    }
  }
}
