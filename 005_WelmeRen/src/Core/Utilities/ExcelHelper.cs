using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Documents;
using WelmeRen.Core.Misc;
using WelmeRen.Utils.Misc;

namespace WelmeRen.Core.Utilities
{
    /// <summary>
    /// For Excel interaction
    /// </summary>
    public sealed class ExcelHelper : IDisposable
    {
        private readonly string m_fileName;
        private readonly string m_sheetName;     // Current sheet, could be empty
        private int m_excelVersion;
        private dynamic m_excelapp;
        private dynamic m_workbooks;
        private dynamic m_workbook;

        private List<object> m_newAddedWorkbooks;
        private List<object> m_newAddedWorksheets;

        /// <summary>
        /// Gets whether Excel is installed on local machine.
        /// </summary>
        public static bool ExcelInstalled
        {
            get
            {
                // The result is null when the ProgID is not registered, without starting Excel.
                return (Type.GetTypeFromProgID("Excel.Application") != null);
            }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public ExcelHelper() :
            this(null, null)
        {
            // Nothing here
        }

        /// <summary>
        /// Specifies the instance of Excel to start the object for
        /// </summary>
        /// <param name="fileName">The file name of the workbook to be open</param>
        public ExcelHelper(string fileName) :
            this(fileName, null)
        {
            // Nothing here
        }

        /// <summary>
        /// Specifies the instance of Excel to start the object for
        /// </summary>
        /// <param name="fileName">The file name of the workbook to be open</param>
        /// <param name="sheetName">The sheet name to use</param>
        public ExcelHelper(string fileName, string sheetName)
        {
            m_fileName = fileName;
            m_sheetName = sheetName;

            InitExcel();
        }

        /// <summary>
        /// Give access to the Excel application
        /// </summary>
        public dynamic ExcelApplication
        {
            get { return m_excelapp; }
        }

        /// <summary>
        /// Cleanup
        /// </summary>
        public void Dispose()
        {
            ExitExcel();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Prepare and initiate Excel
        /// </summary>
        private void InitExcel()
        {
            // Excel calls run under en-US so numbers and names are read the same way regardless of
            // the thread's culture.
            using (var switcher = new CurrentCultureSwitcher("en-US"))
            {
                GC.Collect();
                // Start a new workbook in Excel.
                var et = Type.GetTypeFromProgID("Excel.Application");
                m_excelapp = Activator.CreateInstance(et);
                m_newAddedWorkbooks = new List<object>();
                m_newAddedWorksheets = new List<object>();
                m_workbooks = m_excelapp.Workbooks;
                // With alerts off, closing or overwriting files never blocks on a dialog,
                // including SaveAs in DumpDataTableToExcel when the target already exists.
                m_excelapp.DisplayAlerts = false;
                // The version string is parsed under en-US so the dot is the decimal separator.
                // The cast then truncates, for example "16.0" becomes 16.
                m_excelVersion = (int)float.Parse((string)m_excelapp.Version);
            }
        }

        /// <summary>
        /// Cleanup after ourselves
        /// </summary>
        private void ExitExcel()
        {
            using (var switcher = new CurrentCultureSwitcher("en-US"))
            {
                // Added workbooks are closed without saving and released before Workbooks.Close
                // and Quit. Worksheets are only released because they close with their workbook.
                m_newAddedWorkbooks.ForEach(workbook =>
                {
                    ((dynamic)workbook).Close(false);
                    ReleaseCOM(ref workbook);
                });

                m_newAddedWorksheets.ForEach(sheet =>
                {
                    ReleaseCOM(ref sheet);
                });

                // Check whether or not Excel is still around
                if (m_workbooks != null)
                {
                    m_workbooks.Close();
                }

                // Check whether or not Excel is still around
                if (m_excelapp != null)
                {
                    m_excelapp.Quit();
                }

                ReleaseCOM(ref m_workbooks);
                ReleaseCOM(ref m_excelapp);
            }

            // Two collect-and-wait passes let finalizers run for wrappers that were never released
            // explicitly, such as the temporaries from Cells[m, n]. The second pass catches
            // objects freed by the first.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Open a workbook
        /// </summary>
        public void OpenWorkbook()
        {
            object[] args;

            // Version 9 receives 13 positional arguments and every other version receives 15. Only
            // the file name and slot 2 are ever given real values.
            switch (m_excelVersion)
            {
                case 9: // office 2000
                    args = new object[13];
                    break;
                case 10:
                case 11:
                case 12:
                    args = new object[15];
                    break;
                default:
                    args = new object[15];
                    break;
            }

            args[0] = m_fileName;
            for (var i = 1; i < args.Length; ++i)
            {
                args[i] = Type.Missing;
            }

            // The third positional parameter of Workbooks.Open is ReadOnly, so false opens the
            // file writable, which ImportXmlWithXmlMap needs for its Save. Type.Missing in the
            // other slots leaves Excel's defaults.
            args[2] = false;

            using (var switcher = new CurrentCultureSwitcher("en-US"))
            {
                // Open the workbook.
                m_workbook = InvokeMethod(m_workbooks, "Open", args);
            }
        }

        /// <summary>
        /// Close the workbook
        /// </summary>
        public void CloseWorkbook()
        {
            m_workbook.Close();
        }

        /// <summary>
        /// Create a new workbook
        /// </summary>
        /// <returns>A workbook object</returns>
        public dynamic AddWorkbook()
        {
            // Tracking the workbook lets ExitExcel close it unsaved and release it.
            dynamic newWorkBook = m_workbooks.Add();
            m_newAddedWorkbooks.Add(newWorkBook);
            return newWorkBook;
        }

        /// <summary>
        /// Create a new worksheet for the given workbook with the given worksheet name
        /// </summary>
        /// <param name="workBook">The workbook</param>
        /// <param name="sheetName">The sheet name</param>
        /// <returns>Return a worksheet object</returns>
        public dynamic AddWorksheet(dynamic workBook, string sheetName)
        {
            // A blank or null name keeps the name Excel assigns to the new sheet.
            dynamic newWorkSheet = workBook.Worksheets.Add();
            if (!string.IsNullOrEmpty(sheetName))
            {
                newWorkSheet.Name = sheetName;
            }

            m_newAddedWorksheets.Add(newWorkSheet);
            return newWorkSheet;
        }

        /// <summary>
        /// Get the default value of file extension
        /// </summary>
        /// <returns>"xls" or "xlsx"</returns>
        public string GetDefaultExcelFileExtension()
        {
            // Example: "11.0" gives 11 and ".xls", while "12.0" gives ".xlsx". The returned value
            // includes the leading dot.
            int indexOfDot = m_excelapp.Version.IndexOf('.');
            var versionNumber = m_excelapp.Version.Substring(0, indexOfDot);
            int versionValue = int.Parse(versionNumber, CultureInfo.GetCultureInfo("en-US"));

            // Less than Office 2007 version
            return versionValue < 12 ? ".xls" : ".xlsx";
        }

        /// <summary>
        /// Save as an xml file with schema
        /// </summary>
        /// <param name="xmlFile">The XML file path</param>
        /// <param name="xmlMapName">The XML map name</param>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "xml", Justification = "Special name")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Special name")]
        public void SaveasXml(string xmlFile, string xmlMapName)
        {
            using (var switcher = new CurrentCultureSwitcher("en-US"))
            {
                m_excelapp.StatusBar = "Ready";
                // UserControl false keeps the instance under program control rather than the
                // user's.
                m_excelapp.UserControl = false;

                m_workbook.SaveAsXMLData(xmlFile, GetXmlMap(xmlMapName));

                m_excelapp.Visible = false;
            }
        }

        /// <summary>
        /// Imports map with specified xml map name and xml file
        /// </summary>
        /// <param name="xmlFile">The XML file path</param>
        /// <param name="xmlMapName">The XML map name</param>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "xml", Justification = "Special class")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Special class")]
        public void ImportXmlWithXmlMap(string xmlFile, string xmlMapName)
        {
            using (var switcher = new CurrentCultureSwitcher("en-US"))
            {
                m_excelapp.StatusBar = "Ready";
                m_excelapp.UserControl = false;
                var xmlMap = GetXmlMap(xmlMapName);
                // Overwrite is true, so imported data replaces what the mapped ranges hold instead
                // of being appended. Save then writes it to the opened file.
                xmlMap.Import(xmlFile, true);
                m_excelapp.Visible = false;
                m_workbook.Save();
            }
        }

        /// <summary>
        /// Load the specified excel file into a data table
        /// </summary>
        /// <returns>Return generated data table</returns>
        public DataTable LoadDataTableFromExcel()
        {
            // OpenWorkbook must have run, and a sheet name must have been given to the
            // constructor.
            if (m_workbook == null)
            {
                throw new ArgumentNullException("m_workbook");
            }

            if (string.IsNullOrWhiteSpace(m_sheetName))
            {
                throw new ArgumentNullException("m_sheetName");
            }

            DataTable dataTable = new DataTable();

            dynamic sheets = m_workbook.Worksheets;
            dynamic tableSource = sheets[m_sheetName];
            // UsedRange need not start at A1. Cells indexes are 1-based and relative to the range,
            // and its first row is taken as the header.
            dynamic tableRange = tableSource.UsedRange;
            var rows = (int)tableRange.Rows.Count;
            var columns = (int)tableRange.Columns.Count;
            // If there is only a header row or nothing at all, the returned table has no columns
            // and no rows.
            if (columns == 0 || rows < 2)
            {
                // No contents at all or only column headers
                return dataTable;
            }

            var columnNames = GetColumnNames(tableRange);

            // Copy values into the data table
            for (var m = 2; m <= rows; ++m)
            {
                DataRow dataRow = dataTable.NewRow();
                for (var n = 1; n <= columns; ++n)
                {
                    if (tableRange.Cells[m, n] == null)
                    {
                        throw new InvalidProgramException("Invalid spreadsheet.");
                    }

                    object value = tableRange.Cells[m, n].Value;
                    // Column types come from the first data row only: DateTime, double, or string
                    // for anything else, including an empty cell. A later value that cannot
                    // convert to that type makes the row assignment throw.
                    if (m == 2)
                    {
                        string columnName = columnNames[n - 1];
                        if (value is DateTime)
                        {
                            DataTableUtil.AddColumn(dataTable, columnName, typeof(DateTime));
                        }
                        else if (value is double)
                        {
                            DataTableUtil.AddColumn(dataTable, columnName, typeof(double));
                        }
                        else
                        {
                            DataTableUtil.AddColumn(dataTable, columnName, typeof(string));
                        }
                    }

                    // Empty cells stay DBNull.
                    if (value != null)
                    {
                        dataRow[n - 1] = value;
                    }
                }

                dataTable.Rows.Add(dataRow);
            }

            return dataTable;
        }

        private List<string> GetColumnNames(dynamic tableRange)
        {
            List<string> columnNames = new List<string>();
            int columns = tableRange.Columns.Count;
            for (var i = 1; i <= columns; ++i)
            {
                if (tableRange.Cells[1, i] == null)
                {
                    throw new InvalidProgramException("Invalid spreadsheet.");
                }

                // Value2 reads headers without date conversion. The data cells below use Value, so
                // date cells arrive as DateTime rather than double.
                var cellValue = tableRange.Cells[1, i].Value2;
                string excelColumnName = (cellValue != null) ? cellValue.ToString() : null;
                // Every header cell must hold non-blank text, or the whole load fails.
                if (string.IsNullOrWhiteSpace(excelColumnName))
                {
                    throw new InvalidProgramException("Invalid spreadsheet.");
                }

                columnNames.Add(excelColumnName);
            }

            return columnNames;
        }

        /// <summary>
        /// Dump a given data table into the specified excel file
        /// </summary>
        /// <param name="dataSource"></param>
        public void DumpDataTableToExcel(DataTable dataSource)
        {
            // Zero rows is accepted, but a null table or one with no columns is not.
            if (dataSource == null || dataSource.Columns.Count == 0)
            {
                throw new ArgumentNullException("dataSource");
            }

            if (string.IsNullOrEmpty(m_fileName))
            {
                throw new ArgumentNullException("excelFileName");
            }

            var xWorkBook = AddWorkbook();
            var xWorkSheet = AddWorksheet(xWorkBook, m_sheetName);
            // column headings
            for (var i = 0; i < dataSource.Columns.Count; ++i)
            {
                DataColumn col = dataSource.Columns[i];
                xWorkSheet.Cells[1, i + 1] = col.ColumnName;
            }

            dynamic range = xWorkSheet.Cells[1, 1];
            range.EntireRow.Font.Bold = true;

            // Data starts at row 2 because row 1 holds the headings. A table with no rows still
            // writes its headings.
            for (var i = 0; i < dataSource.Rows.Count; ++i)
            {
                DataRow row = dataSource.Rows[i];
                for (var j = 0; j < dataSource.Columns.Count; ++j)
                {
                    var value = row[j];
                    if ((value is string) && HyperLinkParseUtil.ContainHyperLink(value.ToString()))
                    {
                        var paragraph = HyperLinkParseUtil.ProcessTextForURLs(value.ToString(), null, true);
                        var runs = paragraph.Inlines.OfType<Run>();
                        var hyperlinks = paragraph.Inlines.OfType<Hyperlink>();
                        // A cell becomes an Excel hyperlink only when its text is exactly one link
                        // with no other non-empty text. Text mixing words and a link, or holding
                        // two links, is written as plain text.
                        if (runs.Count(t => !string.IsNullOrEmpty(t.Text)) > 0 || hyperlinks.Count() > 1)
                        {
                            // normal cell value 
                            xWorkSheet.Cells[i + 2, j + 1] = value;
                        }
                        else
                        {
                            // there's a hyperlink
                            var hyperlink = hyperlinks.First();
                            var run = hyperlink.Inlines.First() as Run;
                            // The display text is the link's own text, or the address itself when
                            // that is empty.
                            string contentText = (run != null && !string.IsNullOrEmpty(run.Text)) ? run.Text : hyperlink.NavigateUri.ToString();
                            // Positional arguments are Anchor, Address, SubAddress, ScreenTip and
                            // TextToDisplay.
                            xWorkSheet.Hyperlinks.Add(xWorkSheet.Cells[i + 2, j + 1], hyperlink.NavigateUri.ToString(), Type.Missing, Type.Missing, contentText);
                        }
                    }
                    else
                    {
                        // normal cell value 
                        xWorkSheet.Cells[i + 2, j + 1] = value;
                    }
                }
            }

            xWorkBook.SaveAs(m_fileName);
        }

        /// <summary>
        /// Returns specified xml map
        /// </summary>
        /// <param name="xmlMapName">The XML map name</param>
        /// <returns></returns>
        private dynamic GetXmlMap(string xmlMapName)
        {
            using (var switcher = new CurrentCultureSwitcher("en-US"))
            {
                var maps = m_workbook.XmlMaps;
                var count = (int)maps.Count;
                for (int i = 1; i <= count; ++i)
                {
                    var mapItem = maps[i];
                    var name = (string)mapItem.Name;
                    // The match is case-insensitive and the first matching map wins. An unknown
                    // name throws ArgumentException.
                    if (name.Equals(xmlMapName, StringComparison.OrdinalIgnoreCase))
                    {
                        return mapItem;
                    }
                }

                throw new ArgumentException("xmlMapName");
            }
        }

        #region Utilities

        /// <summary>
        /// Call COM method
        /// </summary>
        /// <param name="obj">Object</param>
        /// <param name="sProperty">Property</param>
        /// <param name="args">Arguments</param>
        /// <returns>Return the method call result</returns>
        private static object InvokeMethod(object obj, string sProperty, params object[] args)
        {
            // Late binding passes the array as positional arguments, so Type.Missing entries act
            // as omitted optionals.
            return obj.GetType().InvokeMember(sProperty, BindingFlags.InvokeMethod, null, obj, args);
        }

        /// <summary>
        /// Release COM ojbect
        /// </summary>
        /// <param name="o">COM object</param>
        private static void ReleaseCOM(ref object o)
        {
            try
            {
                if (o != null)
                {
                    Marshal.ReleaseComObject(o);
                }
            }
            finally
            {
                // The reference is cleared in finally so that no stale wrapper is kept even if the
                // release throws.
                o = null;
            }
        }
        #endregion
    }
}
