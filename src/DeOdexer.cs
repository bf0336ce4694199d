/*
 * Runs one of four fixed step chains over an app folder or a file pair, stopping at the first step
 * that reports false and returning a numeric code for where it stopped. Every chain first copies
 * its inputs into a per-app folder under the working path. It then hands one app name to each
 * later helper, which finds its files from that name, so the name must be identical across the
 * steps. GetDeodexMessage turns a returned code into text.
 */
using System.IO;

namespace LorlaTec {
  public static class DeOdexer {

    /// <summary>
    /// Codes are 0 for success, 1 for copy, 2 for odex unzip, 3 for conversion, 4 for compression,
    /// 5 for move and 6 for rename. The numbers follow GetDeodexMessage, not step order, so a
    /// rename failure after conversion yields 6. The folder's Name is the app name every helper
    /// receives: a folder Foo is worked on as Foo under the working path.
    /// </summary>
    public static int DeodexApp(DirectoryInfo appDirectory) {
      // -1 is only a starting value; every branch below overwrites it.
      int nError = -1;

      // Copy Files to Working Directory
      bool bIsFilesCopied = FileOperations.CopyToWorkingDirectory(appDirectory);

      if (bIsFilesCopied) {
        // Extract Odex file

        bool bIsOdexExtracted = SevenZipUtility.UnzipOdex(appDirectory.Name);

        if (bIsOdexExtracted) {
          // Oat2Dex to generate deodexed file
          bool bIsoat2DexExecuted = JarRunner.Oat2Dex(appDirectory.Name);

          if (bIsoat2DexExecuted) {
            // Rename File
            bool bIsFileRenamed = FileOperations.RenameFile(appDirectory.Name);

            if (bIsFileRenamed) {
              // Compress Deodexed Apk            
              bool bIsSevenZipCompressed = SevenZipUtility.CompressDeodexedApk(appDirectory.Name);

              if (bIsSevenZipCompressed) {
                // Move Deodexed App                
                bool bIsAppMoved = FileOperations.MoveDeodexedApp(appDirectory);

                if (bIsAppMoved) {
                  nError = 0;
                }
                else {
                  nError = 5;
                }
              }
              else {
                nError = 4;
              }
            }
            else {
              nError = 6;
            }
          }
          else {
            nError = 3;
          }
        }
        else {
          nError = 2;
        }
      }
      else {
        nError = 1;
      }

      return nError;

    }

    /// <summary>
    /// Expects the jar or apk at index 0 and its odex at index 1, as built by GetAllFrameworkApps.
    /// The app name drops the last four characters of the first name, so services.jar becomes
    /// services, matching the folder CopyFrameworkAppToWorkingDirectory creates. A name shorter
    /// than four characters makes Substring throw.
    /// </summary>
    public static int DeodexFrameworkApp(FileInfo[] frameworkApp) {
      int nErrorCode = -1;
      string appName = frameworkApp[0].Name.Substring(0, frameworkApp[0].Name.Length - 4);

      bool isCopied = FileOperations.CopyFrameworkAppToWorkingDirectory(frameworkApp);

      if (isCopied) {
        bool bIsOdexExtracted = SevenZipUtility.UnzipOdex(appName);

        if (bIsOdexExtracted) {
          bool bIsoat2DexExecuted = JarRunner.Oat2Dex(appName);

          if (bIsoat2DexExecuted) {
            bool bIsFileRenamed = FileOperations.RenameFile(appName);

            if (bIsFileRenamed) {
              // Compress Deodexed Jar            
              bool bIsSevenZipCompressed = SevenZipUtility.CompressDeodexedJar(appName);

              if (bIsSevenZipCompressed) {
                bool bIsAppMoved = FileOperations.MoveDeodexedFrameworkApp(frameworkApp, appName);

                if (bIsAppMoved) {
                  nErrorCode = 0;
                }
                else {
                  nErrorCode = 5;
                }
              }
              else {
                nErrorCode = 4;
              }
            }
            else {
              nErrorCode = 6;
            }
          }
          else {
            nErrorCode = 3;
          }
        }
        else {
          nErrorCode = 2;
        }
      }
      else {
        nErrorCode = 1;
      }

      return nErrorCode;
    }

    /// <summary>
    /// Skips unzip and conversion because the pair from GetAllBootFrameworkApps already carries a
    /// .dex at index 1. After copying, it goes straight to rename, compression and move, so codes 2
    /// and 3 cannot occur here.
    /// </summary>
    public static int DeodexBootFrameworkApp(FileInfo[] frameworkApp) {
      int nErrorCode = -1;
      string appName = frameworkApp[0].Name.Substring(0, frameworkApp[0].Name.Length - 4);

      bool isCopied = FileOperations.CopyFrameworkAppToWorkingDirectory(frameworkApp);

      if (isCopied) {        
            bool bIsFileRenamed = FileOperations.RenameFile(appName);

            if (bIsFileRenamed) {
              // Compress Deodexed Jar            
              bool bIsSevenZipCompressed = SevenZipUtility.CompressDeodexedJar(appName);

              if (bIsSevenZipCompressed) {
                bool bIsAppMoved = FileOperations.MoveDeodexedFrameworkApp(frameworkApp, appName);

                if (bIsAppMoved) {
                  nErrorCode = 0;
                }
                else {
                  nErrorCode = 5;
                }
              }
              else {
                nErrorCode = 4;
              }
            }
            else {
              nErrorCode = 6;
            }         
      }
      else {
        nErrorCode = 1;
      }

      return nErrorCode;
    
    }

    /// <summary>
    /// The same shortened chain, but renaming and compressing go through the Classes2 helpers; it
    /// can return only 0, 1, 4, 5 or 6.
    /// </summary>
    public static int DeodexClasses2(FileInfo[] frameworkApp) {
      int nErrorCode = -1;
      string appName = frameworkApp[0].Name.Substring(0, frameworkApp[0].Name.Length - 4);

      bool isCopied = FileOperations.CopyFrameworkAppToWorkingDirectory(frameworkApp);

      if (isCopied) {
        bool bIsFileRenamed = FileOperations.RenameClasses2(appName);

        if (bIsFileRenamed) {
          bool bIsSevenZipCompressed = SevenZipUtility.CompressDeodexedClasses2(appName);

          if (bIsSevenZipCompressed) {
            bool bIsAppMoved = FileOperations.MoveDeodexedFrameworkApp(frameworkApp, appName);

            if (bIsAppMoved) {
              nErrorCode = 0;
            }
            else {
              nErrorCode = 5;
            }
          }
          else {
            nErrorCode = 4;
          }
        }
        else {
          nErrorCode = 6;
        }
      }
      else {
        nErrorCode = 1;
      }

      return nErrorCode;

    }


    /// <summary>
    /// Codes outside 1 to 6, including the success code 0, get the default text, so a message only
    /// means something for a non-zero code.
    /// </summary>
    public static string GetDeodexMessage(int errorCode) {
      string strMessage = string.Empty;

      switch (errorCode) {
        case 1:
          strMessage = "Copy Error";
          break;

        case 2:
          strMessage = "Odex Unzip Failed";
          break;

        case 3:
          strMessage = "Oat2Dex Conversion Failed";
          break;

        case 4:
          strMessage = "Re-Compression Failed";
          break;

        case 5:
          strMessage = "Move Failed";
          break;

        case 6:
          strMessage = "Rename Failed";
          break;

        default:
          strMessage = "Unknown Error";
          break;
      }

      return strMessage;
    }
  }
}
