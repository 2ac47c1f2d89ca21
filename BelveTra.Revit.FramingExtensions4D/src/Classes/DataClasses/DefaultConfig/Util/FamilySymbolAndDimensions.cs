/*
 * Wraps a family symbol and reads its section dimensions, and the unit types of its B and H
 * parameters, only when first asked for. NaN marks a dimension not read yet, and SpecTypeId.Custom
 * marks a unit type not read yet. The setters let a caller supply a value, which then skips the
 * lookup.
 */
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util
{
    public class FamilySymbolAndDimensions
    {
        public FamilySymbol Symbol {get; private set;}
        private double _b = Double.NaN;
        private double _h = Double.NaN;
        private double _tf = Double.NaN;

        private ForgeTypeId _bParameterUnitType = SpecTypeId.Custom;
        private ForgeTypeId _hParameterUnitType = SpecTypeId.Custom;

        public double B
        {
            get
            {
                // If BeamUtils.GetB itself returns NaN, the lookup runs again on every access,
                // because NaN still means "not read". H and Tf behave the same way.
                if (DoubleUtilities.IsNaN(_b))
                {
                    _b = BeamUtils.GetB(Symbol);
                }

                return _b;
            }
            set => _b = value;
        }

        public double H
        {
            get
            {
                if (DoubleUtilities.IsNaN(_h))
                {
                    _h = BeamUtils.GetH(Symbol);
                }

                return _h;
            }

            set => _h = value;
        }

        public double Tf
        {
            get
            {
                if (DoubleUtilities.IsNaN(_tf))
                {
                    _tf = BeamUtils.GetTF(Symbol);
                }

                return _tf;
            }

            set => _tf = value;
        }
        public FamilySymbolAndDimensions(FamilySymbol symbol)
        {
            Symbol = symbol;
        }

        public ForgeTypeId BParameterUnitType
        {
            get
            {
                // If the lookup returns Custom, it is repeated on each access, since Custom still
                // means "not read". HParameterUnitType works the same way.
                if (_bParameterUnitType == SpecTypeId.Custom)
                {
                    _bParameterUnitType = FramingBeamUtils.GetBParameterUnitTypeNonCached(this.Symbol);
                }

                return _bParameterUnitType;
            }
            set => _bParameterUnitType = value;
        }

        public ForgeTypeId HParameterUnitType
        {
            get
            {
                if (_hParameterUnitType == SpecTypeId.Custom)
                {
                    _hParameterUnitType = FramingBeamUtils.GetHParameterUnitTypeNonCached(this.Symbol);
                }

                return _hParameterUnitType;
            }
            set => _hParameterUnitType = value;
        }

    }
}
