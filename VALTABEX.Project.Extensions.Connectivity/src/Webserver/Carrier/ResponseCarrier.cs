/*
 * Holds the head and method parts of a response; both are created with the carrier, so a new
 * instance never has them null.
 */
using System;

namespace VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier
{
  [Serializable]
  public class ResponseCarrier
  {
    public ResponseHead Head = new ResponseHead();

    public ResponseMethod Method = new ResponseMethod();
  }
}
