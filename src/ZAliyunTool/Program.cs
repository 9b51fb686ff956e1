/*
 * A command-line tool that chooses one of three jobs from its arguments. With no arguments it
 * packs a course folder into a dated backup archive. Otherwise it joins the arguments and splits
 * them on '|'. Exactly ten fields upload the log files to Aliyun OSS, and eleven or more upload
 * one file and write a "1" or "0" result file. Both upload paths store the proxy fields in the
 * static fields before building the OSS client. Errors are swallowed rather than reported.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using Aliyun.OSS;
using Aliyun.OSS.Common;
using Aliyun.OSS.Util;
using System.Net;

namespace ZAliyunTool
{
    static class Program
    {
        /// <summary>
        /// The proxy settings are filled by Main or Update from the '|' fields. The client setup
        /// reads them afterwards, and an empty ProxyHost means no proxy is configured.
        /// </summary>
        private static String ProxyHost;

        private static String ProxyPort;

        private static String ProxyUserName;

        private static String ProxyPassword;

        private static String ProxyDomain;
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Arguments are rejoined with single spaces, so a path the shell split at spaces is
            // restored. For example, "C:\My" and "File.txt|dir/a.jpg|..." become "C:\My
            // File.txt|dir/a.jpg|...".
            String runString = "";
            foreach (var tempArgs in args)
            {
                runString += tempArgs + " ";
            }
            runString = runString.TrimEnd();
            var tempArges = runString.Split('|');
            //无参数时备份课程包
            if (args.Length == 0)
            {
                BackCourse();
                return;
            }
            //十个参数时上传日志文件
            if (tempArges.Length == 10)
            {
                // Update receives the raw args and repeats the join and split itself.
                Update(args);
                return;
            }
            var endPoint = "http://" + tempArges[5];
            ProxyHost = tempArges[6];

            ProxyPort = tempArges[7];
            ProxyUserName = tempArges[8];
            ProxyPassword = tempArges[9];
            ProxyDomain = tempArges[10];
            UpdateSingleFile(tempArges[0], tempArges[1], tempArges[2], tempArges[3], tempArges[4], endPoint);
        }
        /// <summary>
        /// 此方法能够用于实现不超过5G文件的单次上传功能
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="webFilePath">示范：3.0_iPhone 3_0发行版/5052/data/aaa.jpg</param>
        /// <param name="bucketName"></param>
        /// <param name="ak"></param>
        /// <param name="sk"></param>
        /// <param name="endPoint"></param>
        private static void UpdateSingleFile(string fileName, string webFilePath, string bucketName, string ak, string sk, string endPoint)
        {
            // This stays "0" unless PutObject returns, because any exception skips the assignment
            // to "1".
            String success = "0";
            try
            {
                //云平台初始化
                ClientConfiguration ClientConfiguration = new ClientConfiguration();
                //云平台判断是否存在代理

                if (!string.IsNullOrEmpty(ProxyHost))
                {
                    ClientConfiguration.ProxyHost = ProxyHost;

                    // A non-numeric port throws here. The catch below handles it, and the result
                    // stays "0".
                    ClientConfiguration.ProxyPort = int.Parse(ProxyPort);

                    ClientConfiguration.ProxyUserName = ProxyUserName;

                    ClientConfiguration.ProxyPassword = ProxyPassword;

                    ClientConfiguration.ProxyDomain = ProxyDomain;
                }

                //取消超时时间
                ClientConfiguration.ConnectionTimeout = -1;

                // 创建OssClient实例。
                var client = new OssClient(new Uri(endPoint), ak, sk, ClientConfiguration);
                var localFile = new System.IO.FileInfo(fileName);
                // The Cache-Control max-age is 60*60*24*30 = 2592000 seconds, i.e. 30 days.
                var objectMetadata = new ObjectMetadata();

                // 可选：设置Object的HTTPHeader，例如缓存Web页面和指定Object名称等。
                // 本示例以设置Web页面的缓存为例
                objectMetadata.CacheControl = string.Format("max-age={0}", (60 * 60 * 24 * 30).ToString());
                objectMetadata.ContentType = "application/octet-stream";
                using (var fs = localFile.OpenRead())
                {
                    // The object key is webFilePath as given, for example "3.0_iPhone
                    // 3_0发行版/5052/data/aaa.jpg".
                    client.PutObject(bucketName, webFilePath, fs, objectMetadata);
                }

                success = "1";
            }
            catch (Exception)
            {
            }

            //写入返回信息
            string retPath = AppDomain.CurrentDomain.BaseDirectory + "/UpdateFileCallback.txt";
            // The callback file next to the executable is overwritten on every run. It is written
            // whether or not the upload succeeded, so a caller can read "1" or "0" from it.
            FileStream stream = new FileStream(retPath, FileMode.Create);
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(success);
            writer.Close();
            stream.Close();
        }
        /// <summary>
        /// 启动备课包
        /// </summary>
        private static void BackCourse()
        {
            try
            {
                // Everything lives under the user's Documents folder. backCourse.ant must exist
                // before anything is done.
                var kePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/Ke/";
                var backCourseInfoPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/Ke/backCourse.ant";
                if (Directory.Exists(kePath) && File.Exists(backCourseInfoPath))
                {
                    String[] infos;
                    // 将备课包进行打包
                    String CourseName = "";
                    String CompressionPath = "";
                    using (var fs = File.Open(backCourseInfoPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        var sr = new StreamReader(fs);
                        var configInfo = sr.ReadToEnd();
                        // Empty fields are dropped. Field 0 is the packer executable path and
                        // field 1 is the course name.
                        infos = configInfo.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                        sr.Close();
                    }
                    // With fewer than two fields, nothing is packed.
                    if (infos != null && infos.Length > 1)
                    {
                        CompressionPath = infos[0];
                        CourseName = infos[1];
                        //查询是否存在课程
                        string localCoursePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/Ke/Professional/RecoverFile/" + CourseName + "/";
                        if (Directory.Exists(localCoursePath))
                        {
                            string localCachePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/Ke/Professional/CacheCourse/bak/";
                            // For example, course "Math" gives
                            // "Math(<year>年<month>月<day>日<hh>时<mm>分<ss>秒).zip" in the bak folder,
                            // so runs one second apart get distinct names.
                            string bakFileName = CourseName + "(" + DateTime.Now.ToString("yyyy年MM月dd日HH时mm分ss秒") + ").zip";
                            //缓存地址创建
                            if (!Directory.Exists(localCachePath))
                            {
                                Directory.CreateDirectory(localCachePath);
                            }
                            //将七天前的备份数据直接删除
                            var deleteFiles = Directory.EnumerateFiles(localCachePath).Where(p => new System.IO.FileInfo(p).CreationTime.AddDays(7) < DateTime.Now).ToList();
                            // Only files whose creation time plus seven days is before now were
                            // selected, so a file created eight days ago goes and one from
                            // yesterday stays. A failed delete is ignored and the backup
                            // continues.
                            foreach (String deleteItem in deleteFiles)
                            {
                                try
                                {
                                    File.Delete(deleteItem);
                                }
                                catch
                                {
                                }
                            }
                            //启动打包程序
                            System.Diagnostics.Process Proc = new System.Diagnostics.Process();

                            Proc.StartInfo.FileName = CompressionPath;

                            // The arguments are: a, the quoted archive path, and *.*. The working
                            // directory is the course folder, so *.* refers to its files.
                            Proc.StartInfo.Arguments = "a \"" + localCachePath + bakFileName + "\" *.*";

                            Proc.StartInfo.WorkingDirectory = localCoursePath;

                            Proc.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;

                            // The packer is started but not waited for, so Main may return while
                            // it is still running.
                            Proc.Start();
                        }
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// 上传日志文件
        /// </summary>
        private static void Update(string[] args)
        {
            // Same join as Main. Here the fields are
            // ke_code|bucket|ak|sk|endpointHost|proxyHost|proxyPort|proxyUser|proxyPassword|proxyDomain.
            String runString = "";
            foreach (var tempArgs in args)
            {
                runString += tempArgs + " ";
            }
            runString = runString.TrimEnd(' ');
            var tempArges = runString.Split('|');
            var ke_code = tempArges[0];
            var bucketName = tempArges[1];
            var ak = tempArges[2];
            var sk = tempArges[3];
            var endPoint = "http://" + tempArges[4];
            ProxyHost = tempArges[5];
            ProxyPort = tempArges[6];
            ProxyUserName = tempArges[7];
            ProxyPassword = tempArges[8];
            ProxyDomain = tempArges[9];
            //上传数据文件
            try
            {
                //++++++++++++++++记录日志数量+++++++++++++++++
                //记录日志数量:如果存在则获取后直接删除文件
                var ulogInfoPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/Ke/userLog.info";
                // The whole text of userLog.info is read as one URL.
                if (File.Exists(ulogInfoPath))
                {
                    var allInfo = "";
                    using (var fs = File.Open(ulogInfoPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        var sr = new StreamReader(fs);
                        allInfo = sr.ReadToEnd();
                        sr.Close();
                    }

                    // The file is deleted before the request is made, so each recorded URL is used
                    // once.
                    File.Delete(ulogInfoPath);
                    if (!string.IsNullOrEmpty(allInfo))
                    {
                        WebClient webClient = new WebClient();
                        // The request starts asynchronously and its response is never read. If the
                        // text is not a valid URI, the constructor throws, and the outer catch
                        // skips the log upload.
                        webClient.OpenReadAsync(new Uri(allInfo));
                    }
                }

                //云平台初始化
                ClientConfiguration ClientConfiguration = new ClientConfiguration();
                //云平台判断是否存在代理

                if (!string.IsNullOrEmpty(ProxyHost))
                {
                    ClientConfiguration.ProxyHost = ProxyHost;

                    ClientConfiguration.ProxyPort = int.Parse(ProxyPort);

                    ClientConfiguration.ProxyUserName = ProxyUserName;

                    ClientConfiguration.ProxyPassword = ProxyPassword;

                    ClientConfiguration.ProxyDomain = ProxyDomain;
                }

                //取消超时时间
                ClientConfiguration.ConnectionTimeout = -1;

                // 创建OssClient实例。
                var client = new OssClient(new Uri(endPoint), ak, sk, ClientConfiguration);
                // Trailing slashes in ke_code are removed and one is added back. For example,
                // "K01/" and "K01" both give "log/K01/".
                var dir = "log/" + ke_code.TrimEnd('/') + "/";
                var localPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/KeLogs/";
                if (!Directory.Exists(localPath))
                {
                    // With no KeLogs folder, there is nothing to upload.
                    return;
                }
                String[] files = Directory.GetFiles(localPath);
                foreach (var file in files)
                {
                    var tempfile = new System.IO.FileInfo(file);
                    var objectMetadata = new ObjectMetadata();

                    // 可选：设置Object的HTTPHeader，例如缓存Web页面和指定Object名称等。
                    // 本示例以设置Web页面的缓存为例
                    objectMetadata.CacheControl = string.Format("max-age={0}", (60 * 60 * 24 * 30).ToString());
                    objectMetadata.ContentType = "text/plain";
                    using (var fs = tempfile.OpenRead())
                    {
                        // Each file keeps its own name under the log prefix and is sent as
                        // text/plain.
                        client.PutObject(bucketName, dir + tempfile.Name, fs, objectMetadata);
                    }
                }

                // This is reached only if every PutObject succeeded, because any exception jumps
                // to the catch. In that case the local logs are removed recursively.
                Directory.Delete(localPath, true);
            }
            catch (Exception)
            {
            }
        }
    }
}
