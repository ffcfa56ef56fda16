/*
 * Finds the IIS application that serves a given physical folder, then changes or restores its
 * folder and application pool through appcmd. Find matches the folder against virtual directories,
 * then attaches the matching application, whose pool name comes from the app listing and whose
 * vdir name and original path come from Find. The Change and Restore methods therefore need an
 * instance from Find, and RestorePath writes back the path recorded when Find ran.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelmeRex.API.IIS
{
    public class App
    {
        private class VDir
        {
            internal String Name { get; private set; }
            internal String Path { get; private set; }
            internal static IEnumerable<VDir> GetAll()
            {
                return AppCmd.GetOutput("list vdir").Select(l => new VDir(l));
            }
            private VDir(String appcmdOutputLine)
            {
                // Turns a line like VDIR "Site/app/" (physicalPath:C:\x) into the name and path;
                // only the closing parenthesis is dropped, as names and paths may hold others.
                // Any other shape leaves both null.
                string[] parts = appcmdOutputLine.Remove(appcmdOutputLine.Length - 1).Replace("VDIR \"", "").Replace(" (physicalPath:", "").Split('"');
                if (parts.Length != 2)
                {
                    return;
                }
                this.Name = parts.First();
                this.Path = parts.Last();
            }
        }

        public String Path { get; private set; }
        public String VdName { get; private set; }
        public String Name { get; private set; }
        public String AppPoolName { get; private set; }

        private App(String appcmdOutputLine)
        {
            // Parses a line like APP "Site/app" (applicationPool:Pool) into the name and pool in
            // the same way as VDir; any other shape leaves both null.
            string[] parts = appcmdOutputLine.Remove(appcmdOutputLine.Length - 1).Replace("APP \"", "").Replace(" (applicationPool:", "").Split('"');
            if (parts.Length != 2) return;
            this.Name = parts.First();
            this.AppPoolName = parts.Last();
        }

        public static App Find(String path)
        {
            // Picks the most specific directory: of all vdirs whose physical path is a prefix of
            // path, the longest wins, so for C:\sites\a\b a vdir at C:\sites\a beats one at
            // C:\sites.
            var vdir = VDir.GetAll()
                .Where(v => !String.IsNullOrWhiteSpace(v.Path))
                .Where(v => path.StartsWith(v.Path))
                .OrderBy(v => v.Path.Length)
                .LastOrDefault();
            if (vdir == null) return null;

            // App names lack the trailing slash that vdir names carry, so Site/app becomes
            // Site/app/ for the comparison; a root app Site/ trims to Site and returns to Site/.
            var app = GetAll_MissingPath()
                .Where(a => a.Name?.TrimEnd('/') + "/" == vdir.Name)
                .FirstOrDefault();
            if (app == null) return null;

            app.VdName = vdir.Name;
            app.Path = vdir.Path;
            return app;
        }

        public void ChangePath(String newPath)
        {
            AppCmd.GetOutput("set vdir " + AppCmd.Quote(this.VdName) + " -physicalPath:" + AppCmd.Quote(newPath));
        }

        public void RestorePath()
        {
            AppCmd.GetOutput("set vdir " + AppCmd.Quote(this.VdName) + " -physicalPath:" + AppCmd.Quote(Path));
        }

        public void ChangeAppPool(String newPool)
        {
            AppCmd.GetOutput("set app " + AppCmd.Quote(this.Name) + " -applicationPool:" + AppCmd.Quote(newPool));
        }

        public void RestoreAppPool()
        {
            AppCmd.GetOutput("set app " + AppCmd.Quote(this.Name) + " -applicationPool:" + AppCmd.Quote(AppPoolName));
        }

        public void StopAppPool()
        {
            AppPool.StopAppPool(AppPoolName);
        }

        public void StartAppPool()
        {
            AppPool.StartAppPool(AppPoolName);
        }

        public void SetAppPoolIntegrated()
        {
            AppPool.SetAppPoolToIntegrated(AppPoolName);
        }

        private static IEnumerable<App> GetAll_MissingPath()
        {
            return AppCmd.GetOutput("list app").Select(l => new App(l)).ToList();
        }
    }
}
