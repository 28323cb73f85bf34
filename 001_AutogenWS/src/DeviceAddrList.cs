/*
 * Reads the device table from the "设备地址" sheet into deviceAddrInfos, starting at row 2 and
 * stopping at the first empty device number. The position of each entry in the list is the device
 * index that AnalysisAddr.Resolve returns. A blank communication address fails the load, while the
 * display name may be empty. An empty table or a missing sheet also fails.
 */
using System.Collections.Generic;

namespace Autogen_WS {
    /// <summary>
    /// EP设备地址表
    /// </summary>
    public class DeviceAddrList {
        /// <summary>
        /// 设备地址格式
        /// </summary>
        public List<DeviceAddrInfo> deviceAddrInfos = new List<DeviceAddrInfo>();

        public bool Load(string xlsxfile) {
            deviceAddrInfos.Clear();
            int colPLCNo = 1;       //  下位机编号
            int colAddr = 2;       //  下位机通讯地址
            int colPLCName = 3;      //  下位机名称(显示用)

            using (var excelPackage = new OfficeOpenXml.ExcelPackage(new System.IO.FileInfo(xlsxfile))) {
                using (var ws = excelPackage.Workbook.Worksheets["设备地址"]) {
                    if (ws == null) return false;
                    int startLine = 2;
                    // The counter is incremented at the top of the loop, so reading begins at row
                    // 2.
                    int line = startLine - 1;
                    while (true) {
                        line++;

                        DeviceAddrInfo info = new DeviceAddrInfo();
                        info.plcNo = ws.Cells[line, colPLCNo].GetValue<string>();
                        info.ep = ws.Cells[line, colAddr].GetValue<string>();
                        info.plcName = ws.Cells[line, colPLCName].GetValue<string>();

                        // This test follows reading all three cells. A blank device number ends
                        // the list, and later rows are ignored.
                        if (string.IsNullOrEmpty(info.plcNo)) break;
                        // Rows already added stay in deviceAddrInfos when this check fails.
                        if (string.IsNullOrEmpty(info.ep)) return false;

                        deviceAddrInfos.Add(info);

                    }
                } // using (var ws...

            }

            // At least one device row is required.
            if (deviceAddrInfos.Count == 0) return false;

            return true;
        }

    }

    /// <summary>
    /// EP地址类
    /// </summary>
    public class DeviceAddrInfo {
        /// <summary>
        /// PLC编号
        /// </summary>
        public string plcNo;

        /// <summary>
        /// 通讯地址
        /// </summary>
        public string ep;

        /// <summary>
        /// PLC名称
        /// </summary>
        public string plcName;
    }



}
