using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VALTABEX.Interface.Project.Data.Live;
using VALTABEX.Interface.Static;
using Tools = VALTABEX.Project.Extensions.Connectivity.DAE.Tools;

namespace VALTABEX.Repository {
	/// <summary>
	///  Klasse zum Konvertieren von Datenanhäufungen auf eine bestimmte Anzzahl von Datenpunkten.
	///  Zur Bestimmung des Ergebnisses werden Algorithmen angewandt, die die Standardabweichung
	///  der Eingabedaten in die Vorhersage einfließen lassen, aus denen das Ergebnis gebildet wird.
	///
	/// </summary>
	public static class DataManipulation {
		/// <summary>
		/// Teilt eine Auflistung von Datenpunkten in zeitlich, äquidistante Abschnitte auf.
		/// </summary>
		/// <param name="instance">Die Auflistung, deren Datenpunkte in Segmente aufgeteilt werden sollen.</param>
		/// <param name="fromTimestamp">Der zeitliche Ursprung, ab dem die Datenpunkte betrachtet werden.</param>
		/// <param name="toTimestamp">Der zeitliche Endpunkt, bis zu dem die Datenpunkte betrachtet werden sollen.</param>
		/// <param name="sectionCount">Die Anzahl an gewünschten, äquidistanten Segmenten.</param>
		/// <returns>Die in Segmente aufgeteilten Datenpunkte.</returns>
		private static IEnumerable<IEnumerable<ILiveDataPoint>> Section(this IEnumerable<ILiveDataPoint> instance, double fromTimestamp, double toTimestamp, int sectionCount) {
			var array = new LinkedList<ILiveDataPoint>[sectionCount];
			for (int i = 0; i < array.Length; ++i) {
				array[i] = new LinkedList<ILiveDataPoint>();
			}

			double sectionInterval = (toTimestamp - fromTimestamp) / sectionCount;

			foreach (var dp in instance) {
				// For example, from 0 to 100 with 4 sections gives an interval of 25. Timestamp 60
				// maps to index 2, and timestamp 100 maps to index 4, which is dropped below. Each
				// slice is therefore [start, end).
				int arrayIndex = (Int32)Math.Floor((dp.Timestamp - fromTimestamp) / sectionInterval);

				if (arrayIndex >= 0 && arrayIndex < array.Length) {
					array[arrayIndex].AddLast(dp);
				}
			}

			foreach (var section in array) {
				yield return section.AsReadOnly();
			}

		}

		/// <summary>
		/// Teilt eine Auflistung von Datenpunkten in zeitlich, äquidistante Abschnitte auf.
		/// </summary>
		/// <param name="instance">Die Auflistung, deren Datenpunkte in Segmente aufgeteilt werden sollen.</param>
		/// <param name="fromTimestamp">Der zeitliche Ursprung, ab dem die Datenpunkte betrachtet werden.</param>
		/// <param name="toTimestamp">Der zeitliche Endpunkt, bis zu dem die Datenpunkte betrachtet werden sollen.</param>
		/// <param name="sectionInterval">Der gewünschte Abstand zwischen zwei Zeitsegmenten.</param>
		/// <returns>Die in Segmente aufgeteilten Datenpunkte.</returns>
		private static IEnumerable<IEnumerable<ILiveDataPoint>> Section(this IEnumerable<ILiveDataPoint> instance, double fromTimestamp, double toTimestamp, double sectionInterval) {
			// Ceiling keeps a bucket for a trailing partial interval. For example, a 100 s window
			// with a 30 s interval gives 4 slices, and the last one reaches 120 s, past
			// toTimestamp.
			int sectionCount = (Int32)Math.Ceiling((toTimestamp - fromTimestamp) / sectionInterval);
			var array = new LinkedList<ILiveDataPoint>[sectionCount];
			for (int i = 0; i < array.Length; ++i) {
				array[i] = new LinkedList<ILiveDataPoint>();
			}

			foreach (var dp in instance) {
				int arrayIndex = (Int32)Math.Floor((dp.Timestamp - fromTimestamp) / sectionInterval);

				if (arrayIndex >= 0 && arrayIndex < array.Length) {
					array[arrayIndex].AddLast(dp);
				}
			}

			foreach (var section in array) {
				yield return section.AsReadOnly();
			}
		}

		/// <summary>
		/// Teilt eine Auflistung von Datenpunkten in Datenpunkte eines Monats auf.
		/// </summary>
		/// <param name="instance">Die Auflistung, deren Datenpunkte in Monatssegmente unterteilt werden sollen.</param>
		/// <param name="fromTimestamp">Der zeitliche Ursprung, ab dem die Datenpunkte betrachtet werden.</param>
		/// <param name="toTimestamp">Der zeitliche Endpunkt, bis zu dem die Datenpunkte betrachtet werden sollen.</param>
		/// <returns>Die in Monatssegmente aufgeteilten Datenpunkte.</returns>
		private static IEnumerable<IEnumerable<ILiveDataPoint>> Section(this IEnumerable<ILiveDataPoint> instance, double fromTimestamp, double toTimestamp) {
			var fromTime = Tools.TimeFromSecSince1904(fromTimestamp);
			var toTime = Tools.TimeFromSecSince1904(toTimestamp);
			// This counts month boundaries crossed and adds the month of toTime unless toTime is
			// exactly its start. For example, Jan 15 to Mar 10 gives 3 slices (Jan, Feb, Mar). A
			// window inside one month gives one slice.
			int sectionCount = ((toTime.Year - fromTime.Year) * 12) + (toTime.Month - fromTime.Month) + ((toTime.Day > 1 || toTime.TimeOfDay > TimeSpan.Zero) ? 1 : 0);

			var array = new LinkedList<ILiveDataPoint>[sectionCount];
			for (int i = 0; i < array.Length; ++i) {
				array[i] = new LinkedList<ILiveDataPoint>();
			}

			foreach (var dp in instance) {
				var currentTime = Tools.TimeFromSecSince1904(dp.Timestamp);
				// Only year and month are compared, so a point earlier in the start month than
				// fromTime still lands in slice 0.
				int arrayIndex = ((currentTime.Year - fromTime.Year) * 12) + (currentTime.Month - fromTime.Month);

				if (arrayIndex >= 0 && arrayIndex < array.Length) {
					array[arrayIndex].AddLast(dp);
				}
			}

			foreach (var section in array) {
				yield return section.AsReadOnly();
			}
		}

		/// <summary>
		/// Gibt eine Auflistung zurück, die Änderungen verbietet.
		/// </summary>
		/// <param name="instance">Die Auflistung, die den Zugriff nur-lesbar haben soll.</param>
		/// <returns>Die nur-lesbare Auflistung von Daten.</returns>
		private static IEnumerable<ILiveDataPoint> AsReadOnly(this IEnumerable<ILiveDataPoint> instance) {
			// Yielding item by item hides the LinkedList, so callers cannot cast back to it and
			// change a slice.
			foreach (var item in instance) {
				yield return item;
			}
		}

		/// <summary>
		/// Berechnet die Varianz der gegebenen Daten.
		/// </summary>
		/// <typeparam name="T">Der Datentyp, auf den die Varianz angewandt werden soll.</typeparam>
		/// <param name="instance">Die Eingangsdaten, die die Grundlage der Berechnung darstellen.</param>
		/// <param name="selector">Der Darstellungsselektor für die Eingangsdaten.</param>
		/// <returns>Die Varianz der gegebenen Daten.</returns>
		public static double Variance<T>(this IEnumerable<T> instance, Func<T, double> selector) {
			// Empty input gives 0 instead of the exception Average would throw. The source is
			// enumerated several times here.
			if (instance.Count() == 0) {
				return 0.0;
			}

			double avg = instance.Average(selector);
			double sum = instance.Select(item => {
				double delta = selector(item) - avg;
				return delta * delta;
			}).Sum();

			// This divides by n, not n - 1, which gives the population variance. For example, the
			// values 2 and 4 have an average of 3, a variance of 1 and a deviation of 1.
			return sum / instance.Count();
		}

		/// <summary>
		/// Berechnet die Standardabweichung der gegebenen Daten.
		/// </summary>
		/// <typeparam name="T">Der Datentyp, auf den die Standardabweichung angewandt werden soll.</typeparam>
		/// <param name="instance">Die Eingangsdaten, die die Grundlage der Berechnung darstellen.</param>
		/// <param name="selector">Der Darstellungsselektor für die Eingangsdaten.</param>
		/// <returns>Die Standardabweichung der gegebenen Daten.</returns>
		public static double StandardDeviation<T>(this IEnumerable<T> instance, Func<T, double> selector) {
			return Math.Sqrt(Variance(instance, selector));
		}

		/// <summary>
		/// Verdichtet die gegebenen Daten anhand der gewünschten Ergebnisanzahl.
		/// </summary>
		/// <param name="instance">Die Auflistung, welche die Instanz repräsentiert.</param>
		/// <param name="fromTime">Der Start des Betrachtungszeitfensters.</param>
		/// <param name="toTime">Das Ende des Betrachtungszeitfensters.</param>
		/// <param name="resultCount">Die gewünschte Anzahl an Ergebnissen.</param>
		/// <returns>Die verdichteten Daten.</returns>
		public static ILiveDataPoint[] ReduceByTimeline(this ILiveDataPoint[] instance, DateTime fromTime, DateTime toTime, int resultCount) {
			
			if (instance == null) {
				throw new ArgumentNullException("instance");
			}
			// A window that is not positive would make the slice interval zero or negative.
			if (toTime <= fromTime) {
				throw new ArgumentOutOfRangeException("toTime");
			}
			if (resultCount <= 0) {
				throw new ArgumentOutOfRangeException("resultCount");
			}

			var result = new List<ILiveDataPoint>(resultCount);
			try {
				double fromTimestamp = Tools.TimeToSecSince1904(fromTime.ToUniversalTime());
				double toTimestamp = Tools.TimeToSecSince1904(toTime.ToUniversalTime());
				double resultInterval = (toTimestamp - fromTimestamp) / resultCount;

				// The deviation covers every point passed in, including points outside the window.
				var standardDeviation = instance.StandardDeviation(dp => Convert.ToDouble(dp.ValueString));

				// First() throws on an empty array. That is caught below, so empty input returns
				// an empty array.
				int legacyIndex = instance.First().LegacyIndex;
				int index = 0;

				foreach (var section in instance.Section(fromTimestamp, toTimestamp, resultCount)) {
					var current = ObjectFactory.CreateInstance<ILiveDataPoint>();
					// This places the point at the middle of its slice. With from 0 and an
					// interval of 25, the points sit at 12.5, 37.5 and so on.
					current.Timestamp = fromTimestamp + (resultInterval * index++) + (resultInterval / 2.0);
					current.LegacyIndex = legacyIndex;
					current.SyncValues = true;
					result.Add(current);

					// An empty slice still produces a point, set to NaN, so the result keeps one
					// entry per slice and gaps stay visible.
					if (section.Count() == 0) {
						current.ValueDouble = Double.NaN;
						continue;
					}

					double sectionAverage = section.Average(dp => Convert.ToDouble(dp.ValueString));

					// This keeps the first value, in input order, whose distance from the slice
					// average exceeds the deviation of all the data. A spike then survives instead
					// of being smoothed away. The query is lazy and is evaluated again by Count
					// and First.
					var localMinMax = section.Select(dp => new { dp, value = Convert.ToDouble(dp.ValueString) }).Where(e => Math.Abs(e.value - sectionAverage) > standardDeviation).Select(e => e.value);
					if (localMinMax.Count() == 0) {
						current.ValueDouble = sectionAverage;
					} else {
						current.ValueDouble = localMinMax.First();
					}
				}
			}
			catch (Exception e) {
				string report = MethodInfo.GetCurrentMethod().Name + ":\r\n";
				DebugEngine.CreateLogEntry(report + e.Message, System.Diagnostics.EventLogEntryType.Error);
			}
			return result.ToArray();
		}

		/// <summary>
		/// Verdichtet die gegebenen Daten anhand der Intervalllänge pro Ergebniswert.
		/// </summary>
		/// <param name="instance">Die Auflistung, welche die Instanz repräsentiert.</param>
		/// <param name="fromTime">Der Start des Betrachtungszeitfensters.</param>
		/// <param name="toTime">Das Ende des Betrachtungszeitintervalls.</param>
		/// <param name="resultInterval">Das gewünschte Intervall, auf dessen Grundlage ein Ergebniswert produziert werden soll.</param>
		/// <returns>Die verdichteten Daten.</returns>
		public static ILiveDataPoint[] ReduceByInterval(this ILiveDataPoint[] instance, DateTime fromTime, DateTime toTime, double resultInterval) {
			if (instance == null) {
				throw new ArgumentNullException("instance");
			}
			if (toTime <= fromTime) {
				throw new ArgumentOutOfRangeException("toTime");
			}
			if (resultInterval <= 0.0) {
				throw new ArgumentOutOfRangeException("resultInterval");
			}

			// This figure is based on the DateTime difference, not the UTC timestamps. It only
			// sizes the list.
			int predictedResultCount = (Int32)Math.Ceiling((toTime - fromTime).TotalSeconds / resultInterval);
			var result = new List<ILiveDataPoint>(predictedResultCount);
			try {
				double fromTimestamp = Tools.TimeToSecSince1904(fromTime.ToUniversalTime());
				double toTimestamp = Tools.TimeToSecSince1904(toTime.ToUniversalTime());

				var standardDeviation = instance.StandardDeviation(dp => Convert.ToDouble(dp.ValueString));

				int legacyIndex = instance.First().LegacyIndex;
				int index = 0;

				foreach (var section in instance.Section(fromTimestamp, toTimestamp, resultInterval)) {
					var current = ObjectFactory.CreateInstance<ILiveDataPoint>();
					current.Timestamp = fromTimestamp + (resultInterval * index++) + (resultInterval / 2.0);
					current.LegacyIndex = legacyIndex;
					current.SyncValues = true;
					result.Add(current);

					if (section.Count() == 0) {
						current.ValueDouble = Double.NaN;
						continue;
					}

					double sectionAverage = section.Average(dp => Convert.ToDouble(dp.ValueString));

					var localMinMax = section.Select(dp => new { dp, value = Convert.ToDouble(dp.ValueString) }).Where(e => Math.Abs(e.value - sectionAverage) > standardDeviation).Select(e => e.value);
					if (localMinMax.Count() == 0) {
						current.ValueDouble = sectionAverage;
					} else {
						current.ValueDouble = localMinMax.First();
					}
				}
			}
			catch (Exception e) {
				string report = MethodInfo.GetCurrentMethod().Name + ":\r\n";
				DebugEngine.CreateLogEntry(report + e.Message, System.Diagnostics.EventLogEntryType.Error);
			}
			return result.ToArray();
		}

		/// <summary>
		/// Verdichtet die gegebenen Daten, sodass die Anzahl der Ergebniswerte der Anzahl
		/// der Monate im Betrachtungszeitfenster entspricht.
		/// </summary>
		/// <param name="instance">Die Auflistung, welche die Instanz repräsentiert.</param>
		/// <param name="fromTime">Der Start des Betrachtungszeitfensters.</param>
		/// <param name="toTime">Das Ende des Betrachtungszeitfensters.</param>
		/// <returns>Die verdichteten Daten.</returns>
		public static ILiveDataPoint[] ReduceByMonth(this ILiveDataPoint[] instance, DateTime fromTime, DateTime toTime) {
			if (instance == null) {
				throw new ArgumentNullException("instance");
			}
			if (toTime <= fromTime) {
				throw new ArgumentOutOfRangeException("toTime");
			}

			// This is used only as list capacity. Section derives its own count from the converted
			// timestamps.
			int monthCount = ((toTime.Year - fromTime.Year) * 12) + (toTime.Month - fromTime.Month);
			var result = new List<ILiveDataPoint>(monthCount);
			try {
				double fromTimestamp = Tools.TimeToSecSince1904(fromTime.ToUniversalTime());
				double toTimestamp = Tools.TimeToSecSince1904(toTime.ToUniversalTime());

				var standardDeviation = instance.StandardDeviation(dp => Convert.ToDouble(dp.ValueString));

				int legacyIndex = instance.First().LegacyIndex;
				int index = 0;

				foreach (var section in instance.Section(fromTimestamp, toTimestamp)) {
					var current = ObjectFactory.CreateInstance<ILiveDataPoint>();
					// Months are counted from fromTime's day, not the 1st. AddMonths clamps the
					// day, so Jan 31 plus one month gives the last day of February.
					var fromCurrentMonth = Tools.TimeFromSecSince1904(fromTimestamp).AddMonths(index++);
					var toCurrentMonth = fromCurrentMonth.AddMonths(1);
					// This is half the length of this month. For a 30-day month it is 1,296,000 s,
					// so the point sits mid-month.
					double timeFac = (toCurrentMonth - fromCurrentMonth).TotalSeconds / 2.0;
					current.Timestamp = Tools.TimeToSecSince1904(fromCurrentMonth) + timeFac;
					current.LegacyIndex = legacyIndex;
					current.SyncValues = true;
					result.Add(current);

					if (section.Count() == 0) {
						current.ValueDouble = Double.NaN;
						continue;
					}

					double sectionAverage = section.Average(dp => Convert.ToDouble(dp.ValueString));

					var localMinMax = section.Select(dp => new { dp, value = Convert.ToDouble(dp.ValueString) }).Where(e => Math.Abs(e.value - sectionAverage) > standardDeviation).Select(e => e.value);
					if (localMinMax.Count() == 0) {
						current.ValueDouble = sectionAverage;
					} else {
						current.ValueDouble = localMinMax.First();
					}
				}
			}
			catch (Exception e) {
				string report = MethodInfo.GetCurrentMethod().Name + ":\r\n";
				DebugEngine.CreateLogEntry(report + e.Message, System.Diagnostics.EventLogEntryType.Error);
			}

			return result.ToArray();
		}
	}
}
