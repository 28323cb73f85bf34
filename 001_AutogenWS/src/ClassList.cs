/*
 * Reads the class table from the "类表" sheet into classInfos, one ClassInfo per row, starting at
 * row 2. Reading stops at the first row whose class name is empty. It fails if the sheet is
 * missing, if a listed row lacks a table name or object name, or if no rows were read.
 */
using System.Collections.Generic;

namespace Autogen_WS {
    public class ClassList {
        public List<ClassInfo> classInfos = new List<ClassInfo>();

        public bool Load(string xlsxfile) {
            classInfos.Clear();

            int colClassName = 1;
            int colTableName = 2;
            int colSingleton = 3;
            int colObjectName = 4;

            using (var excelPackage = new OfficeOpenXml.ExcelPackage(new System.IO.FileInfo(xlsxfile))) {
                using (var ws = excelPackage.Workbook.Worksheets["类表"]) {
                    if (ws == null) return false;
                    int startLine = 2;
                    // The counter starts one row early because it is incremented at the top of the
                    // loop, so the first row read is row 2.
                    int line = startLine - 1;
                    while (true) {
                        line++;

                        ClassInfo ci = new ClassInfo();
                        ci.className = ws.Cells[line, colClassName].GetValue<string>();
                        ci.tableName = ws.Cells[line, colTableName].GetValue<string>();
                        
                        string sing = ws.Cells[line, colSingleton].GetValue<string>();
                        if (!string.IsNullOrEmpty(sing)) {
                            // This is a case-sensitive substring test: "Y" or "YES" marks a
                            // singleton, while "y" or "N" leaves the default false.
                            if (System.Text.RegularExpressions.Regex.IsMatch(sing, "Y")) {
                                ci.isSingleton = true;
                            }
                        }
                        ci.objectName = ws.Cells[line, colObjectName].GetValue<string>();
                        
                        // The end test runs only after every cell of the row has been read, and
                        // any rows after the first blank class name are ignored.
                        if (string.IsNullOrEmpty(ci.className)) break;
                        // On failure, classInfos keeps the rows that were added before this one.
                        if (string.IsNullOrEmpty(ci.tableName)) return false;
                        if (string.IsNullOrEmpty(ci.objectName)) return false;

                        classInfos.Add(ci);

                    }
                } // using (var ws...

            }

            // A sheet with no data rows counts as a failed load.
            if (classInfos.Count == 0) return false;

            return true;
        }

    }
}
