// Stand-in for Aspose.Cells (paid licence, not served here): only the members this project calls.
// The licence check stays in force: this stand-in accepts no key.
using System;
using System.IO;

namespace Aspose.Cells
{
    /// <summary>
    /// Licence of Aspose.Cells. The stand-in holds no valid key, so every licence it is handed is refused.
    /// </summary>
    public class License
    {
        /// <summary>
        /// Refuses the licence read from <paramref name="stream"/>: always throws, as an invalid licence does.
        /// </summary>
        public void SetLicense(Stream stream)
        {
            throw new InvalidOperationException("The license is not valid: the Aspose.Cells stand-in accepts no license.");
        }
    }
}
