using System;
using VALTABEX.Interface.Project.Data.Live;

namespace VALTABEX.Interface.Project.Data
{
	/// <summary>
	/// Carries the data point, the data points or their data strings of an operation on
	/// LiveDataPoints; the others stay null.
	/// </summary>
	public class LiveDataPointsEventArgs : EventArgs
	{
		public readonly ILiveDataPoint LiveDataPoint;
		public readonly ILiveDataPoint[] LiveDataPoints;
		public readonly String[] LiveDataPointStrings;
		public readonly IMethodMetadata Metadata = new MethodMetadata();

		public LiveDataPointsEventArgs(ILiveDataPoint LiveDataPoint)
		{
			this.LiveDataPoint = LiveDataPoint;
		}

		public LiveDataPointsEventArgs(ILiveDataPoint[] LiveDataPoints)
		{
			this.LiveDataPoints = LiveDataPoints;
		}

		public LiveDataPointsEventArgs(ILiveDataPoint[] LiveDataPoints, IMethodMetadata Metadata)
			: this(LiveDataPoints)
		{
			this.Metadata = Metadata;
		}

		public LiveDataPointsEventArgs(String[] LiveDataPointStrings)
		{
			this.LiveDataPointStrings = LiveDataPointStrings;
		}
	}
}
