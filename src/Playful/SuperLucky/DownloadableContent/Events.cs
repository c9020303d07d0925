/*
 * Defines two event payloads about downloadable content packages. One reports that a package was
 * found, and the other reports a change in its license state. Their properties are set only by the
 * constructors.
 */
using Playful.SuperLucky.DownloadableContent;
using Playful.SuperLucky.Global;
using UnityEngine;

namespace Playful.SuperLucky.DownloadableContent
{
    /// <summary>
    /// Carries the package that was found.
    /// </summary>
    public class DownloadableContentPackageFoundEvent
    {
        public DownloadableContentPackageFoundEvent(IDownloadableContentPackage package)
        {
            this.Package = package;
        }

        public IDownloadableContentPackage Package { get; private set; }
    }

    /// <summary>
    /// Carries the package and whether it is now licensed.
    /// </summary>
    public class DownloadableContentPackageLicenseChangedEvent
    {
        public DownloadableContentPackageLicenseChangedEvent(IDownloadableContentPackage package, bool isLicensed)
        {
            this.Package = package;
            this.IsLicensed = isLicensed;
        }

        public IDownloadableContentPackage Package { get; private set; }
        public bool IsLicensed { get; private set; }
    }
}
