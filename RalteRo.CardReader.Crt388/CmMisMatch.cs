using System.IO;

namespace RalteRo.CardReader.Crt388
{
    public class CmMisMatch : IOException
    {
        /// <summary>
        /// Puts both command codes into the message so that a mismatched reply can be told apart.
        /// </summary>
        public CmMisMatch(IDataPackage command, IDataPackage reply) : base($"Expected CM={command.Cm}, got CM={reply.Cm}")
        {
            
        }
    }
}
