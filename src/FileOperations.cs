/*
 * Handles the file-system side of deodexing: finding candidate apps and file pairs, copying them
 * into per-app folders under the working path, renaming produced dex files, moving finished
 * archives over the originals and removing leftovers. Paths come from ToolPaths values and format
 * templates filled with the app name, so a caller's app name must match the folder made here. Each
 * operation returns a bool, and most judge it by what exists on disk afterwards. Exceptions from
 * copy, move and delete steps are logged through Logger and not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace LorlaTec {
  public class FileOperations {
    /// <summary>
    /// Rebuilds the boot folder under the working path from empty on each call, then copies the
    /// file to BOOT_OAT_PATH. CopyTo runs without overwrite, so an existing file at that target
    /// throws and the result is false. A missing source returns false without logging.
    /// </summary>
    public static bool CopyBootOat(FileInfo fiBootOat) {
      bool bIsCopied = false;

      if (fiBootOat.Exists) {
        try {
          DirectoryInfo diBootOat = new DirectoryInfo(ToolPaths.WORKING_PATH + @"\boot");

          if (diBootOat.Exists) {
            diBootOat.Delete(true);
          }

          diBootOat.Create();

          fiBootOat.CopyTo(ToolPaths.BOOT_OAT_PATH);

          FileInfo fiTargetBootOat = new FileInfo(ToolPaths.BOOT_OAT_PATH);

          bIsCopied = fiTargetBootOat.Exists;
        }
        catch (Exception exc) {
          Logger.LogException(exc.Message, exc.StackTrace);
        }
      }

      return bIsCopied;
    }

    /// <summary>
    /// Needs exactly one apk directly in the folder and exactly one .odex.xz or .odex anywhere
    /// below it; when both kinds are present, the compressed one is copied. The working folder is
    /// created if absent but never emptied, so files left from an earlier run make CopyTo throw and
    /// the method return false. Files copied before a failure stay behind.
    /// </summary>
    public static bool CopyToWorkingDirectory(DirectoryInfo source) {
      bool bIsCopied = false;

      FileInfo[] apk = source.GetFiles("*.apk");
      FileInfo[] xz = source.GetFiles("*.odex.xz", SearchOption.AllDirectories);
      FileInfo[] odex = source.GetFiles("*.odex", SearchOption.AllDirectories);

      if (apk.Length == 1) {
        if (xz.Length == 1 || odex.Length == 1) {
          // Copy to Working Directory
          DirectoryInfo diWorkingDir = new DirectoryInfo(ToolPaths.WORKING_PATH + @"\" + source.Name);

          try {
            if (!diWorkingDir.Exists) {
              diWorkingDir.Create();
            }

            // Copy Files to Dir
            apk[0].CopyTo(diWorkingDir + @"\" + apk[0].Name);

            if (xz.Length == 1) {
              xz[0].CopyTo(diWorkingDir + @"\" + xz[0].Name);
            }
            else if (odex.Length == 1) {
              odex[0].CopyTo(diWorkingDir + @"\" + odex[0].Name);
            }

            bIsCopied = true;
          }
          catch (Exception exc) {
            Logger.LogException(exc.Message, exc.StackTrace);
          }
        }
      }

      return bIsCopied;
    }

    /// <summary>
    /// Needs at least two entries. Both files go into a folder named after the first file minus its
    /// last four characters, so services.jar and its odex land in WORKING_PATH\services. Success is
    /// set after the copies without checking the disk.
    /// </summary>
    public static bool CopyFrameworkAppToWorkingDirectory(FileInfo[] frameworkApp) {
      bool bIsCopied = false;

      DirectoryInfo diWorkingDir = new DirectoryInfo(ToolPaths.WORKING_PATH + @"\" + frameworkApp[0].Name.Substring(0, frameworkApp[0].Name.Length - 4));

      try {
        if (!diWorkingDir.Exists) {
          diWorkingDir.Create();
        }

        frameworkApp[0].CopyTo(diWorkingDir.FullName + "\\" + frameworkApp[0].Name);
        frameworkApp[1].CopyTo(diWorkingDir.FullName + "\\" + frameworkApp[1].Name);

        bIsCopied = true;
      }
      catch (Exception exc) {
        Logger.LogException(exc.Message, exc.StackTrace);
      }

      return bIsCopied;
    }

    /// <summary>
    /// A subfolder qualifies when it holds arm\&lt;folder name&gt;.odex.xz or arm\&lt;folder
    /// name&gt;.odex, as in Foo\arm\Foo.odex. Other subfolders are left out, and a missing parent
    /// yields an empty list.
    /// </summary>
    public static List<DirectoryInfo> GetAllApps(DirectoryInfo ParentDir) {
      List<DirectoryInfo> lstDirs = new List<DirectoryInfo>();

      if (ParentDir.Exists) {
        DirectoryInfo[] diChildDirs = ParentDir.GetDirectories();

        foreach (DirectoryInfo diChildDir in diChildDirs) {
          FileInfo fiXz = new FileInfo(diChildDir.FullName + @"\arm\" + diChildDir.Name + ".odex.xz");
          FileInfo fiOdex = new FileInfo(diChildDir.FullName + @"\arm\" + diChildDir.Name + ".odex");

          if (fiXz.Exists || fiOdex.Exists) {
            lstDirs.Add(diChildDir);
          }
        }
      }

      return lstDirs;
    }

    /// <summary>
    /// Each pair is the jar or apk followed by the odex. The odex name is cut back to the app name:
    /// services.odex.xz loses 8 characters and services.odex loses 5, both giving services. A jar
    /// wins over an apk of the same name, and an odex with neither in the framework folder is
    /// dropped.
    /// </summary>
    public static List<FileInfo[]> GetAllFrameworkApps(DirectoryInfo frameworkDirectory) {
      List<FileInfo[]> lstFrameworkApps = new List<FileInfo[]>();

      if (frameworkDirectory.Exists) {
        DirectoryInfo diArm = new DirectoryInfo(frameworkDirectory.FullName + @"\arm");

        if (diArm.Exists) {
          FileInfo[] files = diArm.GetFiles("*.odex*");

          if (files != null && files.Length > 0) {
            foreach (FileInfo fi in files) {
              string strAppName = string.Empty;

              if (fi.Name.Contains(".odex.xz")) {
                strAppName = fi.Name.Substring(0, fi.Name.Length - 8);
              }
              else {
                strAppName = fi.Name.Substring(0, fi.Name.Length - 5);
              }

              FileInfo fiJar = new FileInfo(frameworkDirectory.FullName + "\\" + strAppName + ".jar");
              FileInfo fiApk = new FileInfo(frameworkDirectory.FullName + "\\" + strAppName + ".apk");

              if (fiJar.Exists) {
                FileInfo[] jar = { fiJar, fi };
                lstFrameworkApps.Add(jar);
              }
              else if (fiApk.Exists) {
                FileInfo[] apk = { fiApk, fi };
                lstFrameworkApps.Add(apk);
              }
            }
          }
        }
      }

      return lstFrameworkApps;
    }

    /// <summary>
    /// Pairs come from the .dex files in BOOT_OAT_DEX_PATH. The framework folder is only checked
    /// for existence and searched for a matching jar, so foo.dex pairs with foo.jar. A dex with no
    /// matching jar is skipped.
    /// </summary>
    public static List<FileInfo[]> GetAllBootFrameworkApps(DirectoryInfo frameworkDirectory) {
      List<FileInfo[]> lstFrameworkApps = new List<FileInfo[]>();

      if (frameworkDirectory.Exists) {
        DirectoryInfo diBootDex = new DirectoryInfo(ToolPaths.BOOT_OAT_DEX_PATH);

        if (diBootDex.Exists) {
          FileInfo[] files = diBootDex.GetFiles("*.dex");

          if (files != null && files.Length > 0) {
            foreach (FileInfo fi in files) {
              string strAppName = string.Empty;

              strAppName = fi.Name.Substring(0, fi.Name.Length - 4);

              FileInfo fiJar = new FileInfo(frameworkDirectory.FullName + "\\" + strAppName + ".jar");
              
              if (fiJar.Exists) {
                FileInfo[] jar = { fiJar, fi };
                lstFrameworkApps.Add(jar);
              }              
            }
          }
        }
      }

      return lstFrameworkApps;
    }

    public static bool MoveDeodexedApp(DirectoryInfo destAppDir) {
      bool bIsMoved = false;
      // The finished apk is read from WORKING_APK_PATH filled with the folder name and replaces
      // <folder>\<folder>.apk. If either it or the destination folder is missing, nothing is
      // touched and false is returned.
      FileInfo fiDeodexed = new FileInfo(string.Format(ToolPaths.WORKING_APK_PATH, destAppDir.Name));

      if (fiDeodexed.Exists && destAppDir.Exists) {
        string strDestApk = destAppDir.FullName + @"\" + destAppDir.Name + ".apk";
        string strDestArmDir = destAppDir.FullName + @"\arm";

        FileInfo fiDestApk = new FileInfo(strDestApk);
        DirectoryInfo diArmDir = new DirectoryInfo(strDestArmDir);

        try {
          // The old apk and the arm folder are each deleted when present, so a missing arm folder
          // does not leave the old apk in the way of MoveTo.
          if (fiDestApk.Exists) {
            fiDestApk.Delete();
          }

          if (diArmDir.Exists) {
            diArmDir.Delete(true);
          }

          fiDeodexed.MoveTo(strDestApk);
        }
        catch (Exception exc) {
          Logger.LogException(exc.Message, exc.StackTrace);
        }

        // Success is judged by the destination file existing afterwards; the old apk is deleted
        // before the move, so a move that throws reports false.
        FileInfo fiDestFile = new FileInfo(strDestApk);
        bIsMoved = fiDestFile.Exists;
      }

      return bIsMoved;
    }

    /// <summary>
    /// Index 0 is the original jar or apk and index 1 its odex or dex. Both are deleted, and the
    /// archive from WORKING_JAR_PATH takes the first file's path, which FullName still gives after
    /// Delete.
    /// </summary>
    public static bool MoveDeodexedFrameworkApp(FileInfo[] appPair, string appName) {
      bool bIsMoved = false;
      FileInfo fiDeodexed = new FileInfo(string.Format(ToolPaths.WORKING_JAR_PATH, appName));

      if (fiDeodexed.Exists && appPair[0].Exists && appPair[1].Exists) {
        try {
          appPair[0].Delete();
          appPair[1].Delete();

          fiDeodexed.MoveTo(appPair[0].FullName);
        }
        catch (Exception exc) {
          Logger.LogException(exc.Message, exc.StackTrace);
        }


        // A new FileInfo reads the disk afresh, because FileInfo caches its Exists state after the
        // first read.
        FileInfo fiDestFile = new FileInfo(appPair[0].FullName);
        bIsMoved = fiDestFile.Exists;
      }

      return bIsMoved;
    }

    /// <summary>
    /// Deletes the app's working folder recursively and returns true when it is gone afterwards,
    /// including when it never existed. A failed delete is logged, and the check below then returns
    /// false.
    /// </summary>
    public static bool CleanWorkingFolderAppDirectory(string appDirName) {
      DirectoryInfo diAppDirectory = new DirectoryInfo(ToolPaths.WORKING_PATH + @"\" + appDirName);

      if (diAppDirectory.Exists) {
        try {
          diAppDirectory.Delete(true);
        }
        catch (Exception exc) {
          Logger.LogException(exc.Message, exc.StackTrace);
        }
      }

      DirectoryInfo diAppDir = new DirectoryInfo(ToolPaths.WORKING_PATH + @"\" + appDirName);

      bool bIsCleaned = !diAppDir.Exists;

      return bIsCleaned;
    }

    /// <summary>
    /// Moves TEMP_DEX_PATH to CLASSES_DEX_PATH, both filled with the app name. Success means the
    /// target exists afterwards, so a present target with no source also returns true. A present
    /// source plus a present target makes File.Move throw, which returns false.
    /// </summary>
    public static bool RenameFile(string appName) {
      bool bRenamed = false;

      try {
        FileInfo fiTempDex = new FileInfo(string.Format(ToolPaths.TEMP_DEX_PATH, appName));

        if (fiTempDex.Exists) {
          File.Move(fiTempDex.FullName, string.Format(ToolPaths.CLASSES_DEX_PATH, appName));
        }

        bRenamed = File.Exists(string.Format(ToolPaths.CLASSES_DEX_PATH, appName));
      }
      catch (Exception exc) {
        Logger.LogException(exc.Message, exc.StackTrace);
      }

      return bRenamed;
    }

    /// <summary>
    /// Same pattern for the second classes file, moving FRAMEWORK_CLASSES2_DEX_PATH to
    /// CLASSES2_DEX_PATH.
    /// </summary>
    public static bool RenameClasses2(string appName) {
      bool bRenamed = false;

      try {
        FileInfo fiTempDex = new FileInfo(string.Format(ToolPaths.FRAMEWORK_CLASSES2_DEX_PATH, appName));

        if (fiTempDex.Exists) {
          File.Move(fiTempDex.FullName, string.Format(ToolPaths.CLASSES2_DEX_PATH, appName));
        }

        bRenamed = File.Exists(string.Format(ToolPaths.CLASSES2_DEX_PATH, appName));
      }
      catch (Exception exc) {
        Logger.LogException(exc.Message, exc.StackTrace);
      }

      return bRenamed;
    }

    /// <summary>
    /// Removes the arm subfolder and its contents. Returns true when it is absent afterwards,
    /// whether deleted now or missing before.
    /// </summary>
    public static bool DeleteBootOat(DirectoryInfo frameworkAppDir) {
      bool bIsDeleted = false;

      try {
        DirectoryInfo diArm = new DirectoryInfo(frameworkAppDir.FullName + @"\arm");

        if (diArm.Exists) {
          diArm.Delete(true);
        }

        diArm = new DirectoryInfo(frameworkAppDir.FullName + @"\arm");
        bIsDeleted = !diArm.Exists;
      }
      catch (Exception exc) {
        Logger.LogException(exc.Message, exc.StackTrace);
      }

      return bIsDeleted;
    }
  }
}
