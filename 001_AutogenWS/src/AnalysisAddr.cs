/*
 * Loads an address format and mapping rules from a workbook, then splits a tag's register address
 * into a device index, a register type and a numeric offset. Load reads one regex and three
 * capture-group indexes from the "地址格式" sheet, then fills devMapperRuleTable from the same file.
 * Resolve matches the address with that regex and looks up the device-name group in deviceAddrs.
 * It maps the register-type group through the first matching rule, then parses the address group
 * in the rule's base and adds the rule's start address. Load must succeed and deviceAddrs must be
 * assigned before Resolve is called.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Autogen_WS {
    /// <summary>
    /// 解析标签中的寄存器地址，获取PLC名称、寄存器类型、偏移地址
    /// </summary>
    public class AnalysisAddr {
        /// <summary>
        /// Filled by Load from the "地址段映射" sheet of the same workbook; Resolve reads the rule type,
        /// number base and start address from it.
        /// </summary>
        DevMapperRuleTable devMapperRuleTable = new DevMapperRuleTable();

        /// <summary>
        /// Not filled by this class. It must be assigned before Resolve runs, and the position of a
        /// device in its list is what Resolve returns as plc_index.
        /// </summary>
        public DeviceAddrList deviceAddrs;
        
        string regexPattern = null;
        /// <summary>
        /// These three values are indexes into Match.Groups, where 0 is the whole match and 1
        /// onward are the pattern's capture groups.
        /// </summary>
        int groupIdxOfDeviceName = 0;
        int groupIdxOfRegType = 0;
        int groupIdxOfAddr = 0;

        public bool Load(string xlsxfile) {
            int colRegex = 1;
            int colDevNameIdx = 2;
            int colRegTypeIdx = 3;
            int colAddrIdx = 4;

            using (var excelPackage = new OfficeOpenXml.ExcelPackage(new System.IO.FileInfo(xlsxfile))) {
                using (var ws = excelPackage.Workbook.Worksheets["地址格式"]) {
                    // Only row 2 is read, so the sheet holds a single format definition below a
                    // header row.
                    int line = 2;
                    try {
                        regexPattern = ws.Cells[line, colRegex].Value.ToString();

                        string tx;
                        tx = ws.Cells[line, colDevNameIdx].Value.ToString();
                        groupIdxOfDeviceName = int.Parse(tx);
                        tx = ws.Cells[line, colRegTypeIdx].Value.ToString();
                        groupIdxOfRegType = int.Parse(tx);
                        tx = ws.Cells[line, colAddrIdx].Value.ToString();
                        groupIdxOfAddr = int.Parse(tx);
                    } catch {
                        // A missing sheet, an empty cell (null Value) or a non-integer group index
                        // all end up here, so Load reports failure instead of throwing.
                        return false;
                    }
                }    
            }

            if (!devMapperRuleTable.Load(xlsxfile)) return false;
            
            return true;
        }

        /// <summary>
        /// 输入标签中的寄存器地址，解析PLC名称、寄存器类型以及偏移地址
        /// </summary>
        /// <param name="plc_addr"></param>
        /// <param name="plc_index">返回PLC编号</param>
        /// <param name="type">返回寄存器类型</param>
        /// <param name="addr">返回偏移值</param>
        /// <returns>是否解析成功</returns>
        public bool Resolve(string plc_addr, out int plc_index, out string type, out int addr) {
            type = null;
            addr = 0;
            plc_index = -1;

            // If no pattern has been loaded, the empty regex matches every input.
            Regex reg = new Regex(regexPattern != null ? regexPattern : "");
            var gc = reg.Match(plc_addr);
            if (!gc.Success) return false;

            string plc_name = gc.Groups[groupIdxOfDeviceName].Value;
            // Device names are compared exactly, and with duplicate plcNo values the first entry
            // wins.
            plc_index = deviceAddrs.deviceAddrInfos.FindIndex(info => info.plcNo == plc_name);
            if (plc_index == -1) return false;

            string plc_vt = gc.Groups[groupIdxOfRegType].Value;

            var gd = from _rule in devMapperRuleTable.Tables where _rule.PLCVarType == plc_vt select _rule;
            if (gd.Count() == 0) return false;

            // When several rules share the same PLCVarType, only the first one in sheet order is
            // used.
            DevMapperRule rule = gd.First();

            type = rule.VarType;

            string _addr = gc.Groups[groupIdxOfAddr].Value;
            // Digits that don't fit the base, or a FromBase other than 2, 8, 10 or 16, make the
            // address unresolvable.
            int uiaddr;
            try {
                uiaddr = Convert.ToInt32(_addr, rule.FromBase);
            } catch {
                return false;
            }
            // Example: with FromBase 16, Addr1st 100 and address text "1A", uiaddr is 26 and addr
            // becomes 126.
            addr = uiaddr + rule.Addr1st;

            return true;
        }

    }
}
