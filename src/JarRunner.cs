/*
 * Runs the Java tooling as hidden child processes and reports whether each step produced its
 * expected output. CheckJava only tests that a `java` process can be launched. DecodeBootOat
 * expands the boot.oat copy in the working folder. Oat2Dex converts one app's odex file using that
 * decoded boot output, so it needs DecodeBootOat to have succeeded first. Each method runs the
 * process inside a Task and blocks on Wait, so the caller's thread is held until the child exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace LorlaTec
{
    public class JarRunner
    {
        /// <summary>
        /// Returns true once `java -version` has been started and has exited. If it cannot be
        /// launched, the error is logged and the result stays false.
        /// </summary>
        public static Boolean CheckJava()
        {
            Boolean isJavaAvailable = false;

            Action<object> action = (object obj) =>
            {
                Process newProcess = new Process();
                String strParameters = " -version";
                newProcess.StartInfo.FileName = "java";
                newProcess.StartInfo.Arguments = strParameters;
                newProcess.StartInfo.WorkingDirectory = Environment.CurrentDirectory;
                newProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                // Start throws when no `java` executable can be found. Wait rethrows that error
                // wrapped in an AggregateException, and the catch below handles it.
                newProcess.Start();
                newProcess.WaitForExit();
                newProcess.Dispose();
            };

            Task myTask = new Task(action, "alpha");

            try
            {
                myTask.Start();
                myTask.Wait();
                // Reached only after the process has exited. Its exit code and output are not
                // read, so any version of Java counts as available.
                isJavaAvailable = true;
            }
            catch (Exception ex) { Logger.LogException(ex.Message, ex.StackTrace); }

            return isJavaAvailable;
        }

        public static Boolean DecodeBootOat()
        {
            Boolean isDecodingSuccess = false;
            var fiBootOat = new FileInfo(ToolPaths.BOOT_OAT_PATH);
            var fiOat2Dex = new FileInfo(ToolPaths.OAT2DEXJAR_PATH);
            if (fiOat2Dex.Exists && fiBootOat.Exists)
            {
                Action<object> action = (object obj) =>
                {
                    Process newProcess = new Process();
                    // The paths go in unquoted. RomFolderIsValid refuses a tools path or ROM path
                    // that contains a space before any run starts.
                    String strParameters = String.Format(" -jar {0} boot {1}", fiOat2Dex.FullName, fiBootOat.FullName);
                    newProcess.StartInfo.FileName = "java";
                    newProcess.StartInfo.Arguments = strParameters;
                    newProcess.StartInfo.WorkingDirectory = Environment.CurrentDirectory;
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
                    var diOdex = new DirectoryInfo(fiBootOat.Directory.FullName + "\\odex");
                    // The exit code is ignored. Success means an "odex" folder next to the
                    // boot.oat copy holds at least one top-level .dex file; that folder is the
                    // same path as ToolPaths.BOOT_OAT_ODEX_PATH.
                    isDecodingSuccess = diOdex.Exists && diOdex.GetFiles("*.dex", SearchOption.TopDirectoryOnly).Length > 0;
                }
                catch (Exception ex) { Logger.LogException(ex.Message, ex.StackTrace); }
            }

            return isDecodingSuccess;
        }

        public static Boolean Oat2Dex(string appName)
        {
            Boolean isOat2DexSuccess = false;
            // For appName "Browser" the input is working\Browser\Browser.odex. This step needs the
            // decoded boot folder to exist already.
            FileInfo fiOat = new FileInfo(String.Format(ToolPaths.UNZIP_OUT_PATH, appName));
            FileInfo fiOat2Dex = new FileInfo(ToolPaths.OAT2DEXJAR_PATH);
            DirectoryInfo diBootOdex = new DirectoryInfo(ToolPaths.BOOT_OAT_ODEX_PATH);
            if (fiOat2Dex.Exists && fiOat.Exists && diBootOdex.Exists)
            {
                Action<object> action = (object obj) =>
                {
                    Process newProcess = new Process();
                    String strParameters = String.Format(" -jar {0} {1} {2}", fiOat2Dex.FullName, fiOat.FullName, diBootOdex.FullName);
                    newProcess.StartInfo.FileName = "java";
                    newProcess.StartInfo.Arguments = strParameters;
                    newProcess.StartInfo.WorkingDirectory = Environment.CurrentDirectory;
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
                    FileInfo fiTempDex = new FileInfo(String.Format(ToolPaths.TEMP_DEX_PATH, appName));
                    // Success means oat2dex wrote working\Browser\Browser.dex, the TEMP_DEX_PATH
                    // for the same app name.
                    isOat2DexSuccess = fiTempDex.Exists;
                }
                catch (Exception ex) { Logger.LogException(ex.Message, ex.StackTrace); }
            }

            return isOat2DexSuccess;
        }
    }
}
