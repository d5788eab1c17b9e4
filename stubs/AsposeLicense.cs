// Stand-in for the licence classes of the Aspose PDF, Words and Cells libraries, which
// BusinessVisor.RegistraAspose applies in every constructor. Aspose is a paid product and is not
// used here; the licence text in the code is a placeholder, so no licence can be validated:
// SetLicense reads the licence it is given and refuses it, as the real libraries refuse a licence
// they cannot validate. There is no key and no way around this check.
using System;
using System.IO;

namespace Aspose.Pdf
{
    public class License
    {
        public void SetLicense(Stream stream) { Aspose.LicenseStandIn.Refuse("Aspose.Pdf", stream); }
    }
}

namespace Aspose.Words
{
    public class License
    {
        public void SetLicense(Stream stream) { Aspose.LicenseStandIn.Refuse("Aspose.Words", stream); }
    }
}

namespace Aspose.Cells
{
    public class License
    {
        public void SetLicense(Stream stream) { Aspose.LicenseStandIn.Refuse("Aspose.Cells", stream); }
    }
}

namespace Aspose
{
    internal static class LicenseStandIn
    {
        internal static void Refuse(string producto, Stream stream)
        {
            string licencia = new StreamReader(stream).ReadToEnd();
            throw new InvalidOperationException("The license is not valid for " + producto + " (" + licencia.Length +
                " characters read): no licence can be validated here.");
        }
    }
}
