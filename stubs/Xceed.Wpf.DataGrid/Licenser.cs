// Stand-in for the Xceed DataGrid for WPF (see Xceed.Wpf.DataGrid.csproj): its licence check.
// The stand-in accepts no key: a DataGridControl refuses to start unless a test has set it licensed.
using System;
using System.ComponentModel;

namespace Xceed.Wpf.DataGrid
{
    public static class Licenser
    {
        public static string LicenseKey { get; set; }

        // Set only by a test's own call; no key sets it.
        internal static bool IsLicensed { get; set; }

        internal static void CheckLicense(Type type)
        {
            if (!IsLicensed)
                throw new LicenseException(type, null, "Xceed DataGrid for WPF: no valid licence. The licence key in Licenser.LicenseKey ("
                    + (LicenseKey ?? "none") + ") was not accepted, so " + type.Name + " cannot be used.");
        }
    }
}
