/*
 * An empty class that holds no state and has only a parameterless constructor.
 */
using ExtDirectStack.Interfaces;
using System.Net.Sockets;
using System.Timers;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace ExtDirectStack
{
    public class AbstractCommunicationBase
    {
        public AbstractCommunicationBase()
        {
        }
    }
}
