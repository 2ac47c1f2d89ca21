/*
 * Holds one serializable dimensioning rule. A Category code and a GroupId choose which elements
 * the rule targets and which localized caption Name shows. An array of per-view MeasureDetails and
 * one MeasureNearDetailsDetails carry the horizontal, vertical, length and diagonal measurement
 * settings. Construction builds one MeasureDetails for each requested ElementViewType, sets
 * both-side measurement on the Diagonal entries, and leaves Category and GroupId at -1 until the
 * caller assigns them. The Is... predicates read only Category and GroupId, so their answers
 * change as soon as either value is reassigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using BelveTra.CollectionExtensions;
using BelveTra.Common.Model;
using BelveTra.WorkshopDrawings.TextNote;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Providers;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule
{
    /// <summary>
    /// XmlInclude lets XmlSerializer write and read a RebarMeasureRule wherever a MeasureRule is
    /// declared, for example inside a collection of rules.
    /// </summary>
    [XmlInclude(typeof(RebarMeasureRule))]
    public class MeasureRule : IRuleTaggingMeasure
    {
        /// <summary>
        /// Parameterless constructor, which XmlSerializer also needs. It passes every
        /// ElementViewType value, so the rule gets one MeasureDetails per enum member, in the order
        /// Enum.GetValues returns them.
        /// </summary>
        public MeasureRule()
            : this(Enum.GetValues(typeof(ElementViewType)).Cast<ElementViewType>())
        {
        }

        /// <summary>
        /// Builds the rule for only the given views. An empty sequence yields an empty
        /// MeasureDetails array, so DetailsCount is 0 and HasAnyMeasure can only be true through
        /// MeasureNearDetails.
        /// </summary>
        public MeasureRule(IEnumerable<ElementViewType> availableViews)
        {
            Initialize(availableViews);
            // With both Category and GroupId at -1, Name falls through to the nested GroupId
            // switch and returns the undefined caption until real values are set.
            Category = -1;
            GroupId = -1;
        }

        /// <summary>
        /// Initialize assigns a fresh Guid on every construction, so two rules built separately
        /// never share an ID unless one is assigned afterwards.
        /// </summary>
        public Guid ID { get; set; }

        /// <summary>
        /// Has no setter, so XmlSerializer skips it. It is rebuilt on every read from Category and,
        /// for some codes, GroupId, so it always follows their current values.
        /// </summary>
        public string Name
        {
            get
            {
                // Each fixed category code maps to one translation key, and any code not listed
                // returns the undefined caption.
                switch (this.Category)
                {
                    case -2001320:
                        return FramingDimensioningTranslationProvider.TranslationProvider.Translate("globalCaptionStructuralFraming").ToString();
                    case -2000011:
                        return FramingDimensioningTranslationProvider.TranslationProvider.Translate("globalCaptionWalls").ToString();
                    // This code is shared by parts and part openings. GroupId -99 picks the
                    // openings caption and any other GroupId picks the parts caption, the same
                    // test IsPartOpenings uses.
                    case -2000269:
                        return this.GroupId == -99 ? FramingDimensioningTranslationProvider.TranslationProvider.Translate("globalCaptionPartOpenings").ToString() : FramingDimensioningTranslationProvider.TranslationProvider.Translate("globalCaptionParts").ToString();
                    case -2000014:
                        return FramingDimensioningTranslationProvider.TranslationProvider.Translate("globalCaptionWindows").ToString();
                    case -2000023:
                        return FramingDimensioningTranslationProvider.TranslationProvider.Translate("globalCaptionDoors").ToString();
                    case -2008000:
                        return FramingDimensioningTranslationProvider.TranslationProvider.Translate("globalCaptionDucts").ToString();
                    case -2008044:
                        return FramingDimensioningTranslationProvider.TranslationProvider.Translate("globalCaptionPipeCurves").ToString();
                    case -2008130:
                        return FramingDimensioningTranslationProvider.TranslationProvider.Translate("globalCaptionCableTrays").ToString();
                    case -2008132:
                        return FramingDimensioningTranslationProvider.TranslationProvider.Translate("globalCaptionConduits").ToString();
                    case -2008010:
                        return FramingDimensioningTranslationProvider.TranslationProvider.Translate("globalCaptionDuctFittings").ToString();
                    case -2008049:
                        return FramingDimensioningTranslationProvider.TranslationProvider.Translate("globalCaptionPipeFittings").ToString();
                    case -2008128:
                        return FramingDimensioningTranslationProvider.TranslationProvider.Translate("globalCaptionConduitFittings").ToString();
                    case -2008126:
                        return FramingDimensioningTranslationProvider.TranslationProvider.Translate("globalCaptionCableTrayFittings").ToString();
                    case -2001300:
                        return FramingDimensioningTranslationProvider.TranslationProvider.Translate("globalCaptionStructuralFoundations").ToString();
                    case -2000032:
                        return FramingDimensioningTranslationProvider.TranslationProvider.Translate("globalCaptionFloors").ToString();
                    case -2001140:
                        return FramingDimensioningTranslationProvider.TranslationProvider.Translate("globalCaptionMechanicalEquipment").ToString();
                    case -2000160:
                        return FramingDimensioningTranslationProvider.TranslationProvider.Translate("globalCaptionRooms").ToString();
                    case -2000267:
                        return FramingDimensioningTranslationProvider.TranslationProvider.Translate("globalCaptionAssemblies").ToString();
                    case -2000120:
                        return FramingDimensioningTranslationProvider.TranslationProvider.Translate("globalCaptionStairs").ToString();
                    case -2009000:
                        return FramingDimensioningTranslationProvider.TranslationProvider.Translate("globalCaptionRebar").ToString();
                    case -2001060:
                        return FramingDimensioningTranslationProvider.TranslationProvider.Translate("globalCaptionElectricalFixtures").ToString();
                    case -2001350:
                        return FramingDimensioningTranslationProvider.TranslationProvider.Translate("globalCaptionSpecialityEquipment").ToString();
                    case -2000220:
                        return FramingDimensioningTranslationProvider.TranslationProvider.Translate("globalCaptionGrids").ToString();
                    case -2000240:
                        return FramingDimensioningTranslationProvider.TranslationProvider.Translate("globalCaptionLevels").ToString();
                    // Category -1 means no single category, so GroupId alone identifies the rule.
                    // Groups 1, 2, 3, 4 and 6 have captions, while any other group, including the
                    // default -1 and group 11, gets the undefined caption.
                    case -1:
                        switch (GroupId)
                        {
                            case 1:
                                return FramingDimensioningTranslationProvider.TranslationProvider.Translate("globalCaptionPointFaceBasedDetails").ToString();
                            case 2:
                                return FramingDimensioningTranslationProvider.TranslationProvider.Translate("globalPointBasedElements").ToString();
                            case 3:
                                return FramingDimensioningTranslationProvider.TranslationProvider.Translate("globalCaptionHostedPointBasedDetails").ToString();
                            case 4:
                                return FramingDimensioningTranslationProvider.TranslationProvider.Translate("globalCaptionColumns").ToString();
                            case 6:
                                return FramingDimensioningTranslationProvider.TranslationProvider.Translate("globalCaptionLineBasedElements").ToString();
                            default:
                                return FramingDimensioningTranslationProvider.TranslationProvider.Translate("globalCaptionUndefined").ToString();
                        }
                    default:
                        return FramingDimensioningTranslationProvider.TranslationProvider.Translate("globalCaptionUndefined").ToString();
                }
            }
        }

        /// <summary>
        /// Integer category code read by Name, IsStrMaterialFiterVisible,
        /// IsFamilyInstaceBasedCategory and IsPartOpenings. The constructor default is -1.
        /// </summary>
        public int Category { get; set; }

        /// <summary>
        /// Group number that refines Category, or replaces it when Category is -1. The predicates
        /// below test the values 1, 2, 3, 4, 6, 11 and -99.
        /// </summary>
        public int GroupId { get; set; }

        public bool IsPointBased { get; set; }

        public MainTextNoteSettings GeneralTextNoteSettings { get; set; }
        public CommonMeasureDetails CommonDetails { get; set; }
        /// <summary>
        /// Holds one entry per view type supplied at construction. DetailsCount and HasAnyMeasure
        /// dereference it directly, so it must stay assigned after deserialization or replacement.
        /// </summary>
        public MeasureDetails[] MeasureDetails { get; set; }
        public MeasureNearDetailsDetails MeasureNearDetails { get; set; }

        /// <summary>
        /// Counts the entries of MeasureDetails. This equals the number of view types the rule was
        /// built with, unless the array has been replaced.
        /// </summary>
        public int DetailsCount
        {
            get { return MeasureDetails.Count(); }
        }

        /// <summary>
        /// Проверяет, есть ли в правиле хоть одна MeasurementDetails.Measure == true
        /// </summary>
        public bool HasAnyMeasure()
        {
            // Returns true as soon as any view entry asks for a horizontal, vertical, length,
            // diagonal-across or total-diagonal dimension, or the nearest-element details ask for
            // a horizontal or vertical one. The diagonal details, MeasureNearDetails and its
            // VerticalDetails are tested with ?. and == true, so a missing one counts as no
            // measure. For example, a rule whose only set flag is
            // MeasureNearDetails.VerticalDetails.Measure returns true.
            return
                   this.MeasureDetails.Any(m => m.HorizontalDetails.Measure || m.VerticalDetails.Measure
                                                || m.LengthDetails.Measure || (m.DiagonalAcrossDetails?.Measure == true)
                                                || m.TotalDiagonalDetails?.Measure == true)
                   || (MeasureNearDetails?.HorizontalDetails.Measure == true)
                   || (MeasureNearDetails?.VerticalDetails?.Measure == true);
        }

        /// <summary>
        /// Private and called only from the constructor. It replaces every settings object with a
        /// new default instance and gives MeasureNearDetails the NearestElement view type
        /// explicitly.
        /// </summary>
        private void Initialize(IEnumerable<ElementViewType> availableViews)
        {
            ID = Guid.NewGuid();
            CommonDetails = new CommonMeasureDetails();
            // ToArray materializes the entries now. Without it, the deferred Select would build
            // fresh MeasureDetails objects on each enumeration, and the side settings applied
            // below would be lost.
            MeasureDetails = availableViews
                .Select(v => new MeasureDetails { ViewType = v, }).ToArray();
            MeasureNearDetails = new MeasureNearDetailsDetails
            {
                ViewType = ElementViewType.NearestElement,
            };
            // Diagonal entries measure length, diagonal-across and total diagonal on both sides,
            // with the sides combined as MeasureSide flags. This relies on the MeasureDetails
            // constructor having created all three objects. If Diagonal is not among
            // availableViews, nothing is changed here.
            MeasureDetails
                .Where(m => m.ViewType == ElementViewType.Diagonal)
                .ForEachExt(m =>
                {
                    m.LengthDetails.MeasurementsSide = MeasureSide.Left | MeasureSide.Right;
                    m.DiagonalAcrossDetails.MeasurementsSide = MeasureSide.Left | MeasureSide.Right;
                    m.TotalDiagonalDetails.MeasurementsSide = MeasureSide.Left | MeasureSide.Right;
                })
                ;

            this.GeneralTextNoteSettings = new MainTextNoteSettings();
        }

        /// <summary>
        /// Groups 1 and 11 both count as point/face-based rules, and IsPointBaseDetails reuses this
        /// check.
        /// </summary>
        public bool IsPointFaceBasedRule()
        {
            return GroupId == 1
                || GroupId == 11;
        }

        public bool IsColumnCategory()
        {
            return GroupId == 4;
        }

        /// <summary>
        /// True for groups 1, 11 and 3, that is, the face-based groups plus the hosted point-based
        /// group.
        /// </summary>
        public bool IsPointBaseDetails()
        {
            return IsPointFaceBasedRule() || IsHostedPointBaseDetails();
        }

        public bool IsHostedPointBaseDetails()
        {
            return this.GroupId == 3;
        }

        /// <summary>
        /// True for groups 1, 2, 3 and 4, or for the category whose caption is structural framing,
        /// whatever the other value is. Group 11 is not included here, although
        /// IsPointFaceBasedRule accepts it.
        /// </summary>
        public bool IsStrMaterialFiterVisible()
        {
            return (this.GroupId == 1
                    || this.IsHostedPointBaseDetails()
                    || this.GroupId == 2
                    || this.GroupId == 4)
                   || (this.Category == -2001320);
        }

        /// <summary>
        /// Only groups 1 and 3; group 11 does not enable this filter.
        /// </summary>
        public bool IsFrontInViewFilterVisible()
        {
            return GroupId == 1
                   || GroupId == 3;
        }

        public bool IsLineBased()
        {
            return GroupId == 6;
        }

        /// <summary>
        /// True when Category is in the factory's family-instance category list, or when the
        /// material-filter or line-based check passes. Every group accepted by
        /// IsStrMaterialFiterVisible, and group 6, therefore counts even when Category is -1.
        /// </summary>
        public bool IsFamilyInstaceBasedCategory()
        {
            return CategoryUtils.IsCategoryOneOf(Category,
                                            DefaultMeasureConfigurationFactory.SmartDimensionsFamilyInstaceCategories)
                   || this.IsStrMaterialFiterVisible() || this.IsLineBased();
        }

        /// <summary>
        /// Both values must match. The same category with any other GroupId is treated as plain
        /// parts, as in Name.
        /// </summary>
        public bool IsPartOpenings()
        {
            return Category == -2000269 && GroupId == -99;
        }
    }


    /// <summary>
    /// класс, описывающий правило для одной из категорий и подкатегорий
    /// </summary>
    public class MeasureDetails
    {
        public MeasureDetails()
        {
            Initialize();

        }

        /// <summary>
        /// Creates all five measurement objects and the grouping, so none of them is null after
        /// construction. MeasureRule.Initialize and HasAnyMeasure depend on this.
        /// </summary>
        private void Initialize()
        {
            // TagType starts as the none display model rather than null.
            TagType = DisplayModel.GetNone();
            HorizontalDetails = new MeasurementDetails();
            VerticalDetails = new MeasurementDetails();
            LengthDetails = new MeasurementDetails();
            DiagonalAcrossDetails = new MeasurementDetails();
            TotalDiagonalDetails = new MeasurementDetails();

            this.Grouping = new GroupingConfiguration();
        }

        public string Name { get; set; }

        /// <summary>
        /// Identifies which view this entry configures. MeasureRule creates one entry per view type
        /// and gives the Diagonal entry both-side measurements.
        /// </summary>
        public ElementViewType ViewType { get; set; }

        public DisplayModel TagType { get; set; }

        public bool JoinDimensionsBetweenMeasureDetailsTabs { get; set; }

        public GroupingConfiguration Grouping { get; set; }

        public MeasurementDetails HorizontalDetails { get; set; }

        public MeasurementDetails VerticalDetails { get; set; }

        public MeasurementDetails LengthDetails { get; set; }

        public MeasurementDetails DiagonalAcrossDetails { get; set; }

        public MeasurementDetails TotalDiagonalDetails { get; set; }

    }

    /// <summary>
    /// класс, описывающий правило для ближайшего элеента для
    /// правил из осевой линии, рамочного семейства и перекрытия
    /// </summary>
    public class MeasureNearDetailsDetails
    {
        public MeasureNearDetailsDetails()
        {
            this.Initialize();
        }

        /// <summary>
        /// Both directions are created up front, so a fresh instance never has a null
        /// HorizontalDetails or VerticalDetails.
        /// </summary>
        private void Initialize()
        {
            this.HorizontalDetails = new NearestElementMeasurementDetails();
            this.VerticalDetails = new NearestElementMeasurementDetails();
        }

        public string Name { get; set; }

        /// <summary>
        /// Defaults to NearestElement, the same value MeasureRule.Initialize assigns again.
        /// </summary>
        public ElementViewType ViewType { get; set; } = ElementViewType.NearestElement;

        public DisplayModel TagType { get; set; } = DisplayModel.GetNone();

        public NearestElementMeasurementDetails HorizontalDetails { get; set; }

        public NearestElementMeasurementDetails VerticalDetails { get; set; }
    }
}
