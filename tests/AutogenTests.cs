/*
 * Runs the DataInfos loader end to end against workbooks built in a private temp folder. Each test
 * takes the Sample sheets, may alter one cell or drop one sheet, and writes them with Save. It
 * then runs the loader and checks the files under Generated beside the workbook, or the single
 * message sent to ErrorMsgbox.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autogen_WS;
using Newtonsoft.Json.Linq;
using OfficeOpenXml;
using Xunit;

namespace Tests
{
    public class AutogenTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own uniquely named
        /// folder and the fixed HMI.xlsx name never collides; Dispose removes the folder
        /// recursively.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "autogen_" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose() => Directory.Delete(dir, true);

        /// <summary>
        /// A valid workbook: a singleton class WeightC (object Obj) and an array class ArrC whose
        /// sheet has two register columns (objects Arr[0] and Arr[1]).
        /// </summary>
        static Dictionary<string, string[][]> Sample() => new Dictionary<string, string[][]>
        {
            ["其它信息"] = new[] { new[] { "键", "值" }, new[] { "版本", "1.2" } },
            ["类表"] = new[]
            {
                new[] { "类名", "表名", "单例", "对象名" },
                new[] { "WeightC", "称重", "Y", "Obj" },
                new[] { "ArrC", "数组", "", "Arr" },
            },
            ["设备地址"] = new[]
            {
                new[] { "编号", "地址", "名称" },
                new[] { "1", "127.0.0.1:502", "主PLC" },
                new[] { "2", "127.0.0.1:503", "副PLC" },
            },
            ["地址格式"] = new[] { new[] { "格式", "设备", "类型", "地址" }, new[] { @"^(\d+)#([A-Z]+)(\w+)$", "1", "2", "3" } },
            ["地址段映射"] = new[]
            {
                new[] { "源", "目标", "起始", "进制" },
                new[] { "D", "[3区]", "100", "10" },
                new[] { "X", "[1区]", "0x100", "8" },
            },
            ["称重"] = new[]
            {
                new[] { "序号", "描述", "名称", "类型", "比例", "modbus", "状态", "HMI寄存器" },
                new[] { "1", "重量", "Weight", "float", "0.1", "", "", "2#D20" },
                new[] { "2", "报警", "Alarm", "bool", "", "", "Y", "1#X17" },
                new[] { "3", "备注", "Note", "float", "", "", "", "" },
            },
            ["数组"] = new[]
            {
                new[] { "序号", "描述", "名称", "类型", "比例", "modbus", "状态", "HMI寄存器1", "HMI寄存器2" },
                new[] { "1", "速度", "Speed", "float", "", "", "", "2#D1", "2#D2" },
                new[] { "2", "方向", "Dir", "float", "", "", "", "2#D3", "" },
            },
        };

        string Save(Dictionary<string, string[][]> sheets)
        {
            var path = Path.Combine(dir, "HMI.xlsx");
            using (var ep = new ExcelPackage(new FileInfo(path)))
            {
                foreach (var sheet in sheets)
                {
                    var ws = ep.Workbook.Worksheets.Add(sheet.Key);
                    // Array indexes are zero-based but EPPlus cells are one-based; a null entry
                    // leaves its cell empty, which some theory cases use to blank a value.
                    for (int r = 0; r < sheet.Value.Length; r++)
                        for (int c = 0; c < sheet.Value[r].Length; c++)
                            ws.Cells[r + 1, c + 1].Value = sheet.Value[r][c];
                }
                ep.Save();
            }
            return path;
        }

        /// <summary>
        /// Runs the loader as MainWindow.button1_Click does and records what ErrorMsgbox reports.
        /// </summary>
        static bool Run(DataInfos di, string xlsx, bool createCSharp, List<string> errors)
        {
            // Messages are collected instead of shown, so tests can assert their exact text and
            // count.
            di.ErrorMsgbox = errors.Add;
            // Each step runs only if the previous one returned true; C# generation runs only when
            // createCSharp is set, and the JSON step's result is the return value.
            if (!di.LoadXlsxFile(xlsx)) return false;
            if (createCSharp && !di.Gen_CS()) return false;
            return di.Gen_WS_Json();
        }

        [Fact]
        public void VariableTableListsDevicesAndResolvedAddresses()
        {
            var di = new DataInfos();
            var raised = new List<string>();
            di.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
            var errors = new List<string>();

            Assert.True(Run(di, Save(Sample()), false, errors));
            Assert.Empty(errors);
            Assert.Contains("Progress", raised);
            Assert.Equal(100, di.Progress);

            // Output lands in a Generated folder next to the workbook, and Version comes from the
            // 版本 row of 其它信息.
            var json = JObject.Parse(File.ReadAllText(Path.Combine(dir, "Generated", "plcgroup.json")));
            Assert.Equal("1.2", (string)json["Version"]);
            Assert.Equal(new[] { "127.0.0.1:502/主PLC", "127.0.0.1:503/副PLC" },
                json["Devices"].Select(d => $"{d["EP"]}/{d["PlcName"]}"));
            // Worked example: 2#D20 is device 2 (DeviceIndex 1) in area D, mapped to [3区] from 100
            // in base 10, so 100 + 20 = 120 with Mode 3; 1#X17 reads 17 in base 8 as 15 and adds
            // 0x100 (256), giving 271 with Mode 1. An empty scale becomes 1, Note has no register
            // and is left out, and array entries go per property, each register column in turn.
            Assert.Equal(new[]
            {
                "Obj.Weight 1 3 120 0.1 2#D20",
                "Obj.Alarm 0 1 271 1 1#X17",
                "Arr[0].Speed 1 3 101 1 2#D1",
                "Arr[1].Speed 1 3 102 1 2#D2",
                "Arr[0].Dir 1 3 103 1 2#D3",
            }, json["Variables"].Select(v => $"{v["OwnerName"]}.{v["PropertyName"]} {v["DeviceIndex"]} {v["Mode"]} {v["Addr"]} {v["Scale"]} {v["RegAddr"]}"));
            Assert.Equal(new[] { "float", "bool", "float", "float", "float" }, json["Variables"].Select(v => (string)v["Type"]));
            // With createCSharp false, Gen_CS is never called, so no class file is written.
            Assert.False(File.Exists(Path.Combine(dir, "Generated", "WeightC.cs")));
        }

        [Fact]
        public void ClassesAreWrittenAsSkeletonOrMergedIntoTheKeptFile()
        {
            // The kept file is the one chosen in the window, away from the workbook.
            var kept = Path.Combine(Directory.CreateDirectory(Path.Combine(dir, "src")).FullName, "WeightC.cs");
            // The kept file holds generated code in the 辅助代码生成 region, including a nested region,
            // plus hand-written code outside it; only the outer region's body should be replaced.
            File.WriteAllLines(kept, new[]
            {
                "namespace Kept",
                "{",
                "    public class WeightC",
                "    {",
                "        #region 辅助代码生成",
                "        public int Old { get; set; }",
                "        #region 内层",
                "        public int Inner { get; set; }",
                "        #endregion",
                "        #endregion",
                "        public void HandWritten() { }",
                "    }",
                "}",
            });
            // A second array class whose object name starts with the first one's.
            var sheets = Sample();
            // ArrD's object Arr2 starts with ArrC's object name Arr, so ArrC's output must not
            // pick up Arr2's properties.
            sheets["类表"] = sheets["类表"].Append(new[] { "ArrD", "数组2", "", "Arr2" }).ToArray();
            // Reuses the 数组 header row, so the new sheet also has two register columns.
            sheets["数组2"] = new[] { sheets["数组"][0], new[] { "1", "液位", "Level", "float", "", "", "", "2#D5", "2#D6" } };
            var errors = new List<string>();

            // WeightC is expected to be merged into the kept file's text, while ArrC, having no
            // kept file, gets a fresh skeleton.
            Assert.True(Run(new DataInfos { CSharpPath = kept }, Save(sheets), true, errors));
            Assert.Empty(errors);

            var merged = File.ReadAllLines(Path.Combine(dir, "Generated", "WeightC.cs"));
            Assert.Equal(new[] { "namespace Kept", "{", "    public class WeightC", "    {", "        #region 辅助代码生成" }, merged.Take(5));
            Assert.Equal(new[] { "        #endregion", "        public void HandWritten() { }", "    }", "}" }, merged.Skip(merged.Length - 4));
            // Everything between the outer #region and its matching #endregion is dropped, so the
            // nested #endregion must not be taken as the end of the outer region.
            Assert.DoesNotContain(merged, l => l.Contains("Old") || l.Contains("Inner") || l.Contains("内层"));
            // The new body has one Description per row, IsError for rows marked Y under 状态, and
            // one auto-property per row, Note included even though it has no register.
            Assert.Equal(new[]
            {
                "        [Description(\"重量\")]",
                "        public float Weight{ get; set; }",
                "        [Description(\"报警\")]",
                "        [IsError()]",
                "        public bool Alarm{ get; set; }",
                "        [Description(\"备注\")]",
                "        public float Note{ get; set; }",
            }, merged.Where(l => l.Contains("[") || l.Contains("public") && l.Contains("get;")));

            var skeleton = File.ReadAllText(Path.Combine(dir, "Generated", "ArrC.cs"));
            Assert.Contains("public class ArrC : INotifyPropertyChanged", skeleton);
            Assert.Contains("/// 速度", skeleton);
            Assert.Contains("[Description(\"速度\")]", skeleton);
            // Speed appears once although the sheet gives it two register columns.
            Assert.Single(skeleton.Split('\n'), l => l.Contains("public float Speed{ get; set; }"));
            Assert.Contains("#region 辅助代码生成", skeleton);
            Assert.Contains("public event PropertyChangedEventHandler PropertyChanged;", skeleton);
            // Level belongs to ArrD, so its absence shows the two array classes are kept apart.
            Assert.DoesNotContain("Level", skeleton);
        }

        [Theory]
        [InlineData("类表", 2, 1, "", "加载类表失败")]
        [InlineData("设备地址", 2, 1, "", "加载地址失败")]
        [InlineData("地址段映射", 1, 1, "3区", "加载转换器失败")]
        [InlineData("地址段映射", 1, 1, null, "加载转换器失败")]
        [InlineData("地址段映射", 1, 2, null, "加载转换器失败")]
        [InlineData("称重", 1, 3, "", "没有类型异常 描述=重量")]
        [InlineData("称重", 1, 7, "D20", "D20 不能转换为modbus地址 描述:重量")]
        [InlineData("称重", 2, 7, "1#X18", "1#X18 不能转换为modbus地址 描述:报警")]
        [InlineData("数组", 0, 7, "", "\"HMI寄存器\" 找不到")]
        [InlineData("称重", 2, 2, "Weight", "相同的属性名:Weight 对象:Obj 描述:报警")]
        public void LoadErrorsStopTheLoadAndAreReported(string sheet, int row, int col, string value, string message)
        {
            var sheets = Sample();
            // Each case changes one cell by row and column index. 1#X18 fails because 8 is not a
            // digit in X's base-8 mapping, D20 fails because the address format needs a device
            // number and #, and blanking the first HMI寄存器 header in 数组 is reported as that column
            // not found.
            sheets[sheet][row][col] = value;
            var errors = new List<string>();

            Assert.False(new DataInfos { ErrorMsgbox = errors.Add }.LoadXlsxFile(Save(sheets)));
            // Exactly one message is expected, so loading stops at the first error.
            Assert.Equal(new[] { message }, errors);
        }

        [Theory]
        [InlineData("类表", "加载类表失败")]
        [InlineData("设备地址", "加载地址失败")]
        [InlineData("地址段映射", "加载转换器失败")]
        [InlineData("称重", "找不到表 称重")]
        public void AMissingSheetStopsTheLoadAndIsReported(string sheet, string message)
        {
            var sheets = Sample();
            // Removing 称重 leaves its 类表 entry with no sheet, which is reported by name.
            sheets.Remove(sheet);
            var errors = new List<string>();

            Assert.False(new DataInfos { ErrorMsgbox = errors.Add }.LoadXlsxFile(Save(sheets)));
            Assert.Equal(new[] { message }, errors);
        }
    }
}
