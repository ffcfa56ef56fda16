/*
 * Writes a configuration of three nested apps, their virtual directories and one pool to a temp
 * file, and points APPCMD_CONFIG at it for each test. The tests check that App.Find maps a
 * physical path to the app with the deepest matching virtual directory, that path and pool changes
 * can be undone, and that pool operations rewrite the pool's line. Results are checked by reading
 * the file back.
 */
using BelmeRex.API.IIS;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace BelmeRex.API.Tests
{
    /// <summary>
    /// Runs src/IIS against the appcmd stand-in, whose configuration file APPCMD_CONFIG names.
    /// </summary>
    public class IISTests : IDisposable
    {
        /// <summary>
        /// A new GUID file per instance keeps one test's edits out of the next.
        /// </summary>
        readonly String Config = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config");

        public IISTests()
        {
            // The root directory's path contains parentheses, to check that parsing keeps them
            // inside the physicalPath value.
            File.WriteAllLines(Config, new[]
            {
                "APP \"Default Web Site/\" (applicationPool:DefaultAppPool)",
                "VDIR \"Default Web Site/\" (physicalPath:/srv/www (x86))",
                "APP \"Default Web Site/shop\" (applicationPool:ShopPool)",
                "VDIR \"Default Web Site/shop/\" (physicalPath:/srv/shop)",
                "APP \"Default Web Site/shop/admin\" (applicationPool:AdminPool)",
                "VDIR \"Default Web Site/shop/admin/\" (physicalPath:/srv/shop/admin)",
                "APPPOOL \"AdminPool\" (MgdVersion:v4.0,MgdMode:Classic,state:Started,autoStart:true)",
            });
            // The environment variable is process-wide and is set again by each test's
            // constructor.
            Environment.SetEnvironmentVariable("APPCMD_CONFIG", Config);
        }

        public void Dispose()
        {
            File.Delete(Config);
        }

        String PoolLine(String pool)
        {
            // Single throws when the pool line is absent or duplicated, so creating a pool must
            // add exactly one line.
            return File.ReadAllLines(Config).Single(l => l.StartsWith("APPPOOL \"" + pool + "\""));
        }

        [Fact]
        public void Find_PicksTheDeeperVirtualDirectory()
        {
            // /srv/shop/admin/css lies under both /srv/shop and /srv/shop/admin; the deeper
            // directory wins.
            var app = App.Find("/srv/shop/admin/css");
            Assert.Equal(new[] { "Default Web Site/shop/admin", "AdminPool", "Default Web Site/shop/admin/", "/srv/shop/admin" }, new[] { app.Name, app.AppPoolName, app.VdName, app.Path });
        }

        [Fact]
        public void Find_RootApp_KeepsParenthesesInItsPath()
        {
            var app = App.Find("/srv/www (x86)/css");
            Assert.Equal(new[] { "Default Web Site/", "DefaultAppPool", "Default Web Site/", "/srv/www (x86)" }, new[] { app.Name, app.AppPoolName, app.VdName, app.Path });
        }

        [Fact]
        public void Find_IsNull_WhenNoVirtualDirectoryHoldsThePath()
        {
            // No virtual directory path is a prefix of /srv/other.
            Assert.Null(App.Find("/srv/other"));
        }

        [Fact]
        public void ChangePath_ThenRestorePath()
        {
            var app = App.Find("/srv/shop/admin");
            // After the move, the old path falls back to the parent shop app.
            app.ChangePath("/srv/new admin");
            Assert.Equal("Default Web Site/shop/admin", App.Find("/srv/new admin").Name);
            Assert.Equal("Default Web Site/shop", App.Find("/srv/shop/admin").Name);

            // Restoring on the same instance brings the old path back to the admin app.
            app.RestorePath();
            Assert.Equal("Default Web Site/shop/admin", App.Find("/srv/shop/admin").Name);
        }

        [Fact]
        public void ChangeAppPool_ThenRestoreAppPool()
        {
            var app = App.Find("/srv/shop/admin");
            app.ChangeAppPool("Other");
            Assert.Equal("Other", App.Find("/srv/shop/admin").AppPoolName);

            app.RestoreAppPool();
            Assert.Equal("AdminPool", App.Find("/srv/shop/admin").AppPoolName);
        }

        [Fact]
        public void AppPool_CreateStopStartIntegrated()
        {
            AppPool.CreateAppPool("NewPool");
            // A new pool starts as v4.0, Classic, Started, with autoStart true.
            Assert.Equal("APPPOOL \"NewPool\" (MgdVersion:v4.0,MgdMode:Classic,state:Started,autoStart:true)", PoolLine("NewPool"));
            AppPool.StopAppPool("NewPool");
            // Stopping a pool also turns autoStart off; starting it again turns it back on.
            Assert.Equal("APPPOOL \"NewPool\" (MgdVersion:v4.0,MgdMode:Classic,state:Stopped,autoStart:false)", PoolLine("NewPool"));
            AppPool.StartAppPool("NewPool");
            AppPool.SetAppPoolToIntegrated("NewPool");
            Assert.Equal("APPPOOL \"NewPool\" (MgdVersion:v4.0,MgdMode:Integrated,state:Started,autoStart:true)", PoolLine("NewPool"));
        }

        [Fact]
        public void App_StopStartIntegrated_ActOnItsPool()
        {
            var app = App.Find("/srv/shop/admin");
            app.StopAppPool();
            Assert.Equal("APPPOOL \"AdminPool\" (MgdVersion:v4.0,MgdMode:Classic,state:Stopped,autoStart:false)", PoolLine("AdminPool"));
            app.StartAppPool();
            // App-level calls act on the pool named by the app's AppPoolName, here AdminPool.
            app.SetAppPoolIntegrated();
            Assert.Equal("APPPOOL \"AdminPool\" (MgdVersion:v4.0,MgdMode:Integrated,state:Started,autoStart:true)", PoolLine("AdminPool"));
        }
    }
}
