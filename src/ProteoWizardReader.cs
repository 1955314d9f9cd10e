/*
 * Walks a file's spectra in order, turning each into a scan for the remote service. MoveNext
 * claims the next index, retries native read failures, builds the scan through ReadCurrentScan and
 * BuildScan, then passes it to PostProcessScan. Subclasses supply the scan type when the file
 * lacks one, and they may override the precursor, retention-time and post-processing hooks.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Nonlinear.RawDataReader.Interfaces;
using WcfRawDataReaderService;

namespace ProteoWizardDataReader
{
	public abstract class ProteoWizardReader : IProteoWizardReader
	{
		/// <summary>
		/// Zero-based index of the next spectrum. It advances before the read, so a scan that fails
		/// every retry is skipped on the following call.
		/// </summary>
		private int nextSpectrumIndex;
		private readonly IProteoWizardFile file;

		protected ProteoWizardReader(FileSystemInfo file)
			: this(new ProteoWizardFile(file))
		{
		}

		protected ProteoWizardReader(IProteoWizardFile file)
		{
			this.file = file;
		}

		public RemoteSideScanData Current { get; private set; }
		public RemoteSideScanData Previous { get; private set; }

		public virtual bool MoveNext()
		{
			// This is shifted even when the end is reached, so after the final call Previous and
			// Current both hold the last scan.
			Previous = Current;
			int scanCount = file.ScanCount;
			if (nextSpectrumIndex >= scanCount)
				return false;
			int scanIndex = nextSpectrumIndex++;
			ISingleBinScan scan = null;
			// SEHExceptions can occur intermittently; retry the read a couple of times
			int retryCount = 2;
			// With retryCount at 2, the first and second failures decrement it to 1 and 0 and the
			// third throws, giving three attempts in total.
			while (scan == null)
			{
				try
				{
					scan = ReadCurrentScan(scanIndex);
				}
				catch (SEHException ex)
				{
					if (retryCount-- < 1)
						throw new InvalidOperationException(String.Format(CultureInfo.CurrentCulture, "Could not read scan number {0}", scanIndex + 1), ex);
				}
			}
			Current = new RemoteSideScanData(PostProcessScan(scan));
			return true;
		}

		private ISingleBinScan ReadCurrentScan(int index)
		{
			using (IProteoWizardSpectrum spectrum = file.Spectrum(index))
			{
				double precursorMz = double.NaN;
				if (spectrum.HasPrecursor)
				{
					precursorMz = spectrum.PrecursorMz;
					if (Double.IsNaN(precursorMz))
						precursorMz = HandleUnknownPrecursorMz();
				}
				// Scan numbers are one-based, so index 0 becomes scan 1.
				return BuildScan(spectrum, index + 1, precursorMz);
			}
		}

		/// <summary>
		/// The base behaviour stops reading, while overrides may return a substitute m/z.
		/// </summary>
		protected virtual double HandleUnknownPrecursorMz()
		{
			throw new InvalidOperationException("Unknown precursor m/z for msms scan, please contact support@vendor.example");
		}

		private ISingleBinScan BuildScan(IProteoWizardSpectrum spectrum, int scanNumber, double precursorMz)
		{
			float[] mzs = spectrum.MzArray.Select(n => (float) n).ToArray();
			float[] intensities = spectrum.IntensityArray.Select(n => (float) n).ToArray();
			ScanDescription scanDescription = new ScanDescription(ScanStartTime(spectrum), scanNumber, FindIndicatedScanDataType(spectrum), spectrum.IonizationPolarity, EnergyLevel.All, precursorMz, file.ScanCount);
			ISingleBinScan scan;
			// Exact duplicate m/z–intensity pairs are removed, keeping first-occurrence order,
			// only when the first two m/z values match. For example, (100,5),(100,5),(101,7)
			// becomes (100,5),(101,7).
			if (mzs.Length > 1 && mzs[0] == mzs[1])
			{
				var zipped = mzs.Zip(intensities, (m, i) => new {Mz = m, Intensity = i}).Distinct().ToArray();
				scan = new SingleBinScan(zipped.Select(a => a.Mz).ToArray(), zipped.Select(a => a.Intensity).ToArray(), new bool[zipped.Length], scanDescription);
			}
			else
				scan = new SingleBinScan(mzs, intensities, new bool[mzs.Length], scanDescription);
			return scan;
		}

		/// <summary>
		/// Maps the reported unit to a TimeSpan; minutes and unknown units go through overridable
		/// hooks.
		/// </summary>
		private TimeSpan ScanStartTime(IProteoWizardSpectrum spectrum)
		{
			switch (spectrum.RetentionTimeUnit)
			{
				case TimeUnit.Minutes:
					return ConvertRetentionTimeFromMinutes(spectrum.RetentionTimeValue);
				case TimeUnit.Seconds:
					return TimeSpan.FromSeconds(spectrum.RetentionTimeValue);
				case TimeUnit.Milliseconds:
					return TimeSpan.FromMilliseconds(spectrum.RetentionTimeValue);
				case TimeUnit.Unknown:
					return ConvertRetentionTimeFromUnknownUnits(spectrum.RetentionTimeValue);
				default:
					throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, "Unexpected time unit {0}", spectrum.RetentionTimeUnit));
			}
		}

		private ProfiledOrCentroided FindIndicatedScanDataType(IProteoWizardSpectrum spectrum)
		{
			var scanDataType = spectrum.SpectrumType;
			if (scanDataType == ProfiledOrCentroided.Unknown)
				scanDataType = ResolveUnknownScanDataType();
			return scanDataType;
		}

		protected virtual ISingleBinScan PostProcessScan(ISingleBinScan scan)
		{
			return scan;
		}

		/// <summary>
		/// Called only when the spectrum reports neither centroid nor profile.
		/// </summary>
		protected abstract ProfiledOrCentroided ResolveUnknownScanDataType();

		protected virtual TimeSpan ConvertRetentionTimeFromMinutes(double retentionTimeValue)
		{
			return TimeSpan.FromMinutes(retentionTimeValue);
		}

		protected virtual TimeSpan ConvertRetentionTimeFromUnknownUnits(double retentionTimeValue)
		{
			throw new InvalidOperationException("Unknown time unit");
		}
	}
}
