using Ralmetra.Core.Epub;
using Ralmetra.Reader.IO;

namespace Ralmetra.Reader.Utils.Import
{
    /// <summary>
    /// Generates covers for epub files.
    /// </summary>
    class EpubCoverGenerator : ICoverGenerator
    {
        /// <summary>
        /// Builds a generator that keeps no state.
        /// </summary>
        public EpubCoverGenerator()
        {
        }
    }
}
