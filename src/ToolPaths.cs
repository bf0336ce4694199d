using System;
using System.IO;

namespace LorlaTec
{
    public static class ToolPaths
    {
        /// <summary>
        /// "&lt;exe folder&gt;\tools"; the tools sit next to the executable. BaseDirectory may or
        /// may not end with a separator (a test host's does not), so the names are combined.
        /// </summary>
        public static String TOOLS_PATH = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tools");
        public static String WORKING_PATH = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "working");

        public static String SEVENZIP_PATH = TOOLS_PATH + "\\7za.exe";
        public static String OAT2DEXJAR_PATH = TOOLS_PATH + "\\oat2dex.jar";

        public static String BOOT_OAT_PATH = WORKING_PATH + "\\boot\\boot.oat";
        public static String BOOT_OAT_ODEX_PATH = WORKING_PATH + "\\boot\\odex";
        public static String BOOT_OAT_DEX_PATH = WORKING_PATH + "\\boot\\dex";

        /// <summary>
        /// Formatted with the app name, e.g. "Foo" gives working\Foo; {0} may repeat, so
        /// UNZIP_OUT_PATH gives working\Foo\Foo.odex.
        /// </summary>
        public static String UNZIP_ODEX_IN_FOLDER = WORKING_PATH + "\\{0}";
        public static String UNZIP_OUT_PATH = WORKING_PATH + "\\{0}\\{0}.odex";
        public static String TEMP_DEX_PATH = WORKING_PATH + "\\{0}\\{0}.dex";
        public static String CLASSES_DEX_PATH = WORKING_PATH + "\\{0}\\classes.dex";
        public static String FRAMEWORK_CLASSES2_DEX_PATH = WORKING_PATH + "\\{0}\\framework-classes2.dex";
        public static String CLASSES2_DEX_PATH = WORKING_PATH + "\\{0}\\classes2.dex";
        public static String WORKING_APK_PATH = WORKING_PATH + "\\{0}\\{0}.apk";
        public static String WORKING_JAR_PATH = WORKING_PATH + "\\{0}\\{0}.jar";
    }
}
