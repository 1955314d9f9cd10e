/*
 * Prints one line per scan of the file named by the first argument. CentroidedReader changes only
 * how a spectrum with no stated representation is typed. MoveNext advances the reader and Current
 * then holds that scan, so Current is read only inside the loop.
 */
using System;
using System.IO;
using System.Linq;
using Nonlinear.RawDataReader.Interfaces;
using ProteoWizardDataReader;

namespace Example
{
	/// <summary>
	/// The caller's part: a spectrum that states no representation is taken as centroided.
	/// </summary>
	class CentroidedReader : ProteoWizardReader
	{
		public CentroidedReader(FileSystemInfo file)
			: base(file)
		{
		}

		protected override ProfiledOrCentroided ResolveUnknownScanDataType()
		{
			return ProfiledOrCentroided.Centroid;
		}
	}

	static class Program
	{
		static void Main(string[] args)
		{
			// With no argument, args[0] throws IndexOutOfRangeException before any file is opened.
			CentroidedReader reader = new CentroidedReader(new FileInfo(args[0]));
			while (reader.MoveNext())
			{
				ISingleBinScan scan = reader.Current.Scan;
				ScanDescription description = scan.ScanDescription;
				// Zip pairs m/z and intensity by position and stops at the shorter array, so an
				// unpaired value is not printed.
				string peaks = string.Join(" ", scan.Mzs.Zip(scan.Intensities, (mz, intensity) => "(" + mz + ", " + intensity + ")"));
				Console.WriteLine("scan {0} of {1}: {2} s, {3}, {4}, precursor m/z {5}, peaks {6}", description.ScanNumber, description.ScanCount, description.ScanStartTime.TotalSeconds, description.DataType, description.Polarity, description.PrecursorMz, peaks);
			}
		}
	}
}
