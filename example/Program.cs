/*
 * Drives both ends of the folder protocol in one process. A Client writes update, reset,
 * version-refresh and school-data requests as .update files; then each file is read back by a
 * Server built from a synthetic Created event, its request is printed, and the file is deleted
 * when the server allows it. After that, a server writes the version file for the client to read.
 * Optional arguments add an online version check and an IIS lookup by physical path.
 */
using BelmeRex.API.DTO;
using BelmeRex.API.IIS;
using MilaLia.Core.Shared;
using System;
using System.IO;

namespace BelmeRex.API.Example
{
    /// <summary>
    /// Plays both sides of the request files in one folder: the application's Client drops the
    /// requests, and one Server per file reads them as the updater does.
    /// Usage: FOLDER [VERSIONS_ROOT_URL or "" [IIS_FOLDER]]
    /// </summary>
    static class Program
    {
        static void Main(String[] args)
        {
            // args[0] is required; a relative folder becomes absolute before it reaches the Client
            // and the event arguments.
            var folder = Path.GetFullPath(args[0]);
            // AppItem declares no named members, so an app id can only come from a cast.
            var client = new Client(folder, (AppItem)3);
            client.SetAppToUpdate();
            client.SetAppToReset();
            client.SetAppVersionToRefresh();
            client.SetSchoolData(new SchoolData { Name = "Escola Basica", PrintName = "EB Centro", NIF = "500100200", ClientCod = "C042", Email = "secretaria@escola.example" });

            // The folder is listed after all four requests are written, and before version.update
            // exists, so that file is never treated as a request.
            foreach (var file in Directory.GetFiles(folder, "*.update"))
            {
                var name = Path.GetFileName(file);
                // The Server is given the file the way a watcher would report it, so the file name
                // decides which request it reads.
                var server = new Server(new FileSystemEventArgs(WatcherChangeTypes.Created, folder, name));
                var school = server.GetSchoolData();
                // Only the first non-null getter in this chain is reported, so each file counts as
                // one request kind.
                if (server.GetAppToUpdate() != null)
                    Console.WriteLine(name + ": update request for app " + server.GetAppToUpdate());
                else if (server.GetAppToReset() != null)
                    Console.WriteLine(name + ": reset request for app " + server.GetAppToReset());
                else if (server.GetAppVersionToRefresh() != null)
                    Console.WriteLine(name + ": version-info request for app " + server.GetAppVersionToRefresh());
                else if (school != null)
                    Console.WriteLine(name + ": school data for app " + school.App + ": " + String.Join(", ", school.Name, school.PrintName, school.NIF, school.ClientCod, school.Email));
                else
                    Console.WriteLine(name + ": no request");

                if (server.CanDeleteWatchedFile)
                    File.Delete(file);
            }

            // A Server with no watched file acts only as a writer; here the version is passed as
            // strings.
            new Server().SetAppVersion("1", "4", "2", "0", "https://updates.example/log.txt", folder);
            Print("version file", client.GetAppVersion());

            // Passing "" as the second argument skips the online check but still allows the IIS
            // argument. The root URL is added to a static list and stays there until the process
            // ends.
            if (args.Length > 1 && args[1] != "")
            {
                UpdaterConstants.CanonicalRootUrls.Add(args[1]);
                Print("online version", client.GetOnlineVersion());
            }

            if (args.Length > 2)
            {
                var app = App.Find(args[2]);
                Console.WriteLine(app == null ? "IIS: no web app serves " + args[2] : "IIS: " + app.Name + ", pool " + app.AppPoolName + ", path " + app.Path);
            }
        }

        static void Print(String what, DTO.Version version)
        {
            Console.WriteLine(what + ": " + version.Major + "." + version.Minor + "." + version.Build + "." + version.Revision + " " + version.LogURL);
        }
    }
}
