/*
 * Gathers the generated plcgroup.json from each matching table subdirectory of a source directory
 * and installs them under the target's plcgroups folder, replacing its old contents. Main pairs
 * each source directory with a target. PlcGroupInstallOne stages copies in a plcgroups folder
 * inside the source, deletes the target's plcgroups, copies the staged tree over with
 * CopyDirectory, then removes the staging folder.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PlcGroupInstall
{
    class Program
    {
        static void Main(string[] args)
        {
            Dictionary<string, string> tasks = new Dictionary<string, string>();

            // The key is the source directory, resolved against the working directory; the value
            // is the install target.
            tasks.Add("称重", @"../Project.FLY.Weight/FLY.Weight.UI.Server/bin/Debug/Gage1");

            foreach (var task in tasks)
            {
                PlcGroupInstallOne(task.Key, task.Value);
            }
        }

        private static void PlcGroupInstallOne(string plcgroupDirPath, string targetPath)
        {
            string tempDir = Path.Combine(plcgroupDirPath, "plcgroups");
            // Clearing old staging output keeps stale tables from being installed and lets the
            // later File.Copy run without overwrite.
            if (Directory.Exists(tempDir)) Directory.Delete(tempDir, true);

            var plcgroupDirInfo = new DirectoryInfo(plcgroupDirPath);

            if (!plcgroupDirInfo.Exists)
            {
                throw new Exception("不存在 " + plcgroupDirPath);
            }

            foreach (var item in plcgroupDirInfo.GetDirectories("设备连接变量表_*"))
            {
                var sourceFile = Path.Combine(item.FullName, "Generated", "plcgroup.json");

                // A missing json throws before the target is deleted, so the old install survives.
                if (!File.Exists(sourceFile))
                {
                    throw new Exception("不存在 " + sourceFile);
                }

                // Each table keeps its folder name, giving
                // plcgroups/<table>/Generated/plcgroup.json.
                var dir = Path.Combine(tempDir, item.Name, "Generated");

                Directory.CreateDirectory(dir);
                File.Copy(sourceFile, Path.Combine(dir, "plcgroup.json"));
            }

            targetPath = Path.Combine(targetPath, "plcgroups");
            if (Directory.Exists(targetPath)) Directory.Delete(targetPath, true);

            // With no table the staging directory is empty, so the target ends up empty too.
            Directory.CreateDirectory(tempDir);
            CopyDirectory(tempDir, targetPath);

            Directory.Delete(tempDir, true);
        }

        /// <summary>
        /// Recursively mirrors files and subdirectories, overwriting existing files and creating
        /// folders as needed.
        /// </summary>
        private static void CopyDirectory(string sourceDirPath, string saveDirPath)
        {
            if (!Directory.Exists(saveDirPath))
            {
                Directory.CreateDirectory(saveDirPath);
            }

            var files = Directory.GetFiles(sourceDirPath);
            foreach (var filePath in files)
            {
                string filename = Path.Combine(saveDirPath, Path.GetFileName(filePath));
                File.Copy(filePath, filename, true);
            }
            var dirs = Directory.GetDirectories(sourceDirPath);
            foreach (var dir in dirs)
            {
                CopyDirectory(dir, Path.Combine(saveDirPath, Path.GetFileName(dir)));
            }
        }
    }
}
