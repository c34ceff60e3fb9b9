/*
 * Builds the messages for method calls and their answers; every constructor chains down to the
 * parameterless one, so Head and Method are set whichever constructor is used, and the others only
 * fill in fields on top.
 */
using System;

namespace VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier
{
  /// <summary>
  /// Message exchanged over B2Valtabex: head with status and information, method with name,
  /// parameters and result.
  /// </summary>
  [Serializable]
  public class TransportCarrier
  {
    public TransportCarrier()
    {
      Head = new TransportHead();
      Method = new TransportMethod();
    }

    public TransportCarrier(string methodName, ValueWrapper parameters) : this()
    {
      Method.Name = methodName;
      Method.Parameters = parameters;
    }

    public TransportCarrier(string methodName, ValueWrapper parameters, ValueWrapper result) : this(methodName, parameters)
    {
      Method.Result = result;
    }

    /// <summary>
    /// Status only: Method stays the empty one that the parameterless constructor made.
    /// </summary>
    public TransportCarrier(int status, string information) : this()
    {
      Head.Status = status;
      Head.Information = information;
    }

    /// <summary>
    /// Name and parameters are set through the chain, then the head; Result stays unset.
    /// </summary>
    public TransportCarrier(int status, string information, string methodName, ValueWrapper parameters) : this(methodName, parameters)
    {
      Head.Status = status;
      Head.Information = information;
    }

    public TransportHead Head { get; set; }

    public TransportMethod Method { get; set; }
  }
}
