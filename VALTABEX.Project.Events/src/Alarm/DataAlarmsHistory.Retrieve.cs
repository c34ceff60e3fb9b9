/*
 * Reads alarm history records back from the store, filtered, sorted and paged by a tab-separated
 * list of key and value pairs. When the SQL Server table is ready the work goes to
 * _RetrieveAlarmsSQL. Otherwise the Access table is queried through the shared OleDb command and
 * connection, under _OdbCommandLock. Each filter key becomes a positional parameter in the WHERE
 * clause. Each row that is kept is turned into a DataAlarm. Any exception is stored in
 * _LastException rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using VALTABEX.Interface.Project.Events;
using VALTABEX.Interface.Project.Events.Alarm;

namespace VALTABEX.Project.Events.Alarm
{
    public partial class DataAlarmsHistory
    {
        /// <summary>
        /// Lists alarms from the store that _StoreAlarm writes to: SQL Server when it is ready,
        /// else the Access file. Takes the same filter keys as _RetrieveAlarmsSQL. The result is
        /// never null, and it is empty when no store is ready or the query fails (_LastException).
        /// </summary>
        private IDataAlarm[] _RetrieveAlarms(String FilterCriteria)
        {
            if (_SQLWithTableReady)
                return (_RetrieveAlarmsSQL(FilterCriteria));

            // Returned as is when neither store is ready, so callers get an empty array and not
            // null.
            List<IDataAlarm> Result = new List<IDataAlarm>();

            if (_MDBWithTableReady)
            {
                // The command and connection are shared fields, so the lock keeps callers from
                // overwriting each other's CommandText and Parameters.
                lock (_OdbCommandLock)
                try
                {
                    if ((_odbConnection != null) && (_odbConnection.State != ConnectionState.Open))
                        _odbConnection.Open();

                    _odbCommand.CommandText = "SELECT * FROM DataAlarmsHistory";
                    // The command is reused, so parameters left over from an earlier call must be
                    // removed before new ones are added.
                    _odbCommand.Parameters.Clear();

                    string SortBy = "Count";
                    Boolean bAscending = true;
                    int PagingSize = 0;
                    int PagingPage = 0;

                    // For example, "{ID}\t<guid>\t{Meta.Order.Desc}\tPriority" splits into four
                    // entries, which gives two pairs. If the count is odd, every pair is ignored
                    // and no filter, sort or paging applies.
                    string[] Criteria = FilterCriteria.Split(new string[] { "\t" }, StringSplitOptions.None);
                    if ((Criteria.Length > 0) && (Criteria.Length % 2 == 0))
                    {
                        for (int i = 0; i < Criteria.Length / 2; i++)
                        {
                            // "{TriggerTime.From}" names the column TriggerTime; the store keeps
                            // times as DATETIME, so the values are compared as UTC times.
                            string Key = Criteria[i * 2].Trim('{', '}');
                            string Value = Criteria[i * 2 + 1];
                            // Takes the part of the key before the first dot, so
                            // "TriggerTime.From" and "TriggerTime.To" both refer to the
                            // [TriggerTime] column.
                            string Column = "[" + Key.Split('.')[0] + "]";
                            string Condition;
                            object Parameter;

                            switch (Key)
                            {
                                case "ID":
                                    Condition = Column + " = ?";
                                    // A malformed Guid, date or number in a value throws, and the
                                    // catch below records it.
                                    Parameter = new Guid(Value);
                                    break;
                                case "TriggerTime.From":
                                case "ModificationTime.From":
                                    Condition = Column + " >= ?";
                                    Parameter = Convert.ToDateTime(Value).ToUniversalTime();
                                    break;
                                case "TriggerTime.To":
                                case "ModificationTime.To":
                                    Condition = Column + " <= ?";
                                    Parameter = Convert.ToDateTime(Value).ToUniversalTime();
                                    break;
                                case "SourceID":
                                case "Priority":
                                case "Condition":
                                    Condition = Column + " = ?";
                                    Parameter = Value;
                                    break;
                                case "Description":
                                case "UserID":
                                case "UserComment":
                                case "State":
                                case "ModificationValue":
                                case "AlarmVI":
                                case "Group":
                                case "Instructions":
                                    Condition = Column + " LIKE ?";
                                    // Wraps the value in wildcards, so "pump" matches any text
                                    // that contains it.
                                    Parameter = "%" + Value + "%";
                                    break;
                                case "State.Not":
                                    Condition = "NOT (" + Column + " LIKE ?)";
                                    Parameter = "%" + Value + "%";
                                    break;
                                case "Meta.Order.Asc":
                                    SortBy = Value;
                                    // Meta keys and unknown keys go to the next pair without
                                    // adding a condition or parameter.
                                    continue;
                                case "Meta.Order.Desc":
                                    SortBy = Value;
                                    bAscending = false;
                                    continue;
                                case "Meta.Paging.Size":
                                    PagingSize = int.Parse(Value);
                                    continue;
                                case "Meta.Paging.Page":
                                    PagingPage = int.Parse(Value);
                                    continue;
                                default:
                                    continue;
                            }

                            // OleDb binds ? placeholders by position, not by name. The condition
                            // and its parameter are therefore appended together in the same order,
                            // and the parameter count tells whether this is the first condition.
                            _odbCommand.CommandText += (_odbCommand.Parameters.Count == 0 ? " WHERE " : " AND ") + Condition;
                            _odbCommand.Parameters.AddWithValue("@P" + i, Parameter);
                        }
                    }

                    // Any "]" in the caller-given column name is doubled, so the name stays inside
                    // its brackets. A second sort on Count orders rows that tie on the chosen
                    // column.
                    _odbCommand.CommandText += String.Format(" ORDER BY [{0}] {1}", SortBy.Replace("]", "]]"), bAscending ? "ASC" : "DESC");
                    if (SortBy != "Count")
                        _odbCommand.CommandText += String.Format(", [Count] {0}", bAscending ? "ASC" : "DESC");

                    using (OleDbDataReader dr = _odbCommand.ExecuteReader())
                    {
                        // Returns an empty string for a database null, and otherwise the value's
                        // text.
                        Func<string, string> Text = Name => dr.IsDBNull(dr.GetOrdinal(Name)) ? string.Empty : dr.GetValue(dr.GetOrdinal(Name)).ToString();

                        // Paging as in _RetrieveAlarmsSQL: RowCount counts the rows read, CurrentPage is
                        // the page of the current row.
                        int RowCount = 0;
                        int CurrentPage = 0;

                        while (dr.Read())
                        {
                            // Every row is read, and only the requested page is kept. With size 10
                            // and page 1, rows 1 to 10 are on page 0. At row 11, RowCount is 10,
                            // so CurrentPage becomes 1, and rows 11 to 20 are returned. At the
                            // end, RowCount is the total number of matching rows.
                            if (PagingSize > 0)
                            {
                                if (RowCount > 0 && RowCount % PagingSize == 0)
                                    CurrentPage++;

                                RowCount++;

                                if (CurrentPage != PagingPage)
                                    continue;
                            }

                            IDataAlarm Item = new DataAlarm(
                                Text("ID"),
                                dr.GetDateTime(dr.GetOrdinal("TriggerTime")),
                                Text("SourceID"),
                                Text("Description"),
                                dr.IsDBNull(dr.GetOrdinal("Priority")) ? 0 : dr.GetInt32(dr.GetOrdinal("Priority")),
                                Text("UserID"),
                                Text("UserComment"),
                                dr.GetDateTime(dr.GetOrdinal("ModificationTime")),
                                Text("Condition") == bool.TrueString,
                                (AlarmStateType)Enum.Parse(typeof(AlarmStateType), Text("State")),
                                Text("ModificationValue"),
                                Text("AlarmVI"),
                                Text("Group"),
                                Text("Instructions"));

                            Result.Add(Item);
                        }

                        dr.Close();

                        // The total count, the last page reached and the requested page are passed
                        // on through the first item only, so an empty result carries none of them.
                        // Without paging, the first two are zero.
                        if (Result.Count > 0)
                            Result[0].AEMmetrics = String.Format("{0}, {1}, {2}", RowCount, CurrentPage, PagingPage);
                    }
                }
                catch (Exception Ex)
                {
                    _LastException = Ex;
                }
            }

            return (Result.ToArray());
        }
    }
}
