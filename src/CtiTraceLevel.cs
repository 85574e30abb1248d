using System;

namespace PRIRORIO.DS.NetworkSolutions.CTI
{
	/// <summary>
	/// Trace levels. A trace is written when its value is no greater than TraceLevel, so Error
	/// shows at every level and high only when TraceLevel admits high.
	/// </summary>
	[System.Runtime.InteropServices.ComVisibleAttribute(true)]
	public enum CtiTraceLevel
	{
		Error = -1,
		low = 0,
		medium = 1,
		high = 2
	}
}
