/*
 * Protocol contract: run a request over a driver, judge a reply against its request, build command
 * packages.
 */
using System.Threading;
using System.Threading.Tasks;

namespace RalteRo.CardReader.Crt388
{
    public interface ICrt
    {
        Task<IDataPackage> Execute(IDriver driver, IDataPackage req, CancellationToken cancellationToken);

        bool IsOk(IDataPackage req, IDataPackage resp);

        IDataPackage C(byte cm, byte pm, params byte[] data);
    }
}
