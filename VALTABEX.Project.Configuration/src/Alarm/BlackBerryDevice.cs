using System;
using System.Text;
using System.Runtime.Serialization;
using System.Diagnostics;
using System.IO;
using System.Net;

// additional libraries
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Static;
using VALTABEX.Interface.Project.Configuration.Alarm;
using VALTABEX.Interface.Project.Events;
using VALTABEX.Interface.Project.Events.Alarm;
using System.Threading;


namespace VALTABEX.Project.Configuration.Alarm
{
    /// <summary>
    /// Alarm receiver that pushes each new alarm as an HTML page to one handheld, addressed by PIN,
    /// through the push server at MDSLocation:MDSPort.
    /// </summary>
    [Serializable()]
    public class BlackBerryDevice : AlarmDevice, IBlackBerryDevice
    {

        // private fields        
        private string _Email = string.Empty;
        /// <summary>
        /// Not serialized; it is rebuilt from the hosting server on every HandleAlarmEvent before
        /// the push thread reads it.
        /// </summary>
        private string _HostingServerFullName = string.Empty;
        private string _MDSLocation = string.Empty;
        /// <summary>
        /// Default push port, used until a positive value is set or a stored value is read back.
        /// </summary>
        private int _MDSPort = 8080;
        private string _PIN = string.Empty;
        
        // public constructors and destructors

        /// <summary>
        /// Standard constructor for BlackBerry push clients.
        /// </summary>
        public BlackBerryDevice()
        {
            // Marks the type for the base class; the deserialization constructor does not set it
            // here.
            _DeviceType = AlarmDeviceType.BlackBerry;
        }
        /// <summary>
        ///  Clone/dematerialization constructor.
        /// </summary>
        /// <param name="FieldData"></param>
        /// <param name="Context"></param>
        internal BlackBerryDevice(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
        {
            // Any missing or mistyped entry is logged, not thrown, so the fields read before the
            // failure keep the stored values and the rest keep their defaults.
            try
            {
                _Email = (string)FieldData.GetValue("_Email", typeof(string));
                _PIN = (string)FieldData.GetValue("_PIN", typeof(string));
                _MDSLocation = (string)FieldData.GetValue("_MDSLocation", typeof(string));
                // Stored as a boxed int by GetObjectData; a stored value of another type makes
                // this cast throw into the catch.
                _MDSPort = (int)FieldData.GetValue("_MDSPort", typeof(int));
                                                
            }
            catch (Exception e)
            {
                DebugEngine.CreateLogEntry("Error while deserializing object of type " + this.GetType().FullName + ", .NET exception raised: " + e.Message, EventLogEntryType.Warning);
            }
        }

        // public interface IBlackberryDevice

        /// <summary>
        /// Serves the object serialization for cloning purposes, not intended for user implementation.
        /// </summary>
        /// <param name="FieldData">Object data</param>
        /// <param name="Context">Destination</param>
        public new void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
        {
            // The base data is written first, and the keys below must match the names read in the
            // deserialization constructor.
            base.GetObjectData(FieldData, Context);
            FieldData.AddValue("_Email", _Email);
            FieldData.AddValue("_PIN", _PIN);
            FieldData.AddValue("_MDSLocation", _MDSLocation);
            FieldData.AddValue("_MDSPort", _MDSPort);         
        }

        /// <summary>
        /// Gets/sets the email address, for future use.
        /// </summary>
        public string Email
        {
            get { return _Email; }
            set
            {
                _Email = value;
                _RecordItemChange();
            }
        }

        /// <summary>
        /// The PIN of the BlackBerry device which is sent push-notifications.
        /// </summary>
        public string PIN
        {
            get { return _PIN; }
            set
            {
                _PIN = value;
                _RecordItemChange();
            }
        }

        /// <summary>
        /// The name of the MDS server to be used for pushing.
        /// </summary>
        public string MDSLocation
        {
            get { return _MDSLocation; }
            set
            {
                _MDSLocation = value;
                _RecordItemChange();
            }
        }

        /// <summary>
        /// The port of the MDS server to be used for pushing.
        /// </summary>
        public int MDSPort
        {
            get { return _MDSPort; }
            set
            {
                // Zero and negative ports are ignored silently, so the old port stays and no
                // change is recorded.
                if (value > 0)
                {
                    _MDSPort = value;
                    _RecordItemChange();
                }
            }
        }

        /// <summary>
        /// Is invoked by the alarm engine to forward new alarms to the receiver.
        /// </summary>
        /// <param name="NewAlarm">Incoming alarm</param>
        /// <param name="HostingServer">Source alarm server</param>
        /// <returns>TRUE if handling was successful, FALSE otherwise</returns>
        public override bool HandleAlarmEvent(IDataAlarm NewAlarm, IAlarmServer HostingServer)
        {

            // for debug reasons, we provide a debug log
            DebugEngine.CreateLogEntry("HandleAlarmEvent in BlackBerryDevice", EventLogEntryType.Information);

            _HostingServerFullName = string.Format("{0}:{1}{2}", HostingServer.WANLocation, HostingServer.WANPort, HostingServer.VirtualPath);
            
            // kickin' up a thread to handle the push communication
            Thread BackgroundCaller = new Thread(new ParameterizedThreadStart(PushToBES));
            BackgroundCaller.Name = "BESPushThread";
            // A background thread does not keep the process alive, so a push still running at
            // shutdown is dropped.
            BackgroundCaller.IsBackground = true;
            // start the push thread, with the new alarm as parameter
            try
            {
                BackgroundCaller.Start(NewAlarm);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
            

            // Returns true as soon as the thread is started; push failures show up only in the log
            // and in a missing AEMmetrics entry.
            return true;
        }

        // private methods

        /// <summary>
        /// Using the .NET runtime, we create a web request to the MDS server and send it our payload.
        /// The page we use for the push process is the resource AlarmPushTemplate.
        /// </summary>
        /// <param name="NewAlarmObject">IDataAlarm object which was passed.</param>
        private void PushToBES(Object NewAlarmObject)
        {
            // retrieve the alarm object from the passed parameter
            IDataAlarm NewAlarm = NewAlarmObject as IDataAlarm;
            // Only an IDataAlarm can be pushed; any other argument ends the thread without a log
            // entry.
            if (NewAlarm == null)
                return;

            // build up the http entity (the whole template file as a string, with the proper alterations)
            StringBuilder Payload = new StringBuilder(Properties.Resources.AlarmPushTemplate);
            // The stylesheet is inlined into the page, so the device needs no separate request for
            // it.
            Payload.Replace("<!--Page.Style-->", Properties.Resources.CssBbNg);      

            Payload.Replace("<!--Alarm.Title-->", NewAlarm.Description);
            // The trigger time is shown in the server's local time zone, in the current culture's
            // format.
            Payload.Replace("<!--Alarm.Time-->", "Zeit: " + NewAlarm.TriggerTime.ToLocalTime());
            Payload.Replace("<!--Alarm.State-->", "Status: Neuer Alarm");

            // The tick count makes each link unique so the device does not serve an older cached
            // page.
            Payload.Replace("<!--Box.Action.Edit-->", string.Format("http://{0}?uncache={1}&action=edit&alarmid={2}", _HostingServerFullName, DateTime.Now.Ticks, NewAlarm.ID));
            Payload.Replace("<!--Box.Action.History-->", string.Format("http://{0}?uncache={1}&action=history&alarmid={2}", _HostingServerFullName, DateTime.Now.Ticks, NewAlarm.ID));
            Payload.Replace("<!--Page.Action-->", string.Format("http://{0}?uncache={1}&action=list", _HostingServerFullName, DateTime.Now.Ticks));
            

                     
            // encoding the whole push body in UTF8
            byte[] BodyBytes = Encoding.UTF8.GetBytes(Payload.ToString());
            // Any failure in either request jumps to the catch, so the device is recorded in
            // AEMmetrics only if both pushes got a response.
            try
            {
                // assembling the MDS URI: mds:9080/push?DESTINATION=ABCDE012&PORT=23456[&REPLACE-BASE=z]
                HttpWebRequest WebRequest1 = (HttpWebRequest)WebRequest.Create(string.Format("http://{0}:{1}/push?DESTINATION={2}&PORT=7874&REQUESTURI=/", _MDSLocation, _MDSPort, _PIN));
                WebRequest1.Method = "POST";
                WebRequest1.Headers.Add("Content-Location", string.Format("http://{0}",_HostingServerFullName));

                WebRequest1.Headers.Add("X-RIM-Push-Title", "NORRETOR AEM: " + _HostingServerFullName);
                // The first push sends the page with the channel type, the second with the message
                // type, each carrying the same body and channel ID.
                WebRequest1.Headers.Add("X-RIM-Push-Type", "Browser-Channel");
                WebRequest1.Headers.Add("X-RIM-Push-Read-Icon-URL", string.Format("http://{0}{1}", _HostingServerFullName, "images/aem-read.png"));
                WebRequest1.Headers.Add("X-RIM-Push-UnRead-Icon-URL", string.Format("http://{0}{1}", _HostingServerFullName, "images/aem-unread.png"));
                WebRequest1.Headers.Add("X-RIM-Push-Channel-ID", "NORRETOR AEM: " + _HostingServerFullName);
                WebRequest1.ContentType = "text/html";
                // ContentLength is the UTF-8 byte count, not the character count, so non-ASCII
                // text in the alarm is not cut off.
                WebRequest1.ContentLength = BodyBytes.Length;
                Stream RequestStream1 = WebRequest1.GetRequestStream();
                RequestStream1.Write(BodyBytes, 0, BodyBytes.Length);
                // GetResponse throws on a non-success HTTP status, so an error reply is caught
                // below.
                HttpWebResponse BesResponse1 = (HttpWebResponse)WebRequest1.GetResponse();
                RequestStream1.Close();
                BesResponse1.Close();

                HttpWebRequest WebRequest2 = (HttpWebRequest)WebRequest.Create(string.Format("http://{0}:{1}/push?DESTINATION={2}&PORT=7874&REQUESTURI=/", _MDSLocation, _MDSPort, _PIN));
                WebRequest2.Method = "POST";
                WebRequest2.Headers.Add("Content-Location", string.Format("http://{0}", _HostingServerFullName));

                WebRequest2.Headers.Add("X-RIM-Push-Title", "NORRETOR AEM: " + _HostingServerFullName);
                WebRequest2.Headers.Add("X-RIM-Push-Type", "Browser-Message");
                WebRequest2.Headers.Add("X-RIM-Push-Read-Icon-URL", string.Format("http://{0}{1}", _HostingServerFullName, "images/aem-read.png"));
                WebRequest2.Headers.Add("X-RIM-Push-UnRead-Icon-URL", string.Format("http://{0}{1}", _HostingServerFullName, "images/aem-unread.png"));
                WebRequest2.Headers.Add("X-RIM-Push-Channel-ID", "NORRETOR AEM: " + _HostingServerFullName);
                WebRequest2.ContentType = "text/html";
                WebRequest2.ContentLength = BodyBytes.Length;
                Stream RequestStream = WebRequest2.GetRequestStream();
                RequestStream.Write(BodyBytes, 0, BodyBytes.Length);
                HttpWebResponse BesResponse = (HttpWebResponse)WebRequest2.GetResponse();
                RequestStream.Close();
                BesResponse.Close();

                // done pushing the script to the BES, recording the action
                DebugEngine.CreateLogEntry(string.Format("Push message for device {0} (PIN: {1}) successfully sent!", this.Name, this.PIN), EventLogEntryType.Information);

                // IMPORTANT: adding this device to the thorough list of receivers
                NewAlarm.AEMmetrics += _PIN.ToLower() + "|";
            }
            catch (Exception ex)
            {
                DebugEngine.CreateLogEntry("Error while trying to push message to BES: " + ex.Message, EventLogEntryType.Warning);
            }

        }
    }




}
