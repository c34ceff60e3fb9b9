/*
 * Four points: after Valtabex start, after project start, before project stop, before Valtabex
 * close.
 */
namespace VALTABEX.Interface.Project
{
    public enum ValtabexState
    {
        AfterValtabexStart,
        AfterProjectStart,
        BeforeProjectStop,
        BeforeValtabexClose
    }


}
