/*
 * Builds a ParamInfo description of a Revit parameter: its name, source, storage and data type, a
 * string key, value converters in both directions, a value checker, a comparer and a provider that
 * finds the same parameter on another element. Provide passes the arguments to ConstructParamInfo,
 * which any exception turns into a null result. The static ConstructParameterGuid overloads apply
 * the same source adjustment and key format, so keys built outside a ParamInfo match
 * ParamInfo.Guid. The document passed to the constructor feeds the converter, checker and to-API
 * converter lookups.
 */
using Autodesk.Revit.DB;

using BelveTra.BimCore.Enums;
using BelveTra.BimCore.Models.Parameters;
using BelveTra.CommonControls.Filtering.Implementations.FiltersBy;
using BelveTra.Common.Filtering.Implementations.CriteriaComparers;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueConverter.Implementations;
using BelveTra.Common.ValueConverter.Interfaces;
using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.Common.ValueProviders.Implementations.Elements;
using BelveTra.Common.ValueProviders.Implementations.Parameters;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;
using BelveTra.Repository.Data.Factory.Interfaces;
using System;

namespace BelveTra.BimCore.Services.Parameters
{
  public class ParamInfoProvider : IParamInfoProvider
  {
    private Document _doc;

    private IFactory<IValueGeterAndSetter<Element, Parameter, object>, Parameter> _parameterValueProviderFactory;

    private IFactory<ICriteriaComparer<Element, Parameter, object>, Parameter> _parameterValueComparisionFactory;

    public ParamInfoProvider(Document doc, IFactory<IValueGeterAndSetter<Element, Parameter, object>, Parameter> parameterValueProviderFactory, IFactory<ICriteriaComparer<Element, Parameter, object>, Parameter> parameterValueComparisionFactory)
    {
      _doc = doc;
      _parameterValueProviderFactory = parameterValueProviderFactory;
      _parameterValueComparisionFactory = parameterValueComparisionFactory;
    }
    #region Public Methods
    public ParamInfo Provide(ParamInfoProviderArgs args)
    {
      return ConstructParamInfo(args.P, args.Source);
    }

    #endregion
    #region Private Methods 
    private ParamInfo ConstructParamInfo(Parameter p, ParameterSource parameterSource)
    {
      ParamInfo info = null;
      try
      {
        // A shared parameter whose source is not already a shared one moves to the next
        // ParameterSource value, so the source and the key differ from those of an unshared
        // parameter with the same name.
        parameterSource = p.IsShared && !parameterSource.IsShared() ? parameterSource + 1 : parameterSource;
        BuiltInParameter bip = p.GetBuiltInParameterEnum();
        info = new ParamInfo()
        {
          P = p,
          Name = p.Definition.Name,
          Source = parameterSource,
          ParamStorageType = p.StorageType,
          Type = p.Definition.GetDataType(),
          Guid = ConstructParameterGuid(p, parameterSource, bip),
          BiP = bip,
          IsReadOnly = p.IsReadOnly
        };

        // The factory result is a default that the checks below may replace. The checks run in
        // order and a later match overrides an earlier one. An Integer Yes/No parameter gets
        // IntAsBoolValueConverter unless its built-in id is one of the enum-backed ids listed
        // afterwards.
        info.ValueConverterFromApi = ElementFilterByFactory.GetValueConverterFromApi(_doc, info.P);

        if (info.P.StorageType == StorageType.ElementId)
        {
          // ElementId values become a category name for the category parameter, a raw integer for
          // the host id, and an element name otherwise.
          if (bip == BuiltInParameter.ELEM_CATEGORY_PARAM)
          {
            info.ValueConverterFromApi = new CategoryAsNameValueConverter();
          }
          else if (bip == BuiltInParameter.HOST_ID_PARAM)
          {
            info.ValueConverterFromApi = new ElementIdAsIntValueConverter();
          }
          else
          {
            info.ValueConverterFromApi = new ElementAsNameValueConverter();
          }
        }
        if (info.Type == SpecTypeId.Boolean.YesNo)
        {
          info.ValueConverterFromApi = new IntAsBoolValueConverter();
        }
        // For the built-in ids listed below, stored integers are shown as the name of the matching
        // Revit enum member rather than as numbers.
        if (info.P.StorageType == StorageType.Integer)
        {
          if (info.BiP == BuiltInParameter.WALL_FUNCTION_PARAM)
          {
            info.ValueConverterFromApi = new IntAsEnumStringValueConverter(typeof(WallFunction));
          }
          else if (info.BiP == BuiltInParameter.FABRIC_AREA_SLAB_JOIN_OPTION)
          {
            info.ValueConverterFromApi = new IntAsEnumStringValueConverter(typeof(Autodesk.Revit.DB.Structure.YJustification));
          }
          else if (info.BiP == BuiltInParameter.FABRIC_SHEET_Z_JUSTIFICATION)
          {
            info.ValueConverterFromApi = new IntAsEnumStringValueConverter(typeof(Autodesk.Revit.DB.Structure.YZJustificationOption));
          }
          else if (info.BiP == BuiltInParameter.FABRIC_SHEET_LAYOUT_REBAR_ORTHO_Z_JUSTIFICATION)
          {
            info.ValueConverterFromApi = new IntAsEnumStringValueConverter(typeof(Autodesk.Revit.DB.Structure.ZJustification));
          }
          else if (info.BiP == BuiltInParameter.VIEW_DISCIPLINE)
          {
            info.ValueConverterFromApi = new IntAsEnumStringValueConverter(typeof(ViewDiscipline));
          }
          else if (info.BiP == BuiltInParameter.SYMBOL_LOCATION_PARAM)
          {
            info.ValueConverterFromApi = new IntAsEnumStringValueConverter(typeof(StickSymbolLocation));
          }
          else if (info.BiP == BuiltInParameter.STRUCTURAL_INSTANCE_USAGE)
          {
            info.ValueConverterFromApi = new IntAsEnumStringValueConverter(typeof(Autodesk.Revit.DB.Structure.StructuralInstanceUsage));
          }
          else if (info.BiP == BuiltInParameter.STRUCTURAL_WALL_USAGE)
          {
            info.ValueConverterFromApi = new IntAsEnumStringValueConverter(typeof(Autodesk.Revit.DB.Structure.StructuralWallUsage));
          }
          else if (info.BiP == BuiltInParameter.REBAR_SHAPE_DEFINITION_BY)
          {
            info.ValueConverterFromApi = new IntAsEnumStringValueConverter(typeof(Autodesk.Revit.DB.Structure.RebarStyle));
          }
        }

        info.ValueChecker = ElementFilterByFactory.GetValueChecker(_doc, info.P);

        // Any failure in this inner block, such as an unsupported data type, is swallowed. UT may
        // already be set, but DUT and ValueConverterToApi then stay unset while the rest of the
        // ParamInfo is still built.
        try
        {
          info.UT = p.Definition.GetDataType();
          if (Revit.UnitUtilities.MyUnit.IsValidUnitType(p.Definition.GetDataType()))
          {
            info.DUT = Revit.UnitUtilities.MyUnit.GetDisplayUnitTypeId(p);
            info.ValueConverterToApi = new ToApiValueConverter(_doc, info.UT);
          }
        }
        catch
        {
        }

        // The value-provider factory is called without a null check, so a null factory throws and
        // the whole result becomes null. A null comparer factory only leaves CriteriaComparer
        // null.
        info.ParameterProvider = _parameterValueProviderFactory.Construct(p);
        info.CriteriaComparer = _parameterValueComparisionFactory?.Construct(p);
        // The lookup strategy set on the value provider depends on the final (possibly shifted)
        // source, so it must run after Source is assigned.
        info.ParameterProvider.ParameterProvider = GetParameterProvider(p, info.Source, info.BiP);
      }
      catch
      {
        info = null;
      }
      return info;
    }
    #endregion
    #region statics
    public static string ConstructParameterGuid(ParamInfoProviderArgs paramsArgs)
    {
      return ConstructParameterGuid(paramsArgs.P, paramsArgs.Source);
    }

    public static string ConstructParameterGuid(Parameter p, ParameterSource parameterSource)
    {
      parameterSource = p.IsShared && !parameterSource.IsShared() ? parameterSource + 1 : parameterSource;
      BuiltInParameter bip = p.GetBuiltInParameterEnum();
      return ConstructParameterGuid(p, parameterSource, bip);
    }

    private static string ConstructParameterGuid(Parameter p, ParameterSource parameterSource, BuiltInParameter bip)
    {
      // Built-in parameters are keyed by their enum name and all others by their definition name.
      // For example, an unshared ALL_MODEL_MARK with source Type gives "ALL_MODEL_MARK-Type--1-"
      // followed by the integer value of that enum member.
      string name = bip != BuiltInParameter.INVALID ? bip.ToString() : p.Definition.Name;
      if (bip == BuiltInParameter.ALL_MODEL_MARK)
      {
        name = "ALL_MODEL_MARK";
      }
      // Unshared parameters use "-1" in place of a GUID, which is why the example key above
      // contains a double dash.
      string shGuid = p.IsShared ? p.GUID.ToString() : "-1";
      return $"{name}-{parameterSource.ToString()}-{shGuid}-{(int)bip}";
    }

    /// <summary>
    /// Built-in parameters are found by id. Only the Type, Family, HostInstance and HostType
    /// sources get dedicated providers here; every other source falls to
    /// ParameterByBuiltInProvider. Other parameters are found by definition name, with a flag
    /// saying whether the shared variant of the source was selected.
    /// </summary>
    private static IValueProvider<Element, Parameter> GetParameterProvider(Parameter p, ParameterSource source, BuiltInParameter bip)
    {
      // EmptyParameterProvider is overwritten in every branch below, so it only names the
      // variable's starting value.
      IValueProvider<Element, Parameter> parameterProvider = new EmptyParameterProvider();
      if (bip != BuiltInParameter.INVALID)
      {
        if (source == ParameterSource.Type)
        {
          parameterProvider = new ParameterByTypeBuiltInProvider(bip);
        }
        else if (source == ParameterSource.Family)
        {
          parameterProvider = new ParameterByFamilyBuiltInProvider(bip);
        }
        else if (source == ParameterSource.HostInstance)
        {
          parameterProvider = new ParameterByHostBuiltInProvider(bip);
        }
        else if (source == ParameterSource.HostType)
        {
          parameterProvider = new ParameterByHostTypeBuiltInProvider(bip);
        }
        else
        {
          parameterProvider = new ParameterByBuiltInProvider(bip);
        }
      }
      else
      {
        if (source == ParameterSource.Type || source == ParameterSource.TypeShared)
        {
          parameterProvider = new ParameterByTypeParameterNameProviderAndSharedOrNot(p.Definition.Name, source == ParameterSource.TypeShared);
        }
        else if (source == ParameterSource.Family || source == ParameterSource.FamilyShared)
        {
          parameterProvider = new ParameterByFamilyParameterNameProvider(p.Definition.Name, source == ParameterSource.FamilyShared);
        }
        else if (source == ParameterSource.HostInstance || source == ParameterSource.HostInstanceShared)
        {
          parameterProvider = new ParameterByHostParameterNameProviderAndSharedOrNot(p.Definition.Name, source == ParameterSource.HostInstanceShared);
        }
        else if (source == ParameterSource.HostType || source == ParameterSource.HostTypeShared)
        {
          parameterProvider = new ParameterByHostTypeParameterNameProviderAndSharedOrNot(p.Definition.Name, source == ParameterSource.HostTypeShared);
        }
        else
        {
          parameterProvider = new ParameterByParameterNameProviderAndSharedOrNot(p.Definition.Name, source == ParameterSource.InstanceShared);
        }
      }
      return parameterProvider;
    }
    #endregion
  }
}
