/*
 * Reads an APK as a zip archive, pulls the AndroidManifest.xml and resources.arsc entries into
 * memory and hands both byte arrays to ApkReader, which builds the ApkInfo kept in _apkInfo.
 * CreateParser must succeed before the properties return real values; until then strings read as
 * empty, flags as null and lists as new empty lists.
 */
using Ionic.Zip;
using Iteedee.ApkReader;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace mdaTool
{
    public class ApkInfoParser
    {
        private const string AndroidManifestName = "AndroidManifest.xml";
        private const string resourcesArscName = "resources.arsc";

        /// <summary>
        /// Null until a parse succeeds; a later call that fails before extractInfo returns leaves
        /// the earlier result in place.
        /// </summary>
        private ApkInfo _apkInfo;
        public bool CreateParser(string apkPath)
        {
            try
            {
                var dirPath = Path.GetDirectoryName(apkPath);
                string zipPath = @apkPath;
                // Entry names in the archive are decoded with the system's default code page.
                var readOptions = new ReadOptions
                {
                    Encoding = Encoding.Default
                };
                // Any failure inside this block, such as an unreadable archive or a missing entry,
                // is caught below, logged, and turns into a false return.
                using (ZipFile zip = ZipFile.Read(zipPath, readOptions))
                {
                    var msManifest = new MemoryStream();
                    zip[AndroidManifestName].Extract(msManifest);
                    byte[] manifestData = msManifest.ToArray();

                    var msResourcesArsc = new MemoryStream();
                    zip[resourcesArscName].Extract(msResourcesArsc);
                    byte[] resourcesData = msResourcesArsc.ToArray();
                    ApkReader reader = new ApkReader();
                    _apkInfo = reader.extractInfo(manifestData, resourcesData);
                    Util.Log("ApplicationName : " + _apkInfo.label);
                    Util.Log("PackageName : " + _apkInfo.packageName);
                    Util.Log("VersionCode : " + _apkInfo.versionCode);

                    msManifest.Close();
                    msResourcesArsc.Close();
                }
            }
            catch (Exception e)
            {
                Util.Log("ApkInfoParser Exception : " + e.Message);
                return false;
            }

            return true;
        }

        public string ApplicationName => _apkInfo?.label ?? string.Empty;
        public string PackageName => _apkInfo?.packageName ?? string.Empty;
        public string VersionName => _apkInfo?.versionName ?? string.Empty;
        public string VersionCode => _apkInfo?.versionCode ?? string.Empty;
        public string MinSdkVersion => _apkInfo?.minSdkVersion ?? string.Empty;
        public string TargetSdkVersion => _apkInfo?.targetSdkVersion ?? string.Empty;

        public bool? HasIcon => _apkInfo?.hasIcon;
        public bool? SupportAnyDensity => _apkInfo?.supportAnyDensity;
        public bool? SupportLargeScreens => _apkInfo?.supportLargeScreens;
        public bool? SupportNormalScreens => _apkInfo?.supportNormalScreens;
        public bool? SupportSmallScreens => _apkInfo?.supportSmallScreens;
        /// <summary>
        /// When no APK has been parsed this returns a fresh empty list on each access, so items
        /// added to it are not kept; after parsing it returns the parsed list itself.
        /// </summary>
        public List<string> IconFileNames => _apkInfo?.iconFileName ?? new List<string>();
        public List<string> Permissions => _apkInfo?.Permissions ?? new List<string>();

    }
}
