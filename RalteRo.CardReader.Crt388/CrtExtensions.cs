/*
 * Adds checking helpers to ICrt: ExecuteAssert runs a request through the crt and throws unless
 * the reply passes IsOk, while ExecuteOk runs it and returns the IsOk result instead of throwing.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace RalteRo.CardReader.Crt388
{
    public static class CrtExtensions
    {
        public static void AssertValidResponse(this ICrt crt, IDataPackage req, IDataPackage resp)
        {
            // resp is checked before req, so when both are null the exception names resp.
            if (resp == null)
            {
                throw new System.ArgumentNullException("resp");
            }
            if (req == null)
            {
                throw new System.ArgumentNullException("req");
            }

            if (!crt.IsOk(req, resp))
            {
                throw new InvalidDataException("Invalid response");
            }
        }

        public static async Task<IDataPackage> ExecuteAssert(this ICrt crt, IDriver driver, IDataPackage req, CancellationToken cancellationToken)
        {
            IDataPackage res = await crt.Execute(driver, req, cancellationToken).ConfigureAwait(false);
            AssertValidResponse(crt, req, res);
            return res;
        }

        public static async Task<bool> ExecuteOk(this ICrt crt, IDriver driver, IDataPackage req, CancellationToken cancellationToken)
        {
            // Unlike ExecuteAssert, a null reply is passed straight to IsOk here.
            var res = await crt.Execute(driver, req, cancellationToken).ConfigureAwait(false);

            return crt.IsOk(req, res);
        }
    }
}
