/*
 * Opens a file through all registered ProteoWizard readers and serves spectra, with peak arrays
 * loaded, from the first data set's run.
 */
using System.IO;
using pwiz.CLI.msdata;
using WcfRawDataReaderService;

namespace ProteoWizardDataReader
{
	internal class ProteoWizardFile : IProteoWizardFile
	{
		private readonly MSData msDataFile;

		public ProteoWizardFile(FileSystemInfo file)
		{
			MSDataList dataList = new MSDataList();
			ReaderList.FullReaderList.read(file.FullName, dataList);
			// Only the first data set is kept when a file holds several.
			msDataFile = dataList[0];
		}

		public int ScanCount
		{
			get { return msDataFile.run.spectrumList.size(); }
		}

		public IProteoWizardSpectrum Spectrum(int index)
		{
			return new ProteoWizardSpectrum(msDataFile.run.spectrumList.spectrum(index, getBinaryData: true));
		}
	}
}
