/*
 * Keeps timestamped lines in a static list created on first use and writes them to a desktop text
 * file on WriteLog.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace LorlaTec {
  public class Logger {
    private static List<string> lstLog;

    public static void Log(string logEntry) {
      if (lstLog == null) {
        lstLog = new List<string>();
      }

      // Null or empty entries are dropped, while LogException always adds.
      if (!string.IsNullOrEmpty(logEntry)) {
        lstLog.Add(getTime(true) + logEntry);
      }
    }

    public static void LogException(string exception, string stackTrace) {
      if (lstLog == null) {
        lstLog = new List<string>();
      }

      lstLog.Add(getTime(true) + "EXCEPTION: " + exception + ", ST: " + stackTrace);
    }

    public static void WriteLog() {
      string strLogPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

      // The list is not cleared after writing, so a later call writes the same entries again.
      if (lstLog != null && lstLog.Count > 0) {
        string strLog = "DeodexLog - " + getTime(false) + ".txt";

        File.WriteAllLines(strLogPath + @"\" + strLog, lstLog);
      }
    }

    private static string getTime(bool isLogEntry) {
      string strTime = string.Empty;
      DateTime dtNow = DateTime.Now;

      if (isLogEntry) {
        strTime = dtNow.ToString("dd-MM-yyyy:HH-mm-ss => ");
      }
      else {
        // File names use a space where entries use a colon, which Windows forbids in file names.
        strTime = dtNow.ToString("dd-MM-yyyy HH-mm-ss");
      }

      return strTime;
    }
  }
}
