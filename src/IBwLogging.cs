using System;

namespace PRIRORIO.DS.NetworkSolutions.CTI
{
	/// <summary>
	/// COM entry points of <see cref="Logging"/>.
	/// </summary>
	[System.Runtime.InteropServices.ComVisibleAttribute(true)]
	public interface IBwLogging
	{
		void BwTrace(string cls, string function, string message, CtiTraceLevel level);
		void BwError(string message);
	}
}
