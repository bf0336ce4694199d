/*
 * Wraps 7za.exe, run as a hidden child process, for two jobs: unpacking a compressed odex file and
 * putting a rebuilt dex file back into an apk or jar. Each call waits on a Task until the tool
 * exits and judges the result by the files the tool left behind, not by its exit code. The
 * Compress methods build their paths from ToolPaths, formatted with the app name, and all share
 * CompressOut. CompressOut decides success by whether the archive's MD5 changed.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Security.Cryptography;

namespace LorlaTec
{
    public class SevenZipUtility
    {
        /// <summary>
        /// Looks in working\{odexName} for files matching "*.odex*". There must be exactly one;
        /// zero or several matches return false. A plain ".odex" file needs no unpacking and
        /// returns true at once.
        /// </summary>
        public static Boolean UnzipOdex(string odexName)
        {
            Boolean isunZipOk = false;
            FileInfo fiSevenZip = new FileInfo(ToolPaths.SEVENZIP_PATH);
            if (fiSevenZip.Exists)
            {
                DirectoryInfo diOdexFolder = new DirectoryInfo(string.Format(ToolPaths.UNZIP_ODEX_IN_FOLDER, odexName));
                FileInfo[] fiOdex = diOdexFolder.GetFiles("*.odex*", SearchOption.TopDirectoryOnly);
                if (fiOdex.Length == 1)
                {
                    if (fiOdex[0].Extension == ".odex") { isunZipOk = true; }
                    else
                    {
                        Action<object> action = (object obj) =>
                        {
                            Process newProcess = new Process();
                            // The path is quoted here. "x" extracts into the WorkingDirectory,
                            // which is the folder holding the compressed file.
                            String strParameters = "x \"" + fiOdex[0].FullName + "\"";
                            newProcess.StartInfo.FileName = fiSevenZip.FullName;
                            newProcess.StartInfo.Arguments = strParameters;
                            newProcess.StartInfo.WorkingDirectory = fiOdex[0].Directory.FullName;
                            newProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                            newProcess.Start();
                            newProcess.WaitForExit();
                            newProcess.Dispose();
                        };

                        Task myTask = new Task(action, "alpha");

                        try
                        {
                            myTask.Start();
                            myTask.Wait();

                            // The expected output is the input name minus its last extension. For
                            // example, "Browser.odex.xz" has the Extension ".xz", so the method
                            // checks for "Browser.odex".
                            String filePath = fiOdex[0].FullName.Substring(0, fiOdex[0].FullName.Length - fiOdex[0].Extension.Length);
                            FileInfo fiOutZip = new FileInfo(filePath);
                            isunZipOk = fiOutZip.Exists;
                        }
                        catch (Exception ex) { Logger.LogException(ex.Message, ex.StackTrace); }
                    }
                }
            }

            return isunZipOk;
        }

        public static Boolean CompressDeodexedJar(string appName)
        {
            FileInfo fiClassesDex = new FileInfo(String.Format(ToolPaths.CLASSES_DEX_PATH, appName));
            FileInfo fiTargetJar = new FileInfo(String.Format(ToolPaths.WORKING_JAR_PATH, appName));

            // Puts working\{app}\classes.dex into working\{app}\{app}.jar.
            return CompressOut(fiClassesDex, fiTargetJar);
        }

        public static Boolean CompressDeodexedApk(string appName)
        {
            FileInfo fiClassesDex = new FileInfo(String.Format(ToolPaths.CLASSES_DEX_PATH, appName));
            FileInfo fiTargetApk = new FileInfo(String.Format(ToolPaths.WORKING_APK_PATH, appName));

            return CompressOut(fiClassesDex, fiTargetApk);
        }

        public static Boolean CompressDeodexedClasses2(string appName)
        {
            FileInfo fiTargetJar = new FileInfo(String.Format(ToolPaths.WORKING_JAR_PATH, appName));
            FileInfo fiClasses2Dex = new FileInfo(String.Format(ToolPaths.CLASSES2_DEX_PATH, appName));

            // Same target jar as CompressDeodexedJar, but the dex added is classes2.dex.
            return CompressOut(fiClasses2Dex, fiTargetJar);
        }

        private static Boolean CompressOut(FileInfo fiClassesDex, FileInfo fiApp)
        {
            FileInfo fiSevenZip = new FileInfo(ToolPaths.SEVENZIP_PATH);
            // The hash is taken before running, so the result below can tell whether 7za actually
            // changed the archive.
            String strAppMD5 = getMD5Hash(fiApp);
            // If the tool, the dex file or the archive is missing, nothing runs. The archive is
            // then unchanged and the method returns false.
            if (fiSevenZip.Exists && fiClassesDex.Exists && fiApp.Exists)
            {                
                Action<object> action = (object obj) =>
                {
                    Process newProcess = new Process();
                    // "u -tzip" updates the zip-format archive, adding or replacing the dex entry.
                    String strParameters = "u -tzip \"" + fiApp.FullName +"\" \"" + fiClassesDex.FullName + "\"";
                    newProcess.StartInfo.FileName = fiSevenZip.FullName;
                    newProcess.StartInfo.Arguments = strParameters;
                    newProcess.StartInfo.WorkingDirectory = fiApp.Directory.FullName;
                    newProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    newProcess.Start();
                    newProcess.WaitForExit();
                    newProcess.Dispose();
                };

                Task myTask = new Task(action, "alpha");

                try
                {
                    myTask.Start();
                    myTask.Wait();
                }
                catch (Exception ex) { Logger.LogException(ex.Message, ex.StackTrace); }
            }

            // A new FileInfo is read fresh. fiApp has already read Exists and keeps that first
            // answer, so it could report a stale state.
            FileInfo fiNewApp = new FileInfo(fiApp.FullName);
            String strNewAppMD5 = getMD5Hash(fiNewApp);
            Boolean md5Match = String.Equals(strAppMD5, strNewAppMD5);

            // True only when the archive exists and its hash differs from before. A run that
            // leaves the bytes unchanged counts as a failure.
            return (fiNewApp.Exists && !md5Match);
        }

        private static String getMD5Hash(FileInfo fiMD5)
        {
            // A missing file gives String.Empty. Otherwise the result is the lowercase hex MD5 of
            // the whole file, 32 characters with the dashes removed.
            String strHash = String.Empty;
            if (fiMD5.Exists)
            {
                using (var md5 = MD5.Create())
                {
                    using (var stream = File.OpenRead(fiMD5.FullName))
                    {
                        var hash = md5.ComputeHash(stream);
                        strHash = BitConverter.ToString(hash).Replace("-", "").ToLower();
                    }
                }
            }

            return strHash;
        }
    }
}
