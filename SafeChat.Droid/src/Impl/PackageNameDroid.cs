/*
 * Reads the package name, version name and version code of the installed app from the package
 * manager, and formats the last two together for display.
 */
using Android.App;
using Android.Content.PM;
using SOLROTIA.Core.Contracts;

namespace SafeChat.Droid.Impl
{
    /// <summary>
    /// Package name, version name and version code from the installed package (AndroidManifest.xml).
    /// </summary>
    public class PackageNameDroid : IPackageName
    {
        public string PackageName
        {
            get { return Application.Context.PackageName; }
        }

        public string AppVersion
        {
            get { return PackageInfo.VersionName; }
        }

        public string Build
        {
            get { return PackageInfo.VersionCode.ToString(); }
        }

        public string VersionAndBuild
        {
            // Gives "2.1 (57)" for version name 2.1 and version code 57; each part asks the
            // package manager again, since nothing is cached.
            get { return string.Format("{0} ({1})", AppVersion, Build); }
        }

        PackageInfo PackageInfo
        {
            get { return Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0); }
        }
    }
}
