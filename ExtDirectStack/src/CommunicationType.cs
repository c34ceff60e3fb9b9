/*
 * Lists the two communication kinds; @event escapes the C# keyword.
 */
namespace ExtDirectStack
{
    public enum CommunicationType
    {
        rpc,
        @event
    }
}
