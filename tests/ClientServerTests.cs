/*
 * Round-trips each request kind through a folder: a Client writes it, and a Server built from a
 * synthetic Created event for the expected file name reads it back. Each test gets its own temp
 * folder, which Dispose deletes with its contents. Online-version tests serve XML once from a
 * loopback HttpListener whose root is added to the shared canonical root list only for that call.
 * Other tests fix the defaults returned for missing, short or malformed files.
 */
using BelmeRex.API.DTO;
using MilaLia.Core.Shared;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace BelmeRex.API.Tests
{
    public class ClientServerTests : IDisposable
    {
        /// <summary>
        /// AppItem has no named members, so id 3 is obtained by casting.
        /// </summary>
        static readonly AppItem App3 = (AppItem)3;
        /// <summary>
        /// xUnit creates a new instance per test, so every test gets a fresh GUID-named folder.
        /// </summary>
        readonly String Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }

        /// <summary>
        /// The file name alone tells the Server which request to read; the event's folder is this
        /// test's folder.
        /// </summary>
        Server Watched(String fileName)
        {
            return new Server(new FileSystemEventArgs(WatcherChangeTypes.Created, Folder, fileName));
        }

        [Fact]
        public void UpdateRequest_GivesTheAppBack()
        {
            Assert.True(new Client(Folder, App3).SetAppToUpdate());
            // The test expects an update request to be stored under the app's numeric id, giving
            // 3.update.
            Assert.Equal(App3, Watched("3.update").GetAppToUpdate());
        }

        [Fact]
        public void ResetRequest_GivesTheAppBack_AndOtherFilesGiveNull()
        {
            Assert.True(new Client(Folder, App3).SetAppToReset());
            Assert.Equal(App3, Watched("reset.update").GetAppToReset());
            // Reading the reset getter on another request's file yields null instead of misreading
            // it.
            Assert.Null(Watched("3.update").GetAppToReset());
        }

        [Fact]
        public void VersionInfoRequest_GivesTheAppBack()
        {
            Assert.True(new Client(Folder, App3).SetAppVersionToRefresh());
            Assert.Equal(App3, Watched("versionrequest.update").GetAppVersionToRefresh());
        }

        [Fact]
        public void SchoolData_GivesTheAppAndAllFieldsBack()
        {
            var sent = new SchoolData { Name = "Escola", PrintName = "Escola Print", NIF = "500100200", ClientCod = "C42", Email = "a@b.pt" };
            Assert.True(new Client(Folder, App3).SetSchoolData(sent));

            var read = Watched("schooldatachanged.update").GetSchoolData();
            Assert.Equal(App3, read.App);
            // The file must carry the app id plus all five fields, in this order.
            Assert.Equal(new[] { sent.Name, sent.PrintName, sent.NIF, sent.ClientCod, sent.Email }, new[] { read.Name, read.PrintName, read.NIF, read.ClientCod, read.Email });
        }

        [Fact]
        public void VersionFile_WrittenByServer_IsReadByClient()
        {
            // The version file is written by a Server and read by any Client pointed at the same
            // folder.
            Assert.True(new Server().SetAppVersion(new DTO.Version { Major = 1, Minor = 2, Build = 3, Revision = 4, LogURL = "http://log" }, Folder));

            var version = new Client(Folder, App3).GetAppVersion();
            Assert.Equal("1.2.3.4 http://log", version.Major + "." + version.Minor + "." + version.Build + "." + version.Revision + " " + version.LogURL);
        }

        [Fact]
        public void CanDeleteWatchedFile_KeepsVersionAndManifest_ReleasesRequests()
        {
            // version.update and manifest.update must survive handling, while request files may be
            // deleted.
            Assert.False(Watched("version.update").CanDeleteWatchedFile);
            Assert.False(Watched("manifest.update").CanDeleteWatchedFile);
            Assert.True(Watched("reset.update").CanDeleteWatchedFile);
            Assert.True(Watched("3.update").CanDeleteWatchedFile);
        }

        [Fact]
        public void OnlineVersion_ReadsThisAppsEntry()
        {
            // Two entries are served; the one whose value attribute is 5 must be skipped in favour
            // of the entry for app 3.
            var version = OnlineVersion("<Versions><App value=\"5\"><Assembly>9.9.9.9</Assembly></App>"
                + "<App value=\"3\"><Assembly>2.1.0.7</Assembly><Log>http://log/3</Log></App></Versions>");
            Assert.Equal("2.1.0.7 http://log/3", version.Major + "." + version.Minor + "." + version.Build + "." + version.Revision + " " + version.LogURL);
        }

        [Fact]
        public void UpdateRequest_NotANumberOrNegative_GivesNull()
        {
            Assert.Null(Watched("abc.update").GetAppToUpdate());
            // "-1" parses as a number but is still rejected.
            Assert.Null(Watched("-1.update").GetAppToUpdate());
        }

        [Fact]
        public void SchoolData_ShortFile_GivesNull()
        {
            // Three lines hold the app id and only two of the five fields, so the result is null
            // rather than a partial record.
            File.WriteAllLines(Path.Combine(Folder, "schooldatachanged.update"), new[] { "3", "Escola", "Print" });
            Assert.Null(Watched("schooldatachanged.update").GetSchoolData());
        }

        [Fact]
        public void VersionFile_MissingOrShort_LeavesZerosAndNull()
        {
            var client = new Client(Folder, App3);
            var missing = client.GetAppVersion();
            // A missing file is not an error: every number stays 0 and the log URL stays null.
            Assert.Equal(new object[] { 0, 0, 0, 0, null }, new object[] { missing.Major, missing.Minor, missing.Build, missing.Revision, missing.LogURL });

            File.WriteAllLines(Path.Combine(Folder, "version.update"), new[] { "7", "8" });
            var shortFile = client.GetAppVersion();
            // Lines are read in order, so two lines fill only Major and Minor and leave the rest
            // at their defaults.
            Assert.Equal(new object[] { 7, 8, 0, 0, null }, new object[] { shortFile.Major, shortFile.Minor, shortFile.Build, shortFile.Revision, shortFile.LogURL });
        }

        [Fact]
        public void OnlineVersion_NoEntryOrEmptyAssembly_GivesZeros()
        {
            var noEntry = OnlineVersion("<Versions><App value=\"5\"><Assembly>9.9.9.9</Assembly></App></Versions>");
            Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { noEntry.Major, noEntry.Minor, noEntry.Build, noEntry.Revision });

            // An empty Assembly element is treated the same as a missing entry.
            var empty = OnlineVersion("<Versions><App value=\"3\"><Assembly></Assembly></App></Versions>");
            Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { empty.Major, empty.Minor, empty.Build, empty.Revision });
        }

        /// <summary>
        /// Serves the versions list once from 127.0.0.1 and points the last canonical root at it.
        /// </summary>
        static DTO.Version OnlineVersion(String versionsXml)
        {
            // Port 0 makes the OS pick a free port. The probe is stopped right away so the
            // HttpListener can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var root = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();

            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(root);
                listener.Start();
                // Exactly one request is answered on a background task while this thread makes the
                // client call. Any path other than the versions file gets a 404 with an empty
                // body.
                Task.Run(() =>
                {
                    var context = listener.GetContext();
                    var body = context.Request.Url.AbsolutePath == "/belmerex/versao64.xml" ? Encoding.UTF8.GetBytes(versionsXml) : new byte[0];
                    context.Response.StatusCode = body.Length > 0 ? 200 : 404;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                });

                UpdaterConstants.CanonicalRootUrls.Add(root);
                try
                {
                    // The client's folder plays no part in the online lookup, so the temp path is
                    // enough.
                    return new Client(Path.GetTempPath(), App3).GetOnlineVersion();
                }
                finally
                {
                    // The root is removed in finally so later calls don't see a port that is no
                    // longer served.
                    UpdaterConstants.CanonicalRootUrls.Remove(root);
                }
            }
        }
    }
}
