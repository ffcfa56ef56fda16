/*
 * Interprets a file seen by a file watcher as a request from Client, keyed by the file's name
 * without extension, and writes the version file that Client reads. The constructor records the
 * file's names and paths. Each Get method returns null unless the name fits its kind of request,
 * and otherwise reads the app ID or data from the file. With the parameterless constructor the
 * name is empty, so every Get method returns null.
 */
using MilaLia.Core.Extensions;
using MilaLia.Core.Shared;
using BelmeRex.API.DTO;
using System;

namespace BelmeRex.API
{
    public class Server
    {
        String FILE_Path = "";
        String FILE_FullPath = "";
        String FILE_Name = "";
        String FILE_NameExt = "";

        public Boolean CanDeleteWatchedFile { get; private set; }

        public Server() { }

        public Server(System.IO.FileSystemEventArgs e)
        {
            this.FILE_FullPath = e.FullPath;
            this.FILE_Name = System.IO.Path.GetFileNameWithoutExtension(e.FullPath);
            this.FILE_NameExt = e.Name;
            this.FILE_Path = this.FILE_FullPath.Replace(FILE_NameExt, "");

            // Version and manifest files are kept; every other request file is marked as deletable
            // once handled.
            if (FILE_Name == UpdaterConstants.VERSION || FILE_Name == UpdaterConstants.MANIFEST)
            {
                this.CanDeleteWatchedFile = false;
            }
            else
            {
                this.CanDeleteWatchedFile = true;
            }
        }

        public Boolean SetAppVersion(String major, String minor, String build, String revision, String logURL, String appPath)
        {
            try
            {
                // The line order matches what Client.GetAppVersion reads back.
                String[] lines = new[] { major, minor, build, revision, logURL };
                System.IO.File.WriteAllLines(appPath + @"\" + UpdaterConstants.VERSION + "." + UpdaterConstants.EXT, lines);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public Boolean SetAppVersion(DTO.Version version, String appPath)
        {
            return SetAppVersion(version.Major.ToString(), version.Minor.ToString(), version.Build.ToString(), version.Revision.ToString(), version.LogURL, appPath);
        }

        public AppItem? GetAppToUpdate()
        {
            var appid = -1;
            // A file name like 3 gives app 3, while a named request such as reset fails to parse
            // and yields null.
            if (!int.TryParse(FILE_Name, out appid))
            {
                return null;
            }
            return GetApp(appid);
        }
        private AppItem? GetApp(int app)
        {
            // Negative IDs are rejected; any other number is cast directly to AppItem.
            if (app < 0)
            {
                return null;
            }
            return (AppItem)app;
        }

        public SchoolData GetSchoolData()
        {
            if (FILE_Name != UpdaterConstants.SCHOOL_DATA)
            {
                return null;
            }

            try
            {
                // Files with fewer than six lines, or ones that can't be read, fall to the catch
                // and give null.
                var lines = System.IO.File.ReadAllLines(FILE_FullPath);
                var app = GetApp(lines[0].As<int>());
                if (app == null)
                {
                    return null;
                }

                return new SchoolData { App = (AppItem)app, Name = lines[1], PrintName = lines[2], NIF = lines[3], ClientCod = lines[4], Email = lines[5] };
            }
            catch { return null; }
        }

        public AppItem? GetAppToReset()
        {
            if (FILE_Name != UpdaterConstants.RESET)
            {
                return null;
            }

            // The whole file body is the app ID that Client.SetAppToReset wrote.
            return GetApp(System.IO.File.ReadAllText(FILE_FullPath).As<int>());
        }

        public AppItem? GetAppVersionToRefresh()
        {
            if (FILE_Name != UpdaterConstants.FORCE_VERSION_INFO)
            {
                return null;
            }
            return GetApp(System.IO.File.ReadAllText(FILE_FullPath).As<int>());
        }
    }
}
