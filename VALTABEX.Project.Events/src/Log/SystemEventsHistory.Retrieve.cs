/*
 * Reads stored system events, either through _RetrieveEventsSQL or straight from the
 * SystemEventsHistory table of the Access file over the shared OleDb connection and command. A
 * tab-separated filter string of {Key} and value pairs becomes parameterized WHERE conditions, an
 * ORDER BY limited to a fixed list of columns, and paging done while the rows are read. Matching
 * rows become SystemEvent objects, and the first one also carries row and page counts in
 * AEMmetrics. Any exception is stored in _LastException instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using VALTABEX.Interface.Project.Events;
using VALTABEX.Interface.Project.Events.Log;

namespace VALTABEX.Project.Events.Log
{
    public partial class SystemEventsHistory
    {
        /// <summary>
        /// Lists system events from the store that _StoreEvent writes to: SQL Server when it is
        /// ready, else the Access file. Takes the same filter keys as _RetrieveEventsSQL. Errors
        /// are kept in _LastException, and then an empty array is returned.
        /// </summary>
        ISystemEvent[] _RetrieveEvents(String FilterCriteria)
        {
            // SQL Server takes precedence; the Access query runs only when the SQL table is not
            // ready.
            if (_SQLWithTableReady)
                return _RetrieveEventsSQL(FilterCriteria);

            List<ISystemEvent> Events = new List<ISystemEvent>();
            // When neither store is ready nothing is read, and an empty array comes back without
            // touching _LastException.
            if (_MDBWithTableReady)
            {
                // The lock covers the whole try, because _odbCommand is shared and its text and
                // parameters are rebuilt on every call; two callers at once would mix their
                // queries.
                lock (_OdbCommandLock)
                try
                {
                    if (_odbConnection != null && _odbConnection.State != ConnectionState.Open) _odbConnection.Open();

                    _odbCommand.CommandText = "SELECT * FROM SystemEventsHistory";
                    _odbCommand.Parameters.Clear();
                    // Defaults are order by Count ascending, with paging off while the size stays
                    // 0.
                    String MetaOrderColumn = "Count";
                    Boolean MetaOrderDirection = true;
                    int MetaPagingSize = 0;
                    int MetaPagingPage = 0;

                    // Keys and values alternate, e.g. "{SourceID}\tP1\t{Meta.Paging.Size}\t50"
                    // gives two pairs. An odd count, the empty string included, ignores every
                    // segment, so no filter, order or paging is applied.
                    string[] FilterSegments = FilterCriteria.Split(new string[] { "\t" }, StringSplitOptions.None);
                    if (FilterSegments.Length > 0 && FilterSegments.Length % 2 == 0)
                    {
                        for (int i = 0; i < (FilterSegments.Length / 2); i++)
                        {
                            // "{CreationTime.From}" names the column CreationTime; the store keeps
                            // it as DATETIME, so the values are compared as UTC times.
                            string Key = FilterSegments[i * 2].Trim('{', '}');
                            string Value = FilterSegments[(i * 2) + 1];
                            // The column is the key up to its first dot, in brackets, so
                            // "CreationTime.To" filters on [CreationTime].
                            string Column = "[" + Key.Split('.')[0] + "]";
                            string Condition;
                            object Parameter;

                            switch (Key)
                            {
                                case "ID":
                                    Condition = Column + " = ?";
                                    // A malformed Guid, date or number throws here; the catch
                                    // below records it, and no query runs.
                                    Parameter = new Guid(Value);
                                    break;
                                case "CreationTime.From":
                                    Condition = Column + " >= ?";
                                    Parameter = DateTime.Parse(Value).ToUniversalTime();
                                    break;
                                case "CreationTime.To":
                                    Condition = Column + " <= ?";
                                    Parameter = DateTime.Parse(Value).ToUniversalTime();
                                    break;
                                case "EventContext":
                                case "Reference":
                                case "SourceID":
                                case "OperatorID":
                                    Condition = Column + " = ?";
                                    Parameter = Value;
                                    break;
                                case "SourceDetail":
                                case "OperatorDetail":
                                    Condition = Column + " LIKE ?";
                                    // This is a substring match: "Pump" becomes "%Pump%".
                                    Parameter = "%" + Value + "%";
                                    break;
                                // Meta keys and unknown keys end with continue, so they add no
                                // condition and no parameter.
                                case "Meta.Order.Asc":
                                    MetaOrderColumn = Value;
                                    continue;
                                case "Meta.Order.Desc":
                                    MetaOrderColumn = Value;
                                    MetaOrderDirection = false;
                                    continue;
                                case "Meta.Paging.Size":
                                    MetaPagingSize = int.Parse(Value);
                                    continue;
                                case "Meta.Paging.Page":
                                    MetaPagingPage = int.Parse(Value);
                                    continue;
                                default:
                                    continue;
                            }

                            // Every condition adds exactly one parameter, so a parameter count of
                            // zero marks the first condition, which opens the WHERE clause.
                            _odbCommand.CommandText += (_odbCommand.Parameters.Count == 0 ? " WHERE " : " AND ") + Condition;
                            // OleDb binds ? placeholders by position, not by name, so parameters
                            // must be added in the order of their conditions; @P plus the pair
                            // index is only a label.
                            _odbCommand.Parameters.AddWithValue("@P" + i, Parameter);
                        }
                    }
                    // Accept only known column names for ordering
                    string[] OrderableColumns = new string[] { "Count", "ID", "CreationTime", "EventContext", "Reference", "SourceID", "SourceDetail", "OperatorID", "OperatorDetail" };
                    // The order column is written into the SQL text itself, so only names from
                    // this list pass; anything else falls back to Count.
                    if (!OrderableColumns.Any(Column => Column.Equals(MetaOrderColumn, StringComparison.OrdinalIgnoreCase))) MetaOrderColumn = "Count";
                    _odbCommand.CommandText += String.Format(" ORDER BY [{0}] {1}", MetaOrderColumn, MetaOrderDirection ? "ASC" : "DESC");
                    // Ties in the chosen column are broken by Count, in the same direction.
                    if (MetaOrderColumn != "Count") _odbCommand.CommandText += String.Format(", [Count] {0}", MetaOrderDirection ? "ASC" : "DESC");
                    using (OleDbDataReader reader = _odbCommand.ExecuteReader())
                    {
                        Func<string, string> Text = Name => reader.IsDBNull(reader.GetOrdinal(Name)) ? String.Empty : reader.GetValue(reader.GetOrdinal(Name)).ToString();

                        // Paging as in _RetrieveEventsSQL, pages numbered from zero.
                        int PagedPage = 0;
                        int PagedRowCount = 0;
                        while (reader.Read())
                        {
                            if (MetaPagingSize > 0)
                            {
                                // PagedRowCount counts the rows before the current one, so with
                                // size 50, rows 0 to 49 fall on page 0 and row 50 starts page 1.
                                // Rows off the requested page are still read and counted, so the
                                // loop always runs to the last row.
                                if (PagedRowCount > 0 && PagedRowCount % MetaPagingSize == 0) PagedPage++;
                                PagedRowCount++;
                                if (PagedPage != MetaPagingPage) continue;
                            }
                            ISystemEvent SEvent = new SystemEvent(
                                Text("ID"),
                                reader.GetDateTime(reader.GetOrdinal("CreationTime")),
                                (SystemEventContext)Enum.Parse(typeof(SystemEventContext), Text("EventContext")),
                                Text("Reference"),
                                Text("SourceID"),
                                Text("SourceDetail"),
                                Text("OperatorID"),
                                Text("OperatorDetail"));
                            Events.Add(SEvent);
                        }
                        reader.Close();
                        // With 120 rows, size 50 and page 1, this gives "120, 2, 1": total rows,
                        // last page index and requested page. Without paging it reads "0, 0, 0",
                        // and when the requested page has no rows nothing is set.
                        if (Events.Count > 0) Events[0].AEMmetrics = String.Format("{0}, {1}, {2}", PagedRowCount, PagedPage, MetaPagingPage);
                    }
                }
                catch (Exception Exc)
                {
                    _LastException = Exc;
                }
            }
            return Events.ToArray();
        }
    }
}
