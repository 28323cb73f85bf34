/*
 * Holds the address-segment mapping read from the "地址段映射" sheet, which is used to turn a PLC
 * register type into a target type, a start address and a number base. Load reads rows from row 2
 * until the first empty source-type cell. For each row it takes the digit inside a "[n区]" tag as
 * VarType, parses the start address as hex or decimal, and parses the base as an integer. Any
 * malformed row makes the whole load fail, and an empty table fails as well.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Autogen_WS {
    /// <summary>
    /// 设备地址映射表中一条记录
    /// </summary>
    public class DevMapperRule {
        /// <summary>
        /// 源PLC的类型，如X,Y等表示PLC某区地址
        /// </summary>
        public string PLCVarType;

        /// <summary>
        /// 目标类型，如X
        /// </summary>
        public string VarType;

        /// <summary>
        /// 映射后地址
        /// </summary>
        public int Addr1st;

        /// <summary>
        /// PLC地址的表示方式，10进制或16进制
        /// </summary>
        public int FromBase;
    }

    /// <summary>
    /// 设备地址映射表
    /// </summary>
    public class DevMapperRuleTable {
        /// <summary>
        /// 设备地址映射表
        /// </summary>
        public List<DevMapperRule> Tables = new List<DevMapperRule>();

        /// <summary>
        /// 导入表
        /// </summary>
        /// <param name="xlsxfile"></param>
        /// <returns></returns>
        public bool Load(string xlsxfile) {
            Tables.Clear();

            int colPLCVarType = 1;
            int colVarType = 2;
            int col1st = 3;
            int colFromBase = 4;
            // This captures the single digit 0, 1, 3 or 4 from text such as "[3区]", and that digit
            // becomes VarType. The tag may appear anywhere in the cell.
            Regex vtexp = new Regex(@"\[(0|1|3|4)区\]");

            using (var excelPackage = new OfficeOpenXml.ExcelPackage(new System.IO.FileInfo(xlsxfile))) {
                using (var ws = excelPackage.Workbook.Worksheets["地址段映射"]) {
                    if (ws == null) return false;
                    // The counter is pre-incremented, so the first data row is 2, below the header
                    // row.
                    int line = 1;
                    while (true) {
                        line++;
                        DevMapperRule rule = new DevMapperRule();

                        string srcVarType = ws.Cells[line, colPLCVarType].GetValue<string>();
                        string dstVarType = ws.Cells[line, colVarType].GetValue<string>();
                        string tx = ws.Cells[line, col1st].GetValue<string>();
                        string fromBase = ws.Cells[line, colFromBase].GetValue<string>();

                        // The end check runs after all four cells have been read. A blank source
                        // type ends the table, and later rows are skipped.
                        if (string.IsNullOrEmpty(srcVarType)) break;
                        rule.PLCVarType = srcVarType;
                        int itx;

                        // A null target cell is turned into an empty string, which fails the match
                        // and aborts the load.
                        var vtMatch = vtexp.Match(dstVarType ?? "");
                        if (!vtMatch.Success) return false;
                        rule.VarType = vtMatch.Groups[1].Value;

                        Regex hexexp = new Regex(@"0x([0-9a-fA-F]+)");
                        var hexMatch = hexexp.Match(tx ?? "");
                        // Example: "0x1F" captures "1F" and parses to 31. Text without a 0x prefix
                        // is parsed as plain decimal, so "31" also gives 31.
                        if (hexMatch.Success) {
                            tx = hexMatch.Groups[1].Value;
                            if (!int.TryParse(tx, System.Globalization.NumberStyles.HexNumber, null, out itx)) return false;
                        } else {
                            if (!int.TryParse(tx, out itx)) return false;
                        }

                        rule.Addr1st = itx;

                        // Only an integer is required here. Resolve later passes it to
                        // Convert.ToInt32, which accepts only 2, 8, 10 or 16; with any other base
                        // the address does not resolve.
                        if (!int.TryParse(fromBase, out itx)) return false;
                        rule.FromBase = itx;

                        // If a row fails partway through the load, Tables keeps the rows added
                        // before it.
                        Tables.Add(rule);
                    }
                } // using (var ws...
            }
            // A sheet that has only a header row is treated as a failed load.
            if (Tables.Count == 0) return false;

            return true;
        }
    }

}
