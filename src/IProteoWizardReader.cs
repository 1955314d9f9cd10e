/*
 * A cursor over scans: MoveNext advances and reports whether Current holds a fresh scan.
 */
using WcfRawDataReaderService;

namespace ProteoWizardDataReader
{
	public interface IProteoWizardReader
	{
		bool MoveNext();
		RemoteSideScanData Current { get; }
	}
}
