using System;
using System.Configuration;
using VALTABEX.Project.Extensions.Connectivity;

namespace VALTABEX.Project.Extensions.BACnetConnect {
  /// <summary>
  /// Bit flags, so log kinds combine: 0 turns logging off and 7 enables all three.
  /// </summary>
  [Flags]
  public enum LogLevels {
    NoLogging = 0,
    WriteProperty = 1,
    ReadProperty = 2,
    COVevents = 4,
    None = NoLogging,
  }
}

namespace VALTABEX.Project.Extensions.BACnetConnect.Properties {
  // This class allows you to handle specific events on the settings class:
  //  The SettingChanging event is raised before a setting's value is changed.
  //  The PropertyChanged event is raised after a setting's value is changed.
  //  The SettingsLoaded event is raised after the setting values are loaded.
  //  The SettingsSaving event is raised before the setting values are saved.
  internal sealed partial class Settings {

    public Settings() {
    }

    private void SettingChangingEventHandler(object sender, System.Configuration.SettingChangingEventArgs e) {
    }

    private void SettingsSavingEventHandler(object sender, System.ComponentModel.CancelEventArgs e) {
    }
  }
}
