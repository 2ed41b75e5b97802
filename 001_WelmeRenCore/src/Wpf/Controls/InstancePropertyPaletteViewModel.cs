/*
 * A view model for a property palette that shows the properties of one or more selected asset
 * instances as expandable categories and lets the user edit them. Init builds the categories from
 * the first instance and trims them to what every other selected instance shares, showing
 * differing values as "varies". It then puts the definition, parameter and layer categories ahead
 * of them, and it shows nothing unless all selected instances come from one asset. Edits stay in
 * the property view models until UpdateInstance_Execute writes custom properties, layer and key
 * parameters back to each instance inside one transaction. That method is reached from the Update
 * command, from Enter in an editable category, or after the edit dialog. m_assetInstances is the
 * state all members share, and ResetPropertyPalette refills it in place before running Init again.
 */
using System;


using System.Collections.Generic;


using System.ComponentModel;




using System.Drawing;


using System.Globalization;


using System.Linq;


using System.Windows;


using System.Windows.Input;


using System.Windows.Media;




using WelmeRen.Core.AssetInstance;


using WelmeRen.Core.AssetService.Objects;


using WelmeRen.Core.AssetVariant.Utilities;


using WelmeRen.Core.Data.AssetService.Objects;


using WelmeRen.Core.Data.FactoryDataModel;


using WelmeRen.Core.Data.Interfaces;


using WelmeRen.Core.Main;


using WelmeRen.Core.Misc;


using WelmeRen.Core.Settings;


using WelmeRen.Core.Wpf.Dialogs;


using WelmeRen.Core.Wpf.Themes;


using static WelmeRen.FactoryHost.Host;


using WelmeRen.Utils.Misc;


using WelmeRen.Utils.Wpf.MvvmFoundation;





namespace WelmeRen.Core.Wpf.Controls


{
    /// <summary>
    /// Fills and reorders the PropertyCategories collection of ExpandablePropertyControlViewModel,
    /// and calls its InitPropertyViewModels as the last step of Init.
    /// </summary>
    public sealed class InstancePropertyPaletteViewModel : ExpandablePropertyControlViewModel


    {


        #region Fields


        /// <summary>
        /// Choice text for Boolean key parameters, which BuildInstanceParameterCategory turns into
        /// string properties with a two-item choice list.
        /// </summary>
        private const String ValueTrue  = "True";


        /// <summary>
        /// Second choice of that list; the pair is always given in the order True, False.
        /// </summary>
        private const String ValueFalse = "False";


        /// <summary>
        /// The selected instances. The constructor makes this non-null, and ResetPropertyPalette
        /// clears and refills this same list object instead of replacing it.
        /// </summary>
        private IList<FactoryAssetInstanceModel>                 m_assetInstances;


        /// <summary>
        /// Custom, annotation and definition categories from the first instance. CollectChangedVMs
        /// reads UserChanged flags from this list. It holds the same category objects that are put
        /// into PropertyCategories, so trimming the properties of a category for a later instance
        /// affects both views of it.
        /// </summary>
        private IList<ExpandablePropertyControlCategoryViewModel> m_instancePropertyCategoryVMs;


        /// <summary>
        /// Backing field of IsButtonVisible.
        /// </summary>
        private Boolean                                          m_IsButtonVisible;


        /// <summary>
        /// Backing field of IsButtonEnable, which decides whether the toolbar pictures are drawn
        /// gray.
        /// </summary>
        private Boolean                                          m_isButtonEnable;


        /// <summary>
        /// Message panel shown instead of parameters when the asset family cannot be found or is
        /// not downloaded. Init sets it to null first, so a stale message does not outlive a
        /// reselection.
        /// </summary>
        private InformationPropertyViewModel                     informationControl;


        #endregion


    








        #region Constructors


        /// <summary>
        /// Builds a palette with an empty selection; Init then finds no shared asset and leaves
        /// PropertyCategories empty.
        /// </summary>
        public InstancePropertyPaletteViewModel(Boolean bDisplayInCADSupported) : this(null, bDisplayInCADSupported)


        {



        }
        /// <summary>
        /// Field initializers run before any constructor body, whatever their place in the class.
        /// The stored setting is therefore already read when Init reaches
        /// BuildInstanceParameterCategory, which uses this field to decide whether variant
        /// parameters are editable.
        /// </summary>
        private Boolean variantEditingEnabled = PropertyPaletteSettings.VariantEditingEnabled;


        /// <summary>
        /// Main constructor. The order matters: DisplayInCADSupported must be set before Init,
        /// because the annotation, definition and custom category builders pass it on to the view
        /// models they create.
        /// </summary>
        public InstancePropertyPaletteViewModel(IList<FactoryAssetInstanceModel> assetInstances, Boolean bDisplayInCADSupported)


        {


            this.DisplayInCADSupported = bDisplayInCADSupported;


            // A null selection becomes an empty list, so later Count checks never meet null.
            this.m_assetInstances = assetInstances ?? new List<FactoryAssetInstanceModel>();


            this.Init(this.m_assetInstances);


            this.InvalidSelectionWarning = String.Empty;


            // Goes through the setter so the button pictures are re-read; a mixed-asset selection
            // leaves them grayed.
            this.IsButtonEnable          = this.InstancesOfSingleAssetBeenSelected;


            this.IsButtonVisible         = true;


        }





        #endregion Constructors








        #region Properties


        /// <summary>
        /// Returns the live list, not a copy, so callers see the contents that ResetPropertyPalette
        /// puts in it.
        /// </summary>
        public IList<FactoryAssetInstanceModel> AssetInstances => this.m_assetInstances;





        public string InvalidSelectionWarning { get; set; }





        public Boolean DisplayInCADSupported { get; set; } = false;





        /// <summary>


        ///     this property will be used to determine if we need to display the warning text or not


        /// </summary>


        public bool IsWarningVisible => !String.IsNullOrEmpty(this.InvalidSelectionWarning);





        /// <summary>
        /// Raises a change notice for itself so the view can show or hide the toolbar buttons.
        /// </summary>
        public Boolean IsButtonVisible
        {


            get => this.m_IsButtonVisible;


            set


            {


                this.m_IsButtonVisible = value;


                this.OnPropertyChanged("IsButtonVisible");


            }
        }





        /// <summary>
        /// The setter raises no notice for IsButtonEnable itself. It calls UpdateButtonPictures
        /// instead, so each bound picture is fetched again and is drawn gray or in color to match.
        /// </summary>
        public Boolean IsButtonEnable


        {


            get => this.m_isButtonEnable;


            set


            {


                this.m_isButtonEnable = value;


                this.UpdateButtonPictures();


            }
        }








        /// <summary>
        /// Raises change notices for all six toolbar pictures. Each picture getter rebuilds its
        /// image from the current theme, so this call also picks up a dark or light theme switch.
        /// EditPropertiesButtonPicture depends on the same-asset test, not on IsButtonEnable.
        /// </summary>
        public void UpdateButtonPictures()


        {


            this.OnPropertyChanged("AlphabeticalButtonPicture");


            this.OnPropertyChanged("RevertButtonPicture");


            this.OnPropertyChanged("UpdateButtonPicture");


            this.OnPropertyChanged("UpdateAllButtonPicture");


            this.OnPropertyChanged("EnableVariantButtonPicture");


            this.OnPropertyChanged("EditPropertiesButtonPicture");
        }





        /// <summary>
        /// Turns a System.Drawing image into a WPF ImageSource. When the button is disabled,
        /// BitmapUtil.ApplyGrayscale is run on the image before the conversion.
        /// </summary>
        private ImageSource GetButtonImageSource(Image buttonimage, bool isEnabled)


        {


            if (!isEnabled)


            {


                BitmapUtil.ApplyGrayscale(buttonimage, 0.33333334f);


            }


            return BitmapUtil.Bitmap2BitmapSource((Bitmap)buttonimage);
        }





        /// <summary>
        /// Unlike the other pictures, this one is gray or in color by the same-asset test, so the
        /// Edit button follows the selection rather than IsButtonEnable.
        /// </summary>
        public ImageSource EditPropertiesButtonPicture => BitmapUtil.GetAutoGrayBitmapSource(this.EditPropertiesButtonIcon, this.InstancesOfSingleAssetBeenSelected);








        /// <summary>
        /// Mask built from the same themed icon, so the view can tint the Edit button's shape.
        /// </summary>
        public ImageBrush EditPropertiesButtonOpacityMask => BitmapUtil.GetImageOpacityMask(this.EditPropertiesButtonIcon);











        /// <summary>
        /// These picture properties are computed on every read, so each notice from
        /// UpdateButtonPictures produces a fresh image for the current theme and enable state.
        /// </summary>
        public ImageSource AlphabeticalButtonPicture => this.GetButtonImageSource(this.AlphabeticalButtonImage, this.IsButtonEnable);





        public ImageSource RevertButtonPicture => this.GetButtonImageSource(this.RevertButtonImage, this.IsButtonEnable);








        public ImageSource UpdateButtonPicture => this.GetButtonImageSource(this.UpdateButtonImage, this.IsButtonEnable);








        public ImageSource UpdateAllButtonPicture => this.GetButtonImageSource(this.UpdateAllButtonImage, this.IsButtonEnable);








        public ImageSource EnableVariantButtonPicture => GetButtonImageSource(this.EnableVariantButtonImage, this.IsButtonEnable);





        /// <summary>
        /// Chooses the dark or light resource each time it is read, so no image is cached across
        /// theme changes. The four getters that follow work the same way.
        /// </summary>
        private System.Drawing.Image AlphabeticalButtonImage
        {


            get


            {


                if (PaletteThemes.CurrentTheme.IsDark)


                {


                    return Core.Properties.Resource.alphabetical_sort_Dark;


                }





                return Core.Properties.Resource.alphabetical_sort;
            }
        }





        private System.Drawing.Image RevertButtonImage
        {


            get


            {


                if (PaletteThemes.CurrentTheme.IsDark)


                {


                    return Core.Properties.Resource.revert_Dark;


                }





                return Core.Properties.Resource.revert;
            }
        }








        private System.Drawing.Image UpdateButtonImage


        {


            get


            {


                if (PaletteThemes.CurrentTheme.IsDark)


                {


                    return Core.Properties.Resource.updateIcon_Dark;


                }





                return Core.Properties.Resource.updateIcon;
            }
        }








        private System.Drawing.Image UpdateAllButtonImage


        {


            get


            {


                if (PaletteThemes.CurrentTheme.IsDark)


                {


                    return Core.Properties.Resource.update_all_Dark;


                }





                return Core.Properties.Resource.update_all;
            }
        }








        private System.Drawing.Image EnableVariantButtonImage


        {


            get


            {


                if (PaletteThemes.CurrentTheme.IsDark)


                {


                    return Core.Properties.Resource.enable_variant_Dark;


                }





                return Core.Properties.Resource.enable_variant;
            }
        }








        /// <summary>
        /// Returns an Icon rather than an Image, because the auto-gray and opacity mask helpers
        /// above take an Icon. The themed bitmap is converted through its icon handle.
        /// </summary>
        private System.Drawing.Icon EditPropertiesButtonIcon


        {


            get


            {


                if (PaletteThemes.CurrentTheme.IsDark)


                {


                    return System.Drawing.Icon.FromHandle(Core.Properties.Resource.Editproperties_Dark.GetHicon());


                }





                return System.Drawing.Icon.FromHandle(Core.Properties.Resource.Editproperties.GetHicon());
            }
        }





        /// <summary>


        ///     This function checks if the collection has instances of same asset.


        /// </summary>


        public bool InstancesOfSingleAssetBeenSelected => this.AllSelectedInstancesAreFromTheSameAsset();





        /// <summary>


        ///     Command linked to the Edit button.


        /// </summary>


        public ICommand EditInstancePropertyCommand => new RelayCommand(this.EditInstanceProperty_Execute);





        /// <summary>


        ///     Command linked to the 'Update Instance Properties' button.


        /// </summary>


        public ICommand UpdateInstanceCommand => new RelayCommand(this.UpdateInstance_Execute);





        /// <summary>


        ///     Command linked to the 'Refresh' button.


        /// </summary>


        public ICommand RefreshCommand => new RelayCommand(this.Refresh_Execute);








        public InformationPropertyViewModel InformationControl


        {


            get => this.informationControl;


            set


            {


                this.informationControl = value;


                this.OnPropertyChanged("InformationControl");


            }
        }





        /// <summary>


        ///     Command to perform after Update Instance has been executed.


        /// </summary>


        public Action PostInstanceUpdateAction { get; set; }





        #endregion Properties








        #region Methods








        /// <summary>


        ///     Cleans up the ViewModel.


        /// </summary>


        public void CleanUp()


        {


        }





        /// <summary>
        /// The categories marked ParameterCategory, which are the ones built from key parameters in
        /// BuildInstanceParameterCategory. A new list is built on every read, and it is empty when
        /// there are none.
        /// </summary>
        private IList<ExpandablePropertyControlCategoryViewModel> ModelCategories


        {


            get


            {


                if (!this.PropertyCategories.Any(x => x.ParameterCategory))


                {


                    return new List<ExpandablePropertyControlCategoryViewModel>();


                }





                return this.PropertyCategories.Where(x => x.ParameterCategory).ToList();
            }
        }





        /// <summary>
        /// Backed by the persisted palette setting, not by a field, so every palette instance reads
        /// the same value.
        /// </summary>
        public bool AlphabeticalSortEnabled


        {


            get => PropertyPaletteSettings.AlphabeticalSortEnabled;


            set


            {


                PropertyPaletteSettings.AlphabeticalSortEnabled = value;


                this.OnPropertyChanged("AlphabeticalSortEnabled");


                // Broadcasts the change so other colleagues registered with the messenger can
                // re-sort; the name string is the contract with them.
                FactoryCore.Messenger.NotifyColleagues("PropertyPaletteSortChanged");


            }
        }





        /// <summary>
        /// Applies a chosen variant to one instance model by rewriting its key parameters. It looks
        /// up the family by the recipe's asset ID and the variant by exact name, and it returns
        /// without changes when either lookup fails. That happens, for example, for the "varies" or
        /// "none" entries of the variant list.
        /// </summary>
        private void UpdateVariantKeyParameters(ref FactoryAssetInstanceModel instance, string newVariantName)


        {


            var newFamily = FactoryCore.AssetDataService.AssetDataSources.GetFamilyById(instance.Recipe.AssetID);


            if (newFamily == null)


            {


                return;


            }





            // FirstOrDefault takes the first variant with an exactly equal name; an ordinal string
            // match is the only test.
            var newVariant = newFamily.Variants.FirstOrDefault(v => v.VariantName == newVariantName);


            if (newVariant == null)


            {


                return;


            }


            // Each parameter the variant defines is removed and re-added with the variant's value.
            // Its display name, group, tip and comment (which holds the hide tag) are kept when
            // the instance already had the parameter, and are null otherwise. The order of
            // KeyParameterList changes, because the new entries go to the end.
            foreach (var paramName in newVariant.Parameters.Keys)


            {


                var parameters = instance.KeyParameterList.FirstOrDefault(k => k.Name == paramName);


                if (parameters != null)


                {


                    instance.KeyParameterList.Remove(parameters);
                }

                var fromVariant = newVariant.Parameters[paramName];


                var param = new AssetKeyParameter


                {


                    Name = paramName,


                    FactoryName = parameters?.FactoryName,


                    GroupName = parameters?.GroupName,


                    ParameterTips = parameters?.ParameterTips,
                    Comment = parameters?.Comment,


                    Value = fromVariant.Value,


                    UnitsType = fromVariant.UnitType.ToString(),


                    VariantParameter = true
                };
                instance.KeyParameterList.Add(param);
            }


            // Records the applied variant so VariantChangeParameter can show it again when the
            // palette is next built.
            instance.VariantID = newVariant.ID.ToString();
        }





        /// <summary>
        /// Rebuilds the palette from freshly read instance models, dropping any edits not yet
        /// committed.
        /// </summary>
        private void Refresh_Execute()


        {


            this.ResetPropertyPalette();
        }





        /// <summary>
        /// Static, so subscribers hear updates from every palette instance, not from one.
        /// </summary>
        public static event EventHandler<InstanceUpdatingArgs> OnUpdatingInstanceEvent;








        /// <summary>


        ///     Updates all selected instances


        /// </summary>


        private void UpdateInstance_Execute()


        {


            // Guards the same precondition as Init. Writing values built for one asset's
            // parameters onto instances of another asset is not attempted.
            if (!this.AllSelectedInstancesAreFromTheSameAsset())


            {


                return;
            }





            // When the document cannot be changed, the selection is cleared, so the palette is
            // emptied instead of keeping edits that cannot be written.
            if (!HostApplicationUtility.IsActiveDocumentModifiable())


            {


                HostApplicationUtility.ClearSelections();


                return;
            }








            // The document lock and the wait cursor cover both the transaction and the reselection
            // after it.
            using (HostApplicationUtility.LockActiveDocument("AssetUpdate"))


            using (new WaitCursor())


            {


                // One transaction for the whole selection, opened against the first instance's
                // native object. Every instance's changes are committed together by the single
                // Commit below.
                using (ITransactionWrapper txn = HostApplicationUtility.StartTransaction(
                           m_assetInstances[0].NativeObject, Core.Properties.Resource.Update))


                {


                    #region Notify Subscribers


                    // Runs before any instance is changed, so subscribers can compare the stored
                    // state with the edited one.
                    if (OnUpdatingInstanceEvent != null)


                    {


                        var      currentInstance = this.AssetInstances[0];


                        // Reads the model again from the native object, giving the state last
                        // stored in the document, while currentInstance is the in-memory model of
                        // the palette.
                        FactoryAssetInstanceModel savedInstance =


                            FactoryDataModelHandler.GetAssetInstanceModel(currentInstance
                                                                              .NativeObject);





                        OnUpdatingInstanceEvent(


                            this,


                            new InstanceUpdatingArgs(savedInstance, currentInstance));
                    }


                    #endregion








                    // Order per instance: custom properties, then layer, then key parameters. The
                    // last step may update the instance to the latest asset version and request a
                    // render.
                    foreach (FactoryAssetInstanceModel inst in m_assetInstances)


                    {


                        UpdateInstanceProperties(inst);
                        UpdateInstanceLayer(inst);
                        UpdateInstanceModelParameters(inst);
                    }





                    // Runs inside the transaction, so anything it changes is committed together
                    // with the instance updates.
                    if (PostInstanceUpdateAction != null)


                    {


                        PostInstanceUpdateAction();
                    }


                    #region Commit Txn


                    // Commits before the using block disposes the transaction, which is what keeps
                    // the instance changes.
                    txn.Commit();


                    #endregion
                }


                #region Reselect instance


                // Selects the same native objects again after the commit, so the host selection
                // covers the updated instances.
                var handles = m_assetInstances.Select(x => x.NativeObject).ToList();


                HostApplicationUtility.Select(handles);


                #endregion
            }
        }








        /// <summary>
        /// Rebuilds one instance's key parameter list from the parameter categories. Changed values
        /// come from CreateUpdatedParameter, unchanged ones are copied, and parameters tagged as
        /// hidden are carried over. Nothing happens when there is no parameter category or the
        /// instance has no key parameters.
        /// </summary>
        private void UpdateInstanceModelParameters(FactoryAssetInstanceModel inst)


        {


            // The checks are ordered so that inst is tested for null before KeyParameterList is
            // read.
            if (ModelCategories.Count == 0 || inst == null || inst.KeyParameterList == null ||


                inst.KeyParameterList.Count <= 0)


            {


                return;
            }


            // Set when any palette parameter, including the variant, has an uncommitted value.
            // Only then is the instance updated to the latest version and a render requested.
            bool needToUpdateRender = false;


            // Stays null until a variant is applied to this instance. After that, CreateParameter
            // gets it as savedModel.
            FactoryAssetInstanceModel notNeedToUpdateInstance = null;


            // Built from scratch. A parameter on the instance that has no matching palette
            // property and no hide tag is not carried over.
            var newKeyParameterList = new List<AssetKeyParameter>();


            // The variant property is visited first, so that every other parameter is read after
            // a variant change has been applied.
            foreach (var category in ModelCategories.OrderBy(c => !c.Properties.Any(p => p.PropertyName == Core.Properties.Resource.AssetProperty_Variant)))


            {


                // OrderBy on a Boolean puts false before true. The variant property, whose key is
                // false, is therefore visited first in its category, as the existing comment above
                // requires.
                foreach (var property in category.Properties.OrderBy(p => p.PropertyName != Core.Properties.Resource.AssetProperty_Variant))


                {


                    // Any committed change, not only a change to the variant, makes the render
                    // step run.
                    if (property.ValueNeedsCommitted)


                    {


                        needToUpdateRender = true;
                    }


                    if (property.PropertyName == Core.Properties.Resource.AssetProperty_Variant)


                    {


                        if (property.ValueNeedsCommitted &&
                            property.DataValue != Core.Properties.Resource.Resource_Property_Varies)


                        {


                            // Once a variant is applied, this instance is passed to
                            // CreateParameter as savedModel. The unchanged parameters, all visited
                            // after this one, are then copied from the instance after the variant
                            // update, not from its earlier values.
                            notNeedToUpdateInstance = inst;
                            this.UpdateVariantKeyParameters(ref inst, property.DataValue);
                        }
                    }
                    else


                    {


                        // A null result means the palette shows a property that this instance
                        // lacks. Nothing is added for it.
                        AssetKeyParameter newAssetKeyParameter = CreateParameter(inst, notNeedToUpdateInstance, property);


                        if (newAssetKeyParameter != null)


                        {


                            newKeyParameterList.Add(newAssetKeyParameter);
                        }
                    }
                }
            }





            // Hidden parameters have no palette property, so they would be lost without this step.
            // They are copied from the instance after any variant update.
            foreach (AssetKeyParameter keyParam in inst.KeyParameterList)
            {
                if (this.ContainsHideTag(keyParam.Comment))
                {
                    newKeyParameterList.Add(new AssetKeyParameter(keyParam));
                }
            }





            // When nothing was collected, the instance keeps its current list rather than being
            // left with an empty one.
            if (newKeyParameterList.Any())


            {


                inst.KeyParameterList = newKeyParameterList;
            }





            if (needToUpdateRender)


            {


                FactoryDataModelHandler.UpdateAssetInstanceToLatestVersion(inst);


                HostApplicationUtility.InvokeCommand(HostApplicationCommand.Render);
            }
        }





        /// <summary>
        /// Applies the palette's Layer choice to one instance. It does nothing when the palette has
        /// no layer property, which BuildLayerCategory leaves out when the document has no layers.
        /// </summary>
        private void UpdateInstanceLayer(FactoryAssetInstanceModel inst)


        {


            ExpandablePropertyControlPropertyViewModel layerProperty = this.GetPropertyViewModel(
                Core.Properties.Resource.Layer, Core.Properties.Resource.Layer);


            if (layerProperty == null || inst == null)


            {


                return;
            }





            // "varies" means the instances sit on different layers and the user has not picked
            // one, so each instance keeps its own layer.
            if (layerProperty.ValueNeedsCommitted &&


                layerProperty.DataValue != Core.Properties.Resource.Resource_Property_Varies)


            {


                inst.LayerName = layerProperty.DataValue;


                FactoryDataModelHandler.UpdateAssetInstanceLayer(inst);
            }
        }








        /// <summary>
        /// Writes the custom properties the user changed onto one instance's native object, grouped
        /// by property group name. UpdateInstance_Execute calls it for each instance, and the same
        /// set of changes applies to every instance except where a value is left at "varies".
        /// </summary>
        private void UpdateInstanceProperties(FactoryAssetInstanceModel inst)


        {


            // Recomputed for each instance, with the same result each time, since nothing in this
            // loop resets UserChanged.
            var                changedVMs          = this.CollectChangedVMs(m_instancePropertyCategoryVMs);


            // Maps a group name to the properties to write in it. For example, edits to "Cost" and
            // "Vendor" in group "Purchase" give one entry, "Purchase", holding both.
            Dictionary<String, List<Property>> propertyGroups = new Dictionary<String, List<Property>>();





            foreach (var propertyViewModel in changedVMs)


            {


                // Converts the view model into the Property type that FactoryDataModelHandler
                // writes. Editability is copied across separately on the next line.
                Property member = propertyViewModel.ToCustomProperty().ConvertToProperty();


                member.ValueEditable = propertyViewModel.ValueEditable;


                // A custom property left at "varies" keeps each instance's own stored value, so an
                // edit to a different field does not overwrite all instances with the word
                // "varies".
                // The palette's own text is checked: converting "varies" to a number, date or
                // yes/no value gives null.
                if (propertyViewModel.DataValue == Core.Properties.Resource.Resource_Property_Varies)


                {


                    var group = inst.InstanceProperties.GetGroup(propertyViewModel.PropertyGroupName);


                    if (group != null)


                    {


                        var instanceProperty = group.GetProperty(member.InvariantName);


                        if (instanceProperty != null)


                        {


                            member.Value = instanceProperty.Value;
                        }
                    }
                }


                // Creates the group list the first time a group name is met; later properties of
                // that group are appended to it.
                if (!propertyGroups.ContainsKey(propertyViewModel.PropertyGroupName))


                {


                    propertyGroups.Add(propertyViewModel.PropertyGroupName, new List<Property>());
                }


                propertyGroups[propertyViewModel.PropertyGroupName].Add(member);
            }











            // Actual Instance.


            FactoryDataModelHandler.UpdateAssetInstanceProperties(inst.NativeObject,


                                                                  propertyGroups);


        }








        /// <summary>
        /// Chooses between copying a parameter and building its new value. The result is null when
        /// the instance has no parameter of that name.
        /// </summary>
        private static AssetKeyParameter CreateParameter(FactoryAssetInstanceModel inst,
                                                         FactoryAssetInstanceModel savedModel,


                                                         ExpandablePropertyControlPropertyViewModel property)


        {


            var originalParam = inst.KeyParameterList.Find(x => x.Name == property.PropertyName);


            // Such a property stays out of the new list, so the instance does not gain a parameter
            // it never had.
            if (originalParam == null)


            {


                return null;
            }





            // ValueNeedsCommitted marks a value edited in the palette; only those values are
            // rebuilt from palette text.
            if (!property.ValueNeedsCommitted)


            {


                return CreateOriginalParameter(savedModel, property, originalParam);
            }


            else


            {


                return CreateUpdatedParameter(inst, property, originalParam);
            }
        }








        /// <summary>
        /// Returns a copy of an unchanged parameter. When savedModel is set and the property is not
        /// a variant parameter, the copy is taken from savedModel's entry of the same name. Null is
        /// returned when savedModel lacks that name.
        /// </summary>
        private static AssetKeyParameter CreateOriginalParameter(
            FactoryAssetInstanceModel savedModel,


            ExpandablePropertyControlPropertyViewModel property,


            AssetKeyParameter originalParam)


        {


            if (savedModel != null && !property.VariantParameter)


            {


                // The property hasn't been changed, but the old value needs to be used,


                // since its value could have changed through side effect processing.


                originalParam = savedModel.KeyParameterList.Find(x => x.Name == property.PropertyName);


                if (originalParam == null)


                {


                    return null;
                }
            }





            // Send a copy.


            return new AssetKeyParameter(originalParam);
        }








        /// <summary>
        /// Builds the new key parameter from a copy of the instance's current one, so name, group,
        /// units and tips stay and only value, type and expression change.
        /// </summary>
        private static AssetKeyParameter CreateUpdatedParameter(
            FactoryAssetInstanceModel inst,


            ExpandablePropertyControlPropertyViewModel property,


            AssetKeyParameter originalParam)


        {


            AssetKeyParameter param = new AssetKeyParameter(originalParam);











            // Value, Type and Expression all take the palette's text first. For numbers, Value is
            // then normalized below, while Expression keeps what was typed.
            param.Value      = property.DataValue;
            param.Type       = property.DataType;
            param.Expression = property.DataValue;





            // Only number parameters are normalized; strings and choice values are stored as
            // typed.
            if (InstancePropertyPaletteViewModel.IsNumericProperty(property))


            {


                double value;


                // NumberStyles.Any accepts grouping and currency marks in the user's culture. For
                // example, with a decimal comma "2,5" parses to 2.5 and is stored as "2.5". Text
                // that fails to parse keeps its typed form and still goes through the unit step
                // below.
                if (double.TryParse(property.DataValue,


                                    NumberStyles.Any,


                                    CultureInfo.CurrentCulture,


                                    out value))


                {


                    // Use the invariant culture so that we don't suffer (at this time) from different decimal


                    // separator characters and grouping operators. That also requires the


                    // storage of Double values.


                    param.Value = value.ToString(CultureInfo.InvariantCulture);
                }





                // ensure the value is parsed by the unit type.


                // To fix the issue that the unit is lost after "Update all" and reopen the project.


                param.Value = StringValueConverter.ValueAsString(inst.NativeObject, param.Value,


                                                                 param.UnitsType, false, false);
            }





            return param;
        }





        /// <summary>
        /// Type test shared by the value normalization in CreateUpdatedParameter.
        /// </summary>
        private static bool IsNumericProperty(ExpandablePropertyControlPropertyViewModel property)
        {


            return property.DataType == PropertyDataType.Number;
        }








        /// <summary>
        /// Gathers every property view model the user changed, across the given categories. A null
        /// list gives an empty result, so callers can iterate without checks.
        /// </summary>
        private List<ExpandablePropertyControlPropertyViewModel> CollectChangedVMs(


            IList<ExpandablePropertyControlCategoryViewModel> instancePropertyCategoryVMs)


        {


            var ret = new List<ExpandablePropertyControlPropertyViewModel>();


            if (instancePropertyCategoryVMs == null)


            {


                return ret;
            }





            foreach (ExpandablePropertyControlCategoryViewModel catVM in instancePropertyCategoryVMs)


            {


                foreach (ExpandablePropertyControlPropertyViewModel propVM in catVM.Properties)


                {


                    // UserChanged is the only test. EditInstanceProperty_Execute clears it for
                    // properties it has already handed to the edit dialog, so they are not written
                    // again here.
                    if (propVM.UserChanged)


                    {


                        ret.Add(propVM);
                    }
                }
            }





            return ret;
        }





        /// <summary>
        /// Discards the in-memory models and palette state and rebuilds both from the document. An
        /// empty selection leaves everything as it is.
        /// </summary>
        private void ResetPropertyPalette()


        {


            if (this.m_assetInstances != null && this.m_assetInstances.Count > 0)


            {


                // Native objects are taken before the list is cleared, since they are the only
                // link back to the document.
                var nativeInstances = this.m_assetInstances.Select(ai => ai.NativeObject).ToList();


                // Clears and refills the existing list so that anyone holding AssetInstances sees
                // the new models.
                this.m_assetInstances.Clear();





                // Reads the current stored state of each instance, so edits not yet committed are
                // discarded.
                IList<FactoryAssetInstanceModel> updatedModels =


                    FactoryDataModelHandler.GetAssetInstanceModels(nativeInstances);


                foreach (FactoryAssetInstanceModel aiModel in updatedModels)


                {


                    this.m_assetInstances.Add(aiModel);
                }





                this.Init(this.m_assetInstances);





                // Tells other colleagues that the palette content was rebuilt.
                FactoryCore.Messenger.NotifyColleagues("PropertyPaletteReset");
            }
        }
        /// <summary>
        /// Toggles whether variant parameters can be edited directly. The choice is persisted, and
        /// the editability of those properties is changed in place, without rebuilding the palette.
        /// </summary>
        public Boolean VariantEditingEnabled
        {
            get => this.variantEditingEnabled;
            set
            {
                variantEditingEnabled = value;
                PropertyPaletteSettings.VariantEditingEnabled = variantEditingEnabled;
                // Only parameter categories hold variant parameters; other categories are left
                // unchanged.
                foreach (ExpandablePropertyControlCategoryViewModel category in this.ModelCategories)
                {
                    foreach (ExpandablePropertyControlPropertyViewModel property in category.Properties)
                    {
                        // Non-variant parameters keep their own editability whatever this switch
                        // is.
                        if (property.VariantParameter)
                        {
                            property.ValueEditable = variantEditingEnabled;
                        }
                    }
                }
                this.OnPropertyChanged(nameof(VariantEditingEnabled));
            }
        }
        /// <summary>
        /// Opens the edit dialog with the editable custom properties of the palette. If the user
        /// confirms, the instances are updated. Parameter, asset tag and layer categories are left
        /// out, as are empty categories.
        /// </summary>
        private void EditInstanceProperty_Execute()


        {
            var propertyListSelected = new List<CustomProperty>();


            var newProperties        = new List<ExpandablePropertyControlPropertyViewModel>();


            // Names of the properties the user has already changed in the palette; they are passed
            // to the dialog along with the list.
            var existingNames        = new List<String>();


            foreach (var category in this.PropertyCategories)


            {


                if (!category.Properties.Any() || category.ParameterCategory ||


                    category.CategoryName.Equals(Core.Properties.Resource.AssetTag_DisplayName) ||


                    category.CategoryName.Equals(Core.Properties.Resource.Layer))


                {


                    continue;
                }





                //add editable properties in custom category to list, which will be shown in edit dialog.


                foreach (var property in category.Properties.Where(propertyVM => propertyVM.ValueEditable))


                {


                    var property2 = property.ToCustomProperty();


                    // A name already taken from an earlier category is skipped, so the dialog gets
                    // each property name once, from its first category.
                    if (propertyListSelected.Exists(n => n.Name == property2.Name))


                    {


                        continue;
                    }





                    propertyListSelected.Add(property2);


                    // Only properties with uncommitted palette edits are tracked further; the
                    // others are just listed in the dialog.
                    if (!property.UserChanged)


                    {


                        continue;
                    }





                    newProperties.Add(property);


                    existingNames.Add(property.PropertyName);
                }
            }





            // The dialog gets the full selection, so it can act on every instance, not only the
            // first.
            var model      = new EditAssetInstancePropertyViewModel(propertyListSelected, this.m_assetInstances, existingNames);


            var view = new EditAssetInstancePropertyView(model);





            var dialogResult = view.ShowDialogWithinMainWindow();


            // ShowDialogWithinMainWindow returns a nullable result; only an explicit true counts
            // as confirmation.
            if (dialogResult != null && dialogResult.Value)


            {


                // Clearing UserChanged first keeps UpdateInstanceProperties from writing these
                // palette values over what the dialog stored.
                newProperties.ForEach(propertyVM => { propertyVM.UserChanged = false; });


                this.UpdateInstance_Execute();
            }
        }





        private bool AllSelectedInstancesAreFromTheSameAssetAndVersion()


        {


            if (this.m_assetInstances.Count == 0)


            {


                return false;
            }





            if (this.m_assetInstances.Count == 1)


            {


                return true;
            }





            var assetIdAndVersion = this.m_assetInstances[0].Recipe.AssetID + this.m_assetInstances[0].Recipe.Version;


            foreach (var inst in this.m_assetInstances)


            {


                var instAssetIdAndVersion = inst.Recipe.AssetID + inst.Recipe.Version;


                if (assetIdAndVersion != instAssetIdAndVersion)


                {


                    return false;
                }
            }





            return true;
        }





        /// <summary>
        /// The gate for the whole palette. Zero instances give false, one gives true, and more give
        /// true only when every recipe has the first instance's asset ID.
        /// </summary>
        private bool AllSelectedInstancesAreFromTheSameAsset()


        {


            if (this.m_assetInstances.Count == 0)


            {


                return false;
            }





            if (this.m_assetInstances.Count == 1)


            {


                return true;
            }





            // For example, IDs "A", "A", "B" give false because "B" differs from "A"; "A", "A"
            // give true. Versions are not compared here.
            string assetId = this.m_assetInstances[0].Recipe.AssetID;


            return !this.m_assetInstances.Any(ai => ai.Recipe.AssetID != assetId);
        }








        /// <summary>
        /// Builds the whole palette for the given instances, in this order: shared custom and
        /// annotation categories, definition categories, parameter categories, then the layer
        /// category. Each group after the first is inserted at the front, so the final
        /// top-to-bottom order is layer, parameters, definitions, then custom and annotation
        /// categories.
        /// </summary>
        private void Init(IList<FactoryAssetInstanceModel> instances)


        {


            // Both are reset before the asset check, so a mixed selection shows an empty palette
            // with no leftover message.
            this.InformationControl = null;


            this.PropertyCategories.Clear();





            // Returns before taking the document lock; no category is built for a mixed selection.
            if (!this.AllSelectedInstancesAreFromTheSameAsset())


            {


                return;
            }





            // Every category builder below reads document data, so all of them run under one lock.
            using (HostApplicationUtility.LockActiveDocument("InitInstancePropertyViewmodel"))


            {


                if (instances.Count > 0)


                {


                    // The first instance supplies the starting categories; later instances can
                    // only remove from them.
                    this.m_instancePropertyCategoryVMs = this.BuildInstancePropertyCategories(instances[0]);





                    foreach (var propCategory in this.m_instancePropertyCategoryVMs)


                    {


                        this.PropertyCategories.Add(propCategory);
                    }





                    // Add annotation parameters


                    var annotationCategories = this.BuildAnnotationCategories(instances[0]);


                    // Annotation categories are also tracked in m_instancePropertyCategoryVMs, so
                    // edits to asset tags are picked up by CollectChangedVMs.
                    annotationCategories.ForEach(vm => this.m_instancePropertyCategoryVMs.Add(vm));





                    foreach (var propCategory in annotationCategories)


                    {


                        this.PropertyCategories.Add(propCategory);
                    }
                }








                // Starts at 1 because instance 0 built the starting set. Each later instance trims
                // it to the categories and properties it shares and marks values that differ as
                // "varies".
                for (int i = 1; i < instances.Count; i++)


                {


                    FactoryAssetInstanceModel inst = instances[i];


                    var propCategories = this.BuildCategories(inst);


                    this.AddCommonCategoriesToVM(propCategories);
                }





                // Built from the first instance only. These categories are not intersected with
                // the other instances.
                var assetDefineCategory = this.BuildDefinitionPropertyCategories();


                if (assetDefineCategory != null)


                {
                    assetDefineCategory.ForEach(vm => this.m_instancePropertyCategoryVMs.Add(vm));


                    for (int i = 0; i < assetDefineCategory.Count; i++)


                    {


                        var categoryVm = assetDefineCategory[i];


                        // Inserting at index i keeps the definition categories in their built
                        // order, ahead of the custom categories.
                        this.PropertyCategories.Insert(i, categoryVm);
                    }
                }








                // Evaluated again, with the same result as the guard above, since the selection
                // does not change inside Init.
                if (this.AllSelectedInstancesAreFromTheSameAsset())


                {


                    IList<ExpandablePropertyControlCategoryViewModel> modelCategories =


                        this.BuildInstanceParameterCategory();


                    // Each category goes in at index 0, so iterating in reverse leaves the built
                    // order unchanged. For example, [G1, G2, Model] is inserted as Model, then G2,
                    // then G1, giving G1, G2, Model at the top. Empty categories are skipped.
                    foreach (var categoryModel in modelCategories.Reverse())


                    {


                        if (categoryModel != null && categoryModel.Properties.Count > 0)


                        {


                            this.PropertyCategories.Insert(0, categoryModel);
                        }
                    }
                }








                var layerCategory = this.BuildLayerCategory();


                if (layerCategory != null && layerCategory.Properties.Count > 0)


                {


                    // Goes in last at index 0, so the layer category is always the first shown.
                    this.PropertyCategories.Insert(0, layerCategory);
                }





                // These steps walk the finished PropertyCategories, so they must come after every
                // insertion above.
                this.InitCategoryParentViewModel();





                this.InitParameterDictionary(instances);





                this.InitOnEnterEventHandler();





                base.InitPropertyViewModels();
            }
        }





        /// <summary>
        /// Gives every property view model the same parameter dictionary, built once from all
        /// selected instances, for evaluating parameter expressions.
        /// </summary>
        private void InitParameterDictionary(IList<FactoryAssetInstanceModel> instances)


        {


            var allFactoryParametes = ExpressionHelper.GenerateKeyEvaulationPrameters(instances);


            foreach (ExpandablePropertyControlCategoryViewModel modelVM in this.PropertyCategories)


            {


                foreach (ExpandablePropertyControlPropertyViewModel propVM in modelVM.Properties)


                {


                    propVM.ParametersDict = allFactoryParametes;
                }
            }
        }





        /// <summary>
        /// Wires Enter to UpdateInstance_Execute in every category that has at least one editable
        /// property; read-only categories get no handler.
        /// </summary>
        private void InitOnEnterEventHandler()


        {


            foreach (ExpandablePropertyControlCategoryViewModel modelVM in this.PropertyCategories)


            {


                foreach (ExpandablePropertyControlPropertyViewModel propVM in modelVM.Properties)


                {


                    if (propVM.ValueEditable)


                    {


                        modelVM.OnEnter = this.UpdateInstance_Execute;


                        // One editable property is enough, so the search stops there.
                        break;
                    }
                }
            }
        }





        /// <summary>


        ///     Collects the matching property from every selected instance.


        /// </summary>


        protected override IEnumerable<Property> GetPropertiesFromContext(string propertyGroup, string propertyName)


        {


            // The project group name comes from a resource that can carry a leading '*', which is
            // trimmed so it matches the stored group name.
            string strProject = Core.Properties.Resource.CreateAsset_Project.TrimStart(new char[] { '*' });


            var    ret        = new List<Property>();


            // An instance without the property adds nothing, so the result may have fewer entries
            // than there are instances.
            foreach (var aiModel in this.m_assetInstances)


            {


                Property groupMember = aiModel.InstanceProperties.GetPropertyByName(propertyGroup, propertyName);


                if (groupMember != null)


                {


                    // The project dates are given a current-culture form. StartDate is converted
                    // as a number and EndDate as a date, as the ternary below selects.
                    if (propertyGroup == strProject &&


                        (propertyName == "StartDate" ||


                         propertyName == "EndDate"))


                    {


                        // The conversion is applied to a Property constructed from groupMember,
                        // not to groupMember itself.
                        var property = new Property(groupMember, false);


                        property.Value = Property.ConvertToCurrentCultureRepresentation(property.Value,


                                                                                   propertyName ==


                                                                                   "StartDate"


                                                                                                   


                                                                                       ? PropertyDataType.Number


                                                                                       : PropertyDataType.Date);


                        ret.Add(property);
                    }


                    else


                    {


                        ret.Add(groupMember);
                    }
                }
            }





            return ret;
        }





        /// <summary>
        /// Builds one instance's custom and annotation categories, for comparison with the starting
        /// set in AddCommonCategoriesToVM.
        /// </summary>
        private List<ExpandablePropertyControlCategoryViewModel> BuildCategories(FactoryAssetInstanceModel instance)


        {


            var ret = new List<ExpandablePropertyControlCategoryViewModel>();





            var instancePropertyCategoryVms = this.BuildInstancePropertyCategories(instance);


            ret.AddRange(instancePropertyCategoryVms);





            // Add annotation parameters


            var annotationCategories = this.BuildAnnotationCategories(instance);


            ret.AddRange(annotationCategories);


            return ret;
        }








        /// <summary>
        /// Definition categories come from the first instance only; null means that instance's
        /// model is null.
        /// </summary>
        private List<ExpandablePropertyControlCategoryViewModel> BuildDefinitionPropertyCategories()


        {


            var ret       = new List<ExpandablePropertyControlCategoryViewModel>();


            // Init reaches this only after the same-asset check, which needs at least one
            // instance, so index 0 exists.
            var aiFactory = this.m_assetInstances[0];


            if (aiFactory == null)


            {


                return null;
            }





            ret.AddRange(InstancePropertiesUtils.BuildDefinitionPropertyVMs(aiFactory.InstanceProperties, this.DisplayInCADSupported));





            return ret;
        }








        /// <summary>


        ///     Build and return the variant key parameter.


        /// </summary>


        private AssetKeyParameter VariantChangeParameter(Family family, FactoryAssetInstanceModel instanceModel)


        {


            // The variant the instance records, if any. When it is empty, a match on key parameter
            // values is tried below.
            String variantId = instanceModel.VariantID;











            // 2019.7 Hot Fix


            // Old asset does not have variant ID,try match variant by key parameters.


            if (String.IsNullOrEmpty(variantId))


            {


                // Maps each key parameter name to its value, which is the form
                // GetMatchedVariantName takes.
                var keyParameters = new Dictionary<String, String>();


                foreach (AssetKeyParameter key in instanceModel.KeyParameterList)


                {


                    keyParameters.Add(key.Name, key.Value);
                }





                String variantName = VariantsUtilities.GetMatchedVariantName(family, keyParameters,


                                                                              false);


                // No match leaves variantId empty. The parameter then keeps the "none" value,
                // since no variant ID equals an empty string.
                if (!String.IsNullOrEmpty(variantName))


                {


                    Variant targetVariant = family.GetVariantWithName(variantName);


                    if (targetVariant != null)


                    {


                        variantId = targetVariant.ID.ToString();
                    }
                }
            }











            // Starts at "none"; the loop below replaces this with the name of the matching
            // variant.
            AssetKeyParameter variantChangedParameter = new AssetKeyParameter


            {


                Name = Core.Properties.Resource.AssetProperty_Variant,


                Value = Core.Properties.Resource.Resource_Property_None,


                GroupName = Core.Properties.Resource.AssetInstancePropertyCategory_Model,


                Type = PropertyDataType.String,


                Values = new List<String>()
            };


            // The choice list holds every variant name in family order, then "varies", then
            // "none". For example, variants Small and Large give [Small, Large, varies, none], and
            // an instance whose VariantID is Large's ID gets the value "Large".
            foreach (Variant variant in family.Variants)


            {


                variantChangedParameter.Values.Add(variant.VariantName);


                if (variant.ID.ToString() == variantId)


                {


                    variantChangedParameter.Value = variant.VariantName;
                }
            }


            // "varies" is offered so a mixed selection can show its state, and "none" so an
            // instance with no variant can show its state.
            variantChangedParameter.Values.Add(Core.Properties.Resource.Resource_Property_Varies);


            variantChangedParameter.Values.Add(Core.Properties.Resource.Resource_Property_None);


            return variantChangedParameter;
        }








        /// <summary>
        /// Builds the Layer category with one editable choice property. It is null when there is no
        /// selection or the document has no layers.
        /// </summary>
        private ExpandablePropertyControlCategoryViewModel BuildLayerCategory()


        {


            if (this.m_assetInstances == null || !this.m_assetInstances.Any())


            {


                return null;
            }





            var modelVM = new ExpandablePropertyControlCategoryViewModel {ParameterCategory = false};


            modelVM.CategoryName = Core.Properties.Resource.Layer;


            IList<String> values = new List<String>();


            // The layer list is read through the first instance's native object.
            IList<FactoryLayerModel> layers =


                HostApplicationUtility.GetAllLayers(this.m_assetInstances[0].NativeObject);


            if (layers == null || layers.Count <= 0)


            {


                return null;
            }











            // Every layer of the document is offered, not only the ones in use.
            foreach (FactoryLayerModel layer in layers)


            {


                values.Add(layer.LayerName);
            }








            // Holds the first non-null layer name seen. A later name that differs switches it to
            // "varies".
            String         layerValue = null;


            foreach (var instance in this.m_assetInstances)


            {


                if (layerValue == null)


                {


                    layerValue = instance.LayerName;


                    continue;
                }





                // Ordinal comparison, so "Walls" and "walls" count as different layers. For
                // example, instances on "0", "0" and "Walls" give "varies", and "varies" is added
                // as a choice.
                if (String.Compare(layerValue, instance.LayerName, StringComparison.Ordinal) != 0)


                {


                    layerValue = Core.Properties.Resource.Resource_Property_Varies;


                    values.Add(Core.Properties.Resource.Resource_Property_Varies);


                    break;
                }
            }





            // The name, display name, group and category are all the Layer resource.
            // GetPropertyViewModel and UpdateInstanceLayer find the property by that pair.
            var layerVm = new ExpandablePropertyControlPropertyViewModel(Core.Properties.Resource.Layer,


                                                                        Core.Properties.Resource.Layer,


                                                                        Core.Properties.Resource.Layer,


                                                                        Core.Properties.Resource.Layer,


                                                                        layerValue,


                                                                        PropertyDataType.String,


                                                                        true,


                                                                        values)
                {DisplayInCADSupported = false};


            modelVM.Properties.Add(layerVm);








            return modelVM;
        }








        /// <summary>
        /// Builds the categories for key parameters shared by all selected instances. headerInfo
        /// holds the parameters that stay visible and their shown values, and categories supplies
        /// the group names. The Model category is placed last and the others are sorted by name. If
        /// the family is missing or not ready, only a message is set and the result is empty.
        /// </summary>
        private IList<ExpandablePropertyControlCategoryViewModel> BuildInstanceParameterCategory()


        {


            var ret = new List<ExpandablePropertyControlCategoryViewModel>();


            var aiFactoryFamilyInstance = FactoryCore.AssetDataService.AssetDataSources.GetFamilyById(


                this.m_assetInstances[0].Recipe.AssetID);











            // Without the family there is no parameter definition, so an information message
            // replaces the parameters.
            if (aiFactoryFamilyInstance == null)


            {


                this.InformationControl = new InformationPropertyViewModel(


                    Core.Properties.Resource.AssetInfo_NotAvailable);


                return ret;
            }





            // A server family in any state other than Ready or Updated has no usable parameters
            // yet. A local family skips this test.
            if (aiFactoryFamilyInstance is ServerFamily serverFamily && serverFamily.LiveState != LiveState.Ready &&


                serverFamily.LiveState != LiveState.Updated)


            {


                if (serverFamily.LiveState == LiveState.Downloading)


                {


                    this.InformationControl = new InformationPropertyViewModel(


                        Core.Properties.Resource.AssetInfo_Downloading);
                }


                else


                {


                    // Offers a button that starts the download and then switches the message to
                    // "downloading". The palette is not rebuilt here; a later Init shows the
                    // parameters.
                    this.InformationControl = new InformationPropertyViewModel(


                        Core.Properties.Resource.AssetInfo_NotDownloaded,


                        Core.Properties.Resource.AssetInfo_DownloadButton,


                        () =>


                        {


                            serverFamily.DownloadAsync();


                            this.InformationControl =


                                new InformationPropertyViewModel(Core.Properties.Resource.AssetInfo_Downloading);
                        });
                }





                return ret;
            }











            // Parameter name to the key parameter shown. Entries are removed as instances disagree
            // on presence or visibility, and their values become "varies" where instances differ.
            var headerInfo = new Dictionary<String, AssetKeyParameter>();


            // Group name to its key parameters. Only the keys are read later, to decide which
            // categories exist, so the repeated entries added for each instance do no harm.
            var categories = new Dictionary<String, List<AssetKeyParameter>>();


            // The variant parameter; it is later given SortOrder -1 so it comes first in its
            // category.
            AssetKeyParameter firstKeyParameter                     = null;


            bool              boolVariant                           = aiFactoryFamilyInstance.HasVariants;











            for (int i = 0; i < this.AssetInstances.Count; i++)


            {


                FactoryAssetInstanceModel inst                            = this.AssetInstances[i];





                // The variant entry is built from the first instance. Later instances can only
                // change its value to "varies".
                if (boolVariant)


                {


                    //Handle Variant


                    if (i == 0)


                    {


                        var param = this.VariantChangeParameter(aiFactoryFamilyInstance, inst);


                        headerInfo.Add(param.Name, param);


                        firstKeyParameter = param;


                        if (!categories.ContainsKey(Core.Properties.Resource.AssetInstancePropertyCategory_Model))


                        {


                            List<AssetKeyParameter> propertyList = new List<AssetKeyParameter>();


                            propertyList.Add(param);


                            categories.Add(Core.Properties.Resource.AssetInstancePropertyCategory_Model, propertyList);
                        }


                        else


                        {


                            categories[Core.Properties.Resource.AssetInstancePropertyCategory_Model].Add(param);
                        }
                    }


                    else


                    {


                        AssetKeyParameter headerParam =


                            (from pair in headerInfo


                             where pair.Value.Name == Core.Properties.Resource.AssetProperty_Variant


                             select pair.Value).First();


                        AssetKeyParameter currentInstParam = this.VariantChangeParameter(aiFactoryFamilyInstance, inst);


                        // For example, if instance 0 has "Small" and instance 1 has "Large", the
                        // value becomes "varies". A third instance then cannot change it back,
                        // because "varies" is excluded by the second test.
                        if (headerParam.Value != currentInstParam.Value &&


                            headerParam.Value != Core.Properties.Resource.Resource_Property_Varies)


                        {


                            headerParam.Value = Core.Properties.Resource.Resource_Property_Varies;
                        }
                    }
                }





                // The removal here covers parameters missing from an instance. Parameters hidden
                // on an instance are removed in the family parameter loop below.
                if (i > 0)


                {


                    // The lowest level of granularity to be supported is to show and edit only those common parameters


                    // that exists exactly for all the instances selected. So parameteres that exists for some would


                    // be removed from the edit window once encountered on one of the selected instances. It is also 


                    // possible that some parameters have changed value, those should be reflected as 'varies' in the


                    // edit window.


                    var diffPropertyNames = new List<String>();


                    foreach (var keyparam in headerInfo)
                    {
                        // The variant entry is never removed here, since it is not a stored key
                        // parameter of the instance.
                        if (keyparam.Value.Name != Core.Properties.Resource.AssetProperty_Variant
                            && !inst.KeyParameterList.Any(p => p.Name == keyparam.Value.Name))
                        {
                            diffPropertyNames.Add(keyparam.Key);
                        }
                    }











                    if (diffPropertyNames != null && diffPropertyNames.Count > 0)


                    {


                        foreach (string s in diffPropertyNames)


                        {


                            headerInfo.Remove(s);
                        }
                    }
                }

                // Runs for every instance, including the first. Only family parameters marked as
                // key are shown.
                foreach (InventorParameter invParam in aiFactoryFamilyInstance.FamilyParameters)
                {
                    if (!invParam.IsKey)
                    {
                        continue;
                    }


                    // Family defaults, replaced below by the instance's own stored parameter when
                    // it has one.
                    String              paramValue    = invParam.ParameterValue;


                    string              paramUnitType = invParam.ParameterUnitsType;


                    IList<string>       paramValues   =


                        invParam.ParameterValueList != null


                            ? new List<string>(


                                invParam.ParameterValueList)


                            : null;


                    // A parameter is hidden when its comment carries the hide tag. The instance's
                    // own comment, when present, overrides the family's.
                    bool visibility = !this.ContainsHideTag(invParam.Comment);





                    AssetKeyParameter aiParam = inst.KeyParameterList.FirstOrDefault(p => p.Name == invParam.ParameterName);


                    if (aiParam != null)


                    {


                        paramValue    = aiParam.Value;


                        paramUnitType = invParam.ParameterUnitsType;


                        if (aiParam.Values != null)


                        {


                            paramValues = new List<String>(aiParam.Values);
                        }


                        visibility = !this.ContainsHideTag(aiParam.Comment);
                    }





                    PropertyDataType dataType;


                    // Only "Boolean" and "Text" map to non-number types; any other parameter type
                    // string is treated as a number.
                    switch (invParam.ParameterType)


                    {
                        case "Boolean": 
                        {


                            dataType = PropertyDataType.Boolean;


                            break;
                        }


                        case "Text": 
                        {


                            dataType = PropertyDataType.String;


                            break;
                        }


                        default: 
                        {


                            dataType = PropertyDataType.Number;


                            break;
                        }
                    }


                    // Remove the unit when edit icon parameter.


                    if (dataType == PropertyDataType.Number)


                    {


                        // The true flag is passed here for the unit handling that the existing
                        // comment describes. CreateUpdatedParameter passes false when it stores a
                        // value.
                        paramValue =


                            StringValueConverter.ValueAsString(inst.NativeObject, paramValue,


                                                               paramUnitType, true, false);
                    }





                    // Tips default to an empty string, and a parameter with no group goes to the
                    // Model category.
                    AssetKeyParameter assetKeyParam = new AssetKeyParameter


                    {


                        Name = invParam.ParameterName,


                        Value = paramValue,


                        FactoryName = invParam.FactoryName,


                        ParameterTips =


                            String.IsNullOrEmpty(invParam.ParameterTips) ? string.Empty : invParam.ParameterTips,


                        GroupName = String.IsNullOrEmpty(invParam.GroupName) ?


                            Core.Properties.Resource.AssetInstancePropertyCategory_Model : invParam.GroupName,


                        Type = dataType,


                        Values = paramValues != null


                            ? new List<String>(


                                paramValues)


                            : null,


                        UnitsType = invParam.ParameterUnitsType,


                        Expression = invParam.ParameterExpression,


                        AllowCustomValue = invParam.AllowCustomValue,


                        VariantParameter = false
                    };








                    // Adds the group the first time it is seen. Later additions append duplicates,
                    // which only the keys of this dictionary make harmless.
                    if (!categories.ContainsKey(assetKeyParam.GroupName))


                    {


                        var propertyList = new List<AssetKeyParameter>();


                        propertyList.Add(assetKeyParam);


                        categories.Add(assetKeyParam.GroupName, propertyList);
                    }


                    else


                    {


                        categories[assetKeyParam.GroupName].Add(assetKeyParam);
                    }





                    // A parameter counts as a variant parameter if the first variant defines it.
                    // The other variants are not checked.
                    if (boolVariant)


                    {


                        Variant firstVariant = aiFactoryFamilyInstance.Variants[0];


                        if (firstVariant != null && firstVariant.Parameters.Any(p => p.Key == invParam.ParameterName))


                        {


                            assetKeyParam.VariantParameter = true;
                        }
                    }





                    // String list are processed by the application


                    if (assetKeyParam.Values != null && assetKeyParam.Values.Count > 0 && assetKeyParam.Type == PropertyDataType.Number )


                    {


                        //Operation on the live collection.


                        for (int v = 0; v < assetKeyParam.Values.Count; ++v)


                        {


                            assetKeyParam.Values[v] = StringValueConverter.ValueAsString(inst.NativeObject, assetKeyParam.Values[v],


                                                                                         assetKeyParam.UnitsType, true, false);


                        }
                    }


                    // Booleans are shown as a string choice between "True" and "False".
                    if (assetKeyParam.Type == PropertyDataType.Boolean)


                    {


                        assetKeyParam.Type   = PropertyDataType.String;


                        assetKeyParam.Values = new List<String> {ValueTrue, ValueFalse};
                    }








                    // The first instance fills headerInfo. Later instances can only remove or mark
                    // entries, so a parameter visible only on a later instance is never shown.
                    if (i == 0)


                    {


                        if (visibility)


                        {


                            headerInfo.Add(invParam.ParameterName, assetKeyParam);
                        }
                    }


                    else if (headerInfo.ContainsKey(invParam.ParameterName))


                    {


                        // A parameter hidden on any selected instance is removed for all of them.
                        if (!visibility)


                        {


                            headerInfo.Remove(invParam.ParameterName);
                        }


                        else


                        {


                            AssetKeyParameter assetKeyParam1 = headerInfo[invParam.ParameterName];





                            // Both sides hold unit-converted text, so the comparison is made on
                            // shown values.
                            if (assetKeyParam1.Value != paramValue &&
                                assetKeyParam1.Value != Core.Properties.Resource.Resource_Property_Varies)


                            {


                                headerInfo.Remove(invParam.ParameterName);


                                assetKeyParam1.Value = Core.Properties.Resource.Resource_Property_Varies;
                                // If the choice lists differ, or the current instance has none,
                                // the existing list is cleared, so only "varies" is left to pick.
                                // Matching lists are kept, with "varies" added once at the end.
                                if (assetKeyParam1.Values != null && assetKeyParam1.Values.Count > 0)
                                {
                                    if (assetKeyParam.Values == null || !assetKeyParam1.Values.SequenceEqual(assetKeyParam.Values))
                                    {
                                        assetKeyParam1.Values.Clear();
                                    }

                                    if (!assetKeyParam1.Values.Contains(Core.Properties.Resource.Resource_Property_Varies))
                                    {
                                        assetKeyParam1.Values.Add(Core.Properties.Resource.Resource_Property_Varies);
                                    }
                                }

                                // Removes and re-adds the same object under the same key; the
                                // entry keeps its name and now holds "varies".
                                headerInfo.Add(invParam.ParameterName, assetKeyParam1);
                            }
                        }
                    }
                }
            }





            // The custom editor is fetched once and shared by every parameter category.
            var instEditor = HostApplicationUtility.CustomAssetEditor(this.m_assetInstances);


            ExpandablePropertyControlCategoryViewModel assetCategory = null;


            foreach (var category in categories)


            {


                var modelVM = new ExpandablePropertyControlCategoryViewModel {ParameterCategory = true};


                modelVM.CategoryName = category.Key;


                modelVM.SortingName = category.Key;


                // A non-default editor type with an editor available makes the category read-only
                // in the palette; editing then goes through that editor.
                if (aiFactoryFamilyInstance.InstanceEditor != InstanceEditorType.Default && instEditor != null)


                {


                    modelVM.CustomEditor = instEditor;


                    modelVM.IsEditable   = false;
                }





                if (ret.Find(f => f.CategoryName == modelVM.CategoryName) == null)


                {


                    foreach (var headInfo in headerInfo)


                    {


                        // Assigns a shown parameter to a category when the display form of its
                        // group name equals the category key.
                        if (SortingNameSeparator.ParseToDisplayName(headInfo.Value.GroupName) !=


                            modelVM.CategoryName)


                        {


                            continue;
                        }





                        // For example, with variant editing off, in a family with variants, a
                        // parameter of the first variant is read-only. With editing on, or in a
                        // family without variants, it is editable.
                        bool variantParametersIsEditableAtInstance = variantEditingEnabled || !boolVariant || !headInfo.Value.VariantParameter;





                        // The factory name is preferred as the label; without one, the family's
                        // localized name for the parameter is used.
                        String propertyDisplayName = !string.IsNullOrEmpty(headInfo.Value.FactoryName) ?


                            headInfo.Value.FactoryName : aiFactoryFamilyInstance.GetParameterLocalizedName(headInfo.Value.Name);





                        var childVM = new ExpandablePropertyControlPropertyViewModel(


                            headInfo.Key,


                            propertyDisplayName,


                            "Parameter",


                            Core.Properties.Resource.AssetInstancePropertyCategory_Model,


                            headInfo.Value.Value,


                            headInfo.Value.Type,


                            variantParametersIsEditableAtInstance,


                            headInfo.Value.Values, false, true)


                            {


                                DisplayInCADSupported = false,


                                ToolTips = string.IsNullOrEmpty(headInfo.Value.ParameterTips)


                                    ? null


                                    : headInfo.Value.ParameterTips,


                            };





                        // Puts the variant property first in its category.
                        if (headInfo.Value == firstKeyParameter)


                        {


                            childVM.SortOrder = -1;
                        }








                        if (headInfo.Value.AllowCustomValue)


                        {


                            childVM.AllowCustomValue = true;
                        }





                        childVM.ShowEditValueExtraButton = false;


                        childVM.PropertyUnitsType        = headInfo.Value.UnitsType;


                        childVM.ButtonTooltip            = Core.Properties.Resource.MeasureDistanceTooltip;











                        // Only the variant property gets this handler, so picking a variant
                        // previews the values that variant defines.
                        if (headInfo.Key == Core.Properties.Resource.AssetProperty_Variant)


                        {


                            childVM.PropertyChanged += this.VariantSelectionChanged;
                        }





                        childVM.VariantParameter = boolVariant && headInfo.Value.VariantParameter;


                        modelVM.Properties.Add(childVM);
                    }





                    // Properties are ordered by SortingName, then put back into the same
                    // collection, which is cleared and refilled.
                    var items = from property in modelVM.Properties


                                orderby property.SortingName


                                select property;


                    var propertyItems = items.ToList();





                    modelVM.Properties.Clear();


                    foreach (var item in propertyItems)


                    {


                        modelVM.Properties.Add(item);
                    }





                    // The Model category is held back so it can be appended after the sorted
                    // categories.
                    if (!modelVM.CategoryName.Equals(Core.Properties.Resource.AssetInstancePropertyCategory_Model))
                    {
                        ret.Add(modelVM);
                    }


                    else
                    {
                        assetCategory = modelVM;
                    }
                }
            }





            // The other parameter categories are ordered by SortingName. Model is added at the
            // end, so it is always the last parameter category.
            var modelCategories = from parentCategory in ret


                                  orderby parentCategory.SortingName


                                  select parentCategory;


            var instanceCategories = modelCategories.ToList();


            if (assetCategory != null)


            {


                instanceCategories.Add(assetCategory);
            }





            return instanceCategories;
        }










        /// <summary>
        /// Tests whether a parameter comment contains the fixed hide marker string. A null comment
        /// counts as not hidden.
        /// </summary>
        private bool ContainsHideTag(string comment)


        {


            if (comment != null && comment.Contains("ADSKFactoryHideInUI"))


            {


                return true;
            }


            return false;
        }





        /// <summary>
        /// When the variant property's DataValue changes, shows each variant parameter with the
        /// chosen variant's value. Nothing is stored here; UpdateInstanceModelParameters applies
        /// the variant when the user commits. Choosing "varies" or "none" finds no variant and
        /// changes nothing.
        /// </summary>
        private void VariantSelectionChanged(object sender, PropertyChangedEventArgs e)


        {


            if (e.PropertyName == "DataValue")


            {


                var reference         = (ExpandablePropertyControlPropertyViewModel)sender;


                // Uses the first instance's asset, which the same-asset rule makes valid for the
                // whole selection.
                var selectedFamily    = FactoryCore.AssetDataService.AssetDataSources.GetFamilyById(this.m_assetInstances[0].Recipe.AssetID);


                if (selectedFamily == null)


                {


                    return;
                }





                var selectedVariant = selectedFamily.GetVariantWithName(reference.DataValue);


                if (selectedVariant == null)


                {


                    return;
                }





                foreach (var category in this.ModelCategories)


                {


                    foreach (var property in category.Properties)


                    {


                        // Skips the variant property itself, non-variant parameters, and
                        // parameters the chosen variant does not define.
                        if (property.PropertyName == Core.Properties.Resource.AssetProperty_Variant ||


                            !property.VariantParameter ||


                            !selectedVariant.Parameters.Any(p => p.Key == property.PropertyName))


                        {


                            continue;
                        }





                        // Set value to variant value


                        var variantParameter = selectedVariant.Parameters.First(p => p.Key == property.PropertyName);


                        var value = variantParameter.Value.Value;


                        // Number values get the same unit conversion as the values built in
                        // BuildInstanceParameterCategory, so the preview matches how other numbers
                        // are shown.
                        if (property.DataType == PropertyDataType.Number)


                        {


                            value = StringValueConverter.ValueAsString(this.m_assetInstances[0].NativeObject,


                                                                       value,


                                                                       variantParameter.Value.UnitType.


                                                                           ToString(), true, false);
                        }


                        // Sets DisplayValue, the shown text, for the preview.
                        property.DisplayValue = value;
                    }
                }
            }
        }





        /// <summary>
        /// Custom property groups of one instance become categories. The false argument is passed
        /// through to the utility unchanged.
        /// </summary>
        private IList<ExpandablePropertyControlCategoryViewModel> BuildInstancePropertyCategories(FactoryAssetInstanceModel instance
        )
        {
            return InstancePropertiesUtils.BuildCustomGroupCategoryVMs(


                instance.InstanceProperties, false, this.DisplayInCADSupported);
        }





        /// <summary>
        /// Builds the descriptor category, when any descriptor text exists, and the asset tag
        /// category, which is always added. Descriptors are read-only and both tags are editable,
        /// and each entry carries its own DisplayInCAD flag.
        /// </summary>
        private List<ExpandablePropertyControlCategoryViewModel> BuildAnnotationCategories(


            FactoryAssetInstanceModel instance)


        {


            var ret = new List<ExpandablePropertyControlCategoryViewModel>();


            var assetTagStr = String.Empty;


            var extAssetTagStr = String.Empty;


            var showTag = false;


            var extShowTag = false;


            // The asset tag group is requested with true, so GetProperty is called on it without a
            // null check. The descriptor group below is requested with false and is checked for
            // null.
            var assetTagGroup  = instance.InstanceProperties.AssetTagPropertiesGroup(true);


            var assetTagMember = assetTagGroup.GetProperty("Asset Tag");


            if (assetTagMember != null)


            {


                assetTagStr = assetTagMember.Value;


                showTag     = assetTagMember.DisplayInCAD;


            }





            var assetTagMemberEx = assetTagGroup.GetProperty("Extended Asset Tag");


            if (assetTagMemberEx != null)


            {


                extAssetTagStr = assetTagMemberEx.Value;


                extShowTag     = assetTagMemberEx.DisplayInCAD;
            }











            // Descriptors


            string descriptorStr   = String.Empty;


            string extDescriptorStr = String.Empty;


            var    desShowTag       = false;


            var    descExtShowTag   = false;


            var    descGroup        = instance.InstanceProperties.DescriptorPropertiesGroup(false);


            if (descGroup != null)


            {


                var descriptorMember = descGroup.GetProperty("Descriptor");


                if (descriptorMember != null)


                {


                    descriptorStr = descriptorMember.Value;


                    desShowTag    = descriptorMember.DisplayInCAD;
                }





                var extDescriptorMember = descGroup.GetProperty("DescriptorExt");


                if (extDescriptorMember != null)


                {


                    extDescriptorStr = extDescriptorMember.Value;


                    descExtShowTag   = extDescriptorMember.DisplayInCAD;
                }
            }





            // When the instance has no descriptor text at all, the family's default descriptors
            // are shown. A family that is not found leaves both empty.
            if (String.IsNullOrEmpty(descriptorStr) && String.IsNullOrEmpty(extDescriptorStr))


            {


                var family = FactoryCore.AssetDataService.AssetDataSources.GetFamilyById(instance.Recipe.AssetID);


                if (family != null)


                {


                    descriptorStr   = family.InstanceProperties.Descriptor;


                    extDescriptorStr = family.InstanceProperties.DescriptorExt;
                }
            }





            // The descriptor category is only added when at least one descriptor has text, and
            // each descriptor entry only when its own text is non-empty.
            if (!String.IsNullOrEmpty(descriptorStr) || !String.IsNullOrEmpty(extDescriptorStr))


            {


                var modelVM = new ExpandablePropertyControlCategoryViewModel();


                modelVM.CategoryName = Core.Properties.Resource.Annotation_Descriptor_Tag;


                if (!String.IsNullOrEmpty(descriptorStr))


                {


                    var childVM = new ExpandablePropertyControlPropertyViewModel("Descriptor",


                                                                                Core.Properties.Resource


                                                                                    .Annotation_Descriptor_Tag,


                                                                                "Descriptor",


                                                                                modelVM.CategoryName,


                                                                                descriptorStr,


                                                                                PropertyDataType.String,


                                                                                false,


                                                                                null,


                                                                                desShowTag, false)


                        {


                            DisplayInCADSupported = this.DisplayInCADSupported


                        };





                    modelVM.Properties.Add(childVM);
                }





                if (!String.IsNullOrEmpty(extDescriptorStr))


                {


                    var childVMEx = new ExpandablePropertyControlPropertyViewModel("DescriptorExt",


                                                                                  Core.Properties.Resource


                                                                                      .Annotation_Extended_Descriptor,


                                                                                  "Descriptor",


                                                                                  modelVM.CategoryName,


                                                                                  extDescriptorStr,


                                                                                  PropertyDataType.String,


                                                                                  false,


                                                                                  null,


                                                                                  descExtShowTag, false)


                        {


                            DisplayInCADSupported = this.DisplayInCADSupported
                        };


                    modelVM.Properties.Add(childVMEx);
                }





                ret.Add(modelVM);
            }











            // Always added, even with empty tag values, so the user can enter a tag on an untagged
            // instance.
            var vm = new ExpandablePropertyControlCategoryViewModel();


            vm.CategoryName = Core.Properties.Resource.AssetTag_DisplayName;


            var childAssetTag = new ExpandablePropertyControlPropertyViewModel("Asset Tag",


                                                                              Core.Properties.Resource.AssetTag_DisplayName,


                                                                              "AssetTag",


                                                                              vm.CategoryName,


                                                                              assetTagStr,


                                                                              PropertyDataType.String,


                                                                              true,


                                                                              null,


                                                                              showTag, false)
                {DisplayInCADSupported = this.DisplayInCADSupported};





            vm.Properties.Add(childAssetTag);





            var childAssetTagEx = new ExpandablePropertyControlPropertyViewModel("Extended Asset Tag",


                                                                                Core.Properties.Resource.AssetTag_Ext_DisplayName,


                                                                                "AssetTag",


                                                                                vm.CategoryName,


                                                                                extAssetTagStr,


                                                                                PropertyDataType.String,


                                                                                true,


                                                                                null,


                                                                                extShowTag, false)
                {DisplayInCADSupported = this.DisplayInCADSupported};








            vm.Properties.Add(childAssetTagEx);





            ret.Add(vm);


            return ret;
        }








        /// <summary>
        /// Empties PropertyCategories but keeps the first category marked ParameterCategory, if
        /// there is one.
        /// </summary>
        private void ClearAllPublicPropertyCategories()


        {


            var parameterModel = PropertyCategories.FirstOrDefault(c => c.ParameterCategory);


            this.PropertyCategories.Clear();


            if (parameterModel != null)


            {


                this.PropertyCategories.Add(parameterModel);
            }
        }








        /// <summary>
        /// Narrows the palette to what it shares with one more instance. An empty palette stays
        /// empty, since intersecting with nothing gives nothing.
        /// </summary>
        private void AddCommonCategoriesToVM(List<ExpandablePropertyControlCategoryViewModel> inputPropCategories)


        {


            if (this.PropertyCategories.Any())


            {


                var commonCategoryList = this.CalculateCommonCategories(this.PropertyCategories.ToList(),


                                                                        inputPropCategories);








                // The shared categories are added back in the order they had in the palette.
                this.ClearAllPublicPropertyCategories();


                commonCategoryList.ForEach(c => this.PropertyCategories.Add(c));
            }


            else


            {


                this.ClearAllPublicPropertyCategories();
            }
        }








        /// <summary>
        /// Returns the category objects of the first list whose names also occur in the second,
        /// each trimmed in place to its shared properties. Because they are the objects already in
        /// the palette, the trimming changes what is shown.
        /// </summary>
        private List<ExpandablePropertyControlCategoryViewModel> CalculateCommonCategories(


            List<ExpandablePropertyControlCategoryViewModel> categoryList1,


            List<ExpandablePropertyControlCategoryViewModel> categoryList2)


        {


            // limit the categories to ones that can be represented in both lists.


            List<ExpandablePropertyControlCategoryViewModel> commonCategoryList = categoryList1.FindAll(


                c1 => categoryList2.Any(c2 => c2.CategoryName == c1.CategoryName));





            foreach (ExpandablePropertyControlCategoryViewModel commonCategory in commonCategoryList)


            {


                // Category names are expected to be unique, so First returns the only match in
                // each list.
                var instanceCategory         = categoryList1.First(c => c.CategoryName == commonCategory.CategoryName);


                var newInstanceCategory      = categoryList2.First(c => c.CategoryName == commonCategory.CategoryName);


                var commonCategoryProperties =


                    this.CalculateCommonProperties(instanceCategory, newInstanceCategory);


                // limit the properties common to both categories.


                commonCategory.Properties.Clear();


                commonCategoryProperties.ForEach(c => commonCategory.Properties.Add(c));
            }








            return commonCategoryList;
        }





        /// <summary>
        /// Keeps the properties of category1 whose name and group also occur in category2. For
        /// example, Color "Red" against Color "Blue" becomes "varies", while Size "M" against "M"
        /// keeps "M".
        /// </summary>
        private List<ExpandablePropertyControlPropertyViewModel> CalculateCommonProperties(


            ExpandablePropertyControlCategoryViewModel category1,


            ExpandablePropertyControlCategoryViewModel category2)


        {


            // Comparing properties of differently named categories is treated as an error, not as
            // an empty result.
            if (category1.CategoryName != category2.CategoryName)


            {


                throw new InvalidOperationException("category names are not equal");
            }





            var commonProperties = category1.Properties.ToList().FindAll(p1 => category2.Properties.Any(


                                                                              p2 => p2.PropertyName == p1.PropertyName &&


                                                                                    p2.PropertyGroupName ==


                                                                                    p1.PropertyGroupName));








            foreach (var commonProp in commonProperties)


            {


                // Both lookups match on name only, so the first property of that name is used even
                // though the filter also compared groups.
                var instanceProperty    = category1.Properties.First(c => c.PropertyName == commonProp.PropertyName);


                var newInstanceProperty = category2.Properties.First(c => c.PropertyName == commonProp.PropertyName);


                // With three instances, a value already set to "varies" differs from any real
                // value and stays "varies".
                if (instanceProperty.DataValue != newInstanceProperty.DataValue)


                {


                    commonProp.DataValue = Core.Properties.Resource.Resource_Property_Varies;


                    // Boolean properties get "varies" as an extra choice, so their list can show
                    // that value.
                    if (commonProp.DataType == PropertyDataType.Boolean)


                    {


                        commonProp.ValueCollection.Add(Core.Properties.Resource.Resource_Property_Varies);
                    }


                    // The merged value is not a user edit, so UpdateInstanceProperties will not
                    // write "varies" to the instances.
                    commonProp.UserChanged = false;
                }
            }





            return commonProperties;
        }





        #endregion Methods








        #region Layer Methods





        //This would be a shortcut to property view model when layer changed by user


        public string LayerName
        {


            // Reads the text shown in the Layer property, or an empty string when the palette has
            // no layer category.
            get


            {


                var prop = this.GetPropertyViewModel(Core.Properties.Resource.Layer, Core.Properties.Resource.Layer);


                if (prop == null)


                {


                    return string.Empty;
                }





                return prop.DisplayValue;
            }


            // Changes only the shown value; the instances change when UpdateInstanceLayer sees a
            // value to commit.
            set


            {


                var prop = this.GetPropertyViewModel(Core.Properties.Resource.Layer, Core.Properties.Resource.Layer);


                if (prop == null)


                {


                    return;
                }





                prop.DisplayValue = value;
            }
        }








        //This function is only used to change the layer associated with for the selected instances.


        public void SetInstancesLayerModelOfPropertyPalette(string layer)


        {


            // Sets LayerName on each non-null model only. Nothing here writes to the document.
            foreach (var assetInstance in this.m_assetInstances)


            {


                if (assetInstance != null)


                {


                    assetInstance.LayerName = layer;
                }
            }
        }





        /// <summary>
        /// Ordinal lookup of a property by category name and property name, returning the first
        /// match or null. Categories without a property collection are skipped.
        /// </summary>
        public ExpandablePropertyControlPropertyViewModel GetPropertyViewModel(string categoryName, string propertyName)


        {


            if (this.PropertyCategories == null)


            {


                return null;
            }





            foreach (var category in this.PropertyCategories)


            {


                if (String.Compare(category.CategoryName, categoryName, StringComparison.Ordinal) != 0)


                {


                    continue;
                }





                if (category.Properties == null)


                {


                    continue;
                }





                foreach (var prop in category.Properties)


                {


                    if (String.Compare(prop.PropertyName, propertyName, StringComparison.Ordinal) != 0)


                    {


                        continue;
                    }





                    return prop;
                }
            }





            return null;
        }
        /// <summary>
        /// Makes every category read-only except the asset tag category, which is editable or not
        /// by the argument. For example, passing true leaves only the asset tags editable.
        /// </summary>
        public void MakePropertyCaterogiesReadOnly(bool bAssetTagEditable)
        {
            foreach (var category in this.PropertyCategories)
            {
                category.IsEditable = (string.Compare(category.CategoryName, Core.Properties.Resource.AssetTag_DisplayName, StringComparison.Ordinal) == 0)
                    ? bAssetTagEditable
                    : false;
            }
        }

        #endregion


    }
}
