/*
 * A WPF window lets the user pick the workbook and, optionally, a kept class file. The run button
 * loads the workbook and generates output on a background task, generating C# only when
 * IsCreateCSharp is set and the JSON every time. The window binds to itself for the path fields
 * and to DataInfos for the rest. Load errors come back on the worker thread and are posted to the
 * UI thread.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using OfficeOpenXml;

namespace Autogen_WS
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        public MainWindow()
        {            
            InitializeComponent();
            this.di = new DataInfos();
            // The callback fires on the worker thread, so the message box is posted to the
            // dispatcher. The worker does not wait for it to close.
            di.ErrorMsgbox = (msg) =>
            {
                this.Dispatcher.BeginInvoke(new Action<string>((string _msg) =>
                {
                    MessageBox.Show(_msg);
                }), msg);
            };
            // The window shows DataInfos, while grid_mainwindow binds to this window's path and
            // checkbox properties.
            this.DataContext = di;
            this.grid_mainwindow.DataContext = this;
        }

        DataInfos di;

        private string _xlsxPath;

        private string _csharpPath;

        private bool _isCreateCSharp;

        public event PropertyChangedEventHandler PropertyChanged;

        public string XlsxPath
        {
            get { return _xlsxPath; }
            set
            {
                // An unchanged value raises no notification; the comparison is ordinal.
                if (string.Equals(_xlsxPath, value, StringComparison.Ordinal)) return;

                _xlsxPath = value;
                this.NotifyPropertyChanged("XlsxPath");
            }
        }

        public string CSharpPath
        {
            get { return _csharpPath; }
            set
            {
                if (string.Equals(_csharpPath, value, StringComparison.Ordinal)) return;

                _csharpPath = value;
                this.NotifyPropertyChanged("CSharpPath");
            }
        }

        public bool IsCreateCSharp
        {
            get { return _isCreateCSharp; }
            set
            {
                if (_isCreateCSharp == value) return;

                _isCreateCSharp = value;
                this.NotifyPropertyChanged("IsCreateCSharp");
            }
        }

        /// <summary>
        /// The FileInfo constructor throws on a null, empty or malformed path, which is treated as
        /// "nothing chosen".
        /// </summary>
        private async void button1_Click(object sender, RoutedEventArgs e)
        {
            FileInfo fi = null;
            try
            {
                fi = new FileInfo(XlsxPath);
            }
            catch
            {
                MessageBox.Show("请选择文件....", "Error");
                return;
            }
            if (!fi.Exists)
            {
                MessageBox.Show("文件不存在！", "Error");
                return;
            }
            // Loading and generation run off the UI thread so the window keeps showing progress.
            // XlsxPath, IsCreateCSharp and CSharpPath are read from that thread.
            bool ret = await Task.Factory.StartNew(() =>
            {
                if (!di.LoadXlsxFile(XlsxPath)) return false;
                if(IsCreateCSharp)
                {
                    // Only set when C# generation runs; DataInfos uses the folder of this file.
                    di.CSharpPath = CSharpPath;
                    if (!di.Gen_CS()) return false;
                }
                if (!di.Gen_WS_Json()) return false;
                return true;
            });

            // On false the reason was already shown through ErrorMsgbox. An exception inside the
            // task is rethrown by the await instead.
            if (ret)
            {
                MessageBox.Show($"完成");
            }
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        protected void NotifyPropertyChanged(String propertyname)
        {
            if (null != PropertyChanged)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }

        private void button3_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = "请选择HMI资源表";
            // Accepts both .xlsx and .xlsm workbooks.
            openFileDialog.Filter = "excel文件(*.xlsx,*xlsm)|*.xlsx;*.xlsm";
           if(openFileDialog.ShowDialog()==true)
            {
                XlsxPath = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// Only the chosen file's folder matters; each class is read from className.cs in that
        /// folder.
        /// </summary>
        private void button4_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = "请选择 WeightC.cs";
            openFileDialog.Filter = "cs文件(*.cs)|*.cs";
            if (openFileDialog.ShowDialog() == true)
            {
                CSharpPath = openFileDialog.FileName;
            }
        }
    }
}
