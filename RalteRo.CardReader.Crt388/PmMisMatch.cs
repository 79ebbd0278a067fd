/*
 * IO exception whose message shows the command's expected PM and the reply's PM.
 */
using System.IO;

namespace RalteRo.CardReader.Crt388
{
    public class PmMisMatch : IOException
    {
        public PmMisMatch(IDataPackage command, IDataPackage reply) : base($"Expected PM={command.Pm}, got PM={reply.Pm}")
        {
            
        }
    }
}
