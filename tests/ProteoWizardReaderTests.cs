using System;
using System.IO;
using Nonlinear.RawDataReader.Interfaces;
using ProteoWizardDataReader;
using WcfRawDataReaderService;
using Xunit;

namespace ProteoWizardDataReader.Tests
{
	public class ProteoWizardReaderTests
	{
		private static readonly string Sample = Path.Combine(AppContext.BaseDirectory, "sample.mzML");

		/// <summary>
		/// A caller's subclass, as the example writes one.
		/// </summary>
		private class SampleReader : ProteoWizardReader
		{
			public SampleReader(string path)
				: base(new FileInfo(path))
			{
			}

			protected override ProfiledOrCentroided ResolveUnknownScanDataType()
			{
				return ProfiledOrCentroided.Centroid;
			}
		}

		[Fact]
		public void ReadsEachScanOfTheSample()
		{
			SampleReader reader = new SampleReader(Sample);
			AssertNextScan(reader, 1, 30, ProfiledOrCentroided.Profile, Polarity.Positive, double.NaN, new float[] { 400, 400.5f, 401 }, new float[] { 100, 250.5f, 80 });
			// The repeated (100.5, 20) pair is read once; the equal m/z with another intensity stays.
			AssertNextScan(reader, 2, 45.5, ProfiledOrCentroided.Centroid, Polarity.Negative, 445.25, new float[] { 100.5f, 100.5f, 150.25f }, new float[] { 20, 30, 5 });
			// No representation: the subclass's type.
			AssertNextScan(reader, 3, 61, ProfiledOrCentroided.Centroid, Polarity.Positive, double.NaN, new float[] { 200.125f, 300.75f }, new float[] { 7, 9 });
			RemoteSideScanData last = reader.Current;
			Assert.False(reader.MoveNext());
			Assert.Same(last, reader.Previous);
		}

		private static void AssertNextScan(SampleReader reader, int number, double seconds, ProfiledOrCentroided dataType, Polarity polarity, double precursorMz, float[] mzs, float[] intensities)
		{
			Assert.True(reader.MoveNext());
			ISingleBinScan scan = reader.Current.Scan;
			ScanDescription description = scan.ScanDescription;
			Assert.Equal((number, 3, TimeSpan.FromSeconds(seconds), dataType, polarity, precursorMz), (description.ScanNumber, description.ScanCount, description.ScanStartTime, description.DataType, description.Polarity, description.PrecursorMz));
			Assert.Equal(mzs, scan.Mzs);
			Assert.Equal(intensities, scan.Intensities);
		}
	}
}
