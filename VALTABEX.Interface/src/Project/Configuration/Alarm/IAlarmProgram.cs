/*
 * Holds an alarm program's settings as a configuration item: its object list, whether alarms are
 * shown, printed, sounded and kept on top, how they are quit, and which alarm file, sound and
 * printer it uses.
 */
namespace VALTABEX.Interface.Project.Configuration.Alarm
{
    public interface IAlarmProgram : IConfigurationBase
    {
        string[] Objects { get; set; }
        bool ConstantAlarm { get; set; }
        bool ShowAlarm { get; set; }
        int AlarmQuit { get; set; }
        bool PrintAlarm { get; set; }
        string AlarmFile { get; set; }
        bool CheckReaction { get; set; }
        bool GeneralQuit { get; set; }
        string Sound { get; set; }
        bool PlaySound { get; set; }
        bool OpenAlarmFile { get; set; }
        bool QuitWithPassword { get; set; }
        bool AutoQuit { get; set; }
        bool Topmost { get; set; }
        bool SiteJump { get; set; }
        string Printer { get; set; }
        bool LinePrinter { get; set; }
    }
}
