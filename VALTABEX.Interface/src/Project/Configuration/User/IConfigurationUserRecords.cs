/*
 * Declares the collection contract for user records, with eight ConfigurationUserRecordsEvent
 * events and add, delete, edit, get, release, update and clear calls. Each call also has an
 * overload that takes a ClientID. Records can be read by string ID or by a string-array
 * descriptor. The interface inherits IConfigurationCollection and IShadowCopyCollection over
 * IConfigurationUserRecord.
 */
namespace VALTABEX.Interface.Project.Configuration.User
{
	#region IConfigurationUserRecords

	public interface IConfigurationUserRecords : IConfigurationCollection<IConfigurationUserRecord>, IShadowCopyCollection<IConfigurationUserRecord>
	{
		#region Core

		/// <summary>
		/// One event per operation family; descriptor-based and ID-based reads share OnGetRecord
		/// and OnGetRecords.
		/// </summary>
		event ConfigurationUserRecordsEvent OnAddRecord;
		event ConfigurationUserRecordsEvent OnDeleteRecord;
		event ConfigurationUserRecordsEvent OnEditRecord;
		event ConfigurationUserRecordsEvent OnGetRecord;
		event ConfigurationUserRecordsEvent OnGetRecords;
		event ConfigurationUserRecordsEvent OnReleaseRecord;
		event ConfigurationUserRecordsEvent OnUpdateRecord;
		event ConfigurationUserRecordsEvent OnClearRecords;

		IConfigurationUserRecord AddRecord(IConfigurationUserRecord NewRecord);

		IConfigurationUserRecord AddRecord(IConfigurationUserRecord NewRecord, string ClientID);


		IConfigurationUserRecord DeleteRecord(string ID);

		IConfigurationUserRecord DeleteRecord(string ID, string ClientID);


		/// <summary>
		/// EditRecord has four overloads, covering each combination of with or without
		/// EditOperationType and with or without ClientID.
		/// </summary>
		IConfigurationUserRecord EditRecord(string ID, EditOperationType IntendedOperation);

		IConfigurationUserRecord EditRecord(string ID, EditOperationType IntendedOperation, string ClientID);

		IConfigurationUserRecord EditRecord(string ID);
		
		IConfigurationUserRecord EditRecord(string ID, string ClientID);


		IConfigurationUserRecord GetRecord(string ID);

		IConfigurationUserRecord GetRecord(string ID, string ClientID);
		
		/// <summary>
		/// The descriptor parameter has the same type as IConfigurationUserRecord.RecordDescriptor;
		/// GetRecord returns a single record for it, while GetRecords returns an array.
		/// </summary>
		IConfigurationUserRecord GetRecord(string[] RecordDescriptor);
		
		IConfigurationUserRecord GetRecord(string[] RecordDescriptor, string ClientID);


		IConfigurationUserRecord[] GetRecords();

		IConfigurationUserRecord[] GetRecords(string ClientID);

		IConfigurationUserRecord[] GetRecords(string[] RecordDescriptor);
		
		IConfigurationUserRecord[] GetRecords(string[] RecordDescriptor, string ClientID);


		IConfigurationUserRecord ReleaseRecord(string ID);

		IConfigurationUserRecord ReleaseRecord(string ID, string ClientID);


		IConfigurationUserRecord UpdateRecord(IConfigurationUserRecord ModifiedRecord);

		IConfigurationUserRecord UpdateRecord(IConfigurationUserRecord ModifiedRecord, string ClientID);


		/// <summary>
		/// ClearRecords returns the affected records as an array; a ClearanceBehaviourType may be
		/// given or omitted, each with or without a ClientID.
		/// </summary>
		IConfigurationUserRecord[] ClearRecords();

		IConfigurationUserRecord[] ClearRecords(ClearanceBehaviourType ClearanceBehaviour);

		IConfigurationUserRecord[] ClearRecords(ClearanceBehaviourType ClearanceBehaviour, string ClientID);

		IConfigurationUserRecord[] ClearRecords(string ClientID);

		#endregion
	}

	#endregion
}
