using jwrapper = JsonNetWrapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Data;
using System.Net;
using System.Globalization;

using carrier = VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier;
using System.Threading;
using VALTABEX.Project.Extensions.Connectivity;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using System.Security.Cryptography;
using System.Net.Sockets;
using Newtonsoft.Json;
using System.Diagnostics;
using Newtonsoft.Json.Linq;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration.Data.BACnet;

using System.Reflection;
using System.IO.MemoryMappedFiles;
using VALTABEX.Interface.Project.Configuration.Data;
using VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier;

namespace VALTABEX.Project.Extensions.BACnetConnectClient
{
  public class Controller
  {
    #region Constructor
    public Controller(IBCONProject project, ExtensionSettings settings)
    {
      Project = project;
      Settings = settings;
      _WriteQueue = new TimedQueue<QueuedWrite>(this.executeQueuedWrites, settings.WriteQueueInterval);
    }
    #endregion

    #region Public Properties
    public IBCONProject Project { get; private set; }
    public ExtensionSettings Settings { get; private set; }
    #endregion

    #region Public Methods
    /// <summary>
    /// Start Controller
    /// </summary>
    /// <returns></returns>
    public bool Start()
    {
      bool result = false;
      try
      {
        //check for updated http port
        try
        {
          // The shared-memory port, when present and positive, overrides the configured one; any
          // failure to open or read it is ignored and the setting stays as it was.
          using (MemoryMappedFile file = MemoryMappedFile.OpenExisting(
              MMF_HTTP_PORT, MemoryMappedFileRights.Read))
          using (MemoryMappedViewAccessor accessor = file.CreateViewAccessor(0, 0, MemoryMappedFileAccess.Read))
          {
            int port;
            accessor.Read(0, out port);

            if (port > 0)
              Settings.HttpPort = port;
          }
        }
        catch { }

        // Values from the ini file two folders above the assembly folder replace server address
        // and TCP port before the HTTP port is asked for over TCP.
        if(Settings.UseDPNetworkIni)
        {
          var dir = new System.IO.DirectoryInfo(Extension.AssemblyFolder);
          string dpnIni = System.IO.Path.Combine(dir.Parent.Parent.FullName, "DPNetwork.ini");

          IniFile iniFile = new IniFile(dpnIni);

          if (iniFile.Exists)
          {
            Settings.ServerLocation = iniFile.ReadValue("BACnet", "BACnetServerIP", Settings.ServerLocation);
            Settings.B2ValtabexPort = Convert.ToInt32(iniFile.ReadValue("BACnet", "BACnetPort", Settings.B2ValtabexPort.ToString()));
          }
        }

        //read updated http port from server
        fetchHttpPortFromServer(Settings.ServerLocation, Settings.B2ValtabexPort);

        // Every request URL is this base plus the method name and ".json", so it must be set
        // before any exchange.
        _ServerUrlBase = string.Format("http://{0}:{1}/{2}/post/", Settings.ServerLocation, Settings.HttpPort, Settings.VirtualPath);

        // ServerIsReady is the one method allowed through while ServerAvailable is still false.
        result = ServerIsReady();

        this.ServerAvailable = result;

        // The timer is created once and reused on a later Start; Stop drops it so the next Start
        // makes a new one.
        if (_AvailabilityTimer == null)
        {
          _AvailabilityTimer = new System.Timers.Timer(5000.0);
          _AvailabilityTimer.Elapsed += _AvailabilityTimer_Elapsed;
        }

        _AvailabilityTimer.Enabled = true;

        // The decimal separator from the server is used for formatting written values; an empty
        // one falls back to the current culture.
        if (this.ServerAvailable)
        {
          var configuration = this.GetConfiguration();
          this._NumberFormat.NumberDecimalSeparator = string.IsNullOrEmpty(configuration.NumberDecimalSeparator) ? CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator : configuration.NumberDecimalSeparator;
        }

      }
      catch (Exception ex)
      {
        string mesPrefix = string.Format("[{0}.{1}] ", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
        DebugEngine.CreateLogEntry(mesPrefix + ex.Message, EventLogEntryType.Error);
      }
      return result;
    }
    /// <summary>
    /// Stop Controller
    /// </summary>
    /// <returns></returns>
    public bool Stop()
    {
      bool result = false;

      try
      {
        // Setting this first makes every further exchange except ServerIsReady throw at once.
        this.ServerAvailable = false;

        if (_AvailabilityTimer != null)
        {
          _AvailabilityTimer.Enabled = false;
          _AvailabilityTimer.Elapsed -= new System.Timers.ElapsedEventHandler(_AvailabilityTimer_Elapsed);
          _AvailabilityTimer = null;
        }
        result = true;
      }
      catch (Exception ex)
      {
        string mesPrefix = string.Format("[{0}.{1}] ", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
        DebugEngine.CreateLogEntry(mesPrefix + ex.Message, EventLogEntryType.Error);
      }
      return result;
    }
    #endregion

    #region Private Methods

    private void fetchHttpPortFromServer(string serverLocation, int b2ValtabexPort)
    {
      try
      {
        var tools = new carrier.JsonTools();
        tools.UseCompression = true;

        var transport = new carrier.TransportCarrier("GetConfiguration", new carrier.ValueWrapper());

        var content = tools.SerializeTransportCarrier(transport);

        byte[] rawdata = content.ToTCPMessageByteArray();

        using (TcpClient client = new TcpClient(serverLocation, b2ValtabexPort))
        {
          using (NetworkStream stream = client.GetStream())
          {
            //get data from server
            stream.Write(rawdata, 0, rawdata.Length);

            // The 4-byte length prefix arrives big-endian; on little-endian hosts it is reversed
            // before conversion, so a prefix of 00 00 01 00 yields 256 bytes.
            byte[] lenBuf = new byte[VALTABEX.Project.Extensions.Connectivity.B2Valtabex.SocketConnection.HEAD_SIZE];
            stream.Read(lenBuf, 0, lenBuf.Length);

            // BitConverter follows host byte order, so without the reverse a 256-byte message
            // would be read as 65536 on little-endian machines.
            if (BitConverter.IsLittleEndian)
              Array.Reverse(lenBuf);

            int msgLen = BitConverter.ToInt32(lenBuf, 0);

            rawdata = new byte[msgLen];

            int count = 0;
            // Reads until the announced length is filled; a closed stream (read of 0) stops early,
            // and only the bytes actually received are decoded below.
            while (count < rawdata.Length)
            {
              int read = stream.Read(rawdata, count, rawdata.Length - count);
              if (read <= 0)
                break;
              count += read;
            }

            // convert from ASCII
            content = Encoding.ASCII.GetString(rawdata, 0, count);

            //close stream and client
            stream.Close();
          }
          client.Close();
        }

        transport = tools.DeserializeTransportCarrier(content);

        // A port of 0 or less leaves the configured or memory-mapped port in place; so does a
        // message the server pushes to every connection (ServerInformationEvent) arriving first.
        var port = transport.Method.Name == "GetConfiguration" ? transport.Method.Result.GetIntValue(0, 0, 0) : 0;

        if (port > 0)
        {
          this.Settings.HttpPort = port;
        }
      }
      catch (Exception ex)
      {
        string mesPrefix = string.Format("[{0}.{1}] ", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
        DebugEngine.CreateLogEntry(mesPrefix + ex.Message, EventLogEntryType.Error);
      }
    }

    private string getContentFromConnector(string url, string postData)
    {
      // download the content from the connector
      string result = string.Empty;

      try
      {
        using (WebClient client = new WebClient())
        {
          client.Encoding = Encoding.UTF8;

          //this jams i need no proxy
          client.Proxy = null;

          // An empty post body turns the request into a GET instead of a POST.
          result = string.IsNullOrEmpty(postData) ? client.DownloadString(url) : client.UploadString(url, postData);
        }

      }
      catch (Exception ex)
      {
        string mesPrefix = string.Format("[{0}.{1}] ", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
        DebugEngine.CreateLogEntry(mesPrefix + ex.Message, EventLogEntryType.Error);
      }
      return result;
    }

    private jwrapper.ValueWrapper doRequestResponseExchange(string methodName, object[] parameters, Func<string, object> responseEvaluator, ref object evaluationResult)
    {
      // Only the readiness probe may run while the server is marked down; every other call throws
      // here, outside the try, so callers see the exception.
      if (!methodName.Equals("ServerIsReady") && !this.ServerAvailable)
      {
        throw new ApplicationException("The BACnet2B-CON server is not available.");
      }

      jwrapper.ValueWrapper result = new jwrapper.ValueWrapper();

      try
      {
        object[] parametersWithIdentification = null;

        // With no parameters, methods in _ZeroParameterMethods send an empty list and all others
        // send only the identification pair.
        if (parameters == null)
        {
          parametersWithIdentification = _ZeroParameterMethods.Contains(methodName) ? _ZeroParameters : _Identification;
        }
        else if (parameters[0] is carrier.ValueWrapper || parameters[0] is jwrapper.ValueWrapper)
        {
          // A wrapper is the one parameter of its method and carries the values itself.
          parametersWithIdentification = parameters;
        }
        else
        {
          // Otherwise the identification pair goes first, e.g. {client, ""} plus {tags, values}
          // gives four parameters.
          parametersWithIdentification = new object[_Identification.Length + parameters.Length];
          _Identification.CopyTo(parametersWithIdentification, 0);
          parameters.CopyTo(parametersWithIdentification, _Identification.Length);
        }

        VALTABEX.Project.Extensions.Connectivity.Interfaces.IBasicSerializer serializer = new carrier.BasicJsonSerializer();

        carrier.RequestCarrier request = new carrier.RequestCarrier();
        request.Method.Name = methodName;
        request.Method.Parameters = parametersWithIdentification;

        string url = string.Format("{0}{1}.json", _ServerUrlBase, methodName);
        string postdata = serializer.SerializeRequest(request);

        string response = getContentFromConnector(url, postdata);

        // An empty response, including any failed download that getContentFromConnector logged,
        // leaves an empty ValueWrapper, so callers check its arrays for null.
        if (!string.IsNullOrEmpty(response))
        {
          if (responseEvaluator == null)
          {
            carrier.ResponseCarrier responseCarrier = serializer.DeserializeResponse(response);
            string valueString = ((JObject)responseCarrier.Method.Result).Value<JObject>("Value").ToString();
            result = JsonConvert.DeserializeObject<jwrapper.ValueWrapper>(valueString);
          }
          else
          {
            // With an evaluator the default result stays empty and the caller reads
            // evaluationResult instead.
            evaluationResult = responseEvaluator(response);
          }
        }
      }
      catch (Exception ex)
      {
        string mesPrefix = string.Format("[{0}.{1}] ", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
        DebugEngine.CreateLogEntry(mesPrefix + ex.Message, EventLogEntryType.Error);
      }
      return result;
    }

    private jwrapper.ValueWrapper doRequestResponseExchange(string methodName, object[] parameters)
    {
      object evaluationResult = new object();
      return this.doRequestResponseExchange(methodName, parameters, null, ref evaluationResult);
    }

    private jwrapper.ValueWrapper doRequestResponseExchange(string methodName)
    {
      return this.doRequestResponseExchange(methodName, null);
    }

    private void executeQueuedWrites(QueuedWrite[] writes)
    {
      var groups = from write in writes
                   group write by write.ClientLocation;

      foreach (var group in groups)
      {
        var propertyTags = from write in @group
                    select write.PropertyTag;

        var values = from write in @group
                     select write.Value;

        this.WriteValues(propertyTags.ToArray(), values.ToArray());
      }
    }
    #endregion

    /// <summary>
    /// Gets whether the server is currently available or not.
    /// </summary>
    public bool ServerAvailable
    {
      get;
      private set;
    }

    /// <summary>
    /// Collects active, non-network properties of BACnet folders and then active subscribed
    /// devices, with the IP removed; this order feeds the subscription hash.
    /// </summary>
    public string[] SubscribedBACnetTags
    {
      get
      {
        List<string> dpTags = new List<string>();

        var bacnetFolderDataPoints = from d in this.Project.Configuration.DataPoints.GetDataPoints()
                                     where (d.ObjectType == DataPointObjectType.BACnetFolder) 
                                           && d.Active
                                           && !d.NetworkDataPoint
                                     select d as VALTABEX.Interface.Project.Configuration.Data.BACnet.IBACnetDataPoint;

        foreach (var dp in bacnetFolderDataPoints)
        {
          var propertyTags = from p in dp.BACnetProperties
                             where (p.Active && !p.NetworkDataPoint)
                             select p.OPCTag.RemoveIp();
          dpTags.AddRange(propertyTags);
        }

        var subscribedDPTags = from d in this.Project.Configuration.DataPoints.GetDataPoints()
                               where (d.ObjectType == DataPointObjectType.BACnetPersistentSubscribedDevice) 
                                     && d.Active
                                     && !d.NetworkDataPoint
                               select d.OPCTag.RemoveIp();
        dpTags.AddRange(subscribedDPTags);

        return dpTags.ToArray();
      }
    }

    #region BACnetConnect WebServer Functions

    /// <summary>
    /// The timer is disabled during the probe so slow probes never overlap, and re-enabled only if
    /// Stop has not cleared it meanwhile.
    /// </summary>
    private void _AvailabilityTimer_Elapsed(
    object sender, System.Timers.ElapsedEventArgs e)
    {
      try
      {
        _AvailabilityTimer.Enabled = false;
        ServerAvailable = ServerIsReady();
      }
      catch (Exception ex)
      {
        string mesPrefix = string.Format("[{0}.{1}] ", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
        DebugEngine.CreateLogEntry(mesPrefix + ex.Message, EventLogEntryType.Error);
      }
      finally
      {
        if (_AvailabilityTimer != null)
        {
          _AvailabilityTimer.Enabled = true;
        }
      }
    }

    /// <summary>
    /// Checks whether the server is ready or not.
    /// </summary>
    /// <returns>True if the server is ready, else false.</returns>
    public bool ServerIsReady()
    {
      jwrapper.ValueWrapper response = this.doRequestResponseExchange(System.Reflection.MethodInfo.GetCurrentMethod().Name);

      // Missing values count as not ready rather than throwing.
      return response.BoolValues != null && response.BoolValues[0][0];
    }

    /// <summary>
    /// Gets the mapping configuration of the BACnet server.
    /// </summary>
    /// <returns></returns>
    public jwrapper.ServerConfiguration GetConfiguration()
    {
      jwrapper.ValueWrapper wrapper = this.doRequestResponseExchange(System.Reflection.MethodInfo.GetCurrentMethod().Name);

      jwrapper.ServerConfiguration result = new jwrapper.ServerConfiguration(wrapper);

      return result;
    }

    /// <summary>
    /// Gets the string based BACnet Device ID.
    /// </summary>
    public string[] GetDeviceTags()
    {
      jwrapper.ValueWrapper wrapper = this.doRequestResponseExchange(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { false });

      return wrapper.StringValues != null ? wrapper.StringValues[0] : new string[0];
    }

    /// <summary>
    /// Gets he numerical BACnet Device Identifier.
    /// </summary>
    public int[] GetDeviceInstances()
    {
      jwrapper.ValueWrapper wrapper = this.doRequestResponseExchange(System.Reflection.MethodInfo.GetCurrentMethod().Name);

      return wrapper.IntValues != null ? wrapper.IntValues[0] : new int[0];
    }

    public jwrapper.BACnetWeeklySchedule[] ReadWeeklySchedules(string[] propertyTags)
    {
      // The last '|' segment is removed from each tag before it is sent for schedules.
      string[] handledPropertyTags = propertyTags.Select(p => p.RemoveLastSegment('|')).ToArray();

      jwrapper.ValueWrapper wrapper = this.doRequestResponseExchange(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { handledPropertyTags });

      return wrapper.AnyValue is JContainer ? ((JContainer)wrapper.AnyValue).ToObject<jwrapper.BACnetWeeklySchedule[]>() : new jwrapper.BACnetWeeklySchedule[0];
    }

    public bool[] WriteWeeklySchedules(jwrapper.BACnetWeeklySchedule[] schedules)
    {
      jwrapper.ValueWrapper vw = new jwrapper.ValueWrapper
      {
        AnyValue = schedules
      };
      jwrapper.ValueWrapper wrapper = this.doRequestResponseExchange(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { vw });

      // The server answers one row per schedule, with the schedule's flag in it.
      return wrapper.BoolValues != null ? wrapper.BoolValues.Select(row => row[0]).ToArray() : new bool[0];
    }

    public jwrapper.BACnetExceptionSchedule[] ReadExceptionSchedules(string[] propertyTags)
    {
      string[] handledPropertyTags = propertyTags.Select(p => p.RemoveLastSegment('|')).ToArray();

      jwrapper.ValueWrapper wrapper = this.doRequestResponseExchange(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { handledPropertyTags });

      return wrapper.AnyValue is JContainer ? ((JContainer)wrapper.AnyValue).ToObject<jwrapper.BACnetExceptionSchedule[]>() : new jwrapper.BACnetExceptionSchedule[0];
    }

    public bool[] WriteExceptionSchedules(jwrapper.BACnetExceptionSchedule[] schedules)
    {
      jwrapper.ValueWrapper vw = new jwrapper.ValueWrapper
      {
        AnyValue = schedules
      };
      jwrapper.ValueWrapper wrapper = this.doRequestResponseExchange(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { vw });

      return wrapper.BoolValues != null ? wrapper.BoolValues.Select(row => row[0]).ToArray() : new bool[0];
    }

    public jwrapper.BACnetObject[] GetPropertyValues(string[] objectTags, jwrapper.BACnetPropertyIdentifier[] requiredProperties)
    {
      /* Determine the object properties on the server. */
      jwrapper.ValueWrapper wrapper = this.doRequestResponseExchange(System.Reflection.MethodInfo.GetCurrentMethod().Name, new string[][] { objectTags });

      jwrapper.BACnetObject[] bacnetObjects = wrapper.AnyValue is JContainer ? ((JContainer)wrapper.AnyValue).ToObject<jwrapper.BACnetObject[]>() : new jwrapper.BACnetObject[0];
      jwrapper.BACnetObject[] result = new jwrapper.BACnetObject[objectTags.Length];

      /* Restore the tag to original sequence as BACnet server may change the order of dpTags. */
      for (int i = 0; i < result.Length; i++)
      {
        // Tags the server did not return stay null at their index, so the result always has one
        // slot per requested tag in the requested order.
        result[i] = bacnetObjects.Where(o => o.Tag == objectTags[i]).FirstOrDefault();

        if (result[i] != null)
        {
          result[i].MapToRequiredPropertyValues(requiredProperties);
        }
      }
      return result;
    }

    private jwrapper.BACnetObject[] PropertyValuesExtractor(string serverResponse)
    {
      jwrapper.BACnetObject[] result = null;

      try
      {
        /* Workaround, because Newtonsoft.Json.JsonConvert.DeserializeObject() does not work for these responses:
          * the objects are read token by token from "Method.Result.Value.AnyValue".
          */
        JObject jobj = JObject.Parse(serverResponse);
        // A missing AnyValue makes anyValues null; the exception is logged and null is returned.
        JArray anyValues = jobj.SelectToken("Method.Result.Value.AnyValue") as JArray;

        result = new jwrapper.BACnetObject[anyValues.Count];

        for (int i = 0; i < anyValues.Count; i++)
        {
          JArray properties = anyValues[i]["PropertyValues"] as JArray;
          jwrapper.BACnetObject item = new jwrapper.BACnetObject { Tag = anyValues[i].Value<string>("Tag") };
          jwrapper.BACnetPropertyValue[] propValues = new jwrapper.BACnetPropertyValue[properties.Count];

          for (int j = 0; j < properties.Count; j++)
          {
            propValues[j] = new jwrapper.BACnetPropertyValue(false, false);
            propValues[j].Name = properties[j].Value<string>("Name");
            propValues[j].PropertyIdentifier = (jwrapper.BACnetPropertyIdentifier)properties[j].Value<int>("PropertyIdentifier");
            propValues[j].TimeStamp = properties[j].Value<DateTime>("TimeStamp");
            propValues[j].Value = properties[j].Value<string>("Value");
          }
          item.PropertyValues = propValues;
          result[i] = item;
        }
      }
      catch (Exception ex)
      {
        string mesPrefix = string.Format("[{0}.{1}] ", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
        DebugEngine.CreateLogEntry(mesPrefix + ex.Message, EventLogEntryType.Error);
      }

      return result;
    }

    /// <summary>
    /// Gets the filtered values from the BACnet Device.
    /// </summary>
    /// <param name="objectTags">contains the RemoteDeviceIdentifier, first value is 0 -> i.e. {"0","1254","3457".59","634.1"}</param>
    /// <param name="requiredProperties">only properties defined by these identifiers will be transferred</param>
    /// <returns>returns a BACnetObject array, containing the Value and Metadata of the propvalue</returns>
    public jwrapper.BACnetObject[] GetPropertyValuesFiltered(string[] objectTags, jwrapper.BACnetPropertyIdentifier[] requiredProperties)
    {
      // Null or empty property filters become a single ALL so the server returns every property.
      if (requiredProperties.IsNullOrEmpty())
      {
        requiredProperties = new jwrapper.BACnetPropertyIdentifier[] { jwrapper.BACnetPropertyIdentifier.ALL };
      }

      /* Convert to int. Workaround for an error in JsonNetWrapper.BACnetReadMapper.MapToPropertyValue!
         * server will return /use int[] value "PropertyIdentifier":15 and not 15 as string */
      int[] properties = requiredProperties.Select(p => (int)p).ToArray();

      object extractedObjects = null;
      jwrapper.ValueWrapper wrapper = this.doRequestResponseExchange
          (System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { objectTags, properties }, PropertyValuesExtractor, ref extractedObjects);

      return extractedObjects as jwrapper.BACnetObject[];
    }

    /// <summary>
    /// Gets the filtered values from the BACnet Device.
    /// </summary>
    /// <param name="deviceInstance">the BACnet Device Identifier.</param>
    /// <param name="requiredProperties">only properties defined by these identifiers will be transferred</param>
    /// <returns>returns a BACnetObject array, containing the Value and Metadata of the propvalue</returns>
    public jwrapper.BACnetObject[] GetAllPropertyValuesFiltered(int deviceInstance, jwrapper.BACnetPropertyIdentifier[] requiredProperties)
    {
      if (requiredProperties.IsNullOrEmpty())
      {
        requiredProperties = new jwrapper.BACnetPropertyIdentifier[] { jwrapper.BACnetPropertyIdentifier.ALL };
      }

      int[] properties = requiredProperties.Select(p => (int)p).ToArray();

      object extractedObjects = null;
      jwrapper.ValueWrapper wrapper = this.doRequestResponseExchange
          (System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { deviceInstance, properties }, PropertyValuesExtractor, ref extractedObjects);

      return extractedObjects as jwrapper.BACnetObject[];
    }

    public jwrapper.BACnetObject[] ReadPropertyValues(string[] objectTags, jwrapper.BACnetPropertyIdentifier[] requiredProperties)
    {
      /* Determine the object properties on the server. */
      jwrapper.ValueWrapper wrapper = this.doRequestResponseExchange(System.Reflection.MethodInfo.GetCurrentMethod().Name, new string[][] { objectTags });

      jwrapper.BACnetObject[] bacnetObjects = wrapper.AnyValue is JContainer ? ((JContainer)wrapper.AnyValue).ToObject<jwrapper.BACnetObject[]>() : new jwrapper.BACnetObject[0];
      jwrapper.BACnetObject[] result = new jwrapper.BACnetObject[objectTags.Length];

      /* Restore the tag to original sequence as BACnet server may change the order of dpTags. */
      for (int i = 0; i < result.Length; i++)
      {
        result[i] = bacnetObjects.Where(o => o.Tag == objectTags[i]).FirstOrDefault();

        if (result[i] != null)
        {
          result[i].MapToRequiredPropertyValues(requiredProperties);
        }
      }
      return result;
    }

    public jwrapper.BACnetObject[] ReadPropertyValuesFiltered(string[] objectTags, jwrapper.BACnetPropertyIdentifier[] requiredProperties)
    {
      if (requiredProperties.IsNullOrEmpty())
      {
        requiredProperties = new jwrapper.BACnetPropertyIdentifier[] { jwrapper.BACnetPropertyIdentifier.ALL };
      }

      /* Convert to int. Workaround for an error in JsonNetWrapper.BACnetReadMapper.MapToPropertyValue!
       * server will return /use int[] value "PropertyIdentifier":15 and not 15 as string */
      int[] properties = requiredProperties.Select(p => (int)p).ToArray();

      object extractedObjects = null;
      jwrapper.ValueWrapper wrapper = this.doRequestResponseExchange
          (System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { objectTags, properties }, PropertyValuesExtractor, ref extractedObjects);

      return extractedObjects as jwrapper.BACnetObject[];
    }

    public jwrapper.BACnetObject[] ReadAllPropertyValuesFiltered(int deviceInstance, jwrapper.BACnetPropertyIdentifier[] requiredProperties)
    {
      if (requiredProperties.IsNullOrEmpty())
      {
        requiredProperties = new jwrapper.BACnetPropertyIdentifier[] { jwrapper.BACnetPropertyIdentifier.ALL };
      }
      int[] properties = requiredProperties.Select(p => (int)p).ToArray();

      object extractedObjects = null;
      jwrapper.ValueWrapper wrapper = this.doRequestResponseExchange
          (System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { deviceInstance, properties }, PropertyValuesExtractor, ref extractedObjects);

      return extractedObjects as jwrapper.BACnetObject[];
    }

    /// <summary>
    /// Verify presence of subscription on server for given client location.
    /// </summary>
    /// <param name="clientLocation">IP address of client connected to BACnet-2-VALTABEX DataLink Server.</param>
    /// <returns>Hashcode of client PropertyTags presented by client and server match.</returns>
    public bool VerifySubscription(string clientLocation)
    {
      // The identification is replaced for all later requests, not only this one, so later calls
      // carry this client location.
      this._Identification = new object[] { clientLocation, string.Empty };

      /* Concatenate client PropertyTags without ID_LOCATION to string */
      string subscribedDPTags = string.Join(string.Empty, this.SubscribedBACnetTags);

      /* Calculate the hash-code for SubscribedBACnetTags */
      MD5 md5 = new MD5CryptoServiceProvider();
      // The hash depends on the system default encoding and is sent as hyphenated hex, e.g.
      // "9E-10-7D-...".
      byte[] data = System.Text.Encoding.Default.GetBytes(subscribedDPTags);
      byte[] md5Data = md5.ComputeHash(data);
      string hashCode = BitConverter.ToString(md5Data);

      /* check the hashcode on connector server and subsription presents */
      jwrapper.ValueWrapper response = this.doRequestResponseExchange(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { hashCode });

      // Both the hash match and the presence flag must be true.
      return (response.BoolValues != null) && response.BoolValues[0][0] && response.BoolValues[1][0];
    }

    /// <summary>
    /// Writes a group of values to the BACnet Device.
    /// </summary>
    /// <param name="propertyTags">The BACnet properties tag of the device.</param>
    /// <param name="values">The values to be written. Must be "string" nullable.</param>
    /// <param name="writePriority">sets the outgoing BACnet Write Request to the specified BACnet priority. Choose between -1 and 16. -1 defaults to priority 16. Values in between are adopted form priority array. Only levels 1-16 can be transferred.</param>
    /// <returns>A bool array, denoting if the value was written to the property with the according index.</returns>
    public bool[] WriteValuesWithPriority(string[] propertyTags, object[] values, int writePriority)
    {
      // Values are turned into strings with the server's decimal separator, so 1.5 with separator
      // "," is sent as "1,5".
      string[] formattedValues = values.Select(v => Convert.ToString(v, this._NumberFormat)).ToArray();

      jwrapper.ValueWrapper wrapper = this.doRequestResponseExchange(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { propertyTags, formattedValues, writePriority });

      // When the server gives no answer every entry is false, one per tag.
      return wrapper.BoolValues != null ? wrapper.BoolValues[0] : new bool[propertyTags.Length];
    }

    /// <summary>
    /// Writes a group of values to the BACnet Device.
    /// </summary>
    /// <param name="propertyTags">The BACnet properties tag of the device.</param>
    /// <param name="values">The values to be written. Must be "string" nullable.</param>
    /// <returns>A bool array, denoting if the value was written to the property with the according index.</returns>
    public bool[] WriteValues(string[] propertyTags, object[] values)
    {
      // -1 leaves the priority choice to the server as described above.
      return this.WriteValuesWithPriority(propertyTags, values, -1);
    }

    #endregion

    // --- OPTIONS ---
    private const string MMF_HTTP_PORT = "Global\\VALTABEX.BACnetConnect.HttpPort";

    // --- FIELDS ---
    private string _ServerUrlBase = string.Empty;
    private System.Globalization.NumberFormatInfo _NumberFormat = new System.Globalization.NumberFormatInfo();
    private System.Timers.Timer _AvailabilityTimer;
    private object[] _Identification = new object[] { "BACnetConnectClient", string.Empty };
    private string[] _ZeroParameterMethods = new string[] { "GetConfiguration" };
    private object[] _ZeroParameters = new object[] { };

    private readonly TimedQueue<QueuedWrite> _WriteQueue;

    #region Write Buffer Methods
    /// <summary>
    /// Queues values for writing to the BACnet Device; the write queue sends them every
    /// WriteQueueInterval, in one WriteValues call per client location they were queued under.
    /// </summary>
    /// <returns>True if the values were queued.</returns>
    public bool QueueWriteValues(string[] propertyTags, object[] values)
    {
      string clientLocation = Convert.ToString(this._Identification[0]);

      return _WriteQueue.EnqueueWithLock(propertyTags.Select((tag, index) => new QueuedWrite(clientLocation, tag, values[index])).ToArray());
    }
    #endregion
  }
}
