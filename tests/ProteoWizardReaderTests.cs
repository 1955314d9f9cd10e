/*
 * Checks ProteoWizardReader against sample.mzML, a three-scan file copied beside the test
 * assembly, and against variants of it written by regex replacement. SampleReader lets each test
 * swap one protected hook for a delegate. FailingFile wraps the real ProteoWizardFile so that
 * chosen reads throw SEHException. Together the tests cover the scan fields read, the
 * retention-time unit rules, the precursor m/z hook, the three-try read retry and that Current
 * holds PostProcessScan's result.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Nonlinear.RawDataReader.Interfaces;
using WcfRawDataReaderService;
using Xunit;

namespace ProteoWizardDataReader.Tests
{
	public class ProteoWizardReaderTests
	{
		private static readonly string Sample = Path.Combine(AppContext.BaseDirectory, "sample.mzML");

		/// <summary>
		/// A caller's subclass, as the example writes one; a hook left null keeps the base behaviour.
		/// </summary>
		private class SampleReader : ProteoWizardReader
		{
			/// <summary>
			/// Each delegate is set through an object initializer and replaces one hook; a null
			/// field falls back to the base method, or for PostProcess to the scan unchanged.
			/// </summary>
			public Func<double, TimeSpan> FromMinutes, FromUnknownUnits;
			public Func<double> UnknownPrecursorMz;
			public Func<ISingleBinScan, ISingleBinScan> PostProcess;

			public SampleReader(string path)
				: base(new FileInfo(path))
			{
			}

			public SampleReader(IProteoWizardFile file)
				: base(file)
			{
			}

			/// <summary>
			/// Fixed to Centroid, which is the type the third sample scan is expected to get, since
			/// that scan states no representation.
			/// </summary>
			protected override ProfiledOrCentroided ResolveUnknownScanDataType()
			{
				return ProfiledOrCentroided.Centroid;
			}

			protected override TimeSpan ConvertRetentionTimeFromMinutes(double retentionTimeValue)
			{
				return FromMinutes == null ? base.ConvertRetentionTimeFromMinutes(retentionTimeValue) : FromMinutes(retentionTimeValue);
			}

			protected override TimeSpan ConvertRetentionTimeFromUnknownUnits(double retentionTimeValue)
			{
				return FromUnknownUnits == null ? base.ConvertRetentionTimeFromUnknownUnits(retentionTimeValue) : FromUnknownUnits(retentionTimeValue);
			}

			protected override double HandleUnknownPrecursorMz()
			{
				return UnknownPrecursorMz == null ? base.HandleUnknownPrecursorMz() : UnknownPrecursorMz();
			}

			protected override ISingleBinScan PostProcessScan(ISingleBinScan scan)
			{
				return PostProcess == null ? scan : PostProcess(scan);
			}
		}

		/// <summary>
		/// The sample, whose reads throw SEHException as often as it is told before they succeed.
		/// </summary>
		private class FailingFile(int failures) : IProteoWizardFile
		{
			/// <summary>
			/// Every read goes through a real reader of the sample, so after the set failures the
			/// scans are the same ones the other tests see.
			/// </summary>
			private readonly IProteoWizardFile file = new ProteoWizardFile(new FileInfo(Sample));
			public int Attempts;

			/// <summary>
			/// ScanCount is passed through and never fails; only Spectrum counts and throws.
			/// </summary>
			public int ScanCount
			{
				get { return file.ScanCount; }
			}

			public IProteoWizardSpectrum Spectrum(int index)
			{
				Attempts++;
				// The decrement follows the test, so FailingFile(2) sees 2 and 1 on the first two
				// calls and throws, then sees 0 and reads, giving Attempts 3.
				if (failures-- > 0)
					throw new SEHException();
				return file.Spectrum(index);
			}
		}

		[Fact]
		public void ReadsEachScanOfTheSample()
		{
			SampleReader reader = new SampleReader(Sample);
			// A scan with no precursor is expected to report NaN as its precursor m/z, as scans 1
			// and 3 do here.
			AssertNextScan(reader, 1, 30, ProfiledOrCentroided.Profile, Polarity.Positive, double.NaN, new float[] { 400, 400.5f, 401 }, new float[] { 100, 250.5f, 80 });
			// The repeated (100.5, 20) pair is read once; the equal m/z with another intensity stays.
			AssertNextScan(reader, 2, 45.5, ProfiledOrCentroided.Centroid, Polarity.Negative, 445.25, new float[] { 100.5f, 100.5f, 150.25f }, new float[] { 20, 30, 5 });
			// No representation: the subclass's type.
			AssertNextScan(reader, 3, 61, ProfiledOrCentroided.Centroid, Polarity.Positive, double.NaN, new float[] { 200.125f, 300.75f }, new float[] { 7, 9 });
			// Once MoveNext returns false, Previous must be the very object that was the last
			// Current.
			RemoteSideScanData last = reader.Current;
			Assert.False(reader.MoveNext());
			Assert.Same(last, reader.Previous);
		}

		[Fact]
		public void RetentionTimeFollowsItsUnit()
		{
			string noUnit = SampleVariant("noUnit", " unitCvRef=\"UO\" unitAccession=\"UO:0000031\" unitName=\"minute\"", "");
			// With the minute unit stripped from the sample, the first read throws unless
			// FromUnknownUnits is set; the stored value 0.5 then goes to TimeSpan.FromHours,
			// giving 0.5 h.
			Assert.Equal("Unknown time unit", Assert.Throws<InvalidOperationException>(() => new SampleReader(noUnit).MoveNext()).Message);
			Assert.Equal(TimeSpan.FromHours(0.5), FirstScan(new SampleReader(noUnit) { FromUnknownUnits = TimeSpan.FromHours }).ScanStartTime);
			// The sample stores 0.5 in minutes, which reads as 30 s by default; routed through
			// FromMinutes = TimeSpan.FromHours it becomes 0.5 h.
			Assert.Equal(TimeSpan.FromHours(0.5), FirstScan(new SampleReader(Sample) { FromMinutes = TimeSpan.FromHours }).ScanStartTime);
			string hours = SampleVariant("hours", "UO:0000031\" unitName=\"minute", "UO:0000032\" unitName=\"hour");
			// The expected message ends with the unitName from the file, so a known but unhandled
			// unit is reported by name.
			Assert.Equal("Unexpected time unit hour", Assert.Throws<InvalidOperationException>(() => new SampleReader(hours).MoveNext()).Message);
		}

		[Fact]
		public void PrecursorWithoutSelectedIonGoesToTheHook()
		{
			// Without RegexOptions.Singleline, '.' stops at line ends, so this removes a
			// selectedIonList only if it opens and closes on one line.
			string noSelectedIon = SampleVariant("noSelectedIon", "<selectedIonList.*</selectedIonList>", "");
			SampleReader reader = new SampleReader(noSelectedIon);
			reader.MoveNext();
			// The first MoveNext passes because scan 1 has no precursor; scan 2 has one with no
			// selected ion, and that read throws.
			Assert.StartsWith("Unknown precursor m/z", Assert.Throws<InvalidOperationException>(() => reader.MoveNext()).Message);
			reader = new SampleReader(noSelectedIon) { UnknownPrecursorMz = () => 500.5 };
			reader.MoveNext();
			reader.MoveNext();
			Assert.Equal(500.5, reader.Current.Scan.ScanDescription.PrecursorMz);
		}

		[Fact]
		public void ReadThrowingSEHExceptionIsTriedThreeTimes()
		{
			FailingFile file = new FailingFile(2);
			Assert.Equal(1, FirstScan(new SampleReader(file)).ScanNumber);
			Assert.Equal(3, file.Attempts);

			file = new FailingFile(3);
			SampleReader reader = new SampleReader(file);
			// Three failures use up every try. The reader wraps the last SEHException in an
			// InvalidOperationException that names the scan number.
			InvalidOperationException error = Assert.Throws<InvalidOperationException>(() => reader.MoveNext());
			Assert.Equal("Could not read scan number 1", error.Message);
			Assert.IsType<SEHException>(error.InnerException);
			Assert.Equal(3, file.Attempts);
			// After the failed scan the reader moves on, so the next MoveNext gives scan 2;
			// FailingFile's count is 0 by then and the read succeeds.
			Assert.True(reader.MoveNext());
			Assert.Equal(2, reader.Current.Scan.ScanDescription.ScanNumber);
		}

		[Fact]
		public void CurrentHoldsThePostProcessedScan()
		{
			ISingleBinScan processed = null;
			// The assignment inside the lambda keeps the new scan, so the assertion can check that
			// Current holds this object and not the scan read from the file.
			SampleReader reader = new SampleReader(Sample) { PostProcess = scan => processed = new SingleBinScan(new float[0], new float[0], new bool[0], scan.ScanDescription) };
			reader.MoveNext();
			Assert.Same(processed, reader.Current.Scan);
		}

		private static ScanDescription FirstScan(SampleReader reader)
		{
			Assert.True(reader.MoveNext());
			return reader.Current.Scan.ScanDescription;
		}

		/// <summary>
		/// Writes the sample, with each match of the pattern replaced, to the named file beside it.
		/// </summary>
		private static string SampleVariant(string name, string pattern, string replacement)
		{
			// The variant is written to a fixed name beside the sample and overwritten on each
			// run; Regex.Replace replaces every match, not just the first.
			string path = Path.Combine(AppContext.BaseDirectory, name + ".mzML");
			File.WriteAllText(path, Regex.Replace(File.ReadAllText(Sample), pattern, replacement));
			return path;
		}

		private static void AssertNextScan(SampleReader reader, int number, double seconds, ProfiledOrCentroided dataType, Polarity polarity, double precursorMz, float[] mzs, float[] intensities)
		{
			Assert.True(reader.MoveNext());
			ISingleBinScan scan = reader.Current.Scan;
			ScanDescription description = scan.ScanDescription;
			// The fields are compared as one tuple, so a mismatch shows all six values at once;
			// the count is fixed at 3, the sample's scan total.
			Assert.Equal((number, 3, TimeSpan.FromSeconds(seconds), dataType, polarity, precursorMz), (description.ScanNumber, description.ScanCount, description.ScanStartTime, description.DataType, description.Polarity, description.PrecursorMz));
			Assert.Equal(mzs, scan.Mzs);
			Assert.Equal(intensities, scan.Intensities);
			// IsMerged must have one flag per m/z; the flag values themselves are not checked.
			Assert.Equal(mzs.Length, scan.IsMerged.Length);
		}
	}
}
