/*
 * Reads fields out of a package: status and error bytes come from the first two data bytes, Data
 * skips those two, and IsAbNormalReturn tests the message type against Crt310._N.
 */
using System.Collections.Generic;

namespace RalteRo.CardReader.Crt388
{
    public static class DataPackageExtensions
    {
        public static bool IsAbNormalReturn(this IDataPackage p)
        {
            return p.CmtPmtEmt == Crt310._N;
        }

        public static byte St0(this IDataPackage p)
        {
            // St0 and E0 both read Sdt[0], St1 and E1 read Sdt[1]; Sdt must hold the byte being
            // read.
            return p.Sdt[0];
        }

        public static byte St1(this IDataPackage p)
        {
            return p.Sdt[1];
        }

        public static byte E0(this IDataPackage p)
        {
            return p.Sdt[0];
        }

        public static byte E1(this IDataPackage p)
        {
            return p.Sdt[1];
        }

        public static IDataPackage IsOk(this IDataPackage resp, ICrt crt, IDataPackage req)
        {
            crt.IsOk(req, resp);
            return resp;
        }

        public static IDataPackage AssertValidResponse(this IDataPackage resp, ICrt crt, IDataPackage req)
        {
            crt.AssertValidResponse(req, resp);
            return resp;
        }

        public static IList<byte> Data(this IDataPackage p)
        {
            if (p.Sdt != null)
            {
                // A view from index 2 that shares the list, not a copy; e.g. five data bytes give
                // a three-byte view.
                return p.Sdt.View<byte>(2);
            }

            return null;
        }
    }
}
