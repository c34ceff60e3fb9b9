/*
 * Holds a project's configured data points and runs add, delete, edit, get, release, update and
 * clear on them, each with an overload that fills in this instance's own _ID as the client.
 * Single-item calls go to the inherited item methods, with a Raise method as the callback. Batch
 * calls first try to forward through the service proxy; if they run here, they call the item
 * method for each element with a no-op callback and report the non-null results once through
 * batch. Every Raise method except the update-request one runs _MaintainCache before any handler.
 * Legacy data point strings can be read from a file or a string, matched to existing points by OPC
 * tag, and written back out.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using VALTABEX.Interface.Internal.DataHandling;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.Data;
using VALTABEX.Interface.Static.Filters;
using VALTABEX.Repository.ReflectionHelper;
using Operators = VALTABEX.Interface.Static.Filters.Operators;

namespace VALTABEX.Project.Configuration.Data
{
	/// <summary>
	/// The configured data points of a project. Their live points are created within the licence
	/// credits granted to the configuration; nothing grants credits by default.
	/// </summary>
	[Serializable]
	public class ConfigurationDataPoints : ConfigurationCollection<IConfigurationDataPoint>, IConfigurationDataPoints
	{
		/// <summary>
		/// Summed licence credits are compared against this budget. It stays zero until set, or
		/// until it is read back from a serialized stream.
		/// </summary>
		private int _LicenseCreditsGranted;
		/// <summary>
		/// Highest LegacyIndex seen. AddDataPoint raises it with Math.Max, while AddDataPoints and
		/// InitializeDataPoints recompute it over all items. Deletes and updates leave it
		/// unchanged, so it can stay above the largest index present until the next recompute.
		/// </summary>
		private int _MaxLegacyIndex;
		[NonSerialized]
		private DataPager<IConfigurationDataPoint> _PagedItems = new DataPager<IConfigurationDataPoint>();

		public ConfigurationDataPoints()
		{
			_MulticastAddress = "225.5.5.7:80";
		}

		/// <summary>
		/// Rebuilds the collection from serialized data. The pager is marked NonSerialized, so each
		/// deserialized copy starts with an empty one.
		/// </summary>
		protected ConfigurationDataPoints(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
		{
			_PagedItems = new DataPager<IConfigurationDataPoint>();
			// GetInt32 throws if a key is absent, and the exception is logged as a warning rather
			// than passed on. The fields then keep their defaults: both zero if the first read
			// fails, or credits read and index zero if only the second fails.
			try
			{
				_LicenseCreditsGranted = FieldData.GetInt32("_LicenseCreditsGranted");
				_MaxLegacyIndex = FieldData.GetInt32("_MaxLegacyIndex");
			}
			catch (Exception Ex)
			{
				VALTABEX.Interface.Static.DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + Ex.Message, System.Diagnostics.EventLogEntryType.Warning);
			}
		}

		public override void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
		{
			base.GetObjectData(FieldData, Context);
			// These key names must match the ones the deserializing constructor reads, or the
			// values come back as zero through the warning path.
			FieldData.AddValue("_LicenseCreditsGranted", _LicenseCreditsGranted);
			FieldData.AddValue("_MaxLegacyIndex", _MaxLegacyIndex);
		}

		#region Events

		/// <summary>
		/// Handlers receive this collection as sender and the affected points in the event args.
		/// Each event is raised only through its public Raise method, so that the cache step runs
		/// first.
		/// </summary>
		public event ConfigurationDataPointsEvent OnAddDataPoint;
		public event ConfigurationDataPointsEvent OnAddDataPoints;
		public event ConfigurationDataPointsEvent OnDeleteDataPoint;
		public event ConfigurationDataPointsEvent OnDeleteDataPoints;
		public event ConfigurationDataPointsEvent OnEditDataPoint;
		public event ConfigurationDataPointsEvent OnEditDataPoints;
		public event ConfigurationDataPointsEvent OnGetDataPoint;
		public event ConfigurationDataPointsEvent OnGetDataPoints;
		public event ConfigurationDataPointsEvent OnReleaseDataPoint;
		public event ConfigurationDataPointsEvent OnReleaseDataPoints;
		public event ConfigurationDataPointsEvent OnUpdateDataPoint;
		public event ConfigurationDataPointsEvent OnUpdateDataPoints;
		public event ConfigurationDataPointsEvent OnUpdateDataPointsRequest;
		public event ConfigurationDataPointsEvent OnClearDataPoints;
		public event ConfigurationDataPointsEvent OnInitializeDataPoints;

		/// <summary>
		/// Calls the handler only when at least one subscriber is attached; with none, the Raise
		/// methods do nothing beyond their cache step.
		/// </summary>
		private void raise(ConfigurationDataPointsEvent Handler, ConfigurationDataPointsEventArgs e)
		{
			if (Handler != null) Handler(this, e);
		}

		/// <summary>
		/// The cache is brought in line before handlers run, so a handler reading through the cache
		/// already sees the change. Remove is true only for delete and clear.
		/// </summary>
		private void raise(ConfigurationDataPointsEvent Handler, IConfigurationDataPoint[] DataPoints, bool Remove)
		{
			_MaintainCache(DataPoints, Remove);
			raise(Handler, new ConfigurationDataPointsEventArgs(DataPoints));
		}

		private void raise(ConfigurationDataPointsEvent Handler, IConfigurationDataPoint DataPoint, bool Remove)
		{
			_MaintainCache(new[] { DataPoint }, Remove);
			raise(Handler, new ConfigurationDataPointsEventArgs(DataPoint));
		}

		public void RaiseOnAddDataPoint(IConfigurationDataPoint DataPoint) { raise(OnAddDataPoint, DataPoint, false); }
		public void RaiseOnAddDataPoints(IConfigurationDataPoint[] DataPoints) { raise(OnAddDataPoints, DataPoints, false); }
		public void RaiseOnDeleteDataPoint(IConfigurationDataPoint DataPoint) { raise(OnDeleteDataPoint, DataPoint, true); }
		public void RaiseOnDeleteDataPoints(IConfigurationDataPoint[] DataPoints) { raise(OnDeleteDataPoints, DataPoints, true); }
		public void RaiseOnEditDataPoint(IConfigurationDataPoint DataPoint) { raise(OnEditDataPoint, DataPoint, false); }
		public void RaiseOnEditDataPoints(IConfigurationDataPoint[] DataPoints) { raise(OnEditDataPoints, DataPoints, false); }
		public void RaiseOnGetDataPoint(IConfigurationDataPoint DataPoint) { raise(OnGetDataPoint, DataPoint, false); }
		public void RaiseOnGetDataPoints(IConfigurationDataPoint[] DataPoints) { raise(OnGetDataPoints, DataPoints, false); }
		public void RaiseOnReleaseDataPoint(IConfigurationDataPoint DataPoint) { raise(OnReleaseDataPoint, DataPoint, false); }
		public void RaiseOnReleaseDataPoints(IConfigurationDataPoint[] DataPoints) { raise(OnReleaseDataPoints, DataPoints, false); }
		public void RaiseOnUpdateDataPoint(IConfigurationDataPoint DataPoint) { raise(OnUpdateDataPoint, DataPoint, false); }
		public void RaiseOnUpdateDataPoints(IConfigurationDataPoint[] DataPoints) { raise(OnUpdateDataPoints, DataPoints, false); }
		/// <summary>
		/// Goes straight to the handlers without touching the cache, since the request itself
		/// changes no data point.
		/// </summary>
		public void RaiseOnUpdateDataPointsRequest(IConfigurationDataPoint[] DataPoints) { raise(OnUpdateDataPointsRequest, new ConfigurationDataPointsEventArgs(DataPoints)); }
		public void RaiseOnClearDataPoints(IConfigurationDataPoint[] DataPoints) { raise(OnClearDataPoints, DataPoints, true); }
		public void RaiseOnInitializeDataPoints(IConfigurationDataPoint[] DataPoints) { raise(OnInitializeDataPoints, DataPoints, false); }

		#endregion

		#region Properties

		/// <summary>
		/// Empty until GetDataPoints(PageSize, ...) runs locally and rebuilds the pages from the
		/// full item array.
		/// </summary>
		public IDataPager<IConfigurationDataPoint> PagedItems
		{
			get { return _PagedItems; }
		}

		public int LicenseCreditsGranted
		{
			get { return _LicenseCreditsGranted; }
			set { _LicenseCreditsGranted = value; }
		}

		/// <summary>
		/// Counts only active points, summed over every item on each read. A collection with no
		/// items gives 0.
		/// </summary>
		public int LicenseCreditsUsed
		{
			get { return CountLicenseCreditsUsed(true); }
		}

		public int MaxLegacyIndex
		{
			get { return _MaxLegacyIndex; }
		}

		#endregion

		/// <summary>
		/// Ends the call on a client (after forwarding it) and tells the caller whether to go on
		/// locally.
		/// </summary>
		private bool forwarded(string FunctionName, object[] Parameters, bool ExclusiveResponse)
		{
			// With no proxy, the call runs locally. With a proxy, the call is passed on with its
			// name and arguments, and the caller returns null or nothing instead of a local
			// result.
			if (_ServiceProxy == null) return false;
			_ServiceProxy.ForwardFunctionCall(FunctionName, Parameters, ExclusiveResponse);
			return true;
		}

		/// <summary>
		/// Reports the items that a batch operation handled, under the batch's name.
		/// </summary>
		private IConfigurationDataPoint[] batch(IEnumerable<IConfigurationDataPoint> Results, string ClientID, string CallerName, Action<IConfigurationDataPoint[]> Callback, bool Notify)
		{
			// Item methods that handled nothing return null; those entries are dropped here, so
			// the result can be shorter than the input. For example, deleting IDs a, b and c where
			// b is unknown returns two points.
			IConfigurationDataPoint[] Done = Results.Where(DataPoint => DataPoint != null).ToArray();
			// The batch event fires if Notify is set, if the call is this instance's own, or if
			// client info events are enabled. For example, EditDataPoints (Notify false) from
			// another client with client info events off raises nothing.
			if (Notify || ClientID == _ID || _RaiseClientInfoEvents) Callback(Done);
			// Only add, delete and update batches pass Notify, and only for this instance's own
			// calls, so a result received from another client is not broadcast again.
			if (Notify && ClientID == _ID && _ServiceStub != null) _ServiceStub.BroadcastFunctionResult(CallerName, Done);
			return Done;
		}

		/// <summary>
		/// Given as the per-item callback in batches, so the single-item Raise methods and their
		/// per-item cache step are not used; the batch reports once through its array callback.
		/// </summary>
		private static readonly Action<IConfigurationDataPoint> _Silent = DataPoint => { };

		#region Add

		public IConfigurationDataPoint AddDataPoint(IConfigurationDataPoint NewDataPoint, string ClientID)
		{
			IConfigurationDataPoint Added = _AddItem(NewDataPoint, ClientID, "AddDataPoint", RaiseOnAddDataPoint);
			// A null result leaves the maximum alone. For example, with the maximum at 7, adding a
			// point with index 9 makes it 9, while one with index 4 keeps 7.
			if (Added != null) _MaxLegacyIndex = Math.Max(_MaxLegacyIndex, Added.LegacyIndex);
			return Added;
		}

		public IConfigurationDataPoint AddDataPoint(IConfigurationDataPoint NewDataPoint)
		{
			return AddDataPoint(NewDataPoint, _ID);
		}

		public IConfigurationDataPoint[] AddDataPoints(IConfigurationDataPoint[] NewDataPoints, string ClientID)
		{
			if (forwarded("AddDataPoints", new object[] { NewDataPoints, ClientID }, false)) return null;
			// Every element goes through _AddItem with the same ClientID and the single-item name
			// "AddDataPoint". The batch name "AddDataPoints" is used only for the event and the
			// broadcast.
			IConfigurationDataPoint[] Added = batch(NewDataPoints.Select(DataPoint => _AddItem(DataPoint, ClientID, "AddDataPoint", _Silent)).ToArray(), ClientID, "AddDataPoints", RaiseOnAddDataPoints, true);
			// Recomputes over all items instead of taking Math.Max per element, which gives the
			// same result here because only additions happened.
			MaintainMaxLegacyIndex();
			return Added;
		}

		public IConfigurationDataPoint[] AddDataPoints(IConfigurationDataPoint[] NewDataPoints)
		{
			return AddDataPoints(NewDataPoints, _ID);
		}

		/// <summary>
		/// Adds a data point for each legacy data point string.
		/// </summary>
		public IConfigurationDataPoint[] AddDataPoints(string[] NewDataPoints)
		{
			// Each string is parsed into a fresh ConfigurationDataPoint by
			// UpdateItemFromDataString, and the whole array is then added as one batch under this
			// instance's ID.
			return AddDataPoints(NewDataPoints.Select(Line => new ConfigurationDataPoint().UpdateItemFromDataString(Line)).ToArray(), _ID);
		}

		public void AddDataPointsAsync(string[] NewDataPoints)
		{
			AddDataPoints(NewDataPoints);
		}

		#endregion

		#region Delete, edit, get, release, update

		public IConfigurationDataPoint DeleteDataPoint(string ID, string ClientID)
		{
			return _DeleteItem(ID, ClientID, "DeleteDataPoint", RaiseOnDeleteDataPoint);
		}

		public IConfigurationDataPoint DeleteDataPoint(string ID)
		{
			return DeleteDataPoint(ID, _ID);
		}

		public IConfigurationDataPoint[] DeleteDataPoints(string[] IDs, string ClientID)
		{
			if (forwarded("DeleteDataPoints", new object[] { IDs, ClientID }, false)) return null;
			return batch(IDs.Select(ID => _DeleteItem(ID, ClientID, "DeleteDataPoint", _Silent)).ToArray(), ClientID, "DeleteDataPoints", RaiseOnDeleteDataPoints, true);
		}

		public IConfigurationDataPoint[] DeleteDataPoints(string[] IDs)
		{
			return DeleteDataPoints(IDs, _ID);
		}

		public IConfigurationDataPoint EditDataPoint(string ID, EditOperationType IntendedOperation, string ClientID)
		{
			return _EditItem(ID, IntendedOperation, ClientID, "EditDataPoint", RaiseOnEditDataPoint);
		}

		public IConfigurationDataPoint EditDataPoint(string ID, EditOperationType IntendedOperation)
		{
			return EditDataPoint(ID, IntendedOperation, _ID);
		}

		public IConfigurationDataPoint EditDataPoint(string ID, string ClientID)
		{
			// Without an intended operation, EditOperationType.None is passed.
			return EditDataPoint(ID, EditOperationType.None, ClientID);
		}

		public IConfigurationDataPoint EditDataPoint(string ID)
		{
			return EditDataPoint(ID, EditOperationType.None, _ID);
		}

		public IConfigurationDataPoint[] EditDataPoints(string[] IDs, EditOperationType IntendedOperation, string ClientID)
		{
			// ExclusiveResponse is true here, as it is for ReleaseDataPoints and the paged
			// GetDataPoints, and false for add, delete and update.
			if (forwarded("EditDataPoints", new object[] { IDs, IntendedOperation, ClientID }, true)) return null;
			return batch(IDs.Select(ID => _EditItem(ID, IntendedOperation, ClientID, "EditDataPoint", _Silent)).ToArray(), ClientID, "EditDataPoints", RaiseOnEditDataPoints, false);
		}

		public IConfigurationDataPoint[] EditDataPoints(string[] IDs, EditOperationType IntendedOperation)
		{
			return EditDataPoints(IDs, IntendedOperation, _ID);
		}

		public IConfigurationDataPoint[] EditDataPoints(string[] IDs, string ClientID)
		{
			return EditDataPoints(IDs, EditOperationType.None, ClientID);
		}

		public IConfigurationDataPoint[] EditDataPoints(string[] IDs)
		{
			return EditDataPoints(IDs, EditOperationType.None, _ID);
		}

		public IConfigurationDataPoint GetDataPoint(string ID, string ClientID)
		{
			return _GetItem(ID, ClientID, "GetDataPoint", RaiseOnGetDataPoint);
		}

		public IConfigurationDataPoint GetDataPoint(string ID)
		{
			return GetDataPoint(ID, _ID);
		}

		public IConfigurationDataPoint[] GetDataPoints(string ClientID)
		{
			return _GetItems(ClientID, "GetDataPoints", RaiseOnGetDataPoints);
		}

		public IConfigurationDataPoint[] GetDataPoints()
		{
			return GetDataPoints(_ID);
		}

		/// <summary>
		/// Returns all data points and keeps them in pages of PageSize in PagedItems.
		/// </summary>
		public IConfigurationDataPoint[] GetDataPoints(int PageSize, string ClientID)
		{
			// A client that keeps its own cache answers from its local items instead of
			// forwarding.
			if (_ServiceProxy != null && !_MaintainClientCache)
			{
				_ServiceProxy.ForwardFunctionCall("GetDataPoints", new object[] { PageSize, ClientID }, true);
				return null;
			}
			IConfigurationDataPoint[] DataPoints = GetDataPoints(ClientID);
			// The pager is rebuilt from this call's full result every time, so PagedItems reflects
			// the last local paged read.
			_PagedItems.CreatePagination(DataPoints, PageSize);
			return DataPoints;
		}

		public IConfigurationDataPoint[] GetDataPoints(int PageSize)
		{
			return GetDataPoints(PageSize, _ID);
		}

		/// <summary>
		/// The data points the filter matches, out of those the client may read.
		/// </summary>
		public IConfigurationDataPoint[] GetDataPoints(AbstractFilter Filter, string ClientID)
		{
			// Null means the client lacks read access, while an empty array means that nothing
			// matched.
			if (!_HasAccess(ClientID, Interface.Project.Configuration.Access.AccessPermissionType.Read)) return null;
			// One property cache serves the whole scan, so property look-ups for a type are shared
			// across all points. A null Filter returns every point.
			TypePropertyCache Cache = new TypePropertyCache();
			return ItemArray.Where(DataPoint => Filter == null || Filter.Eval(DataPoint, Cache)).ToArray();
		}

		public IConfigurationDataPoint[] GetDataPoints(AbstractFilter Filter)
		{
			return GetDataPoints(Filter, _ID);
		}

		public IConfigurationDataPoint[] GetDataPoints(Operators Op, string PropertyName, object PropertyValue, string ClientID)
		{
			// The value is turned into text with the invariant culture, so 1.5 becomes "1.5" and
			// true becomes "True" whatever the machine's locale.
			return GetDataPoints(new FilterExpression { Property = PropertyName, Operator = Op, Value = Convert.ToString(PropertyValue, CultureInfo.InvariantCulture) }, ClientID);
		}

		public IConfigurationDataPoint[] GetDataPoints(Operators Op, string PropertyName, object PropertyValue)
		{
			return GetDataPoints(Op, PropertyName, PropertyValue, _ID);
		}

		public IConfigurationDataPoint[] GetDataPoints(Operators Op, string PropertyName, string PropertyValue)
		{
			return GetDataPoints(Op, PropertyName, (object)PropertyValue, _ID);
		}

		public IConfigurationDataPoint[] GetDataPoints(Operators Op, string PropertyName, int PropertyValue)
		{
			return GetDataPoints(Op, PropertyName, (object)PropertyValue, _ID);
		}

		public IConfigurationDataPoint[] GetDataPoints(Operators Op, string PropertyName, bool PropertyValue)
		{
			return GetDataPoints(Op, PropertyName, (object)PropertyValue, _ID);
		}

		public IConfigurationDataPoint[] GetDataPoints(Operators Op, string PropertyName, double PropertyValue)
		{
			return GetDataPoints(Op, PropertyName, (object)PropertyValue, _ID);
		}

		public IConfigurationDataPoint ReleaseDataPoint(string ID, string ClientID)
		{
			return _ReleaseItem(ID, ClientID, "ReleaseDataPoint", RaiseOnReleaseDataPoint);
		}

		public IConfigurationDataPoint ReleaseDataPoint(string ID)
		{
			return ReleaseDataPoint(ID, _ID);
		}

		public IConfigurationDataPoint[] ReleaseDataPoints(string[] IDs, string ClientID)
		{
			if (forwarded("ReleaseDataPoints", new object[] { IDs, ClientID }, true)) return null;
			return batch(IDs.Select(ID => _ReleaseItem(ID, ClientID, "ReleaseDataPoint", _Silent)).ToArray(), ClientID, "ReleaseDataPoints", RaiseOnReleaseDataPoints, false);
		}

		public IConfigurationDataPoint[] ReleaseDataPoints(string[] IDs)
		{
			return ReleaseDataPoints(IDs, _ID);
		}

		public IConfigurationDataPoint UpdateDataPoint(IConfigurationDataPoint ModifiedDataPoint, string ClientID)
		{
			return _UpdateItem(ModifiedDataPoint, ClientID, "UpdateDataPoint", RaiseOnUpdateDataPoint);
		}

		public IConfigurationDataPoint UpdateDataPoint(IConfigurationDataPoint ModifiedDataPoint)
		{
			return UpdateDataPoint(ModifiedDataPoint, _ID);
		}

		public IConfigurationDataPoint[] UpdateDataPoints(IConfigurationDataPoint[] ModifiedDataPoints, string ClientID)
		{
			if (forwarded("UpdateDataPoints", new object[] { ModifiedDataPoints, ClientID }, false)) return null;
			return batch(ModifiedDataPoints.Select(DataPoint => _UpdateItem(DataPoint, ClientID, "UpdateDataPoint", _Silent)).ToArray(), ClientID, "UpdateDataPoints", RaiseOnUpdateDataPoints, true);
		}

		public IConfigurationDataPoint[] UpdateDataPoints(IConfigurationDataPoint[] ModifiedDataPoints)
		{
			return UpdateDataPoints(ModifiedDataPoints, _ID);
		}

		#endregion

		#region Update requests

		/// <summary>
		/// Asks for the data points to be changed: whoever handles OnUpdateDataPointsRequest on
		/// the server applies them.
		/// </summary>
		public void UpdateDataPointsRequest(IConfigurationDataPoint[] ModifiedDataPoints, string ClientID)
		{
			// Locally, this only raises the request event. Nothing is applied here, and no data
			// points are returned.
			if (forwarded("UpdateDataPointsRequest", new object[] { ModifiedDataPoints, ClientID }, false)) return;
			RaiseOnUpdateDataPointsRequest(ModifiedDataPoints);
			// Only requests made by this instance are broadcast; requests carrying another
			// client's ID stop after the event.
			if (ClientID == _ID && _ServiceStub != null) _ServiceStub.BroadcastFunctionResult("UpdateDataPointsRequest", ModifiedDataPoints);
		}

		public void UpdateDataPointsRequest(IConfigurationDataPoint[] ModifiedDataPoints)
		{
			UpdateDataPointsRequest(ModifiedDataPoints, _ID);
		}

		/// <summary>
		/// The same request for one page of legacy data point strings.
		/// </summary>
		public void UpdateDataPointsRequest(string[] ModifiedDataPoints, int PageNumber, int PageCount, int PageSize, string ClientID)
		{
			// The page values travel only when the call is forwarded. On the local path, the inner
			// overload's own forwarding check cannot fire, because the proxy was already found to
			// be null.
			if (forwarded("UpdateDataPointsRequest", new object[] { ModifiedDataPoints, PageNumber, PageCount, PageSize, ClientID }, false)) return;
			UpdateDataPointsRequest(ModifiedDataPoints.Select(Line => new ConfigurationDataPoint().UpdateItemFromDataString(Line)).ToArray(), ClientID);
		}

		public void UpdateDataPointsRequest(string[] ModifiedDataPoints, int PageNumber, int PageCount, int PageSize)
		{
			UpdateDataPointsRequest(ModifiedDataPoints, PageNumber, PageCount, PageSize, _ID);
		}

		#endregion

		#region Clear

		public IConfigurationDataPoint[] ClearDataPoints(ClearanceBehaviourType ClearanceBehaviour, string ClientID)
		{
			return _ClearItems(ClearanceBehaviour, ClientID, "ClearDataPoints", RaiseOnClearDataPoints);
		}

		public IConfigurationDataPoint[] ClearDataPoints(ClearanceBehaviourType ClearanceBehaviour)
		{
			return ClearDataPoints(ClearanceBehaviour, _ID);
		}

		public IConfigurationDataPoint[] ClearDataPoints(string ClientID)
		{
			// Without a clearance behaviour, cbtClearAllWithCheck is used.
			return ClearDataPoints(ClearanceBehaviourType.cbtClearAllWithCheck, ClientID);
		}

		public IConfigurationDataPoint[] ClearDataPoints()
		{
			return ClearDataPoints(ClearanceBehaviourType.cbtClearAllWithCheck, _ID);
		}

		#endregion

		#region Look-ups, licence credits, legacy indexes

		public IConfigurationDataPoint FindByLegacyIndex(int LegacyIndex)
		{
			// Returns the first point in ItemArray order with that index, or null if there is
			// none; duplicates past the first are not reached.
			return ItemArray.FirstOrDefault(DataPoint => DataPoint.LegacyIndex == LegacyIndex);
		}

		public IConfigurationDataPoint FindByOPCTag(string OPCTag)
		{
			// Uses string equality, so the match is exact and case-sensitive. A null tag finds the
			// first point whose tag is null.
			return ItemArray.FirstOrDefault(DataPoint => DataPoint.OPCTag == OPCTag);
		}

		public int CountLicenseCreditsUsed(IConfigurationDataPoint[] DataPoints, bool ActiveOnly)
		{
			// Each point counts its own credits, and the results are added up; an empty array
			// gives 0.
			return DataPoints.Sum(DataPoint => DataPoint.CountLicenseCreditsUsed(ActiveOnly));
		}

		public int CountLicenseCreditsUsed(bool ActiveOnly)
		{
			return CountLicenseCreditsUsed(ItemArray, ActiveOnly);
		}

		public void UpdateHistoryDatabaseIDs()
		{
			foreach (IConfigurationDataPoint DataPoint in ItemArray) DataPoint.UpdateHistoryDatabaseID();
		}

		public void MaintainMaxLegacyIndex()
		{
			// An empty collection gives 0 instead of letting Max throw. For example, indexes 3, 7
			// and 5 give 7.
			_MaxLegacyIndex = _Items.Count == 0 ? 0 : ItemArray.Max(DataPoint => DataPoint.LegacyIndex);
		}

		#endregion

		#region Initialization

		/// <summary>
		/// Reads a file of legacy data point strings, one per line: a data point with the line's
		/// OPC tag is updated, any other line adds one. Returns the lines read.
		/// </summary>
		public string[] InitializeDataPoints(string ConfigurationFile, string ClientID)
		{
			// Lines holding only whitespace are dropped here and are not among the lines returned.
			string[] Lines = File.ReadAllLines(ConfigurationFile).Where(Line => Line.Trim() != string.Empty).ToArray();
			List<IConfigurationDataPoint> Initialized = new List<IConfigurationDataPoint>();
			foreach (string Line in Lines)
			{
				IConfigurationDataPoint Read = new ConfigurationDataPoint().UpdateItemFromDataString(Line);
				// The line is parsed once just to learn its tag. A match is updated in place from
				// the same line, with no update event, while a new point goes through AddDataPoint
				// and its add event.
				IConfigurationDataPoint Existing = FindByOPCTag(Read.OPCTag);
				Initialized.Add(Existing != null ? Existing.UpdateItemFromDataString(Line) : AddDataPoint(Read, ClientID));
			}
			// Recomputed before the events so that handlers reading MaxLegacyIndex see the value
			// for the loaded data. Null results from AddDataPoint are left out of the event.
			MaintainMaxLegacyIndex();
			RaiseOnInitializeDataPoints(Initialized.Where(DataPoint => DataPoint != null).ToArray());
			RaiseOnCollectionChange();
			return Lines;
		}

		public string[] InitializeDataPoints(string ConfigurationFile)
		{
			return InitializeDataPoints(ConfigurationFile, _ID);
		}

		/// <summary>
		/// Hands all data points on as initialized and returns their legacy data point strings.
		/// </summary>
		public string[] InitializeDataPoints(int PageSize, string ClientID)
		{
			// Null comes back when the paged read was forwarded, and no initialize event is raised
			// in that case.
			IConfigurationDataPoint[] DataPoints = GetDataPoints(PageSize, ClientID);
			if (DataPoints == null) return null;
			RaiseOnInitializeDataPoints(DataPoints);
			// Each point is turned back into one tab-joined legacy line, in ItemArray order.
			return DataPoints.Select(legacyString).ToArray();
		}

		public string[] InitializeDataPoints(int PageSize)
		{
			return InitializeDataPoints(PageSize, _ID);
		}

		public string[] InitializeDataPoints()
		{
			return InitializeDataPoints(_ItemsPageSize, _ID);
		}

		/// <summary>
		/// Page size used by the parameterless InitializeDataPoints.
		/// </summary>
		private const int _ItemsPageSize = 100;

		private static string legacyString(IConfigurationDataPoint DataPoint)
		{
			// The array has one slot per column index up to dpcMaxColumn. Only the seven filled
			// columns carry values, and the rest stay empty strings, so a line always has the same
			// number of tabs.
			string[] Columns = Enumerable.Repeat(string.Empty, (int)LegacyDataPointColumn.dpcMaxColumn + 1).ToArray();
			Columns[(int)LegacyDataPointColumn.dpcServerIndex] = DataPoint.ServerIndex.ToString(CultureInfo.InvariantCulture);
			Columns[(int)LegacyDataPointColumn.dpcDescription] = DataPoint.Description;
			Columns[(int)LegacyDataPointColumn.dpcSymbolicName] = DataPoint.SymbolicName;
			Columns[(int)LegacyDataPointColumn.dpcFormula] = DataPoint.Formula;
			Columns[(int)LegacyDataPointColumn.dpcOPCTag] = DataPoint.OPCTag;
			// The object type is written as its numeric value, not its enum name, with invariant
			// digits.
			Columns[(int)LegacyDataPointColumn.dpcObjectType] = ((int)DataPoint.ObjectType).ToString(CultureInfo.InvariantCulture);
			Columns[(int)LegacyDataPointColumn.dpcDataType] = DataPoint.DataType.ToString(CultureInfo.InvariantCulture);
			return string.Join("\t", Columns);
		}

		#endregion

		#region Data strings

		public IConfigurationDataPoint[] AddItemsFromDataString(string Data, string ColumnSeparator, string LineSeparator)
		{
			// The lines are parsed with the given column separator and then added as one batch,
			// always under this instance's ID.
			return AddDataPoints(lines(Data, LineSeparator).Select(Line => new ConfigurationDataPoint().UpdateItemFromDataString(Line, ColumnSeparator)).ToArray(), _ID);
		}

		public IConfigurationDataPoint[] AddItemsFromDataString(string Data)
		{
			return AddItemsFromDataString(Data, "\t", "\r\n");
		}

		/// <summary>
		/// Updates the data points with the lines' OPC tags from the lines; with AdjustCollection,
		/// unknown tags are added and data points without a line are removed.
		/// </summary>
		public IConfigurationDataPoint[] UpdateItemsFromDataString(string Data, string ColumnSeparator, string LineSeparator, bool AdjustCollection, string ClientID)
		{
			// With a proxy, the whole string is forwarded and null is returned.
			if (forwarded("UpdateItemsFromDataString", new object[] { Data, ColumnSeparator, LineSeparator, AdjustCollection, ClientID }, false)) return null;
			List<IConfigurationDataPoint> Updated = new List<IConfigurationDataPoint>();
			HashSet<string> Tags = new HashSet<string>();
			foreach (string Line in lines(Data, LineSeparator))
			{
				IConfigurationDataPoint Read = new ConfigurationDataPoint().UpdateItemFromDataString(Line, ColumnSeparator);
				// Every line's tag is recorded, including tags of new points, so that the removal
				// pass spares them.
				Tags.Add(Read.OPCTag);
				IConfigurationDataPoint Existing = FindByOPCTag(Read.OPCTag);
				// The existing point is changed in place from the line, and then passed through
				// UpdateDataPoint, so each change raises a single update event.
				if (Existing != null) Updated.Add(UpdateDataPoint(Existing.UpdateItemFromDataString(Line, ColumnSeparator), ClientID));
				else if (AdjustCollection) AddDataPoint(Read, ClientID);
			}
			// Points whose tag appeared on no line are deleted one by one. For example, with lines
			// for tags A and B and points tagged A, B and C, C is deleted.
			if (AdjustCollection)
				foreach (IConfigurationDataPoint DataPoint in ItemArray.Where(DataPoint => !Tags.Contains(DataPoint.OPCTag)))
					DeleteDataPoint(DataPoint.ID, ClientID);
			// Only updated points are returned; points added or deleted here are not in the
			// result.
			return Updated.Where(DataPoint => DataPoint != null).ToArray();
		}

		public void UpdateItemsFromDataStringAsync(string Data, string ColumnSeparator, string LineSeparator, bool AdjustCollection, string ClientID)
		{
			UpdateItemsFromDataString(Data, ColumnSeparator, LineSeparator, AdjustCollection, ClientID);
		}

		public IConfigurationDataPoint[] UpdateItemsFromDataString(string Data, string ColumnSeparator, string LineSeparator, bool AdjustCollection)
		{
			return UpdateItemsFromDataString(Data, ColumnSeparator, LineSeparator, AdjustCollection, _ID);
		}

		public void UpdateItemsFromDataStringAsync(string Data, string ColumnSeparator, string LineSeparator, bool AdjustCollection)
		{
			UpdateItemsFromDataString(Data, ColumnSeparator, LineSeparator, AdjustCollection, _ID);
		}

		public IConfigurationDataPoint[] UpdateItemsFromDataString(string Data)
		{
			return UpdateItemsFromDataString(Data, "\t", "\r\n", false, _ID);
		}

		public void UpdateItemsFromDataStringAsync(string Data)
		{
			UpdateItemsFromDataString(Data);
		}

		/// <summary>
		/// One line per data point; each {PropertyName} in FormatString is replaced by that value.
		/// </summary>
		public string[] GetItemsAsDataStrings(string FormatString)
		{
			// One property cache is shared across all points. Each concrete type is added the
			// first time a placeholder is resolved for it.
			TypePropertyCache Cache = new TypePropertyCache();
			// The placeholder pattern matches word characters only, so "{OPCTag}" is replaced but
			// "{OPC Tag}" is left as written.
			return ItemArray.Select(DataPoint => Regex.Replace(FormatString, @"\{(\w+)\}", Match =>
			{
				Type DataPointType = DataPoint.GetType();
				if (!Cache.ContainsType(DataPointType)) Cache.Add(DataPointType);
				// Unknown names stay as written. For example, "{Foo}-{Description}" gives "{Foo}-"
				// followed by the description, formatted with the invariant culture.
				return Cache.ContainsPropertyInfo(DataPointType, Match.Groups[1].Value)
					? Convert.ToString(Cache.InvokeGetterDelegate(DataPoint, Match.Groups[1].Value), CultureInfo.InvariantCulture)
					: Match.Value;
			})).ToArray();
		}

		public string GetItemsAsDataString(string FormatString, string LineSeparator)
		{
			// An empty collection gives an empty string.
			return string.Join(LineSeparator, GetItemsAsDataStrings(FormatString));
		}

		private static IEnumerable<string> lines(string Data, string LineSeparator)
		{
			// Empty pieces are dropped, so "a\r\n\r\nb" gives two lines. Unlike the file reader,
			// lines holding only spaces are kept.
			return Data.Split(new[] { LineSeparator }, StringSplitOptions.RemoveEmptyEntries);
		}

		#endregion

		#region Containers

		public IEnumerable<IContainerDataPoint> GetContainerDataPoints()
		{
			// Keeps only the points that implement the container interface, in ItemArray order.
			return ItemArray.OfType<IContainerDataPoint>();
		}

		public IContainerDataPoint GetContainerDataPoint(string ID)
		{
			IConfigurationDataPoint DataPoint;
			// Null for an unknown ID, and also for a known point that is not a container.
			return _Items.TryGetValue(ID, out DataPoint) ? DataPoint as IContainerDataPoint : null;
		}

		public IConfigurationDataPoint GetContainedDataPoint(string ID)
		{
			// Asks each container in turn and stops at the first one that holds the ID. Null when
			// no container has it.
			return GetContainerDataPoints().Select(Container => Container.GetContainedItem(ID)).FirstOrDefault(DataPoint => DataPoint != null);
		}

		#endregion
	}
}
