using System;
using System.Collections.Generic;
using System.Linq;

using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration.Data.BACnet;
using VALTABEX.Interface.Project.Data.Live;
using VALTABEX.Project.Extensions.BACnetConnectClient;
using ExtDirectStack;
using ExtDirectStack.Attributes;
using JsonNetWrapper;
using ExtDirectStack.Invoker;

namespace VALTABEX.Project.Extensions.Portal._60_Visualization.Logic
{
    class BacNet2ValtabexLogic
    {
        private Interface.Project.IBCONProject _HostingProject;
        private VALTABEX.Project.Extensions.BACnetConnectClient.Controller _Api;
        private int _OwnPriority = -1;              // für die Klasse, um ein Mal das Prio-Array auszulesen

        public BacNet2ValtabexLogic(VALTABEX.Interface.Project.IBCONProject hostingProject)
        {
            _HostingProject = hostingProject;

            LoadBacNet2ValtabexApiExtension();
        }


        bool LoadBacNet2ValtabexApiExtension()
        {
            bool returningState = true;

            var bAcNetClientExtension = _HostingProject.Extensions.GetExtension("092DFE5D-0C0F-4C51-AFFD-C47AAFA1C2FA");
            try
            {
                if (bAcNetClientExtension != null && bAcNetClientExtension.Instance != null)
                {
                    _Api = bAcNetClientExtension.Instance as VALTABEX.Project.Extensions.BACnetConnectClient.Controller;
                }
                else
                {
                    returningState = false;
                }
            }
            catch
            {
                returningState = false;
            }

            return returningState;
        }




        /// <summary>
        /// Liefert die eigene Priorität (für die Klasse, um ein Mal das Prio-Array auszulesen)
        /// </summary>
        private int OwnPriority
        {
            get
            {
                // write priority
                if (_OwnPriority < 0)
                {
                    // own priority noch nie im Cahce, dann diese aus der Konfiguration holen
                    _OwnPriority = _Api.GetConfiguration().BACnetWritePriority;
                }
                return _OwnPriority;
            }
        }


        /// <summary>
        /// Erstellt ein Objekt mit allen vorhandenen Prioritäten und den zugehörigen Werten.
        /// </summary>
        /// <param name="parentDataPointId"></param>
        /// <returns></returns>
        private object[] GetPriorityArray(string parentDataPointId)
        {
            IBACnetDataPoint bacnetDataPoint = _HostingProject.Configuration.DataPoints.GetDataPoint(parentDataPointId) as IBACnetDataPoint;

            if (bacnetDataPoint != null)
            {
                var priorityArrayConfiguration = bacnetDataPoint.BACnetProperties.FirstOrDefault(x => x.BACnetPropertyIdentifier == VALTABEX.Interface.Project.Configuration.Data.BACnet.BACnetPropertyIdentifier.Property_priorityArray) as IBACnetDataPoint;

                if (priorityArrayConfiguration != null)
                {
                    var priorityArrayLive = _HostingProject.Data.DataPoints.GetDataPoint(priorityArrayConfiguration.OPCTag);
                }
            }


            return null;
        }


        /// <summary>
        /// Liefert die WeeklyScheduler für eine Liste an Data-Point-Ids
        /// </summary>
        /// <param name="datapointIds"></param>
        /// <param name="metaInfo"></param>
        /// <returns></returns>
        [ExportMethod("BACnet")]
        public object GetWeeklySchedules(List<string> datapointIds, MetaInformation metaInfo)
        {
            ExtDirectResult RET = new ExtDirectResult();
            BACnetWeeklySchedule[] weeklySchedules = null;

            // Liste der Rückgabe-Tranfer-Objekte
            List<WebHelper.BACnetSchedulerTransferObject> outList = new List<WebHelper.BACnetSchedulerTransferObject>();

            // alle Zugriffe nur, wenn BACnet2VALTABEX-API vorhanden und instanziert
            if (_Api != null)
            {
                // anfragen
                WebHelper.BacNetTagTranslator bacnetTagTranslator = new WebHelper.BacNetTagTranslator(datapointIds, "weekly-schedule");
                weeklySchedules = _Api.ReadWeeklySchedules(bacnetTagTranslator.BacNetTags);    // können bis auf Objekt-Typ auch NULL sein

                // Daten zuweisen
                foreach (BACnetWeeklySchedule weeklySchedule in weeklySchedules )
                {
                    IBACnetSchedule dataPoint = _HostingProject.Configuration.DataPoints.GetDataPoint(bacnetTagTranslator.TranslateToValtabexTag(weeklySchedule.Tag)) as IBACnetSchedule;
                    // kein Null (!), da datenpunkt auch mit leeren werten angelegt sein kann oder vllt doch nicht vom Trhead mit zurückgegben wurde
                    if (dataPoint != null)
                    {
                        outList.Add(new WebHelper.BACnetSchedulerTransferObject(dataPoint, weeklySchedule));
                    }
                }

                RET.result = outList;
                RET.total = outList.Count;
                RET.success = true;
            }
            else
            {
                RET.error = "BACnet2B-CON API not loaded";
                RET.success = false;
            }


            return RET;
        }

        /// <summary>
        /// Liefert die Exceptiion-Scheduler für eine Liste an Data-Point-Ids
        /// </summary>
        /// <param name="datapointIds">Liste an Data-Point-Ids</param>
        /// <param name="metaInfo"></param>
        /// <returns></returns>
        [ExportMethod("BACnet")]
        public object GetExceptionSchedules(List<string> datapointIds, MetaInformation metaInfo)
        {
            ExtDirectResult RET = new ExtDirectResult();
            BACnetExceptionSchedule[] exceptionSchedules = null;

            // Liste der Rückgabe-Tranfer-Objekte
            List<WebHelper.BACnetSchedulerTransferObject> outList = new List<WebHelper.BACnetSchedulerTransferObject>();

            // alle Zugriffe nur, wenn BACnet2VALTABEX-API vorhanden und instanziert
            if (_Api != null)
            {
                // anfragen
                WebHelper.BacNetTagTranslator bacnetTagTranslator = new WebHelper.BacNetTagTranslator(datapointIds, "exception-schedule");
                exceptionSchedules = _Api.ReadExceptionSchedules(bacnetTagTranslator.BacNetTags);    // können bis auf Objekt-Typ auch NULL sein

                // Daten zuweisen
                foreach (BACnetExceptionSchedule exceptionSchedule in exceptionSchedules)
                {
                    IBACnetSchedule dataPoint = _HostingProject.Configuration.DataPoints.GetDataPoint(bacnetTagTranslator.TranslateToValtabexTag ( exceptionSchedule.Tag)) as IBACnetSchedule;
                    // kein Null (!), da datenpunkt auch mit leeren werten angelegt sein kann oder vllt doch nicht vom Trhead mit zurückgegben wurde
                    if (dataPoint != null)
                    {
                        outList.Add(new WebHelper.BACnetSchedulerTransferObject(dataPoint, exceptionSchedule));
                    }
                }

                RET.result = outList;
                RET.total = outList.Count;
                RET.success = true;
            }
            else
            {
                RET.error = "BACnet2B-CON API not loaded";
                RET.success = false;
            }


            return RET;
        }




        /// <summary>
        /// Schreibt weekly-schedules mit Hilfe der API1-Erweiterung (über Threads).
        /// </summary>
        /// <param name="weeklySchedules"></param>
        /// <param name="metaInfo"></param>
        /// <returns></returns>
        [ExportMethod("BACnet")]
        public object WriteWeeklySchedules(List<BACnetWeeklySchedule> weeklySchedules, MetaInformation metaInfo)
        {
            ExtDirectResult RET = new ExtDirectResult();

            if (_Api != null)
            {
                bool[] writeStates = _Api.WriteWeeklySchedules(weeklySchedules.ToArray());


                // alle Write-Operationen für state zusammenfassen
                bool completeWriteSuccess = true;
                foreach( bool writeState in writeStates )
                {
                    // "&" muss explizit gesetzt werden, weil comnpleteWriteSuccess schon "true" hat
                    completeWriteSuccess = completeWriteSuccess & writeState;
                    // jede Write-Operation wurde erfolgreich durchgeführt bleibt "true", sobald eine Write-Operation...
                    // ...nicht Erfolgreich ist wird es "false"
                    if (completeWriteSuccess == false)
                    {
                        break;
                    }
                }

                RET.result = writeStates;
                RET.total = writeStates.Length;
                RET.success = completeWriteSuccess;
            }
            else
            {
                RET.error = "BACnet2B-CON API not loaded";
                RET.success = false;
            }


            return RET;
        }

        /// <summary>
        /// Schreibt exception-schedules mit Hilfe der API1-Erweiterung (über Threads).
        /// </summary>
        /// <param name="exceptionSchedules"></param>
        /// <param name="metaInfo"></param>
        /// <returns></returns>
        [ExportMethod("BACnet")]
        public object WriteExceptionSchedules(List<BACnetExceptionSchedule> exceptionSchedules, MetaInformation metaInfo)
        {
            ExtDirectResult RET = new ExtDirectResult();

            if (_Api != null)
            {
                bool[] writeStates = _Api.WriteExceptionSchedules(exceptionSchedules.ToArray());

                RET.result = writeStates;
                RET.total = writeStates.Length;
                RET.success = writeStates.All(writeState => writeState);
            }
            else
            {
                RET.error = "BACnet2B-CON API not loaded";
                RET.success = false;
            }


            return RET;
        }
    }
}
