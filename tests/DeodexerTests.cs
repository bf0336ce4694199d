/*
 * Runs the deodexing steps end to end against a throwaway ROM tree built by Rom. The steps covered
 * are decoding boot.oat into dex images, turning the odex files of apps, private apps and
 * framework jars into classes.dex entries inside their archives, the codes and messages returned
 * by failing steps, and writing the log. Each test opens a Rom in a using block, and Rom empties
 * ToolPaths.WORKING_PATH when it is created and again when it is disposed. Most tests decode
 * boot.oat before touching any app.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

// The jobs share the program's working folder beside the test assembly.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LorlaTec.Tests
{
    public class DeodexerTests
    {
        /// <summary>
        /// These are device paths stored as location records in boot.oat. Rom.Dex also uses each
        /// one as the tag after its dex header, so comparing bytes shows which image landed where.
        /// </summary>
        private const string FrameworkJar = "/system/framework/framework.jar";
        /// <summary>
        /// The ":classes2.dex" suffix marks the second dex image of framework.jar within the same
        /// boot.oat.
        /// </summary>
        private const string FrameworkClasses2 = "/system/framework/framework.jar:classes2.dex";
        private const string CoreLibart = "/system/framework/core-libart.jar";

        [Fact]
        public void AppWithApkButNoOdexIsACopyError()
        {
            using (var rom = new Rom())
            {
                // The apk exists but there is no arm folder and no odex beside it.
                rom.Archive("app/Clock/Clock.apk");

                int code = DeOdexer.DeodexApp(new DirectoryInfo(rom["app/Clock"]));

                // Code 1 is the code that GetDeodexMessage turns into "Copy Error".
                Assert.Equal(1, code);
                Assert.Equal("Copy Error", DeOdexer.GetDeodexMessage(code));
            }
        }

        [Fact]
        public void JavaIsFound()
        {
            Assert.True(JarRunner.CheckJava());
        }

        [Fact]
        public void BootOatDecodesEachDexImageUnderItsLocationName()
        {
            using (var rom = new Rom())
            {
                rom.DecodeBootOat(CoreLibart, FrameworkJar, FrameworkClasses2);

                // The expected file names follow the location:
                // "/system/framework/framework.jar:classes2.dex" becomes framework-classes2.dex in
                // the dex folder, while core-libart.dex goes to the odex folder instead.
                Assert.Equal(Rom.Dex(FrameworkJar), File.ReadAllBytes(Path.Combine(ToolPaths.BOOT_OAT_DEX_PATH, "framework.dex")));
                Assert.Equal(Rom.Dex(FrameworkClasses2), File.ReadAllBytes(Path.Combine(ToolPaths.BOOT_OAT_DEX_PATH, "framework-classes2.dex")));
                Assert.Equal(Rom.Dex(CoreLibart), File.ReadAllBytes(Path.Combine(ToolPaths.BOOT_OAT_ODEX_PATH, "core-libart.dex")));
            }
        }

        [Fact]
        public void BootOatWithoutDexImageFailsToDecode()
        {
            using (var rom = new Rom())
            {
                // These bytes carry neither the oat header nor a dex image.
                rom.Write("framework/arm/boot.oat", new byte[0x200]);
                // Copying only moves the file, so it succeeds here; only the decode step rejects
                // the content.
                Assert.True(FileOperations.CopyBootOat(new FileInfo(rom["framework/arm/boot.oat"])));

                Assert.False(JarRunner.DecodeBootOat());
            }
        }

        [Fact]
        public void SystemAppWithCompressedOdexGetsClassesDex()
        {
            using (var rom = new Rom())
            {
                rom.DecodeBootOat(FrameworkJar);
                string apk = rom.Archive("app/Clock/Clock.apk");
                // Xz writes Clock.odex and then compresses it to Clock.odex.xz. Its single image
                // is tagged with the apk's device path, which the check on classes.dex relies on.
                rom.Xz("app/Clock/arm/Clock.odex.xz", Rom.Oat("/system/app/Clock/Clock.apk"));
                // With no arm folder, NoOdex is not expected from GetAllApps, which is why Single
                // must find only Clock.
                rom.Archive("app/NoOdex/NoOdex.apk");

                DirectoryInfo app = FileOperations.GetAllApps(new DirectoryInfo(rom["app"])).Single();

                Assert.Equal(0, DeOdexer.DeodexApp(app));
                Assert.Equal(Rom.Dex("/system/app/Clock/Clock.apk"), Rom.Entry(apk, "classes.dex"));
                // After a successful run the arm folder is expected to be gone.
                Assert.False(Directory.Exists(rom["app/Clock/arm"]));
            }
        }

        [Fact]
        public void PrivateAppWithPlainOdexGetsClassesDex()
        {
            using (var rom = new Rom())
            {
                rom.DecodeBootOat(FrameworkJar);
                string apk = rom.Archive("priv-app/Settings/Settings.apk");
                rom.Write("priv-app/Settings/arm/Settings.odex", Rom.Oat("/system/priv-app/Settings/Settings.apk"));

                string arm64Apk = rom.Archive("priv-app/Phone/Phone.apk");
                // Phone keeps its odex under arm64, so GetAllApps is expected to list only
                // Settings.
                rom.Write("priv-app/Phone/arm64/Phone.odex", Rom.Oat("/system/priv-app/Phone/Phone.apk"));

                DirectoryInfo app = FileOperations.GetAllApps(new DirectoryInfo(rom["priv-app"])).Single();

                Assert.Equal(0, DeOdexer.DeodexApp(app));
                Assert.Equal(Rom.Dex("/system/priv-app/Settings/Settings.apk"), Rom.Entry(apk, "classes.dex"));
                Assert.False(Directory.Exists(rom["priv-app/Settings/arm"]));
                // With no arm folder the old apk is still replaced.
                Assert.Equal(0, DeOdexer.DeodexApp(new DirectoryInfo(rom["priv-app/Phone"])));
                Assert.Equal(Rom.Dex("/system/priv-app/Phone/Phone.apk"), Rom.Entry(arm64Apk, "classes.dex"));
            }
        }

        [Fact]
        public void FrameworkJarWithCompressedOdexGetsClassesDex()
        {
            using (var rom = new Rom())
            {
                rom.DecodeBootOat(FrameworkJar);
                string jar = rom.Archive("framework/ext.jar");
                string odex = rom.Xz("framework/arm/ext.odex.xz", Rom.Oat("/system/framework/ext.jar"));

                // Each framework app comes back as an array of files; ext.jar is the only one
                // expected here.
                FileInfo[] app = FileOperations.GetAllFrameworkApps(new DirectoryInfo(rom["framework"])).Single();

                Assert.Equal(0, DeOdexer.DeodexFrameworkApp(app));
                Assert.Equal(Rom.Dex("/system/framework/ext.jar"), Rom.Entry(jar, "classes.dex"));
                // The compressed odex is expected to be deleted once its dex is in the jar.
                Assert.False(File.Exists(odex));
            }
        }

        [Fact]
        public void BootJarsTakeTheirDexFromBootOatAndFrameworkJarItsClasses2()
        {
            using (var rom = new Rom())
            {
                rom.DecodeBootOat(CoreLibart, FrameworkJar, FrameworkClasses2);
                string framework = rom.Archive("framework/framework.jar");
                string core = rom.Archive("framework/core-libart.jar");

                // As MainForm.DeOdexBootFrameworkApps and MainForm.DeodexClasses2 run them.
                var bootApps = FileOperations.GetAllBootFrameworkApps(new DirectoryInfo(rom["framework"]));
                // The two boot apps are framework.jar and core-libart.jar; both get their dex from
                // the decoded boot.oat.
                Assert.Equal(2, bootApps.Count);
                foreach (FileInfo[] app in bootApps)
                {
                    Assert.Equal(0, DeOdexer.DeodexBootFrameworkApp(app));
                    // The working folder for each app is keyed by its name without extension, such
                    // as "core-libart", and is cleared before the next app runs.
                    FileOperations.CleanWorkingFolderAppDirectory(Path.GetFileNameWithoutExtension(app[0].Name));
                }
                // The pair is the target jar followed by the decoded second image. framework.jar
                // receives it as classes2.dex.
                FileInfo[] classes2 = { new FileInfo(framework), new FileInfo(ToolPaths.BOOT_OAT_DEX_PATH + "\\framework-classes2.dex") };
                Assert.Equal(0, DeOdexer.DeodexClasses2(classes2));
                // DeleteBootOat is expected to remove the framework/arm folder, which the final
                // assert checks.
                Assert.True(FileOperations.DeleteBootOat(new DirectoryInfo(rom["framework"])));

                Assert.Equal(Rom.Dex(CoreLibart), Rom.Entry(core, "classes.dex"));
                Assert.Equal(Rom.Dex(FrameworkJar), Rom.Entry(framework, "classes.dex"));
                Assert.Equal(Rom.Dex(FrameworkClasses2), Rom.Entry(framework, "classes2.dex"));
                Assert.False(Directory.Exists(rom["framework/arm"]));
            }
        }

        [Fact]
        public void LogIsWrittenToTheDesktopFolder()
        {
            // A fresh folder per run ensures the log file counted below is the only file present.
            string desktop = Path.Combine(Path.GetTempPath(), "desktop-" + Guid.NewGuid().ToString("N"));
            // The previous value is kept so the finally block can restore it.
            string before = Environment.GetEnvironmentVariable("XDG_DESKTOP_DIR");
            Directory.CreateDirectory(desktop);
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", desktop);
            try
            {
                Logger.Log("1 of 1 - Clock - SUCCESS");
                Logger.WriteLog();

                string log = Directory.GetFiles(desktop).Single();
                // The file name carries the time of writing as two-digit, two-digit and four-digit
                // groups, then hours, minutes and seconds joined by hyphens.
                Assert.Matches(@"^DeodexLog - \d\d-\d\d-\d{4} \d\d-\d\d-\d\d\.txt$", Path.GetFileName(log));
                // Each log line starts with its timestamp followed by " => " and then the logged
                // text.
                Assert.Matches(@"^\d\d-\d\d-\d{4}:\d\d-\d\d-\d\d => 1 of 1 - Clock - SUCCESS$", File.ReadAllLines(log).Last());
                // Deleting this log lets Single below find only the log from the failed run.
                File.Delete(log);

                // A run that threw still ends with its error in the list and in the log.
                using (var form = new MainForm())
                {
                    form.Show();
                    // The private completion handler is called through reflection with event args
                    // that carry an error, just as a worker that threw would report it.
                    typeof(MainForm).GetMethod("backgroundDeOdexWorker_RunWorkerCompleted", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(form, new object[] { null, new RunWorkerCompletedEventArgs(null, new IOException("Disk full"), false) });
                }
                // The error message is expected after "Deodexing Failed - ".
                Assert.EndsWith("=> Deodexing Failed - Disk full", File.ReadAllLines(Directory.GetFiles(desktop).Single()).Last());
            }
            finally
            {
                // Restoring the variable and deleting the folder happen even when an assert fails.
                Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", before);
                Directory.Delete(desktop, true);
            }
        }

        [Fact]
        public void AFailedStepGivesItsCodeAndLeavesTheAppAsItWas()
        {
            using (var rom = new Rom())
            {
                rom.DecodeBootOat(FrameworkJar);
                rom.Archive("app/NotXz/NotXz.apk");
                // These three bytes are not an xz stream, so unzipping fails first.
                rom.Write("app/NotXz/arm/NotXz.odex.xz", new byte[] { 1, 2, 3 });
                string noDexApk = rom.Archive("app/NoDex/NoDex.apk");
                // This is a valid xz stream whose content holds no oat header or dex image, so the
                // step after unzipping is the one that fails.
                rom.Xz("app/NoDex/arm/NoDex.odex.xz", new byte[0x100]);

                int notXz = DeOdexer.DeodexApp(new DirectoryInfo(rom["app/NotXz"]));
                int noDex = DeOdexer.DeodexApp(new DirectoryInfo(rom["app/NoDex"]));

                Assert.Equal("Odex Unzip Failed", DeOdexer.GetDeodexMessage(notXz));
                Assert.Equal("Oat2Dex Conversion Failed", DeOdexer.GetDeodexMessage(noDex));
                // The apk still holds only its manifest, and no classes.dex was added.
                Assert.Equal(new[] { "META-INF/MANIFEST.MF" }, Rom.Entries(noDexApk));
                // The compressed odex stays in place after the failure.
                Assert.True(File.Exists(rom["app/NoDex/arm/NoDex.odex.xz"]));
            }
        }
    }
}
