// Stand-in for WcfRawDataReaderService, the reader service's own contract assembly, which is not
// published. It only carries the scan that the library hands it.
using Nonlinear.RawDataReader.Interfaces;

namespace WcfRawDataReaderService
{
	public class RemoteSideScanData(ISingleBinScan scan)
	{
		public ISingleBinScan Scan { get; } = scan;
	}
}
