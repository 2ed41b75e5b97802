/*
 * Holds the state behind the asset property dialog: the trimmed value being edited, a DataTable of
 * key parameters, and the expand state of the parameter panel with its button label. Changes are
 * reported through OnPropertyChanged, including CanExecuteOK, which depends on the value. Both
 * constructors store the parameter dictionary and then call LoadData to fill the table.
 */
using System.Collections.Generic;
using System.Data;
using System.Windows.Input;
using WelmeRen.Core.Properties;
using WelmeRen.Utils.Misc;
using WelmeRen.Utils.Wpf.MvvmFoundation;
using static WelmeRen.FactoryHost.Host;
using System.Globalization;

namespace WelmeRen.Core.Wpf.Controls
{
    public class AssetPropertyDialogViewModel : ObservableObject
    {
        private string m_value;
        Dictionary<string, FactoryParameter> m_parametersDict;
        public DataTable KeyParameters { get; set; }

        private bool m_isParameterExpanded;
        private string m_parameterButtonName = Resource.ParametersButtonName_Collapsed;


        /// <summary>
        /// This form leaves the value unset and takes the IsAutoCAD flag from the caller, while the
        /// value form always sets IsAutoCAD to false.
        /// </summary>
        public AssetPropertyDialogViewModel(string type, bool bIsAutoCAD = true, Dictionary<string, FactoryParameter> parametersDict = null)
        {
            IsAutoCAD = bIsAutoCAD;
            AssetPropertyType = type;
            m_parametersDict = parametersDict;
            LoadData();
        }

        public AssetPropertyDialogViewModel(string type, string value, Dictionary<string, FactoryParameter> parametersDict = null)
        {
            IsAutoCAD = false;
            AssetPropertyType = type;
            AssetPropertyValue = value;
            m_parametersDict = parametersDict;
            LoadData();
        }

        public void LoadData()
        {
            KeyParameters = new DataTable();
            // An invariant locale keeps the table's culture-dependent string handling the same on
            // every machine.
            KeyParameters.Locale = CultureInfo.InvariantCulture;
            KeyParameters.Columns.Add("ParameterName", typeof(string));
            KeyParameters.Columns.Add("FactoryName", typeof(string));
            KeyParameters.Columns.Add("ParameterValue", typeof(string));
            // With no dictionary the table keeps its three columns but has no rows, and
            // HasKeyParameter reports false.
            if (null == m_parametersDict)
                return;

            foreach (var item in m_parametersDict)
            {
                var row =  KeyParameters.NewRow();
                row["ParameterName"] = item.Key;
                // Null factory names and values are stored as empty strings, so the grid gets text
                // in every cell.
                row["FactoryName"] = item.Value.FactoryName != null ? item.Value.FactoryName : string.Empty;
                row["ParameterValue"] = item.Value.ParameterValue != null ? item.Value.ParameterValue : string.Empty;
                KeyParameters.Rows.Add(row);
            }

        }

        public string AssetPropertyType { get; set; }

        public string AssetPropertyValue
        {
            get
            {
                return m_value;
            }
            set
            {
                // The stored value is always trimmed, so leading and trailing spaces typed by the
                // user never reach the caller.
                m_value = value.Trim();
                OnPropertyChanged("AssetPropertyValue");
                // CanExecuteOK is computed from the value, so it is raised here as well for
                // bindings to refresh it.
                OnPropertyChanged("CanExecuteOK");
            }
        }

        public bool HasKeyParameter
        {
            get
            {
                if (null != m_parametersDict && 0 != m_parametersDict.Count)
                    return true;

                return false;
            }
        }

        public bool IsParameterExpanded
        {
            get
            {
                return m_isParameterExpanded;
            }
            set
            {
                m_isParameterExpanded = value;
                // The button label follows the expand state, and both properties are raised
                // because the label has no setter of its own.
                if (m_isParameterExpanded)
                    m_parameterButtonName = Resource.ParametersButtonName_Expanded;
                else
                    m_parameterButtonName = Resource.ParametersButtonName_Collapsed;

                OnPropertyChanged("IsParameterExpanded");
                OnPropertyChanged("ParametersButtonName");
            }
        }

        public string ParametersButtonName
        {
            get { return m_parameterButtonName; }
        }

        public bool CanExecuteOK
        {
            get
            {
                // OK is disabled only while the value equals the Resource_Property_Varies text.
                return AssetPropertyValue != Resource.Resource_Property_Varies;
            }
        }

        public bool IsAutoCAD { get; set; }

        public ICommand HelpCommand
        {
            get
            {
                // A new RelayCommand is created on every read; it has no CanExecute check and runs
                // the host's asset property help.
                return new RelayCommand(Help_Execute);
            }
        }

        private void Help_Execute()
        {
            HostApplicationUtility.AssetPropertyDoHelp();
        }
    }
}
