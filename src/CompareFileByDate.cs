/*
 * Orders FileInfo objects newest first by last write time, which lets clearTracelogs keep the
 * newest files.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;

namespace PRIRORIO.DS.NetworkSolutions.CTI
{
    [Guid("3CD6B598-EE4A-38A4-A1AA-7F45A3AB88ED")]
    public class CompareFileByDate : IComparer
    {
        #region IComparer Members
        int IComparer.Compare(object a, object b)
        {
            DateTime d1 = ((FileInfo)a).LastWriteTime;
            DateTime d2 = ((FileInfo)b).LastWriteTime;
            // The arguments are swapped so that later times sort earlier.
            return DateTime.Compare(d2, d1);
        }
        #endregion
    }
}
