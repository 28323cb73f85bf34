/*
 * Launches the built PlcGroupInstall program as a separate process against a temp folder tree.
 * Layout fills work/称重 with tables and puts an old table in the target plcgroups folder, Run
 * starts the program from work, and Installed lists the target afterwards. A complete set of
 * tables must replace the target, while a table without plcgroup.json must fail and leave the
 * target as it was.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    public class PlcGroupInstallTests : IDisposable
    {
        readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "install_" + Guid.NewGuid().ToString("N"))).FullName;

        string Work => Path.Combine(root, "work");

        string Target => Path.Combine(root, "Project.FLY.Weight", "FLY.Weight.UI.Server", "bin", "Debug", "Gage1", "plcgroups");

        public void Dispose() => Directory.Delete(root, true);

        /// <summary>
        /// Lays out 称重/ with the given tables, each holding its plcgroup.json unless the name
        /// ends in "!", and a target whose plcgroups holds an older table.
        /// </summary>
        void Layout(params string[] tables)
        {
            Directory.CreateDirectory(Path.Combine(Work, "称重"));
            foreach (var table in tables)
            {
                // The ! is stripped from the folder name, so both A and B! get folders, but only A
                // gets a plcgroup.json holding its own name as Version.
                var generated = Directory.CreateDirectory(Path.Combine(Work, "称重", "设备连接变量表_" + table.TrimEnd('!'), "Generated")).FullName;
                if (!table.EndsWith("!"))
                    File.WriteAllText(Path.Combine(generated, "plcgroup.json"), "{\"Version\":\"" + table + "\"}");
            }
            // A successful install must remove this table, and a failed one must keep it.
            Directory.CreateDirectory(Path.Combine(Target, "设备连接变量表_Old"));
        }

        /// <summary>
        /// Starts the built program as its users do, from the folder that holds 称重/.
        /// </summary>
        int Run()
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "PlcGroupInstall.dll"))
            {
                WorkingDirectory = Work,
                RedirectStandardError = true,
            };
            using (var process = Process.Start(start))
            {
                // Standard error is read to the end before waiting so the child cannot block on a
                // full pipe; only the exit code is used.
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Sorted so the assertions do not depend on enumeration order.
        /// </summary>
        string[] Installed() => Directory.GetDirectories(Target).Select(Path.GetFileName).OrderBy(n => n).ToArray();

        [Fact]
        public void TablesReplaceTheTargetPlcgroups()
        {
            Layout("A", "B");

            Assert.Equal(0, Run());
            Assert.Equal(new[] { "设备连接变量表_A", "设备连接变量表_B" }, Installed());
            Assert.Equal("{\"Version\":\"B\"}", File.ReadAllText(Path.Combine(Target, "设备连接变量表_B", "Generated", "plcgroup.json")));
        }

        [Fact]
        public void NoTableLeavesAnEmptyTarget()
        {
            Layout();

            Assert.Equal(0, Run());
            Assert.Empty(Installed());
        }

        [Fact]
        public void TableWithoutPlcgroupJsonFailsAndLeavesTheTarget()
        {
            Layout("A", "B!");

            Assert.NotEqual(0, Run());
            // The complete table A must not be installed either when another table lacks its file.
            Assert.Equal(new[] { "设备连接变量表_Old" }, Installed());
        }
    }
}
