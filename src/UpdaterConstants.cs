using System;
using System.Collections.Generic;
using System.Linq;

namespace BelmeRex.API
{
    /// <summary>
    /// Names of the request files exchanged between an application folder and the updater service;
    /// every file is "&lt;name&gt;.update".
    /// </summary>
    public class UpdaterConstants
    {
        public const String
            EXT = "update";
        internal const String
            VERSION = "version",            // return client version working
            SCHOOL_DATA = "schooldatachanged",       // client changed its information
            RESET = "reset",                // force client to be uninstall/reinstall
            FORCE_VERSION_INFO = "versionrequest",   // get app version info
            MANIFEST = "manifest";          // get file manifest
        public const String
            WEB_VersionsFile = "versao64.xml";

        public const String
            APPLICATION_NAME = "BelmeRex";
        /// <summary>
        /// Only the last entry is used to fetch the published versions list.
        /// </summary>
        public static List<string> CanonicalRootUrls = new[] { "https://updates.example/" }.ToList();
    }
}
