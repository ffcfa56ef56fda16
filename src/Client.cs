/*
 * Writes small request files into an app's folder and reads its version file there. Each file is
 * named by a constant or by the numeric app ID, plus the shared extension, and follows the layout
 * Server reads back. GetOnlineVersion instead downloads an XML version list and takes this app's
 * entry. The file methods catch every error and report false or default values.
 */
using MilaLia.Core.Extensions;
using MilaLia.Core.Shared;
using BelmeRex.API.DTO;
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace BelmeRex.API
{
    public class Client
    {
        AppItem App;
        String AppPath = "";
        public Client(String appFullPath, AppItem appID)
        {
            AppPath = appFullPath;
            App = appID;
        }

        /// <summary>
        /// Reads the lines Server.SetAppVersion writes: four version numbers, then the log URL. Any
        /// failure, such as a missing file or too few lines, is swallowed, so fields read before it
        /// keep their values and the rest stay at their defaults.
        /// </summary>
        public DTO.Version GetAppVersion()
        {
            var result = new DTO.Version();

            try
            {
                var lines = File.ReadAllLines(AppPath + @"\" + UpdaterConstants.VERSION + "." + UpdaterConstants.EXT);
                result.Major = lines[0].As<int>();
                result.Minor = lines[1].As<int>();
                result.Build = lines[2].As<int>();
                result.Revision = lines[3].As<int>();
                result.LogURL = lines[4];
            }
            catch { }

            return result;
        }

        public Boolean SetAppVersionToRefresh()
        {
            try
            {
                // The body is the numeric app ID, which Server.GetAppVersionToRefresh reads back.
                File.WriteAllText(AppPath + @"\" + UpdaterConstants.FORCE_VERSION_INFO + "." + UpdaterConstants.EXT, ((int)App).ToString());
                return true;
            }
            catch
            {
                return false;
            }
        }

        public Boolean SetAppToUpdate()
        {
            try
            {
                // The file name carries the request: app ID 3 writes an empty file named 3 with
                // the extension, and Server.GetAppToUpdate parses that name.
                File.WriteAllText(AppPath + @"\" + ((int)App).ToString() + "." + UpdaterConstants.EXT, "");
                return true;
            }
            catch
            {
                return false;
            }
        }

        public Boolean SetSchoolData(SchoolData data)
        {
            return SetSchoolData(data.Name, data.PrintName, data.NIF, data.ClientCod, data.Email);
        }
        public Boolean SetSchoolData(String name, String printName, String nif, String cod, String email)
        {
            try
            {
                // The app ID comes first, then the five fields, matching the indexes
                // Server.GetSchoolData reads.
                var lines = new String[] { ((int)App).ToString(), name, printName, nif, cod, email };
                File.WriteAllLines(AppPath + @"\" + UpdaterConstants.SCHOOL_DATA + "." + UpdaterConstants.EXT, lines);
                return true;
            }
            catch { return false; }
        }

        public Boolean SetAppToReset()
        {
            try
            {
                File.WriteAllText(AppPath + @"\" + UpdaterConstants.RESET + "." + UpdaterConstants.EXT, ((int)App).ToString());
                return true;
            }
            catch
            {
                return false;
            }
        }

        public DTO.Version GetOnlineVersion()
        {
            var result = new DTO.Version();
            var appid = ((int)App).ToString();

            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, IgnoreWhitespace = true };
            XDocument doc;
            // Uses only the last root URL, followed by the lowercased application name, a slash
            // and the versions file name; download or parse errors are not caught here.
            using (var reader = XmlReader.Create(UpdaterConstants.CanonicalRootUrls.Last() + UpdaterConstants.APPLICATION_NAME.ToLower() + "/" + UpdaterConstants.WEB_VersionsFile, settings))
            {
                doc = XDocument.Load(reader);
            }
            foreach (var xml in doc.Root.Elements())
            {
                // Entries lacking a value attribute or an Assembly child are skipped, and this
                // check keeps Attribute("value") from being null on the next line.
                if (xml.Attributes("value").Any() && xml.Elements("Assembly").Any())
                {
                    if (xml.Attribute("value").Value != appid)
                        continue;

                    var versionNumber = xml.Element("Assembly").Value.As<String>("0.0.0.0").Split('.');
                    result.Major = versionNumber[0].As<int>();
                    result.Minor = versionNumber[1].As<int>();
                    result.Build = versionNumber[2].As<int>();
                    result.Revision = versionNumber[3].As<int>();
                    if (xml.Elements("Log").Any())
                    {
                        result.LogURL = xml.Element("Log").Value.As<String>("");
                    }
                    return result;
                }
            }

            return result;
        }
    }
}
