/*
 * Backs an editable table of asset variants: rows are VariantViewModel objects, columns are key
 * parameters of the current Inventor document, and the result is exported as Variant objects. The
 * constructor loads the key parameters, exposes them through Parameters, and creates the row and
 * column collections with their ListCollectionView wrappers. Columns are added from
 * SelectedParameters through AddColumnCommand, which backfills every existing row. Predefined
 * variants arrive through LoadInitialVariants and AddPredefinedVariants, where the first accepted
 * variant decides the columns and numeric values are rewritten as expressions. GetVariantList
 * turns rows back into Variants. The view is told about column changes through
 * HandleColumnVisibility and about confirmation through HandleOK.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;

using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.AssetVariant.Objects;
using WelmeRen.Core.AssetVariant.Utilities;
using WelmeRen.Core.Main;
using WelmeRen.Core.Misc;
using WelmeRen.Core.Properties;
using WelmeRen.Core.Utilities;
using WelmeRen.Core.Wpf.Behaviors;
using WelmeRen.Utils.Wpf.MvvmFoundation;

using Inventor;

namespace WelmeRen.Core.AssetVariant.ViewModels
{
    public class VariantsTableViewModel : ObservableObject
    {
        #region Private Fields

        /// <summary>
        /// Backs ShowVariantHint, which is kept true exactly while there are no rows.
        /// </summary>
        private bool _showVariantHint;
        /// <summary>
        /// Source collection under the Variants view; its CollectionChanged event drives the hint.
        /// </summary>
        private ObservableCollection<VariantViewModel> _variants;
        /// <summary>
        /// Key parameters of the active document, filled once by LoadKeyParameters and searched by
        /// ParameterName when rows are filled or converted.
        /// </summary>
        private List<InventorParameter> _keyParameters;
        /// <summary>
        /// Mapped table columns under MappedColumns; a column is identified by its header string,
        /// and duplicates are prevented in AddColumn_Executed.
        /// </summary>
        private ObservableCollection<VariantsTableColumn> _mappedParameters;

        /// <summary>
        /// Selection collections are readonly, so the bound view and this class share the same
        /// instances for the object's lifetime; items in _selectedParameters are cast to
        /// InventorParameter by the column commands.
        /// </summary>
        private readonly ObservableCollection<object> _selectedParameters = new ObservableCollection<object>();
        private readonly ObservableCollection<object> _selectedColumns = new ObservableCollection<object>();
        private readonly ObservableCollection<object> _selectedRows = new ObservableCollection<object>();

        #endregion

        #region Commands

        /// <summary>
        /// Each read of a command property builds a new RelayCommand over the same private methods,
        /// so no state is kept in the command object itself.
        /// </summary>
        public ICommand AddColumnCommand
        {
            get
            {
                return new RelayCommand(AddColumn_Executed, AddColumn_CanExecute);
            }
        }

        public ICommand RemoveColumnCommand
        {
            get
            {
                return new RelayCommand(RemoveColumn_Executed, RemoveColumn_CanExecute);
            }
        }

        public ICommand AddRowCommand
        {
            get
            {
                return new RelayCommand(AddRow_Executed, AddRow_CanExecute);
            }
        }

        public ICommand RemoveRowCommand
        {
            get
            {
                return new RelayCommand(RemoveRow_Executed, RemoveRow_CanExecute);
            }
        }

        public ICommand SetDefaultRowCommand
        {
            get
            {
                return new RelayCommand(SetDefaultRow_Executed, SetDefaultRow_CanExecute);
            }
        }

        public ICommand OKCommand
        {
            get
            {
                return new RelayCommand(OK_Executed, OK_CanExecute);
            }
        }

        /// <summary>
        /// The double-click handlers ignore their event parameters and simply forward to the add
        /// and remove column commands.
        /// </summary>
        public ICommand ParameterListDoubleClickCommand
        {
            get
            {
                return new RelayCommand<EventParameters>(DoParameterListDoubleClickCommand);
            }
        }

        public ICommand ColumnListDoubleClickCommand
        {
            get
            {
                return new RelayCommand<EventParameters>(DoColumnListDoubleClickCommand);
            }
        }

        #endregion

        #region Command Methods

        /// <summary>
        /// For each selected parameter, adds a column unless one with the same header string
        /// exists, notifies the view, then gives every existing row that lacks the key the
        /// parameter's current expression. A selected item that is not an InventorParameter,
        /// including null, aborts with InvalidOperationException.
        /// </summary>
        private void AddColumn_Executed()
        {
            if (SelectedParameters != null)
            {
                foreach (var item in SelectedParameters)
                {
                    InventorParameter parameter = item as InventorParameter;
                    if (parameter == null)
                    {
                        throw new InvalidOperationException();
                    }

                    if (!_mappedParameters.Any(col => col.ColumnName == parameter.ToColumnHeaderString()))
                    {
                        VariantsTableColumn column = new VariantsTableColumn(parameter.ToColumnHeaderString())
                        {
                            IsVisible = true
                        };

                        // The column type comes from comparing the parameter type with the
                        // helper's type strings for boolean and text; any other type, such as a
                        // length, becomes a numeric column.
                        if (parameter.ParameterType == AssetVariantsHelper.GetInventorParameterTypeString(VariantsColumnType.BooleanColumn))
                        {
                            column.ColumnType = VariantsColumnType.BooleanColumn;
                        }
                        else if (parameter.ParameterType == AssetVariantsHelper.GetInventorParameterTypeString(VariantsColumnType.TextColumn))
                        {
                            column.ColumnType = VariantsColumnType.TextColumn;
                        }
                        else
                        {
                            column.ColumnType = VariantsColumnType.NumericColumn;
                        }

                        _mappedParameters.Add(column);

                        // Update column visibility
                        RaiseHandleColumnVisibility(column);

                        // Backfilling keeps every row's dictionary complete for the new column;
                        // rows that already carry the key, for example from predefined variants,
                        // keep their stored value.
                        if (_variants != null)
                        {
                            foreach (VariantViewModel viewModel in _variants)
                            {
                                if (viewModel.Parameters.ContainsKey(parameter.ToColumnHeaderString()))
                                {
                                    continue;
                                }

                                viewModel.Parameters[parameter.ToColumnHeaderString()] = parameter.ParameterExpression;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enabled only when key parameters were loaded, something is selected, and at least one
        /// selected parameter is not yet mapped; the direct cast throws if a selected item is not
        /// an InventorParameter.
        /// </summary>
        private bool AddColumn_CanExecute()
        {
            if (!HasKeyParametersDefined() || SelectedParameters.Count == 0)
            {
                return false;
            }

            foreach (object item in SelectedParameters)
            {
                InventorParameter parameter = (InventorParameter)item;
                if (!_mappedParameters.Any(col => col.ColumnName == parameter.ToColumnHeaderString()))
                {
                    return true;
                }
            }

            return false;
        }

        private bool RemoveColumn_CanExecute()
        {
            return SelectedColumns.Count > 0;
        }

        /// <summary>
        /// Hides, announces and unmaps every mapped column that is in SelectedColumns. Row
        /// dictionaries keep values for removed columns, but CreateVariantFromViewModel reads only
        /// mapped columns, so those values are not exported.
        /// </summary>
        private void RemoveColumn_Executed()
        {
            if (SelectedColumns != null)
            {
                // Iterate over a copy of the collection so that items can be removed from the original while looping.
                foreach (var parameter in new ObservableCollection<VariantsTableColumn>(_mappedParameters))
                {
                    if (SelectedColumns.Contains(parameter))
                    {
                        // Invalid cell edits are reverted before each column is hidden, so the
                        // grid is not left holding an invalid value in a column that is about to
                        // disappear.
                        RollbackErrorCellValue();
                        parameter.IsVisible = false;
                        RaiseHandleColumnVisibility(parameter);
                        _mappedParameters.Remove(parameter);
                    }
                }
            }
        }

        private bool AddRow_CanExecute()
        {
            return true;
        }

        /// <summary>
        /// Creates a row through the view, names it uniquely, and fills each mapped column with the
        /// matching key parameter's current expression before letting the helper adjust it against
        /// the column's expression list.
        /// </summary>
        private void AddRow_Executed()
        {
            RollbackErrorCellValue();

            VariantViewModel viewModel = (VariantViewModel)Variants.AddNew();
            viewModel.VariantName = GetUniqueVariantName();
            viewModel.Parent = this;
            foreach (VariantsTableColumn column in _mappedParameters)
            {
                var expressString = _keyParameters.Find(v => v.ParameterName == column.ColumnName).ParameterExpression;
                viewModel.Parameters.Add(column.ColumnName, expressString);

                var columnValue = _mappedParameters.FirstOrDefault(col => col.ColumnName == column.ColumnName);
                AssetVariantsHelper.GetCorrectExpressionFromExpressionList(columnValue, viewModel, column.ColumnName);
            }

            // default first row
            if (Variants.Count == 1)
            {
                viewModel.IsDefault = true;
            }

            // CommitNew ends the AddNew transaction on the view; Refresh then re-applies any
            // sorting or filtering to the committed row.
            if (Variants.IsAddingNew)
            {
                Variants.CommitNew();
                Variants.Refresh();
            }

            // Other colleagues listening on the messenger are told a row was added, with this view
            // model as the sender and no payload.
            FactoryCore.Messenger.NotifyColleagues("AssetVariantRowAdded", null, this);
        }

        /// <summary>
        /// Starts from the row count and formats it with the localized name format, incrementing
        /// until no row has that name. For example, with three rows after AddNew the index starts
        /// at 3; if the name for 3 is taken, 4 is tried, then 5, and so on.
        /// </summary>
        private string GetUniqueVariantName()
        {
            int nNewVariantIndex = Variants.Count;
            var sVariantNamePrefix = Resource.Variants_Table_Default_Variant_Name_Format;
            string sNewVariantName = string.Format(CultureInfo.CurrentCulture, sVariantNamePrefix, nNewVariantIndex);
            if (_variants != null)
            {
                while (_variants.Any(x => x.VariantName == sNewVariantName))
                {
                    sNewVariantName = string.Format(CultureInfo.CurrentCulture, sVariantNamePrefix, ++nNewVariantIndex);
                }
            }

            return sNewVariantName;
        }

        /// <summary>
        /// Removes the view's current row rather than the SelectedRows content. IsDefault is read
        /// before removal because the item is gone afterwards; if it was the default, the first
        /// remaining row becomes default so a non-empty table keeps one.
        /// </summary>
        private void RemoveRow_Executed()
        {
            if (Variants.CurrentPosition >= 0)
            {
                bool isDefaultCurRow = false;
                if ((Variants.CurrentItem as VariantViewModel).IsDefault)
                {
                    isDefaultCurRow = true;
                }

                RollbackErrorCellValue();

                Variants.RemoveAt(Variants.CurrentPosition);

                if (isDefaultCurRow)
                {
                    if (Variants.Count > 0)
                    {
                        (Variants.GetItemAt(0) as VariantViewModel).IsDefault = true;
                    }
                }

                // Any edit still open on the view is committed and the view refreshed after the
                // removal.
                if (Variants.IsEditingItem)
                {
                    Variants.CommitEdit();
                    Variants.Refresh();
                }
            }
        }

        private bool RemoveRow_CanExecute()
        {
            return null != Variants && Variants.Count > 0 && Variants.CurrentPosition >= 0;
        }

        /// <summary>
        /// Clears IsDefault on every row and sets it on the current row, so afterwards only that
        /// row is default; nothing changes if the current row is already default.
        /// </summary>
        private void SetDefaultRow_Executed()
        {
            int index = Variants.CurrentPosition;
            if (index >= 0)
            {
                VariantViewModel viewModel = Variants.GetItemAt(index) as VariantViewModel;
                if (!viewModel.IsDefault)
                {
                    for (int i = 0; i < Variants.Count; ++i)
                    {
                        VariantViewModel viewModelIterator = Variants.GetItemAt(i) as VariantViewModel;
                        if (viewModelIterator != null && viewModelIterator.IsDefault)
                        {
                            viewModelIterator.IsDefault = false;
                        }
                    }

                    viewModel.IsDefault = true;
                }
            }
        }

        /// <summary>
        /// Enabled only with exactly one selected row, while the execute method acts on the view's
        /// current position.
        /// </summary>
        private bool SetDefaultRow_CanExecute()
        {
            return SelectedRows.Count == 1;
        }

        /// <summary>
        /// Initialized with an empty delegate so raising it without subscribers does not throw.
        /// </summary>
        internal event EventHandler HandleOK = delegate { };

        private void OK_Executed()
        {
            RaiseHandleOK();
        }

        /// <summary>
        /// Confirming requires at least one row.
        /// </summary>
        private bool OK_CanExecute()
        {
            return Variants.Count > 0;
        }

        #endregion

        #region Command Methods for UserControl events

        void DoParameterListDoubleClickCommand(EventParameters eventParameters)
        {
            AddColumnCommand.Execute(null);
        }

        void DoColumnListDoubleClickCommand(EventParameters eventParameters)
        {
            RemoveColumnCommand.Execute(null);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Parameters is null when LoadKeyParameters failed, because the constructor asks for the
        /// default view of null in that case.
        /// </summary>
        private bool HasKeyParametersDefined()
        {
            return Parameters != null && !Parameters.IsEmpty;
        }

        /// <summary>
        /// Returns whether variants contain validation errors
        /// </summary>
        public bool HasValidationErrors()
        {
            // A null row list counts as having no errors.
            if (_variants != null)
            {
                return _variants.Any(vm => !vm.IsValid);
            }

            return false;
        }

        /// <summary>
        ///  Rollback value to original cell value.
        /// </summary>
        private void RollbackErrorCellValue()
        {
            // Cancels edits on every invalid row to restore its original values, then commits any
            // edit still pending on the view; row and column commands call this first so
            // structural changes start from committed values.
            foreach (var item in _variants)
            {
                if (!item.IsValid)
                {
                    item.CancelEdit();
                }
            }

            if (Variants.IsEditingItem)
            {
                Variants.CommitEdit();
                Variants.Refresh();
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Views set once in InitializeVariantList or the constructor and bound by the table.
        /// </summary>
        public ListCollectionView Variants { get; private set; }

        public ICollectionView Parameters { get; private set; }

        public ListCollectionView MappedColumns { get; private set; }

        public ObservableCollection<object> SelectedParameters => _selectedParameters;

        public ObservableCollection<object> SelectedColumns => _selectedColumns;

        public ObservableCollection<object> SelectedRows => _selectedRows;

        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public bool ShowVariantHint
        {
            get
            {
                return _showVariantHint;
            }

            set
            {
                _showVariantHint = value;
                OnPropertyChanged(nameof(ShowVariantHint));
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Order matters: key parameters must be loaded before columns can be added, and the lists
        /// must exist before UpdateVariantHint reads _variants.Count.
        /// </summary>
        public VariantsTableViewModel()
        {
            Parameters = CollectionViewSource.GetDefaultView((LoadKeyParameters()) ? _keyParameters : null);
            InitializeVariantList();

            UpdateVariantHint();
        }

        #endregion

        #region initialize

        private void InitializeVariantList()
        {
            _variants = new ObservableCollection<VariantViewModel>();
            // The default view of an ObservableCollection is a ListCollectionView, so this cast
            // succeeds, and the same view is shared with any other binding to that collection.
            Variants = CollectionViewSource.GetDefaultView(_variants) as ListCollectionView;
            // Every add or remove of a row recomputes the hint.
            _variants.CollectionChanged += variants_CollectionChanged;

            _mappedParameters = new ObservableCollection<VariantsTableColumn>();
            MappedColumns = CollectionViewSource.GetDefaultView(_mappedParameters) as ListCollectionView;
        }

        #endregion

        #region event handler

        void variants_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateVariantHint();
        }

        #endregion

        #region methods

        void UpdateVariantHint()
        {
            ShowVariantHint = (_variants.Count == 0);
        }

        /// <summary>
        /// Loads the initial variants.
        /// </summary>
        /// <param name="predefinedVariants">The variants.</param>
        public void LoadInitialVariants(IEnumerable<Variant> predefinedVariants)
        {
            // Null or empty input changes nothing; each Variant is wrapped in a row whose Parent
            // is this table.
            if (predefinedVariants != null && predefinedVariants.Any())
            {
                List<VariantViewModel> list = new List<VariantViewModel>();
                foreach (Variant variant in predefinedVariants)
                {
                    list.Add(new VariantViewModel(variant)
                    {
                        Parent = this
                    });
                }

                // initializes for the first time with predefined variants ( populates the dialog )
                AddPredefinedVariants(list);
            }
        }

        /// <summary>
        /// Adds the predefined variants.
        /// If the variant list is not initialized, invokes initialization automatically.
        /// </summary>
        /// <param name="variants">The variants.</param>
        public bool AddPredefinedVariants(ICollection<VariantViewModel> variants)
        {
            // lazy initialization (declares invocation dependency on LoadInitialVariants ). Assume that variant list is not being initialized.
            if (_variants == null)
            {
                // Creates the lists only if they do not exist yet, so a repeated call does not
                // replace existing rows.
                InitializeVariantList();
            }

            // Returns true if at least one variant was added. Variants whose name already exists
            // are skipped, which also drops later duplicates within the same batch because rows
            // are added one at a time.
            bool bResult = false;
            bool bFirstVariant = true;

            foreach (VariantViewModel variant in variants)
            {
                if (IsExistedVariant(variant))
                {
                    continue;
                }

                // Only the first accepted variant maps columns; later variants with other keys
                // keep those values, but they get no column.
                if (bFirstVariant)
                {
                    MapPredefinedColumns(variant);
                }

                // The keys are copied to a list after GetValidVariant so the loop can assign into
                // variant.Parameters while iterating over them.
                VariantsUtilities.GetValidVariant(variant);
                List<string> keys = variant.Parameters.Keys.ToList();
                foreach (string sKey in keys)
                {
                    double dValue = 0.0;
                    // Only numeric columns whose stored value parses as a double are rewritten.
                    // For example, a stored "0.5" in a length column becomes a unit-aware
                    // expression built from that database value. Text and boolean values, and
                    // numeric values that are already expressions, are left as stored. Keys without
                    // a mapped column are also left as stored.
                    if (_mappedParameters.FirstOrDefault(col => col.ColumnName == sKey)?.ColumnType == VariantsColumnType.NumericColumn &&
                       Double.TryParse(variant.Parameters[sKey].ToString().ConvertDoubleStringToInvariantCulture(), NumberStyles.Float, CultureInfo.InvariantCulture, out dValue))
                    {
                        // Without an expression list, the parsed number is converted using the
                        // parameter's unit type; with one, a matching expression string is
                        // preferred, and the unit conversion is the fallback when no match is
                        // returned.
                        var inventorParameter = AssetVariantsHelper.GetInventorParameter(sKey);
                        if (inventorParameter.ExpressionList == null || (inventorParameter.ExpressionList != null &&
                            inventorParameter.ExpressionList.Count == 0))
                        {
                            variant.Parameters[sKey] = AssetVariantsHelper.GetParameterExpressionFromDatabaseUnit(dValue, GetKeyParameterUnitType(sKey));
                        }
                        else
                        {
                            variant.Parameters[sKey] = AssetVariantsHelper.GetMatchedExpressionString(sKey, dValue) ?? AssetVariantsHelper.GetParameterExpressionFromDatabaseUnit(dValue, GetKeyParameterUnitType(sKey));
                        }
                    }
                }

                bFirstVariant = false;

                _variants.Add(variant);
                bResult = true;
            }

            return bResult;
        }

        /// <summary>
        /// Queues each name that VariantsUtilities accepts as a selected parameter, then runs the
        /// add column command. A name that passes validation but is not a key parameter queues
        /// null, which makes AddColumn_Executed throw; the selection is not cleared afterwards.
        /// </summary>
        public void AddPredefinedColumns(ICollection<string> parameterNames)
        {
            foreach (string param in parameterNames)
            {
                // validate parameter
                if (VariantsUtilities.IsParameterValid(param))
                {
                    _selectedParameters.Add(_keyParameters.FirstOrDefault(p => p.ParameterName == param));
                }
            }

            if (AddColumnCommand != null)
            {
                AddColumnCommand.Execute(null);
            }
        }

        /// <summary>
        /// Selects every key of the variant, without validation, and runs the add column command,
        /// so the table's columns follow the first predefined variant.
        /// </summary>
        private void MapPredefinedColumns(VariantViewModel vvm)
        {
            if (vvm != null)
            {
                VariantsUtilities.GetValidVariant(vvm);
                foreach (string param in vvm.Parameters.Keys)
                {
                    _selectedParameters.Add(_keyParameters.FirstOrDefault(p => p.ParameterName == param));
                }

                if (AddColumnCommand != null)
                {
                    AddColumnCommand.Execute(null);
                }
            }
        }

        /// <summary>
        /// Produces one Variant per row in the order of the source collection, not the order of the
        /// sorted or filtered view.
        /// </summary>
        public ICollection<Variant> GetVariantList()
        {
            List<Variant> variants = new List<Variant>();
            foreach (VariantViewModel viewModel in _variants)
            {
                variants.Add(CreateVariantFromViewModel(viewModel));
            }

            return variants;
        }

        /// <summary>
        /// Exports only mapped columns. Numeric values are converted to database strings with a
        /// unit type derived from the key parameter's type string, and other values are stored as
        /// plain strings with UnitsType.String.
        /// </summary>
        private Variant CreateVariantFromViewModel(VariantViewModel viewModel)
        {
            ParameterDictionary parameters = new ParameterDictionary();
            foreach (VariantsTableColumn column in _mappedParameters)
            {
                if (column.ColumnType == VariantsColumnType.NumericColumn)
                {
                    var value = AssetVariantsHelper.GetParameterDatabaseValueToString(viewModel.Parameters[column.ColumnName].ToString(), GetKeyParameterUnitType(column.ColumnName));

                    UnitsType unitType = AssetVariantsHelper.GetParameterUnitsTypeFromString(GetKeyParameterUnitType(column.ColumnName));
                    parameters.Add(column.ColumnName, new VariantParameterInfo() { Value = value, UnitType = unitType });
                }
                else
                {
                    parameters.Add(column.ColumnName, new VariantParameterInfo() { Value = viewModel.Parameters[column.ColumnName].ToString(), UnitType = UnitsType.String });
                }
            }

            return new Variant(viewModel.ID, viewModel.VariantName)
            {
                IsDefault = viewModel.IsDefault,
                IsVerified = viewModel.IsVerified,
                Parameters = parameters
            };
        }

        /// <summary>
        /// Names are compared with ordinal, case-sensitive string equality.
        /// </summary>
        private bool IsExistedVariant(VariantViewModel variant)
        {
            return _variants != null && _variants.Any(x => x.VariantName == variant.VariantName);
        }

        /// <summary>
        /// Replaces the key parameter list and reports the helper's success flag, which decides
        /// whether Parameters gets a view.
        /// </summary>
        private bool LoadKeyParameters()
        {
            _keyParameters = new List<InventorParameter>();
            return AssetVariantsHelper.GetInventorCurrentDocumentKeyParameters(_keyParameters);
        }

        /// <summary>
        /// Returns an empty string for unknown names; the parameter's type string is what the unit
        /// helpers receive.
        /// </summary>
        private string GetKeyParameterUnitType(string parameterName)
        {
            InventorParameter parameter = FindKeyParameter(parameterName);
            if (parameter == null)
            {
                return string.Empty;
            }

            return parameter.ParameterType;
        }

        private InventorParameter FindKeyParameter(string parameterName)
        {
            return _keyParameters.FirstOrDefault(p => p.ParameterName == parameterName);
        }

        void RaiseHandleOK()
        {
            HandleOK(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised with the affected column after it is added or hidden, so the view can show or
        /// hide the matching grid column.
        /// </summary>
        public event EventHandler HandleColumnVisibility = delegate { };

        void RaiseHandleColumnVisibility(VariantsTableColumn column)
        {
            HandleColumnVisibility(this, new VariantsColumnVisibilityEventArgs(column));
        }

        /// <summary>
        /// Determines whether [is unique variant name] [the specified model].
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns>
        ///   <c>true</c> if [is unique variant name] [the specified model]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsUniqueVariantName(VariantViewModel model)
        {
            // Rows with the same ID as the model are excluded, so a row never conflicts with its
            // own name.
            return !_variants.Any(x => x.VariantName == model.VariantName && x.ID != model.ID);
        }

        #endregion
    }

    /// <summary>
    /// Carries the column whose IsVisible changed; only this assembly can create it.
    /// </summary>
    public sealed class VariantsColumnVisibilityEventArgs : EventArgs
    {
        private readonly VariantsTableColumn _column;
        public VariantsTableColumn Column
        {
            get { return _column; }
        }

        internal VariantsColumnVisibilityEventArgs(VariantsTableColumn column)
        {
            _column = column;
        }
    }
}
