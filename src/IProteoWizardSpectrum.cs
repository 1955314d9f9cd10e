/*
 * Describes one spectrum's peaks, precursor, representation, retention time and polarity; callers
 * dispose it after reading.
 */
using System;
using System.Collections.Generic;
using pwiz.CLI.msdata;
using Nonlinear.RawDataReader.Interfaces;

namespace ProteoWizardDataReader
{
	public interface IProteoWizardSpectrum : IDisposable
	{
		bool HasPrecursor { get; }
		double PrecursorMz { get; }
		IEnumerable<double> MzArray { get; }
		IEnumerable<double> IntensityArray { get; }
		ProfiledOrCentroided SpectrumType { get; }
		double RetentionTimeValue { get; }
		TimeUnit RetentionTimeUnit { get; }
		Polarity IonizationPolarity { get; }
	}

	public enum TimeUnit
	{
		Minutes,
		Seconds,
		Milliseconds,
		/// <summary>
		/// The reader routes this to an overridable conversion rather than mapping it to a fixed
		/// scale.
		/// </summary>
		Unknown
	}
}
