/*
 * Turns an Excel workbook, read through EPPlus, into PLC variable data and generated code.
 * LoadXlsxFile fills the helper lists in a fixed order, then reads one sheet per class into infos,
 * with one entry per property per object. Any failure is reported through ErrorMsgbox and returns
 * false. Gen_CS and Gen_WS_Json only read that loaded state and XlsxFile, so they need a
 * successful load first. Gen_CS merges a generated property region into each class's kept source
 * file or writes a fresh skeleton. Gen_WS_Json writes the devices and addressed variables as
 * plcgroup.json, and both write into a Generated folder beside the workbook.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using Newtonsoft.Json;
using OfficeOpenXml;

namespace Autogen_WS
{
    public class DataInfos : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 生成器的进度条 0 表示从头开始不停走 100 表示完成了
        /// </summary>
        public double Progress { get; set; }

        /// <summary>
        /// Key/value sheet data; only the "版本" key is read, by Gen_WS_Json.
        /// </summary>
        OtherInfoList otherInfoList = new OtherInfoList();

        /// <summary>
        /// Every loaded property of every object, in load order; duplicate checks, Gen_CS and
        /// Gen_WS_Json all read it.
        /// </summary>
        List<WS_ItemInfo> infos = new List<WS_ItemInfo>();

        /// <summary>
        /// Device list, shared with analysisAddr and written out as the JSON device section.
        /// </summary>
        DeviceAddrList deviceAddrs = new DeviceAddrList();

        ClassList classList = new ClassList();

        AnalysisAddr analysisAddr = new AnalysisAddr();

        DevMapperRuleTable devMapperRuleTable = new DevMapperRuleTable();  

        /// <summary>
        /// The loads run in this order and stop at the first failure. XlsxFile is stored first
        /// because the later generation steps place their output beside it.
        /// </summary>
        public bool LoadXlsxFile(string xlsxFile)
        {
            XlsxFile = xlsxFile;

            if (!otherInfoList.Load(XlsxFile))
            {
                ErrorMsgbox?.Invoke("其它信息失败");
                return false;
            }

            if (!this.classList.Load(XlsxFile))
            {
                ErrorMsgbox?.Invoke("加载类表失败");
                return false;
            }

            if (!deviceAddrs.Load(XlsxFile))
            {
                ErrorMsgbox?.Invoke("加载地址失败");
                return false;
            }
            // The resolver gets the device list before its own Load runs, so this assignment must
            // stay ahead of that call.
            analysisAddr.deviceAddrs = deviceAddrs;

            if (!analysisAddr.Load(XlsxFile))
            {
                ErrorMsgbox?.Invoke("加载转换器失败");
                return false;
            }

            // LoadItemInfo shows its own messages, so none is added here.
            if (!LoadItemInfo(XlsxFile))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each reload starts from an empty list. Classes load in classList order, and the first
        /// class that fails stops the rest, leaving infos only partly filled.
        /// </summary>
        private bool LoadItemInfo(string xlsxfile)
        {
            this.infos.Clear();
            Progress = 0;
            for (int i = 0; i < classList.classInfos.Count; i++)
            {
                if (!LoadClassItemInfo(xlsxfile, classList.classInfos[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Columns are fixed: 2 description, 3 name, 4 type, 5 scale, 7 current state, and 8 onward
        /// register addresses. Row 1 holds headers.
        /// </summary>
        private bool LoadClassItemInfo(string xlsxfile, ClassInfo classInfo)
        {
            int colDescription = 2;
            int colName = 3;
            int colTypeName = 4;
            int colScale = 5;
            int colModbus = 6;
            int colCurrentState = 7;
            int colRegAddr = 8;
            // Number of array elements per row; it stays 0 for singletons, which read only column
            // 8.
            int regNums = 0;
            using (var ep = new ExcelPackage(new FileInfo(xlsxfile)))
            using (var sheet = ep.Workbook.Worksheets[classInfo.tableName])
            {
                if (sheet == null)
                {
                    ErrorMsgbox?.Invoke($"找不到表 {classInfo.tableName}");
                    return false;
                }
                //如果不是单例的话
                if (!classInfo.isSingleton)
                {
                    // Scans row 1 from column 8 until the first empty header and counts every
                    // header containing "HMI寄存器". For example, headers "HMI寄存器1", "HMI寄存器2", "备注"
                    // then a blank give regNums = 2. Addresses are later read from columns 8 to
                    // 8+regNums-1, so the counted headers line up with those columns only when
                    // they sit together starting at column 8.
                    int count = colRegAddr;
                    Regex regex = new Regex("HMI寄存器");
                    while (true)
                    {
                        var text = sheet.Cells[1, count].GetValue<string>();
                        if (string.IsNullOrEmpty(text))
                        {
                            break;
                        }
                        if(regex.IsMatch(text))
                        {
                            regNums++;
                        }
                        count++;
                    }
                    if (regNums < 1)
                    {
                        ErrorMsgbox?.Invoke($"\"HMI寄存器\" 找不到");
                        return false;
                    }
                }
                // Data starts at row 2, and the first row with an empty description ends the
                // sheet, so a blank row stops reading even if rows follow it.
                int row = 2;
                while (true)
                {
                    var ii = new WS_ItemInfo();
                    ii.propDescription = sheet.Cells[row, colDescription].GetValue<string>();
                    if (string.IsNullOrEmpty(ii.propDescription))
                    {
                        break;
                    }
                    ii.propName = sheet.Cells[row, colName].GetValue<string>();
                    if (string.IsNullOrEmpty(ii.propName))
                    {
                        ErrorMsgbox?.Invoke($"没有名称异常 描述={ii.propDescription}");
                        return false;
                    }
                    ii.typeName = sheet.Cells[row, colTypeName].GetValue<string>();
                    if (string.IsNullOrEmpty(ii.typeName))
                    {
                        ErrorMsgbox?.Invoke($"没有类型异常 描述={ii.propDescription}");
                        return false;
                    }
                    // An empty or unparsable scale leaves ii.scale at WS_ItemInfo's default.
                    // Parsing uses the current culture.
                    var scaleText = sheet.Cells[row, colScale].GetValue<string>();
                    if (!string.IsNullOrEmpty(scaleText))
                    {
                        if (double.TryParse(scaleText, out double scale))
                        {
                            ii.scale = scale;
                        }
                    }
                    var currentStateText = sheet.Cells[row, colCurrentState].GetValue<string>();                    
                    if (!string.IsNullOrEmpty(currentStateText))
                    {
                        // Matches an uppercase Y anywhere in the cell, so "Y" and "YES" set
                        // isError but "y" does not.
                        if (Regex.IsMatch(currentStateText, "Y"))
                        {
                            ii.isError = true;
                        }
                    }

                    // The trimmed values are the ones used by the duplicate checks and written
                    // into the generated code.
                    ii.propName = ii.propName.Trim();
                    ii.typeName = ii.typeName.Trim();
                    ii.propDescription = ii.propDescription.Trim();
                    // 如果是单例的话
                    if (classInfo.isSingleton)
                    {
                        ii.objectName = classInfo.objectName;
                        // The same property name on the same object is rejected across every class
                        // loaded so far, not just this sheet. The search scans the whole list for
                        // each row.
                        if (this.infos.Any(info => info.propName == ii.propName && info.objectName == ii.objectName))
                        {
                            ErrorMsgbox?.Invoke($"相同的属性名:{ii.propName} 对象:{ii.objectName} 描述:{ii.propDescription}");
                            return false;
                        }

                        // A blank address still adds the entry: it appears in the generated class
                        // but is skipped by Gen_WS_Json.
                        var regAddrText = sheet.Cells[row, colRegAddr].GetValue<string>();

                        if (!string.IsNullOrEmpty(regAddrText))
                        {
                            regAddrText = regAddrText.Trim();
                            if (!string.IsNullOrEmpty(regAddrText))
                            {
                                ii.regAddr = regAddrText;
                                // Resolve fills the device index, register type and Modbus address
                                // straight into the entry's fields.
                                if (!analysisAddr.Resolve(regAddrText, out ii.plcIndex, out ii.regType, out ii.mbAddr))
                                {
                                    ErrorMsgbox?.Invoke($"{regAddrText} 不能转换为modbus地址 描述:{ii.propDescription}");
                                    return false;
                                }
                            }
                        }
      
                        infos.Add(ii);

                        ii = ii.Clone();
                    }
                    else
                    {
                        for (int i = 0; i < regNums; i++)
                        {
                            // For example, objectName "Motor" and i = 1 give "Motor[1]".
                            // GetClassItemInfo depends on this form.
                            ii.objectName = $"{classInfo.objectName}[{i}]";
                            if (this.infos.Any(info => info.propName == ii.propName && info.objectName == ii.objectName))
                            {
                                ErrorMsgbox?.Invoke($"相同的属性名:{ii.propName} 对象:{ii.objectName} 描述:{ii.propDescription}");
                                return false;
                            }

                            // A blank cell leaves this index without an address.
                            ii.regAddr = null;
                            var regAddrText = sheet.Cells[row, colRegAddr + i].GetValue<string>();

                            if(!string.IsNullOrEmpty(regAddrText))
                            {
                                regAddrText = regAddrText.Trim();
                                if (!string.IsNullOrEmpty(regAddrText))
                                {
                                    ii.regAddr = regAddrText;
                                    if (!analysisAddr.Resolve(regAddrText, out ii.plcIndex, out ii.regType, out ii.mbAddr))
                                    {
                                        ErrorMsgbox?.Invoke($"{regAddrText} 不能转换为modbus地址 描述:{ii.propDescription}");
                                        return false;
                                    }
                                }
                            }

                            infos.Add(ii);

                            // Cloning gives the next index a fresh entry, so the one just stored
                            // is not edited. All but the address carry over from this index.
                            ii = ii.Clone();
                        }
                    }

                    // Progress climbs by one per row and drops back to 50 on reaching 100. With
                    // the reset to 100 after a sheet, the next class's first row takes it to 101
                    // and then 50, so only the end of a sheet shows 100.
                    row++;
                    Progress += 1;
                    if (Progress >= 100)
                        Progress = 50;
                }
            }
            Progress = 100;
            return true;
        }

        /// <summary>
        /// Builds one entry per property name for a class, and the first entry seen wins. For an
        /// array class, every element shares the name, type and description, so element [0] stands
        /// for all. For example, objectName "Motor" takes "Motor[0]" but not "MotorX[0]", because
        /// "[" must follow the name directly. Entries without an address are kept.
        /// </summary>
        Dictionary<string, WS_ItemInfo> GetClassItemInfo(ClassInfo classInfo)
        {
            var itemInfos = new Dictionary<string, WS_ItemInfo>();
            // 对象名相同就用，没有寄存器地址的也要输出

            if (classInfo.isSingleton)
            {
                foreach (var info in this.infos)
                {
                    if (info.objectName != classInfo.objectName)
                    {
                        continue;
                    }
                    if (itemInfos.ContainsKey(info.propName))
                    {
                        continue;
                    }
                    itemInfos.Add(info.propName, info);
                }
            }
            else
            {
                foreach (var info in this.infos)
                {
                    if (!info.objectName.StartsWith(classInfo.objectName + "["))
                    {
                        continue;
                    }
                    // The pattern is not anchored, so it only needs a bracketed number somewhere
                    // in the name.
                    if (!Regex.IsMatch(info.objectName, @"\[\d+\]"))
                    {
                        continue;
                    }
                    if (itemInfos.ContainsKey(info.propName))
                    {
                        continue;
                    }
                    itemInfos.Add(info.propName, info);
                }
            }

            return itemInfos;
        }

        /// <summary>
        /// 并非真正生成
        /// </summary>
        /// <param name="sw"></param>
        /// <param name="classInfo"></param>
        private void Gen_CS_Region(StreamWriter sw,ClassInfo classInfo)
        {
            // For each property it writes a doc comment, a Description attribute, IsError when
            // flagged, and an auto-property. The output starts with "#region 辅助代码生成", so a later
            // merge finds the marker again.
            var itemInfos = GetClassItemInfo(classInfo);

            sw.WriteLine("        #region 辅助代码生成");

            foreach (var item in itemInfos)
            {
                var info = item.Value;

                var indent = "        ";
                sw.WriteLine($"{indent}/// <summary>");
                sw.WriteLine($"{indent}/// {info.propDescription}");
                sw.WriteLine($"{indent}/// </summary>");
                sw.WriteLine($"{indent}[Description(\"{info.propDescription}\")]");
                // isError comes from a Y in the sheet's current-state column.
                if(info.isError)
                {
                    sw.WriteLine($"{indent}[IsError()]");
                }
                sw.WriteLine($"{indent}public {info.GetPropertyType()} {info.propName}{{ get; set; }}");
                sw.WriteLine();
            }
            sw.WriteLine("        #endregion");
        }

        /// <summary>
        /// 并非真正生成
        /// </summary>
        /// <param name="classInfo"></param>
        private void Gen_CS(ClassInfo classInfo)
        {
            // 0 找到开始点之前 1 在生成区域内 2 生成区域之后
            int flag = 0;
            // #region 嵌套层数
            var depth = 0;
            // Reads the hand-kept class from CSharpPath's folder, or beside the workbook, and writes
            // the merged result into Generated, so the source file is never overwritten.
            string genFile = Path.Combine(Path.GetDirectoryName(this.XlsxFile), "Generated", classInfo.className + ".cs");
            // The Generated folder is created on first use.
            if (!Directory.Exists(Path.GetDirectoryName(genFile)))
                Directory.CreateDirectory(Path.GetDirectoryName(genFile));
            // Overwrites any earlier output and writes UTF-8 with a byte order mark.
            StreamWriter swf = new StreamWriter(genFile, false, Encoding.UTF8);
            // Only the folder of the chosen file is used; the file name is always className.cs.
            string srcFile = Path.Combine(Path.GetDirectoryName(string.IsNullOrEmpty(CSharpPath) ? this.XlsxFile : CSharpPath), classInfo.className + ".cs");
            if (File.Exists(srcFile)) //找到原文件
            {
                StreamReader sr = new StreamReader(srcFile);
                while (!sr.EndOfStream)
                {
                    var line = sr.ReadLine();
                    if (flag == 0)
                    {
                        // If the marker never appears, the file is copied unchanged with no
                        // generated region. If its closing #endregion never comes, nothing after
                        // the marker is written.
                        if (line.Contains("#region 辅助代码生成"))
                        {
                            flag = 1;
                            depth = 1;
                        }
                        else
                        {
                            swf.WriteLine(line);
                        }
                    }
                    else if (flag == 1)
                    {
                        // "#endregion" does not contain "#region" as a substring, so this branch
                        // never catches a closing line.
                        if (line.Contains("#region"))
                        {
                            depth++;
                        }
                        else if (line.Contains("#endregion"))
                        {
                            depth--;
                            if (depth == 0)
                            {
                                Gen_CS_Region(swf, classInfo);
                                flag = 2;
                            }
                        }
                    }
                    else if (flag == 2)
                    {
                        swf.WriteLine(line);
                    }
                }
                sr.Close();
                swf.Flush();
                swf.Close();
            }
            else
            {
                ///创建新文件
                swf.WriteLine("using System.ComponentModel;");
                swf.WriteLine();
                swf.WriteLine("namespace XXX.Common");
                swf.WriteLine("{");
                swf.WriteLine($"    public class {classInfo.className} : INotifyPropertyChanged");
                swf.WriteLine("    {");
                swf.WriteLine($"        public {classInfo.className}()");
                swf.WriteLine("        {");
                swf.WriteLine();
                swf.WriteLine("        }");

                Gen_CS_Region(swf, classInfo);

                swf.WriteLine("        public event PropertyChangedEventHandler PropertyChanged;");
                swf.WriteLine("    }");
                swf.WriteLine("}");
                swf.Flush();
                swf.Close();
            }
        }

        /// <summary>
        /// Writes one file per class in classList order. It returns true unless a file operation
        /// throws, and that exception reaches the caller.
        /// </summary>
        public bool Gen_CS()
        {
            foreach (var classInfo in classList.classInfos)
            {
                Gen_CS(classInfo);
            }
            return true;
        }

        /// <summary>
        /// Devices keep deviceAddrs order, and variables keep load order. Only entries with a
        /// register address become variables, and the version is left unset when the "版本" key is
        /// missing.
        /// </summary>
        public bool Gen_WS_Json()
        {
            PLCGroup plcGroup = new PLCGroup();

            if(otherInfoList.otherInfos.ContainsKey("版本"))
            {
                plcGroup.Version = otherInfoList.otherInfos["版本"];
            }

            for (int i = 0; i < deviceAddrs.deviceAddrInfos.Count; i++)
            {
                string ep = this.deviceAddrs.deviceAddrInfos[i].ep;
                string plcName = this.deviceAddrs.deviceAddrInfos[i].plcName;
                plcGroup.Devices.Add(new PLCGroup.PLCDevice() { EP = ep, PlcName = plcName });
            }

            foreach (var info in this.infos)
            {
                if (string.IsNullOrEmpty(info.regAddr))
                {
                    continue;
                }
                plcGroup.Variables.Add(new PLCGroup.PLCVariable() { DeviceIndex = info.plcIndex, Mode = info.regType, Addr = info.mbAddr, Type = info.typeName, Scale = info.scale, OwnerName = info.objectName, PropertyName = info.propName, RegAddr = info.regAddr});
            }

            string jsonFile = Path.Combine(Path.GetDirectoryName(XlsxFile), "Generated", "plcgroup.json");
            if (!Directory.Exists(Path.GetDirectoryName(jsonFile)))
                Directory.CreateDirectory(Path.GetDirectoryName(jsonFile));

            string jsonText = JsonConvert.SerializeObject(plcGroup, Formatting.Indented);

            // Replaces any earlier plcgroup.json.
            File.WriteAllText(jsonFile, jsonText);

            return true;
        }

        /// <summary>
        /// Optional callback. With none set, failures only return false.
        /// </summary>
        public Action<string> ErrorMsgbox;

        /// <summary>
        /// The class file chosen in the window. The kept &lt;ClassName&gt;.cs files are read from its
        /// folder; when empty, from beside the workbook.
        /// </summary>
        public string CSharpPath;

        /// <summary>
        /// Set by LoadXlsxFile; both generators derive the Generated folder from it.
        /// </summary>
        private string XlsxFile;
    }
}
