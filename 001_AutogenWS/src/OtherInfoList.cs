/*
 * Loads optional key/value text pairs from the "其它信息" sheet into otherInfos, column 1 as key and
 * column 2 as value, from row 2 until the first blank key. Unlike the other sheet loaders, a
 * missing sheet is a success and leaves the dictionary empty.
 */
using System.Collections.Generic;

namespace Autogen_WS 
{
    /// <summary>
    /// 其它信息
    /// </summary>
    public class OtherInfoList
    {
        /// <summary>
        /// 信息列表
        /// </summary>
        public Dictionary<string, string> otherInfos = new Dictionary<string, string>();

        public bool Load(string xlsxfile)
        {
            otherInfos.Clear();

            int colInfoID = 1;
            int colInfo = 2;
            

            using (var excelPackage = new OfficeOpenXml.ExcelPackage(new System.IO.FileInfo(xlsxfile)))
            {
                using (var ws = excelPackage.Workbook.Worksheets["其它信息"])
                {
                    // A workbook without this sheet is accepted, and otherInfos stays cleared.
                    if (ws == null) return true;

                    int startLine = 2;
                    int line = startLine - 1;
                    while (true)
                    {
                        line++;

                        string key = ws.Cells[line, colInfoID].GetValue<string>();
                        string value = ws.Cells[line, colInfo].GetValue<string>();
                        

                        if (string.IsNullOrEmpty(key)) break;
                        // A key with no value fails the load, and pairs added before it remain in
                        // the dictionary.
                        if (string.IsNullOrEmpty(value)) return false;

                        // Dictionary.Add throws ArgumentException on a repeated key, so each key
                        // must appear only once in the sheet.
                        otherInfos.Add(key, value);
                        

                    }
                } // using (var ws...

            }

            return true;
        }


    }
}
