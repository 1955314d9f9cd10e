/*
 * Abstracts a spectrum source as a scan count plus spectra fetched by zero-based index.
 */
namespace ProteoWizardDataReader
{
	public interface IProteoWizardFile
	{
		int ScanCount { get; }

		IProteoWizardSpectrum Spectrum(int index);
	}
}
