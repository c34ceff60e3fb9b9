/*
 * Holds the head and method parts of a request; both are created with the carrier, so a new
 * instance never has them null.
 */
using System;

namespace VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier
{
  [Serializable]
  public class RequestCarrier
  {
    public RequestHead Head = new RequestHead();

    public RequestMethod Method = new RequestMethod();
  }
}
