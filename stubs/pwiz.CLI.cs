// Stand-in for pwiz.CLI, ProteoWizard's .NET bindings, a Windows-only native assembly that can't be
// had here. It reads the spectra of the first run of an mzML file, the open format ProteoWizard reads
// and writes, with System.Xml.Linq, and decodes their base64, optionally zlib-compressed arrays.
using System;
using System.Buffers.Binary;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using pwiz.CLI.cv;
using pwiz.CLI.data;
using pwiz.CLI.util;

namespace pwiz.CLI.cv
{
	/// <summary>
	/// A term's value is the number of its accession; UO terms lie 100,000,000 above it.
	/// </summary>
	public enum CVID
	{
		CVID_Unknown = -1,
		MS_scan_start_time = 1000016,
		MS_centroid_spectrum = 1000127,
		MS_profile_spectrum = 1000128,
		MS_negative_scan = 1000129,
		MS_positive_scan = 1000130,
		MS_scan_polarity = 1000465,
		MS_m_z_array = 1000514,
		MS_intensity_array = 1000515,
		MS_32_bit_float = 1000521,
		MS_64_bit_float = 1000523,
		MS_spectrum_representation = 1000525,
		MS_zlib_compression = 1000574,
		MS_selected_ion_m_z = 1000744,
		UO_second = 100000010,
		UO_millisecond = 100000028,
		UO_minute = 100000031
	}
}

namespace pwiz.CLI.data
{
	public class CVParam
	{
		internal CVParam(XElement element)
		{
			cvid = Term(element?.Attribute("accession")?.Value);
			units = Term(element?.Attribute("unitAccession")?.Value);
			unitsName = element?.Attribute("unitName")?.Value;
			value = new CVParamValue(element?.Attribute("value")?.Value);
		}

		public CVID cvid { get; }
		public CVID units { get; }
		public string unitsName { get; }
		public CVParamValue value { get; }

		private static CVID Term(string accession)
		{
			if (accession == null)
				return CVID.CVID_Unknown;
			string[] parts = accession.Split(':');
			return (CVID) ((parts[0] == "UO" ? 100000000 : 0) + int.Parse(parts[1], CultureInfo.InvariantCulture));
		}
	}

	public class CVParamValue
	{
		private readonly string text;

		internal CVParamValue(string text)
		{
			this.text = text;
		}

		public static explicit operator double(CVParamValue value)
		{
			return double.Parse(value.text, CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// An mzML element with cvParams.
	/// </summary>
	public class ParamContainer(XElement element)
	{
		internal static readonly XNamespace Mzml = "http://psi.hupo.org/ms/mzml";
		protected readonly XElement Element = element;

		private static readonly Dictionary<CVID, CVID[]> children = new Dictionary<CVID, CVID[]>
		{
			{ CVID.MS_spectrum_representation, new[] { CVID.MS_centroid_spectrum, CVID.MS_profile_spectrum } },
			{ CVID.MS_scan_polarity, new[] { CVID.MS_negative_scan, CVID.MS_positive_scan } }
		};

		public CVParam cvParam(CVID id)
		{
			return Params().FirstOrDefault(p => p.cvid == id) ?? new CVParam(null);
		}

		public CVParam cvParamChild(CVID id)
		{
			// Only the two parent terms in children are known, so any other id throws
			// KeyNotFoundException; ProteoWizard looks up the child terms of any parent in its
			// ontology.
			return Params().FirstOrDefault(p => children[id].Contains(p.cvid)) ?? new CVParam(null);
		}

		internal bool HasParam(CVID id)
		{
			return cvParam(id).cvid == id;
		}

		private IEnumerable<CVParam> Params()
		{
			return Element.Elements(Mzml + "cvParam").Select(e => new CVParam(e));
		}
	}
}

namespace pwiz.CLI.util
{
	public class BinaryData(double[] values) : IEnumerable<double>, IDisposable
	{
		public IEnumerator<double> GetEnumerator()
		{
			return ((IEnumerable<double>) values).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void Dispose()
		{
		}
	}
}

namespace pwiz.CLI.msdata
{
	public class MSDataList : List<MSData>
	{
	}

	public class ReaderList
	{
		public static ReaderList FullReaderList { get; } = new ReaderList();

		/// <summary>
		/// Only mzML is parsed here, whatever the path names; ProteoWizard's full reader list also
		/// opens vendor raw formats.
		/// </summary>
		public void read(string path, MSDataList results)
		{
			results.Add(new MSData(XDocument.Load(path).Descendants(ParamContainer.Mzml + "run").First()));
		}
	}

	public class MSData(XElement run)
	{
		public Run run { get; } = new Run(run);
	}

	public class Run(XElement run)
	{
		public SpectrumList spectrumList { get; } = new SpectrumList(run.Descendants(ParamContainer.Mzml + "spectrum").ToList());
	}

	public class SpectrumList(List<XElement> spectra)
	{
		public int size()
		{
			return spectra.Count;
		}

		public Spectrum spectrum(int index, bool getBinaryData)
		{
			return new Spectrum(spectra[index], getBinaryData);
		}
	}

	public class Spectrum(XElement spectrum, bool getBinaryData) : ParamContainer(spectrum), IDisposable
	{
		public List<Precursor> precursors { get; } = spectrum.Descendants(Mzml + "precursor").Select(p => new Precursor(p)).ToList();
		public ScanList scanList { get; } = new ScanList(spectrum.Descendants(Mzml + "scan").Select(s => new Scan(s)).ToList());

		public BinaryDataArray getMZArray()
		{
			return Array(CVID.MS_m_z_array);
		}

		public BinaryDataArray getIntensityArray()
		{
			return Array(CVID.MS_intensity_array);
		}

		public void Dispose()
		{
		}

		private BinaryDataArray Array(CVID kind)
		{
			XElement array = Element.Descendants(Mzml + "binaryDataArray").FirstOrDefault(a => new ParamContainer(a).HasParam(kind));
			return new BinaryDataArray(new BinaryData(getBinaryData && array != null ? Decode(array) : new double[0]));
		}

		/// <summary>
		/// Any array not marked 64-bit float is read as 32-bit floats here, while ProteoWizard also
		/// decodes integer and MS-Numpress arrays.
		/// </summary>
		private static double[] Decode(XElement array)
		{
			ParamContainer arrayParams = new ParamContainer(array);
			byte[] bytes = Convert.FromBase64String(array.Element(Mzml + "binary").Value);
			if (arrayParams.HasParam(CVID.MS_zlib_compression))
			{
				using (ZLibStream zlib = new ZLibStream(new MemoryStream(bytes), CompressionMode.Decompress))
				using (MemoryStream inflated = new MemoryStream())
				{
					zlib.CopyTo(inflated);
					bytes = inflated.ToArray();
				}
			}
			if (arrayParams.HasParam(CVID.MS_64_bit_float))
				return Enumerable.Range(0, bytes.Length / 8).Select(i => BinaryPrimitives.ReadDoubleLittleEndian(bytes.AsSpan(i * 8))).ToArray();
			return Enumerable.Range(0, bytes.Length / 4).Select(i => (double) BinaryPrimitives.ReadSingleLittleEndian(bytes.AsSpan(i * 4))).ToArray();
		}
	}

	public class BinaryDataArray(BinaryData data)
	{
		public BinaryData data { get; } = data;
	}

	public class Precursor(XElement precursor)
	{
		public List<ParamContainer> selectedIons { get; } = precursor.Descendants(ParamContainer.Mzml + "selectedIon").Select(s => new ParamContainer(s)).ToList();
	}

	public class ScanList(List<Scan> scans)
	{
		public List<Scan> scans { get; } = scans;
	}

	public class Scan(XElement scan) : ParamContainer(scan), IDisposable
	{
		public void Dispose()
		{
		}
	}
}
