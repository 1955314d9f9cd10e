// Stand-in for Nonlinear.RawDataReader.Interfaces, the raw data reader's own interface assembly,
// which is not published. It keeps what the library hands it, so that a caller can read a scan back.
using System;

namespace Nonlinear.RawDataReader.Interfaces
{
	public enum ProfiledOrCentroided
	{
		Profile,
		Centroid,
		Unknown
	}

	public enum Polarity
	{
		Positive,
		Negative,
		Unknown
	}

	public enum EnergyLevel
	{
		All
	}

	public interface ISingleBinScan
	{
		float[] Mzs { get; }
		float[] Intensities { get; }
		bool[] IsMerged { get; }
		ScanDescription ScanDescription { get; }
	}

	public class SingleBinScan : ISingleBinScan
	{
		public SingleBinScan(float[] mzs, float[] intensities, bool[] isMerged, ScanDescription scanDescription)
		{
			Mzs = mzs;
			Intensities = intensities;
			IsMerged = isMerged;
			ScanDescription = scanDescription;
		}

		public float[] Mzs { get; }
		public float[] Intensities { get; }
		public bool[] IsMerged { get; }
		public ScanDescription ScanDescription { get; }
	}

	public class ScanDescription
	{
		public ScanDescription(TimeSpan scanStartTime, int scanNumber, ProfiledOrCentroided dataType, Polarity polarity, EnergyLevel energyLevel, double precursorMz, int scanCount)
		{
			ScanStartTime = scanStartTime;
			ScanNumber = scanNumber;
			DataType = dataType;
			Polarity = polarity;
			PrecursorMz = precursorMz;
			ScanCount = scanCount;
		}

		public TimeSpan ScanStartTime { get; }
		public int ScanNumber { get; }
		public ProfiledOrCentroided DataType { get; }
		public Polarity Polarity { get; }
		public double PrecursorMz { get; }
		public int ScanCount { get; }
	}
}
