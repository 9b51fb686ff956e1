/*
 * Starts ZAliyunTool.exe under mono as a separate process and checks its work against a Python OSS
 * imitation that each test instance launches on its own port. The program gets a HOME inside a
 * fresh temp folder. Run passes one pipe-separated argument line, requires exit code 0 and returns
 * the callback file text. Assertions read what the server stored under root/<bucket>/<key>.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace ZAliyunTool.Tests
{
    /// <summary>
    /// 如客户端一样启动 ZAliyunTool.exe，对着 stubs/oss_server.py 检查各项工作
    /// </summary>
    public class ProgramTests : IDisposable
    {
        private static readonly string ExePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZAliyunTool.exe");

        private static readonly string CallbackPath = Path.Combine(Path.GetDirectoryName(ExePath), "UpdateFileCallback.txt");

        private readonly string temp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        private readonly Process server;

        private readonly int port;

        public ProgramTests()
        {
            // Binding port 0 lets the system pick a free port. The listener is stopped at once so
            // the Python server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The script path climbs five levels from the test output folder to the repository's
            // stubs folder.
            var script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/oss_server.py");
            server = Process.Start(new ProcessStartInfo("python3", "\"" + script + "\" " + port + " \"" + Root + "\"")
            {
                UseShellExecute = false
            });
            // Polls the port for about 10 seconds at most (100 tries, 100 ms apart) until the
            // server accepts. If it never does, the constructor goes on and the tests fail later.
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    break;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            // Home is created but Root is left absent, so a test can tell whether the server
            // stored anything.
            Directory.CreateDirectory(Home);
        }

        private string Root => Path.Combine(temp, "root");

        private string Home => Path.Combine(temp, "home");

        /// <summary>
        /// 以一行参数（null 为无参数）启动程序，等它结束，返回回调文件的内容
        /// </summary>
        private string Run(string fields)
        {
            // Deleting the callback first keeps a result left by an earlier run from being read as
            // this run's.
            File.Delete(CallbackPath);
            var info = new ProcessStartInfo("mono", "\"" + ExePath + "\"" + (fields == null ? "" : " \"" + fields + "\""))
            {
                UseShellExecute = false
            };
            // The folders a test sets up under Home are then the ones the program finds in its
            // home directory.
            info.EnvironmentVariables["HOME"] = Home;
            using (var process = Process.Start(info))
            {
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(0, process.ExitCode);
            }
            // null means the run wrote no callback file, which the log and backup tests expect.
            return File.Exists(CallbackPath) ? File.ReadAllText(CallbackPath) : null;
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
            Directory.Delete(temp, true);
        }

        [Fact]
        public void SingleFile_PutsEachFileAtItsKeyAndWritesOne()
        {
            var text = Path.Combine(Home, "note.txt");
            File.WriteAllText(text, "课件说明");
            var binary = Path.Combine(Home, "aaa.jpg");
            var bytes = new byte[70000];
            new Random(1).NextBytes(bytes);
            File.WriteAllBytes(binary, bytes);
            // The fields are local file, key, bucket, access key id, secret and endpoint, then
            // proxy host, port, user, password and domain, all left empty here.
            Assert.Equal("1", Run(text + "|docs/note.txt|ke|ak|sk|127.0.0.1:" + port + "|||||"));
            // This key holds spaces and dots, and the stored path below shows its segments arrive
            // unchanged.
            Assert.Equal("1", Run(binary + "|3.0_iPhone 3_0/5052/data/aaa.jpg|ke|ak|sk|127.0.0.1:" + port + "|||||"));
            Assert.Equal(File.ReadAllBytes(text), File.ReadAllBytes(Path.Combine(Root, "ke/docs/note.txt")));
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(Root, "ke/3.0_iPhone 3_0/5052/data/aaa.jpg")));
        }

        [Fact]
        public void SingleFile_WritesZeroOnFailure()
        {
            var file = Path.Combine(Home, "note.txt");
            // 本地文件不存在
            Assert.Equal("0", Run(file + "|note.txt|ke|ak|sk|127.0.0.1:" + port + "|||||"));
            File.WriteAllText(file, "x");
            // 代理端口不是数字
            Assert.Equal("0", Run(file + "|note.txt|ke|ak|sk|127.0.0.1:" + port + "|127.0.0.1|abc|||"));
            // Root still being absent shows that neither failed run stored anything.
            Assert.False(Directory.Exists(Root));
        }

        [Fact]
        public void SingleFile_GoesThroughProxy()
        {
            var file = Path.Combine(Home, "note.txt");
            File.WriteAllText(file, "经代理上传");
            // oss.invalid never resolves, so a stored file proves the request went through the
            // proxy at the server's port.
            Assert.Equal("1", Run(file + "|a/note.txt|ke|ak|sk|oss.invalid|127.0.0.1|" + port + "|user|pass|domain"));
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(Root, "ke/a/note.txt")));
        }

        [Fact]
        public void LogUpload_PutsEveryLogFileUnderTheCodeAndDeletesThem()
        {
            Directory.CreateDirectory(Path.Combine(Home, "KeLogs"));
            Directory.CreateDirectory(Path.Combine(Home, "Ke"));
            File.WriteAllText(Path.Combine(Home, "KeLogs/a.log"), "第一条日志");
            File.WriteAllText(Path.Combine(Home, "KeLogs/b.log"), "second");
            // The file holds an address on the test server, and the run must delete it afterwards.
            File.WriteAllText(Path.Combine(Home, "Ke/userLog.info"), "http://127.0.0.1:" + port + "/count");
            // The code K01/ ends in a slash, yet the files land at log/K01/<name> with no doubled
            // slash.
            Assert.Null(Run("K01/|logs|ak|sk|127.0.0.1:" + port + "|||||"));
            Assert.Equal("第一条日志", File.ReadAllText(Path.Combine(Root, "logs/log/K01/a.log")));
            Assert.Equal("second", File.ReadAllText(Path.Combine(Root, "logs/log/K01/b.log")));
            Assert.False(Directory.Exists(Path.Combine(Home, "KeLogs")));
            Assert.False(File.Exists(Path.Combine(Home, "Ke/userLog.info")));
            // 没有 KeLogs 时安静结束
            Assert.Null(Run("K02|logs|ak|sk|127.0.0.1:" + port + "|||||"));
            Assert.False(Directory.Exists(Path.Combine(Root, "logs/log/K02")));
        }

        [Fact]
        public void CourseBackup_ZipsTheCourseAndDeletesOldBackups()
        {
            var bak = Path.Combine(Home, "Ke/Professional/CacheCourse/bak");
            Directory.CreateDirectory(Path.Combine(Home, "Ke"));
            // 课程不存在时不备份
            File.WriteAllText(Path.Combine(Home, "Ke/backCourse.ant"), "/usr/bin/7z|Missing");
            Assert.Null(Run(null));
            Assert.False(Directory.Exists(bak));
            var course = Directory.CreateDirectory(Path.Combine(Home, "Ke/Professional/RecoverFile/Math")).FullName;
            File.WriteAllText(Path.Combine(course, "a.txt"), "one");
            File.WriteAllText(Path.Combine(course, "b.dat"), "two");
            // Dated eight days back, this zip counts as old, and the run must remove it.
            var old = Path.Combine(Directory.CreateDirectory(bak).FullName, "Math(old).zip");
            File.WriteAllText(old, "");
            File.SetLastWriteTime(old, DateTime.Now.AddDays(-8));
            File.WriteAllText(Path.Combine(Home, "Ke/backCourse.ant"), "/usr/bin/7z|Math");
            Assert.Null(Run(null));
            Assert.False(File.Exists(old));
            // 打包程序不被等待，轮询新的备份
            string names = null;
            for (var i = 0; i < 100 && names != "a.txt,b.dat"; i++)
            {
                Thread.Sleep(100);
                try
                {
                    // Single throws until exactly one zip is in bak, and OpenRead throws while
                    // that zip is still being written. Both cases are swallowed and retried.
                    using (var zip = ZipFile.OpenRead(Directory.GetFiles(bak).Single()))
                    {
                        names = string.Join(",", zip.Entries.Select(e => e.FullName).OrderBy(n => n));
                    }
                }
                catch (Exception)
                {
                }
            }
            Assert.Equal("a.txt,b.dat", names);
        }
    }
}
