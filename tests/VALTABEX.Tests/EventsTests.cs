/*
 * Exercises a project's events: data alarms through their life and through data strings, system
 * events written to a monthly logbook file, edit locks held by one client that block others, the
 * generic event collection's update and clear rules, serialization, and alarm history without a
 * store. Most tests use ServerEvents, which sets the events up as a server project does, and
 * NewAlarm, which gives a new alarm whose condition is true. Alarm tests count collection events
 * and history additions separately, as the two numbers differ.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using VALTABEX.Interface;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Events;
using VALTABEX.Interface.Project.Events.Alarm;
using VALTABEX.Interface.Project.Events.Log;
using VALTABEX.Interface.Static;
using VALTABEX.Project.Events;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using Xunit;

namespace VALTABEX.Tests {
	public class EventsTests {

		/// <summary>
		/// System events with this source ID are written to the logbook file; events of other
		/// sources are only added.
		/// </summary>
		const string LogbookSource = "2FC1B792-AD4F-44FE-8340-CEAD5A0F9365";

		/// <summary>
		/// A project's Events as a server project sets them up.
		/// </summary>
		static IBCONProjectEvents ServerEvents() {
			IBCONProjectEvents events = ObjectFactory.CreateInstance<IBCONProjectEvents>();
			events.SetupChildCollections(VALTABEXProjectType.ProjectServer, "", "127.0.0.1", null);
			return events;
		}

		static IDataAlarm NewAlarm(string Description) {
			IDataAlarm alarm = ObjectFactory.CreateInstance<IDataAlarm>();
			alarm.Description = Description;
			// New state with the condition set, as for an alarm just raised.
			alarm.State = AlarmStateType.astNew;
			alarm.Condition = true;
			return alarm;
		}

		/// <summary>
		/// An alarm line: ID, Active, AlertingTime, Condition, Description, SourceID, Priority,
		/// State, TriggerTime, UserID, ModificationValue, AlarmVI, Group, Instructions.
		/// </summary>
		static string AlarmLine(string ID, string State, string UserID) {
			// Fourteen tab separated columns in the order of the summary; only ID, State and
			// UserID vary between calls.
			return string.Join("\t", ID, "True", "2024-05-01T08:00:00Z", "True", "Pump 2 failed", "DP.Pump2", "2", State, "2024-05-01T08:00:00Z", UserID, "", "", "Hall A", "Call service");
		}

		[Fact]
		public void AlarmIsRaisedAcknowledgedGoneAndRemovedWithEvents() {
			IDataAlarms alarms = ServerEvents().DataAlarms;
			var raised = new List<string>();
			alarms.OnAddAlarm += (s, e) => raised.Add("Add");
			alarms.OnEditAlarm += (s, e) => raised.Add("Edit");
			alarms.OnUpdateAlarm += (s, e) => raised.Add("Update " + e.DataAlarm.State);
			alarms.OnReleaseAlarm += (s, e) => raised.Add("Release");
			alarms.OnDeleteAlarm += (s, e) => raised.Add("Delete");
			int historyEntries = 0;
			alarms.History.OnAddAlarm += (s, e) => historyEntries++;

			IDataAlarm alarm = NewAlarm("Boiler 3 overheated");
			Assert.Same(alarm, alarms.AddAlarm(alarm));
			// Acknowledge: lock, write under the lock, release
			Assert.Same(alarm, alarms.EditAlarm(alarm.ID, EditOperationType.Update));
			alarm.State = AlarmStateType.astAcknowledged;
			alarm.UserID = "operator";
			Assert.Same(alarm, alarms.UpdateAlarm(alarm));
			Assert.Same(alarm, alarms.ReleaseAlarm(alarm.ID));
			// After release the alarm's edit state is read only again.
			Assert.Equal(EditStateType.Readonly, alarm.EditState.StateType);
			// The condition goes, the alarm is removed
			alarm.State = AlarmStateType.astConditionGone;
			alarm.Condition = false;
			Assert.Same(alarm, alarms.UpdateAlarm(alarm));
			Assert.Same(alarm, alarms.DeleteAlarm(alarm.ID));

			Assert.Empty(alarms.Items);
			Assert.Equal(new[] { "Add", "Edit", "Update astAcknowledged", "Release", "Update astConditionGone", "Delete" }, raised);
			// Six collection events but only three history entries, so not every operation adds to
			// the history.
			Assert.Equal(3, historyEntries);
		}

		[Fact]
		public void AlarmsFollowTheirDataStrings() {
			IDataAlarms alarms = ServerEvents().DataAlarms;
			var raised = new List<string>();
			alarms.OnAddAlarms += (s, e) => raised.Add("Add " + e.DataAlarms.Length);
			alarms.OnUpdateAlarms += (s, e) => raised.Add("Update " + e.DataAlarmStrings.Length);
			alarms.OnDeleteAlarms += (s, e) => raised.Add("Delete " + e.DataAlarms.Length);
			int historyEntries = 0;
			alarms.History.OnAddAlarm += (s, e) => historyEntries++;
			string id = Guid.NewGuid().ToString();

			// A line without all columns makes no alarm
			IDataAlarm[] added = alarms.AddItemsFromDataString(AlarmLine(id, "astNew", "") + "\r\nshort\tline", "\t", "\r\n");
			Assert.Equal(new[] { id }, added.Select(Alarm => Alarm.ID));
			// The trigger time comes back in the form it was given in the line.
			Assert.Equal(new[] { id + "|Pump 2 failed|2|2024-05-01T08:00:00Z" }, alarms.GetItemsAsDataStrings("{ID}|{Description}|{Priority}|{TriggerTime}"));
			IDataAlarm[] updated = alarms.UpdateItemsFromDataString(AlarmLine(id, "astAcknowledged", "operator"), "\t", "\r\n", true);
			// The update changed both user and state, as the formatted alarm shows.
			Assert.Equal("operator astAcknowledged", updated.Single().ToString("{UserID} {State}"));
			// The same line again changes nothing, so the history gets no entry for it
			alarms.UpdateItemsFromDataString(AlarmLine(id, "astAcknowledged", "operator"), "\t", "\r\n", true);
			// Two entries so far, none of them from the repeated line.
			Assert.Equal(2, historyEntries);
			// An alarm whose condition has gone is removed
			Assert.Empty(alarms.UpdateItemsFromDataString(AlarmLine(id, "astConditionGone", "operator"), "\t", "\r\n", true));

			Assert.Empty(alarms.Items);
			// The unchanged line still raised OnUpdateAlarms, although it added no history entry.
			Assert.Equal(new[] { "Add 1", "Update 1", "Update 1", "Update 1", "Delete 1" }, raised);
		}

		[Fact]
		public void SystemEventIsAddedAndWrittenToTheMonthlyLogbook() {
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(folder);
			// Set before UseLogFile, which builds the logbook path in this folder; a fresh
			// temporary folder keeps runs apart.
			Tools.Clipboard["DataFolder"] = folder;
			ISystemEvents log = ServerEvents().SystemEvents;
			// Returns the path of the current month's file, whose first line is these column
			// names.
			string file = log.History.UseLogFile(new[] { "Time", "Action", "Change", "Operator" });
			var raised = new List<ISystemEvent>();
			log.OnAddEvent += (s, e) => raised.Add(e.SystemEvent);

			ISystemEvent entry = ObjectFactory.CreateInstance<ISystemEvent>();
			entry.SourceID = LogbookSource;
			// The "|^°" separator splits the detail into the Action, Change and Operator columns:
			// "Manual input:", "Value from 1 to 2" and "admin".
			entry.SourceDetail = "Manual input:|^°Value from 1 to 2|^°admin";
			Assert.Same(entry, log.AddEvent(entry));
			// Events of other sources are not written to the logbook
			ISystemEvent other = ObjectFactory.CreateInstance<ISystemEvent>();
			other.SourceID = "Other";
			log.AddEvent(other);

			Assert.Equal(Path.Combine(folder, "Logbook_" + DateTime.Now.ToString("yyyy-MM") + ".txt"), file);
			string[] lines = File.ReadAllLines(file, Encoding.Default);
			// Header plus one line: the event of source Other raised OnAddEvent but wrote nothing.
			Assert.Equal(2, lines.Length);
			Assert.Equal("Time\tAction\tChange\tOperator", lines[0]);
			// The line begins with the time of writing, which varies, so only its end is checked.
			Assert.EndsWith("\tManual input:\tValue from 1 to 2\tadmin", lines[1]);
			Assert.Equal(new[] { entry, other }, raised);
		}

		[Fact]
		public void AnotherClientsLockBlocksEditUpdateDeleteReleaseAndClear() {
			IDataAlarms alarms = ServerEvents().DataAlarms;
			IDataAlarm locked = NewAlarm("Door open");
			IDataAlarm free = NewAlarm("Filter dirty");
			alarms.AddAlarm(locked);
			alarms.AddAlarm(free);
			// Adding the same alarm a second time returns null and keeps an ArgumentException.
			Assert.Null(alarms.AddAlarm(free));
			Assert.IsType<ArgumentException>(alarms.LastException);

			// ClientB takes the edit lock; each following call made without a client ID is refused
			// with null.
			Assert.Same(locked, alarms.EditAlarm(locked.ID, EditOperationType.Update, "ClientB"));
			Assert.Null(alarms.EditAlarm(locked.ID));
			Assert.Null(alarms.UpdateAlarm(locked));
			Assert.Null(alarms.DeleteAlarm(locked.ID));
			Assert.Null(alarms.ReleaseAlarm(locked.ID));
			// Clearing is all or nothing: the lock taken on the free alarm is given back
			Assert.Empty(alarms.ClearAlarms());
			Assert.Equal(2, alarms.Items.Count);
			// The free alarm was locked for the clear attempt and is read only again.
			Assert.Equal(EditStateType.Readonly, free.EditState.StateType);

			// Only the lock holder can release; after that, clearing removes both alarms.
			Assert.Same(locked, alarms.ReleaseAlarm(locked.ID, "ClientB"));
			Assert.Equal(2, alarms.ClearAlarms().Length);
		}

		[Fact]
		public void CollectionUpdatesOnlyUnderALockAndClearsOnlyUnassignedItems() {
			// Cast to the generic EventCollection to reach AddItem, EditItem, UpdateItem and
			// ClearItems.
			var log = (EventCollection<ISystemEvent>)ServerEvents().SystemEvents;
			var raised = new List<string>();
			log.OnAddItem += (s, e) => raised.Add("Add");
			log.OnUpdateItem += (s, e) => raised.Add(e.Item == null ? "Update refused" : "Update");
			log.OnClearItems += (s, e) => raised.Add("Clear " + e.Items.Length);
			ISystemEvent entry = ObjectFactory.CreateInstance<ISystemEvent>();
			ISystemEvent other = ObjectFactory.CreateInstance<ISystemEvent>();
			log.AddItem(entry);
			log.AddItem(other);

			// An update without a lock returns null and raises OnUpdateItem with a null item.
			Assert.Null(log.UpdateItem(entry));
			log.EditItem(entry.ID, EditOperationType.Update);
			Assert.Same(entry, log.UpdateItem(entry));
			log.EditItem(other.ID, EditOperationType.Update, "ClientB");

			// OnlyUnAssigned removes entry but keeps other, which ClientB still holds.
			Assert.Equal(new[] { entry }, log.ClearItems(ClearanceBehaviourType.OnlyUnAssigned));
			Assert.Equal(new[] { other.ID }, log.Items.Keys);
			Assert.Equal(new[] { "Add", "Add", "Update refused", "Update", "Clear 1" }, raised);
		}

		[Fact]
		public void EventsKeepTheirAlarmsThroughSerialization() {
			IBCONProjectEvents events = ObjectFactory.CreateInstance<IBCONProjectEvents>();
			// A fresh events object, not set up as a server, already has an alarm history.
			Assert.NotNull(events.DataAlarms.History);
			IDataAlarm alarm = NewAlarm("Pressure low");
			// A fixed UTC trigger time gives an exact value to compare after the round trip.
			alarm.TriggerTime = new DateTime(2024, 5, 1, 8, 0, 0, DateTimeKind.Utc);
			events.DataAlarms.AddAlarm(alarm);

			var formatter = new BinaryFormatter();
			var stream = new MemoryStream();
			formatter.Serialize(stream, events);
			stream.Position = 0;
			var copy = (IBCONProjectEvents)formatter.Deserialize(stream);

			// The copy keeps the alarm under its ID with description, trigger time and state, and
			// the events keep their ID.
			IDataAlarm copied = copy.DataAlarms.Items[alarm.ID];
			Assert.Equal("Pressure low", copied.Description);
			Assert.Equal(alarm.TriggerTime, copied.TriggerTime);
			Assert.Equal(AlarmStateType.astNew, copied.State);
			Assert.Equal(events.ID, copy.ID);
		}

		[Fact]
		public void AlarmAndSystemEventAreAddedBeforeTheirHistoryIsFirstRead() {
			IBCONProjectEvents events = ObjectFactory.CreateInstance<IBCONProjectEvents>();
			IDataAlarm alarm = NewAlarm("Pressure low");
			// Neither history has been read before these adds, and each add still returns the item
			// it was given.
			Assert.Same(alarm, events.DataAlarms.AddAlarm(alarm));
			ISystemEvent entry = ObjectFactory.CreateInstance<ISystemEvent>();
			Assert.Same(entry, events.SystemEvents.AddEvent(entry));
		}

		[Fact]
		public void HistoryWithoutAReachableStoreAnswersEmpty() {
			IDataAlarmsHistory history = ServerEvents().DataAlarms.History;
			// Setting DataStore to a file that does not exist keeps an exception instead of
			// throwing.
			history.DataStore = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mdb");
			Assert.NotNull(history.LastException);
			IMethodMetadata metadata = new MethodMetadata();
			IDataAlarm[] got = null;
			history.OnGetAlarms += (s, e) => got = e.DataAlarms;

			// The query answers empty with a method result of 0, and OnGetAlarms still fires with
			// an empty array.
			Assert.Empty(history.GetAlarms("{ID}\t{" + Guid.NewGuid() + "}", ref metadata));
			Assert.Equal(0, metadata.MethodResult);
			Assert.Empty(got);
		}
	}
}
