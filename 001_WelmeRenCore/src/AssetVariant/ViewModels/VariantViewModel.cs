/*
 * Wraps a Variant for row-by-row editing, holding its name, ID, default and verified flags and a
 * parameter dictionary, and raising change notifications. Validation goes through IDataErrorInfo:
 * the indexer checks one column name, either "VariantName" or "Parameters[key]". Error runs that
 * check over the name and every parameter key and joins the messages, and IsValid adds a check
 * that parameters exist and are filled. Editing snapshots a copy on BeginEdit and copies it back
 * on CancelEdit. Name uniqueness is delegated to Parent when one is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.AssetVariant.Utilities;
using WelmeRen.Core.Properties;
using WelmeRen.Utils.Wpf.MvvmFoundation;

namespace WelmeRen.Core.AssetVariant.ViewModels
{
    public class VariantViewModel : ObservableObject, IDataErrorInfo, IEditableObject
    {
        public VariantViewModel()
        {
            // Only this constructor creates a fresh ID; the other two take the ID from their
            // source.
            _VariantId = Guid.NewGuid();
        }

        public VariantViewModel(Variant variant)
        {
            VariantName = variant.VariantName;
            ID = variant.ID;
            IsDefault = variant.IsDefault;
            IsVerified = variant.IsVerified;

            foreach (var parameter in variant.Parameters)
                Parameters.Add(parameter.Key, parameter.Value.Value);
        }

        public VariantViewModel(VariantViewModel others)
        {
            CopyData(others);
        }

        /// <summary>
        /// Parameters is cleared first, so a restore also drops keys added during the edit. Parent
        /// is not copied, and value objects are shared by reference rather than cloned.
        /// </summary>
        private void CopyData(VariantViewModel variant)
        {
            VariantName = variant.VariantName;
            ID = variant.ID;
            IsDefault = variant.IsDefault;
            IsVerified = variant.IsVerified;
            Parameters.Clear();
            foreach (var parameter in variant.Parameters)
                Parameters.Add(parameter.Key, parameter.Value);
        }

        public VariantsTableViewModel Parent
        {
            get; set;
        }

        private string _VariantName;
        public string VariantName
        {
            get {return _VariantName; }
            // Raises the notification under the same constant the indexer validates, so bound
            // views re-query the name's error.
            set { _VariantName = value; OnPropertyChanged(VariantNameColumnName); }
        }
        private Guid _VariantId;
        public Guid ID
        {
            get { return _VariantId; }
            set { _VariantId = value; }
        }

        private readonly Dictionary<string, object> _parameterList = new Dictionary<string, object>();
        public Dictionary<string, object> Parameters
        {
            get { return _parameterList; }
        }

        private bool _isDefault;
        public bool IsDefault
        {
            get { return _isDefault; }
            set { _isDefault = value; OnPropertyChanged(nameof(IsDefault)); }
        }

        private bool _isVerified;
        public bool IsVerified
        {
            get { return _isVerified; }
            set { _isVerified = value; OnPropertyChanged(nameof(IsVerified)); }
        }

        public bool IsValid
        {
            get
            {
                if (!string.IsNullOrEmpty(this.Error))
                {
                    return false;
                }
                else if (Parameters.Count == 0 || Parameters.Keys.Any(v => Parameters[v] == null || string.IsNullOrEmpty((string)Parameters[v])))
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Track changes
        /// </summary>
        private bool inEdit;
        /// <summary>
        /// cache the original value for rollback
        /// </summary>
        private VariantViewModel backup;

        public void BeginEdit()
        {
            // Repeated BeginEdit calls keep the first snapshot until EndEdit or CancelEdit.
            if (!inEdit)
            {
                backup = new VariantViewModel(this);
                inEdit = true;
            }
        }

        public void CancelEdit()
        {
            if (inEdit && backup != null)
            {
                // The property setters used by CopyData raise change notifications, so bound views
                // refresh on rollback.
                this.CopyData(backup);
                inEdit = false;
            }
        }

        public void EndEdit()
        {
            if (inEdit)
            {
                // Committing just drops the snapshot, because edits were already applied to this
                // instance.
                backup = null;
                inEdit = false;
            }
        }

        public string Error
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                AddToErrors(VariantNameColumnName, sb);

                // Each key is checked under the same "Parameters[key]" form the indexer parses.
                // Each non-empty message goes on its own line, and the result is an empty string
                // when everything passes.
                foreach (KeyValuePair<string, object> pair in Parameters)
                {
                    string paramColumn = ParametersColumnNamePrefix + pair.Key + ParametersColumnNameSuffix;
                    AddToErrors(paramColumn, sb);
                }

                return sb.ToString();
            }
        }

        private void AddToErrors(string columnName, StringBuilder sb)
        {
            string error = this[columnName];
            if (!string.IsNullOrEmpty(error))
                sb.AppendLine(error);
        }

        private const string VariantNameColumnName = "VariantName";
        private const string ParametersColumnNamePrefix = "Parameters[";
        private const string ParametersColumnNameSuffix = "]";

        public string this[string columnName]
        {
            get
            {
                // Unknown column names and valid values leave this null, which IDataErrorInfo
                // treats as no error.
                string message = null;
                if (columnName == VariantNameColumnName)
                {
                    string msg;
                    if (!IsValidVariantName(out msg))
                        message = msg;
                }
                else if (columnName.StartsWith(ParametersColumnNamePrefix, StringComparison.Ordinal))
                {
                    // For "Parameters[Width]" (length 17), startIndex is 11 and endIndex is 16, so
                    // Substring(11, 5) yields "Width". The last character is dropped whatever it
                    // is.
                    int startIndex = ParametersColumnNamePrefix.Length;
                    int endIndex = columnName.Length - 1;
                    string parameterName = columnName.Substring(startIndex, endIndex - startIndex);
                    try
                    {
                        // A key not present in Parameters produces no message.
                        if (Parameters.ContainsKey(parameterName))
                        {
                            // Null or empty values get the missing message. Only non-empty values
                            // reach the helper, which is called with null as its third argument.
                            if (Parameters[parameterName] == null || string.IsNullOrEmpty(Parameters[parameterName].ToString()))
                            {
                                message = string.Format(CultureInfo.CurrentCulture, Resource.Variants_Validation_Parameter_Missing, parameterName);
                            }
                            else if (!AssetVariantsHelper.ValidateVariantKeyParameterValue(parameterName, Parameters[parameterName], null))
                            {
                                message = string.Format(CultureInfo.CurrentCulture, Resource.Variants_Validation_Parameter_InValid, parameterName);
                            }
                        }
                    }
                    catch (System.Runtime.InteropServices.COMException)
                    {
                        // A COMException raised while validating is reported as an invalid value
                        // rather than propagated.
                        message = string.Format(CultureInfo.CurrentCulture, Resource.Variants_Validation_Parameter_InValid, parameterName);
                    }
                }

                return message;
            }
        }

        private static string GetParameterColumnName(string parameterName)
        {
            return ParametersColumnNamePrefix + parameterName + ParametersColumnNameSuffix;
        }

        /// <summary>
        /// Characters rejected in variant names, including the space.
        /// </summary>
        private static readonly char[] InvalidVariantNameChars = { '\\', '<', '>', '/', '?', '\"', ':', ';', '*', '|', ',', '=', '`', ' ' };
        private bool IsValidVariantName(out string message)
        {
            // Checks run in order (missing, then illegal characters, then uniqueness), and the
            // first failure supplies the message.
            if (string.IsNullOrEmpty(VariantName))
            {
                message = Resource.Variants_Validation_Variant_Name_Missing;
                return false;
            }

            if (VariantName.IndexOfAny(InvalidVariantNameChars) >= 0)
            {
                // The message lists every rejected character separated by spaces.
                var invalidChars = string.Join(" ", InvalidVariantNameChars);
                message = string.Format(CultureInfo.CurrentCulture, Resource.Variants_Validation_Variant_Name_Invalid, invalidChars);
                return false;
            }

            // Uniqueness is checked only when the row belongs to a table. Detached instances, such
            // as the edit backup, skip it.
            if (Parent != null)
            {
                if (!Parent.IsUniqueVariantName(this))
                {
                    message = Resource.Variants_Validation_Variant_Name_IsNOTUnique;
                    return false;
                }
            }

            message = string.Empty;
            return true;
        }
    }
}
