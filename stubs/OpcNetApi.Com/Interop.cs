// Stand-in for OpcCom.Interop of the OPC .NET API's COM helper assembly (OpcNetApi.Com): the DateTime to FILETIME conversion.
using System;
using System.Runtime.InteropServices.ComTypes;

namespace OpcCom
{
    public class Interop
    {
        /// <summary>Converts a time (local unless marked UTC) to a UTC FILETIME; a time before 1601 gives the zero FILETIME.</summary>
        public static FILETIME GetFILETIME(DateTime datetime)
        {
            FILETIME filetime = new FILETIME();
            if (datetime.ToUniversalTime() <= new DateTime(1601, 1, 1, 0, 0, 0, DateTimeKind.Utc)) return filetime;
            long ticks = datetime.ToFileTime();
            filetime.dwLowDateTime = unchecked((int)(ticks & 0xFFFFFFFF));
            filetime.dwHighDateTime = unchecked((int)(ticks >> 32));
            return filetime;
        }
    }
}
