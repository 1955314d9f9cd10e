/*
 * Wraps a native ProteoWizard spectrum, reading precursor, representation, polarity and scan start
 * time from its controlled-vocabulary terms. Both peak arrays are captured on construction and the
 * first scan is fetched lazily, so Dispose releases every native object this wrapper obtained.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using pwiz.CLI.cv;
using pwiz.CLI.data;
using pwiz.CLI.msdata;
using pwiz.CLI.util;
using Nonlinear.RawDataReader.Interfaces;

namespace ProteoWizardDataReader
{
	internal class ProteoWizardSpectrum : IProteoWizardSpectrum
	{
		private readonly Spectrum spectrum;
		private readonly BinaryData mzArray;
		private readonly BinaryData intensityArray;
		/// <summary>
		/// Null until Scan is first read; Dispose releases it only when it was fetched.
		/// </summary>
		private Scan scan;

		public ProteoWizardSpectrum(Spectrum spectrum)
		{
			this.spectrum = spectrum;
			mzArray = spectrum.getMZArray().data;
			intensityArray = spectrum.getIntensityArray().data;
		}

		~ProteoWizardSpectrum()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// The finalizer leaves the wrapped objects to their own finalizers.
			if (!disposing)
				return;
			spectrum.Dispose();
			mzArray.Dispose();
			intensityArray.Dispose();
			if (scan != null)
			{
				scan.Dispose();
			}
		}

		public bool HasPrecursor
		{
			get { return spectrum.precursors.Count > 0; }
		}

		/// <summary>
		/// Assumes at least one precursor, so check HasPrecursor first. It yields NaN when the
		/// first precursor has no selected ion.
		/// </summary>
		public double PrecursorMz
		{
			get
			{
				double precursorMz = double.NaN;
				Precursor precursor = spectrum.precursors[0];
				if (precursor.selectedIons.Count > 0)
				{
					precursorMz = (double) precursor.selectedIons[0].cvParam(CVID.MS_selected_ion_m_z).value;
				}
				return precursorMz;
			}
		}

		public IEnumerable<double> MzArray
		{
			get { return mzArray; }
		}

		public IEnumerable<double> IntensityArray
		{
			get { return intensityArray; }
		}

		public ProfiledOrCentroided SpectrumType
		{
			get
			{
				// Any term other than centroid or profile maps to Unknown.
				switch (spectrum.cvParamChild(CVID.MS_spectrum_representation).cvid)
				{
					case CVID.MS_centroid_spectrum:
						return ProfiledOrCentroided.Centroid;
					case CVID.MS_profile_spectrum:
						return ProfiledOrCentroided.Profile;
				}
				return ProfiledOrCentroided.Unknown;
			}
		}

		public Polarity IonizationPolarity
		{
			get
			{
				switch (spectrum.cvParamChild(CVID.MS_scan_polarity).cvid)
				{
					case CVID.MS_negative_scan:
						return Polarity.Negative;
					case CVID.MS_positive_scan:
						return Polarity.Positive;
				}
				return Polarity.Unknown;
			}
		}

		private Scan Scan
		{
			// Caches the first entry of the scan list so later reads reuse it and Dispose can
			// release it.
			get { return (scan ?? (scan = spectrum.scanList.scans[0])); }
		}

		/// <summary>
		/// Looked up afresh on each access to value or units.
		/// </summary>
		private CVParam RetentionTime
		{
			get { return Scan.cvParam(CVID.MS_scan_start_time); }
		}

		public double RetentionTimeValue
		{
			get { return (double) RetentionTime.value; }
		}

		public TimeUnit RetentionTimeUnit
		{
			get
			{
				// Minute, second and millisecond map directly, a missing unit becomes Unknown, and
				// any other unit throws with its name.
				switch (RetentionTime.units)
				{
					case CVID.UO_minute:
						return TimeUnit.Minutes;
					case CVID.UO_second:
						return TimeUnit.Seconds;
					case CVID.UO_millisecond:
						return TimeUnit.Milliseconds;
					case CVID.CVID_Unknown:
						return TimeUnit.Unknown;
					default:
						throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, "Unexpected time unit {0}", RetentionTime.unitsName));
				}
			}
		}
	}
}
