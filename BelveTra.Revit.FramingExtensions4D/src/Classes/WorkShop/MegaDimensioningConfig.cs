/*
 * Holds four dimensioning configurations, one each for framing front, sheeting top, sheeting front
 * and nailer, and saves them as XML. InitForDisplayingInForms prepares the loaded configurations
 * for editing. It binds each one to its view type and layer, sets preview images, makes the three
 * non-framing ones read-only and fills every item with the document's dimension types. Framing
 * front is the master: CopyFramingFrontToOthers pushes its dimension type choices into matching
 * items of the others, and Persist(Document) does this before saving each one. GetDmensionsConfig
 * picks the configuration for a given view type and layer, with separate rules for wall frames and
 * for roof frames.
 */
using BelveTra.ElementUtils;
using BelveTra.Repository.Configuration;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.LayeredConfigs;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop
{
    public class MegaDimensioningConfig : XmlConfigutationSimpleBase, IXmlConfigurationWithPersistance<MegaDimensioningConfig>, INotifyPropertyChanged
    {
        /// <summary>
        /// Framing front, sheeting front and nailer are all built for ElevationFront; only sheeting
        /// top uses ElevationTop.
        /// </summary>
        private FrameDimensionConfig _framingFrontConfig = new FrameDimensionConfig(RevitAssemblyViewType.ElevationFront);
        
        private FrameDimensionConfig _sheetingTopConfig = new FrameDimensionConfig(RevitAssemblyViewType.ElevationTop);

        private FrameDimensionConfig _sheetingFrontConfig = new FrameDimensionConfig(RevitAssemblyViewType.ElevationFront);

        private FrameDimensionConfig _nailerConfig = new FrameDimensionConfig(RevitAssemblyViewType.ElevationFront);

        public FrameDimensionConfig SheetingTopConfig
        {
            get { return _sheetingTopConfig; }
            set { _sheetingTopConfig = value; }
        }

        public FrameDimensionConfig FramingFrontConfig
        {
            get { return _framingFrontConfig; }
            set { _framingFrontConfig = value; }
        }

        public FrameDimensionConfig SheetingFrontConfig
        {
            get { return _sheetingFrontConfig; }
            set { _sheetingFrontConfig = value; }
        }

        public FrameDimensionConfig NailerConfig
        {
            get { return _nailerConfig; }
            set { _nailerConfig = value; }
        }


        public MegaDimensioningConfig() 
        {

        }

        /// <summary>
        /// Call this after deserialization and before showing forms. One try wraps the whole body,
        /// so an exception part-way leaves the later configurations uninitialized.
        /// </summary>
        public void InitForDisplayingInForms(Document doc)
        {
            try
            {
                _framingFrontConfig.InitAferDeserialized(doc,
                        RevitAssemblyViewType.ElevationFront, FrameLayerType.Frame);


                _sheetingTopConfig.InitAferDeserialized(doc,
                    RevitAssemblyViewType.ElevationTop, FrameLayerType.Sheeting);

                _sheetingTopConfig.IMAGE = "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component/Forms/Resources/Images/WorkShop/FrameTopDrawing.png";

                _sheetingFrontConfig.InitAferDeserialized(doc,
                    RevitAssemblyViewType.ElevationFront, FrameLayerType.Sheeting);
                _sheetingFrontConfig.IMAGE = "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component/Forms/Resources/Images/WorkShop/SheetingDimensions.png";

                _nailerConfig.InitAferDeserialized(doc,
                    RevitAssemblyViewType.ElevationFront, FrameLayerType.Nailer);
                _nailerConfig.IMAGE = "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component/Forms/Resources/Images/WorkShop/NailerDimensions.png";

                // These three are read-only because their values are copied from framing front
                // when saved.
                _sheetingTopConfig.ReadOnly = true;
                _sheetingFrontConfig.ReadOnly = true;
                _nailerConfig.ReadOnly = true;

                // With a null document the configurations are still initialized, but no items
                // receive dimension type lists.
                if (doc != null)
                {
                    //get all different dimension types in document here and assign them to configuration items
                    List<ElementIdAndName> allDimensionTypes = new List<ElementIdAndName>();

                    //read base types
                    var linearDimensonTypes = DimensionUtils.GetLinearDimensionTypesInProject(doc);
                    if(linearDimensonTypes != null && linearDimensonTypes.Count > 0)
                    {
                        foreach(var dimensionType in linearDimensonTypes)
                        {
                            allDimensionTypes.Add(new ElementIdAndName(dimensionType));
                        }
                    }


                    //add override element
                    allDimensionTypes.Add(new ElementIdAndName(ElementId.InvalidElementId, "-- Default Dimension Type --"));

                    // One sorted list instance is handed to every item of all four configurations.
                    // The "-- Default Dimension Type --" entry, carrying InvalidElementId, is
                    // sorted in among the real types by its name.
                    allDimensionTypes = allDimensionTypes.OrderBy(x => x.Name).ToList();

                    //assign dimension Types
                    try
                    {
                        // Each configuration is null-checked on its own, so one missing
                        // configuration or item list does not stop the others from being filled.
                        if (_framingFrontConfig != null && _framingFrontConfig.FrameDimensionsConfigItems != null)
                        {
                            _framingFrontConfig.FrameDimensionsConfigItems.ForEach(x => x.SetDimensionTypes(allDimensionTypes));
                        }

                        if(_sheetingFrontConfig != null && _sheetingFrontConfig.FrameDimensionsConfigItems != null)
                        {
                            _sheetingFrontConfig.FrameDimensionsConfigItems.ForEach(x => x.SetDimensionTypes(allDimensionTypes));
                        }


                        if(_sheetingTopConfig != null && _sheetingTopConfig.FrameDimensionsConfigItems != null)
                        {
                            _sheetingTopConfig.FrameDimensionsConfigItems.ForEach(x => x.SetDimensionTypes(allDimensionTypes));
                        }

                        if (_nailerConfig != null && _nailerConfig.FrameDimensionsConfigItems != null)
                        {
                            _nailerConfig.FrameDimensionsConfigItems.ForEach(x => x.SetDimensionTypes(allDimensionTypes));
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The copy must come first so that sheeting and nailer are saved with framing front's
        /// dimension types, not with their own earlier choices.
        /// </summary>
        internal void Persist(Document doc)
        {
            try
            {
                //all settings need to be assigned from framimg front, since this is a full copy on other items
                CopyFramingFrontToOthers();

                // Each configuration is saved against the document independently.
                if(_framingFrontConfig != null)
                {
                    _framingFrontConfig.Persist(doc);
                }

                if(_sheetingFrontConfig != null)
                {
                    _sheetingFrontConfig.Persist(doc);
                }

                if(_sheetingTopConfig != null)
                {
                    _sheetingTopConfig.Persist(doc);
                }

                if(_nailerConfig != null)
                {
                    _nailerConfig.Persist(doc);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// For wall frames, front, back and section views map layers as follows: Frame goes to
        /// framing front, sheathing to sheeting front and Nailer to nailer. ElevationTop sends
        /// Frame or sheathing to sheeting top. Every other combination ends at framing front. For
        /// roof frames, the four plan, top and bottom view types use the same layer mapping and
        /// fall back to framing front. All other roof views return sheeting top. Example: a roof
        /// frame with ElevationFront and Nailer gets SheetingTopConfig.
        /// </summary>
        public FrameDimensionConfig GetDmensionsConfig(RevitAssemblyViewType assViewType, FrameLayerType flt)
        {
            try
            {
                // The choice depends on global state, not on the arguments, so the same view type
                // and layer can give different results for wall and roof frames.
                if (GLOBAL_STATE.FRAME_HOST_TYPE == FrameHostType.WallFrame)
                {
                    //read front, side
                    switch (assViewType)
                    {
                        case RevitAssemblyViewType.DetailSectionA:
                        case RevitAssemblyViewType.ElevationFront:
                        case RevitAssemblyViewType.ElevationBack:
                        case RevitAssemblyViewType.DetailSectionABack:
                            {
                                if (flt == FrameLayerType.Frame)
                                {
                                    return this.FramingFrontConfig;
                                }
                                else
                                {
                                    if (FrameLayerTypeUtils.IsSheathing(flt))
                                    {
                                        return SheetingFrontConfig;
                                    }
                                    else
                                    {
                                        if (flt == FrameLayerType.Nailer)
                                        {
                                            return NailerConfig;
                                        }
                                    }
                                }
                            }
                            // A layer matching none of the checks (for example not Frame, not
                            // sheathing and not Nailer) breaks out to the final return of framing
                            // front.
                            break;

                        case RevitAssemblyViewType.ElevationTop:
                            {
                                if (flt == FrameLayerType.Frame || FrameLayerTypeUtils.IsSheathing(flt))
                                {
                                    return SheetingTopConfig;
                                }
                            }
                            // Nailer or other layers in a wall top view also drop through to
                            // framing front.
                            break;

                        default:
                            return FramingFrontConfig;
                    }
                }
                else
                {
                    //roof frame reading.
                    switch (assViewType)
                    {
                        case RevitAssemblyViewType.PlanDetail:
                        case RevitAssemblyViewType.ElevationTop:
                        case RevitAssemblyViewType.ElevationBottom:
                        case RevitAssemblyViewType.PlanDetailUp:
                            {
                                if (flt == FrameLayerType.Frame)
                                {
                                    return this.FramingFrontConfig;
                                }
                                else
                                {
                                    if (FrameLayerTypeUtils.IsSheathing(flt))
                                    {
                                        return SheetingFrontConfig;
                                    }
                                    else
                                    {
                                        if (flt == FrameLayerType.Nailer)
                                        {
                                            return NailerConfig;
                                        }
                                    }
                                }

                                return this.FramingFrontConfig;
                            }

                        // Front and back views return the same result as the default branch; they
                        // are listed explicitly.
                        case RevitAssemblyViewType.ElevationFront:
                        case RevitAssemblyViewType.ElevationBack:
                            {
                                return SheetingTopConfig;
                            }

                        default:
                            {
                                return SheetingTopConfig;
                            }
                    }
                }
            }
            catch
            {
            }

            // Reached after a break in the wall branch or after any exception.
            return this.FramingFrontConfig;
        }

        /// <summary>
        /// The loop sits inside one try, so an exception there stops the copying of all remaining
        /// items. Each Clone call also catches its own errors, which lets a failure on one target
        /// still allow the next target to run.
        /// </summary>
        public void CopyFramingFrontToOthers()
        {
            try
            {
                foreach (var config in this.FramingFrontConfig.FrameDimensionsConfigItems)
                {
                    Clone(config, this.SheetingFrontConfig);
                    Clone(config, this.SheetingTopConfig);
                    Clone(config, this.NailerConfig);
                }
            }
            catch
            {
            }
        }

        private void Clone(FrameDimensionConfigItem config, FrameDimensionConfig configToModify)
        {
            try
            {
                // Items are matched by FrameDimensioningType. Find returns only the first match,
                // so duplicate types in a target get only their first item updated. Items with no
                // match are skipped.
                var foundConfig = configToModify.FrameDimensionsConfigItems.Find(x => x.FrameDimensioningType == config.FrameDimensioningType);
                if (foundConfig != null)
                {
                    CloneConfig(foundConfig, config);
                }
            }
            catch
            {
            }
        }

        private void CloneConfig(FrameDimensionConfigItem foundConfig, FrameDimensionConfigItem config)
        {
            try
            {
                // Every dimension type field, including the choice list, name and UID, is taken
                // from the framing item so the target describes the same type.
                foundConfig.AllDimensionTypes = config.AllDimensionTypes;
                foundConfig.DimensionTypeID = config.DimensionTypeID;
                foundConfig.DimensionTypeId = config.DimensionTypeId;
                foundConfig.DimensionTypeName = config.DimensionTypeName;
                foundConfig.DimensionTypeUID = config.DimensionTypeUID;
            }
            catch
            {
            }
        }

        #region IXmlConfigurationWithPersistance<MegaDimensioningConfig> Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A blank or whitespace name falls back to ConfigurationName. The file is written to the
        /// dimension configuration repository path as name plus ".xml". For example, "Default"
        /// becomes "Default.xml" in that folder. Any exception returns false; otherwise the method
        /// returns true.
        /// </summary>
        public bool Persist(string name = "")
        {
            {
                try
                {
                    if (string.IsNullOrWhiteSpace(name))
                    {
                        name = this.ConfigurationName;
                    }

                    BelveTra.Utilities.AppDomainUtils.ApplicationData.SerializeXmlWithPath(this, Path.Combine(FramingDimensionConfig.FrameDimensionConfigRepository.GetPathToDimensionConfigurations(), name + ".xml"));
                }
                catch
                {
                    return false;
                }
            }

            return true;
        }

        #endregion
    }
}
