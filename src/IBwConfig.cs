using System;

namespace PRIRORIO.DS.NetworkSolutions.CTI
{
	/// <summary>
	/// COM interface of <see cref="BWConfig"/>.
	/// </summary>
	[System.Runtime.InteropServices.ComVisibleAttribute(true)]
	public interface IBwConfig
	{
	}
}
