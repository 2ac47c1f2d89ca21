/*
 * Reads and writes beam section data for Revit structural framing, and creates, orients and picks
 * lintel beams for openings and curtain walls. Most dimension readers walk a fixed chain of
 * parameter names across the instance and its type and return the first parameter that exists, so
 * a zero that is found still wins over later names. Many methods catch and discard exceptions and
 * answer 0, null or false. GetH and GetB feed the point recalculations, which combine section size
 * with justification coefficients, offsets and cross-section rotation. Insert(UIApplication, ...)
 * drives the opening workflow: it gathers candidate types, picks one type or a pair, then creates
 * each beam, stamps "HostID" where the type has it, rotates the beam and moves it into the wall
 * core, in that order.
 */
namespace BelveTra.ElementUtils
{
    using BelveTra.CollectionExtensions;
    using BelveTra.Geometry;
    using BelveTra.Utilities;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using Autodesk.Revit.UI;
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using BelveTra.ElementUtils.CreateElementUtils;
    using BelveTra.ElementUtils.GeometryUtils;
    using BelveTra.Utilities.Comparers;

    public static class BeamUtils
    {
        /// <summary>
        /// End indices 0 and 1 are the start and end of the framing element. A failure at one end
        /// is swallowed, so the other end may still be changed.
        /// </summary>
        public static void DisallowJoins(FamilyInstance fi)
        {
            try
            {
                // Each call tests IsJoinAllowedAtEnd before disallowing, so running DisallowJoins
                // again on the same beam changes nothing further.
                BeamUtils.DisallowJoin(fi, 0);
                BeamUtils.DisallowJoin(fi, 1);
            }
            catch
            {
            }
        }

        public static void DisallowJoin(FamilyInstance fi, int end)
        {
            try
            {
                // Any exception from the framing API, for example for an end index outside 0 and
                // 1, is caught by the empty handler below, so the call quietly does nothing.
                if (StructuralFramingUtils.IsJoinAllowedAtEnd(fi, end))
                {
                    // This changes the element, so it needs an open transaction; a failure there
                    // is swallowed as well.
                    StructuralFramingUtils.DisallowJoinAtEnd(fi, end);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Looks for "b_True" on the instance, then on the type. Returns 0 when it is missing or
        /// unreadable.
        /// </summary>
        public static double GetBeam_b_true(Element oBeam)
        {
            try
            {
                if (oBeam != null)
                {
                    // The lookup, including the fallback from instance to type, lives in
                    // GetBeamParameter_b_true; this method only turns the found parameter into a
                    // number.
                    Parameter oParam = GetBeamParameter_b_true(oBeam);
                    if (oParam != null)
                    {
                        // AsDouble gives the stored value in Revit internal units (feet for
                        // lengths), and no conversion is applied here.
                        return oParam.AsDouble();
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // Reached for a null element, a missing parameter or a thrown exception, so a caller
            // cannot tell a real zero from an absent "b_True".
            return 0;
        }

        /// <summary>
        /// Returns the Parameter object rather than its value, so a caller can read or set it. The
        /// result is null when neither the instance nor its type has "b_True", or when the lookup
        /// throws.
        /// </summary>
        public static Parameter GetBeamParameter_b_true(Element oBeam)
        {
            Parameter oParam = null;
            try
            {
                if (oBeam != null)
                {
                    oParam = ParameterUtilsAc.GetParameter(oBeam, "b_True");
                    if (oParam == null)
                    {
                        // Only reached when the instance lacks "b_True", so an instance value
                        // always shadows the type value.
                        ElementType etype = CollectorUtils.GetObjectType(oBeam);
                        if (etype != null)
                        {
                            oParam = ParameterUtilsAc.GetParameter(etype, "b_True");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception during either lookup gives null, even if the instance lookup had
                // already found something.
                oParam = null;
            }
            return oParam;
        }

        /// <summary>
        /// Extension method with four checks in order, and the first one that fails returns false.
        /// A framing element passes only with a curve location, the structural framing category and
        /// one of three structural types.
        /// </summary>
        public static bool isBeam(this FamilyInstance beam)
        {
            if (beam.Location == null)
            {
                return false;
            }
            // A point-placed family instance fails here, even in the framing category.
            if (!(beam.Location is LocationCurve))
            {
                return false;
            }
            if (beam.Category == null)
            {
                return false;
            }
            // The category is compared by integer id against the built-in structural framing
            // category, so other categories such as structural columns are rejected.
            if (beam.Category.Id.IntegerValue != (int)BuiltInCategory.OST_StructuralFraming)
            {
                return false;
            }
            // Braces and columns in the framing category count as beams here too.
            if (!(beam.StructuralType == StructuralType.Beam) && !(beam.StructuralType == StructuralType.Brace) && !(beam.StructuralType == StructuralType.Column))
            {
                // Reached for framing elements whose structural type is anything other than Beam,
                // Brace or Column.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Height names in the order GetBeamHParameter hands them to the GetParameter extension.
        /// The same four names, in the same order, are hard-coded in GetBeamH(Element) and
        /// SetBeamH. Being public and mutable, any change a caller makes to this list changes what
        /// GetBeamHParameter returns.
        /// </summary>
        public static List<string> beamHParameters = new List<string>() { "h", "d", "H", "D" };

        /// <summary>
        /// Width names for GetBeamBParameter. GetBeamB(Element) and SetBeamB use only the first two
        /// of them, "b" and "bf", in their own hard-coded chains.
        /// </summary>
        public static List<string> beamBParameters = new List<string>() { "b", "bf", "B", "BF" };

        /// <summary>
        /// Needs the "IBeam" profile name, matched case-sensitively, and non-zero flange and web
        /// thickness. IsIBeamByProfile checks only the profile name, ignoring case.
        /// </summary>
        public static bool IsIBeam(FamilyInstance beam)
        {
            try
            {
                // The profile name comes from the family type (Symbol). beam?.Symbol turns a null
                // beam into a null symbol here, and the later reads through beam.Symbol then
                // throw, which the catch turns into false.
                string profile = ParameterUtilsAc.GetParameterValueString(beam?.Symbol, "Profile");
                var tf = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(beam.Symbol, "FM tf");
                var tw = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(beam.Symbol, "tw");
                // IsDoublesEqual compares with DoubleUtilities' tolerance, so a thickness read as
                // zero rejects the type even when the profile is exactly "IBeam".
                return profile == "IBeam" && !DoubleUtilities.IsDoublesEqual(tf, 0) && !DoubleUtilities.IsDoublesEqual(tw, 0);
            }
            catch
            {
                // Any exception while reading the three parameters counts as "not an I-beam".
                return false;
            }
        }

        public static bool IsIBeamByProfile(FamilyInstance beam)
        {
            try
            {
                string profile = ParameterUtilsAc.GetParameterValueString(beam?.Symbol, "Profile");
                // ToLower makes "IBEAM", "IBeam" and "ibeam" all match. A null profile string
                // throws inside the try and also gives false.
                return profile.ToLower() == "ibeam";
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Extension method that compares the two beams' location curves. The angle and its
        /// convention are whatever AngleUtils.CurveAngle returns for the two curves.
        /// </summary>
        public static double Angle(this FamilyInstance oBeam1, FamilyInstance oBeam2)
        {
            Curve curve1 = LocationUtils.GetLocationCurveCurve(oBeam1);
            Curve curve2 = LocationUtils.GetLocationCurveCurve(oBeam2);

            return AngleUtils.CurveAngle(curve1, curve2);
        }

        /// <summary>
        /// Instance parameters take priority over type parameters, in the order h, d, H, D. This is
        /// a different order from the private GetBeamH overload.
        /// </summary>
        public static double GetBeamH(this Element oBeam)
        {
            try
            {
                // Holds each candidate in turn. The chain returns at the first name that exists,
                // so at most one AsDouble is read.
                Parameter oParam = null;
                if (oBeam != null)
                {
                    //first check h
                    oParam = ParameterUtilsAc.GetParameter(oBeam, "h");
                    if (oParam != null)
                    {
                        // A parameter that exists wins even when its value is 0. For example, an
                        // instance "h" of 0 hides a type "d" of 0.4, and the method returns 0.
                        return oParam.AsDouble();
                    }
                    oParam = ParameterUtilsAc.GetParameter(oBeam, "d");
                    if (oParam != null)
                    {
                        return oParam.AsDouble();
                    }
                    oParam = ParameterUtilsAc.GetParameter(oBeam, "H");
                    if (oParam != null)
                    {
                        return oParam.AsDouble();
                    }
                    oParam = ParameterUtilsAc.GetParameter(oBeam, "D");
                    if (oParam != null)
                    {
                        return oParam.AsDouble();
                    }
                    // The type is consulted only when none of the four instance names exist on
                    // oBeam.
                    ElementType etype = CollectorUtils.GetObjectType(oBeam);
                    if (etype != null)
                    {
                        //first check h
                        oParam = ParameterUtilsAc.GetParameter(etype, "h");
                        if (oParam != null)
                        {
                            return oParam.AsDouble();
                        }
                        oParam = ParameterUtilsAc.GetParameter(etype, "d");
                        if (oParam != null)
                        {
                            return oParam.AsDouble();
                        }
                        oParam = ParameterUtilsAc.GetParameter(etype, "H");
                        if (oParam != null)
                        {
                            return oParam.AsDouble();
                        }
                        oParam = ParameterUtilsAc.GetParameter(etype, "D");
                        if (oParam != null)
                        {
                            return oParam.AsDouble();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // Returned for a null element, when no name is found, or on any exception.
            return 0;
        }

        /// <summary>
        /// Lookup order: the type parameter named by "FM SC Height Parameter Name", then common
        /// type names, then the built-in section height, then instance names including German
        /// spellings and the localized label. The first parameter found wins, even when its value
        /// is 0.
        /// </summary>
        private static double GetBeamH(Element oBeam, out Parameter hParameter, out bool isFromTypeParameter)
        {
            // Starts as true because the first block searches the type. It turns false only after
            // the type block has found nothing, or when there is no type to search.
            isFromTypeParameter = true;
            hParameter = null;
            try
            {
                Parameter oParam = null;
                if (oBeam != null)
                {
                    // Holds the parameter name configured through "FM SC Height Parameter Name".
                    // It stays empty when that parameter is missing or when reading it throws,
                    // because the inner catch swallows the failure.
                    var param_fm_sc_height_param_name = "";
                    try
                    {
                        // The value may come from the instance or the type, and the object is
                        // turned into a name with ToString.
                        object t_fm_sc_height_param_name = ParameterUtilsAc.GetParameterValueInstaceOrType(oBeam, "FM SC Height Parameter Name");
                        if (t_fm_sc_height_param_name != null)
                        {
                            param_fm_sc_height_param_name = t_fm_sc_height_param_name.ToString();
                        }
                    }
                    catch
                    {
                    }
                    // With a null type, the whole type block is skipped and the search goes
                    // straight to the instance names.
                    ElementType etype = CollectorUtils.GetObjectType(oBeam);
                    if (etype != null)
                    {
                        //first check h
                        if (!string.IsNullOrWhiteSpace(param_fm_sc_height_param_name))
                        {
                            // The configured name is looked up on the type only when it holds
                            // visible text. Otherwise oParam stays null and the test below falls
                            // through.
                            oParam = ParameterUtilsAc.GetParameter(etype, param_fm_sc_height_param_name);
                        }
                        if (oParam != null)
                        {
                            hParameter = oParam;
                            return oParam.AsDouble();
                        }
                        // Still inside the type block, so a hit on the instance under the
                        // configured name is reported with isFromTypeParameter still true.
                        oParam = ParameterUtilsAc.GetParameter(oBeam, param_fm_sc_height_param_name);
                        if (oParam != null)
                        {
                            hParameter = oParam;
                            return oParam.AsDouble();
                        }
                        // Short names come before the built-in section height, so a family
                        // parameter "h" on the type wins over STRUCTURAL_SECTION_COMMON_HEIGHT.
                        oParam = ParameterUtilsAc.GetParameter(etype, "h");
                        if (oParam != null)
                        {
                            hParameter = oParam;
                            return oParam.AsDouble();
                        }
                        oParam = ParameterUtilsAc.GetParameter(etype, "d");
                        if (oParam != null)
                        {
                            hParameter = oParam;
                            return oParam.AsDouble();
                        }
                        oParam = ParameterUtilsAc.GetParameter(etype, "H");
                        if (oParam != null)
                        {
                            hParameter = oParam;
                            return oParam.AsDouble();
                        }
                        oParam = ParameterUtilsAc.GetParameter(etype, "D");
                        if (oParam != null)
                        {
                            hParameter = oParam;
                            return oParam.AsDouble();
                        }
                        // The built-in section height is tried on the type after all four short
                        // names. On many framing families this is what supplies the height.
                        oParam = ParameterUtilsAc.GetParameter(etype, BuiltInParameter.STRUCTURAL_SECTION_COMMON_HEIGHT);
                        if (oParam != null)
                        {
                            hParameter = oParam;
                            return oParam.AsDouble();
                        }
                        // The lowercase and capitalised spellings are tried as separate lookups.
                        // Whether they can match the same parameter depends on how GetParameter
                        // compares names.
                        oParam = ParameterUtilsAc.GetParameter(etype, "height");
                        if (oParam != null)
                        {
                            hParameter = oParam;
                            return oParam.AsDouble();
                        }
                        oParam = ParameterUtilsAc.GetParameter(etype, "Height");
                        if (oParam != null)
                        {
                            hParameter = oParam;
                            return oParam.AsDouble();
                        }
                    }
                    // From here on the result is reported as an instance value. The only exception
                    // is the built-in section height, which is still read from the type.
                    isFromTypeParameter = false;
                    // Repeats the configured-name lookup on the instance. At this point oParam is
                    // null, so a blank name skips straight to the short names.
                    if (!string.IsNullOrWhiteSpace(param_fm_sc_height_param_name))
                    {
                        oParam = ParameterUtilsAc.GetParameter(oBeam, param_fm_sc_height_param_name);
                    }
                    if (oParam != null)
                    {
                        hParameter = oParam;
                        return oParam.AsDouble();
                    }

                    // Instance short names come in the same h, d, H, D order as on the type.
                    oParam = ParameterUtilsAc.GetParameter(oBeam, "h");
                    if (oParam != null)
                    {
                        hParameter = oParam;
                        return oParam.AsDouble();
                    }

                    oParam = ParameterUtilsAc.GetParameter(oBeam, "d");
                    if (oParam != null)
                    {
                        hParameter = oParam;
                        return oParam.AsDouble();
                    }
                    oParam = ParameterUtilsAc.GetParameter(oBeam, "H");
                    if (oParam != null)
                    {
                        hParameter = oParam;
                        return oParam.AsDouble();
                    }
                    oParam = ParameterUtilsAc.GetParameter(oBeam, "D");
                    if (oParam != null)
                    {
                        hParameter = oParam;
                        return oParam.AsDouble();
                    }
                    // Reads the section height from the type while the instance search is running,
                    // after the instance short names have failed.
                    oParam = ParameterUtilsAc.GetParameter(etype, BuiltInParameter.STRUCTURAL_SECTION_COMMON_HEIGHT);
                    if (oParam != null)
                    {
                        isFromTypeParameter = true;
                        hParameter = oParam;
                        return oParam.AsDouble();
                    }
                    oParam = ParameterUtilsAc.GetParameter(oBeam, "height");
                    if (oParam != null)
                    {
                        hParameter = oParam;
                        return oParam.AsDouble();
                    }
                    oParam = ParameterUtilsAc.GetParameter(oBeam, "Height");
                    if (oParam != null)
                    {
                        hParameter = oParam;
                        return oParam.AsDouble();
                    }
                    // German spellings are tried only on the instance, lowercase first, after the
                    // English height names.
                    oParam = ParameterUtilsAc.GetParameter(oBeam, "höhe");
                    if (oParam != null)
                    {
                        hParameter = oParam;
                        return oParam.AsDouble();
                    }
                    oParam = ParameterUtilsAc.GetParameter(oBeam, "Höhe");
                    if (oParam != null)
                    {
                        hParameter = oParam;
                        return oParam.AsDouble();
                    }

                    // LabelUtils.GetLabelFor gives the built-in parameter's display name in the
                    // running Revit language. A parameter on the instance that carries that name
                    // is found even in a localised session.
                    var labelH = LabelUtils.GetLabelFor(BuiltInParameter.STRUCTURAL_SECTION_COMMON_HEIGHT);
                    oParam = ParameterUtilsAc.GetParameter(oBeam, labelH);

                    if (oParam != null)
                    {
                        hParameter = oParam;
                        return oParam.AsDouble();
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // hParameter stays null here. isFromTypeParameter is false if the search ran to the
            // end, but still true if an exception came before the switch to the instance search.
            return 0;
        }

        /// <summary>
        /// The chain is instance "b", instance "bf", type "b", then type "bf", and the first that
        /// exists wins even at 0. The upper-case names in beamBParameters are not searched here.
        /// </summary>
        public static double GetBeamB(Element oBeam)
        {
            try
            {
                if (oBeam != null)
                {
                    Parameter oParam = ParameterUtilsAc.GetParameter(oBeam, "b");
                    if (oParam != null)
                    {
                        return oParam.AsDouble();
                    }
                    oParam = ParameterUtilsAc.GetParameter(oBeam, "bf");
                    if (oParam != null)
                    {
                        return oParam.AsDouble();
                    }

                    // The type is consulted only when the instance has neither "b" nor "bf".
                    ElementType etype = CollectorUtils.GetObjectType(oBeam);
                    if (etype != null)
                    {
                        oParam = ParameterUtilsAc.GetParameter(etype, "b");
                        if (oParam != null)
                        {
                            return oParam.AsDouble();
                        }
                        oParam = ParameterUtilsAc.GetParameter(etype, "bf");
                        if (oParam != null)
                        {
                            return oParam.AsDouble();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // Returned for a null element, when no name is found, or on any exception.
            return 0;
        }

        /// <summary>
        /// Flange width only: instance "bf" first, then type "bf". Unlike GetBeamB, it never falls
        /// back to "b", so a rectangular section without "bf" gives 0.
        /// </summary>
        public static double GetBeamBf(Element oBeam)
        {
            try
            {
                if (oBeam != null)
                {
                    Parameter oParam = ParameterUtilsAc.GetParameter(oBeam, "bf");
                    if (oParam != null)
                    {
                        return oParam.AsDouble();
                    }

                    ElementType etype = CollectorUtils.GetObjectType(oBeam);
                    if (etype != null)
                    {
                        oParam = ParameterUtilsAc.GetParameter(etype, "bf");
                        if (oParam != null)
                        {
                            return oParam.AsDouble();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // Returned for a null element, a section without "bf", or on any exception.
            return 0;
        }

        /// <summary>
        /// Same order as the height lookup, but using "FM SC Width Parameter Name" and the width
        /// names.
        /// </summary>
        public static double GetBeamB(Element oBeam, out Parameter bParameter, out bool isFromTypeParameter)
        {
            // True while the type is being searched, and set to false before the instance search,
            // as in the height overload.
            isFromTypeParameter = true;
            bParameter = null;
            try
            {
                Parameter oParam = null;
                if (oBeam != null)
                {
                    // Holds the name configured through "FM SC Width Parameter Name". It stays
                    // empty when that parameter is missing or its read throws.
                    var param_fm_sc_height_param_name = "";
                    try
                    {
                        // The value may come from the instance or the type, and the object is
                        // turned into a name with ToString.
                        object t_fm_sc_height_param_name = ParameterUtilsAc.GetParameterValueInstaceOrType(oBeam, "FM SC Width Parameter Name");
                        if (t_fm_sc_height_param_name != null)
                        {
                            param_fm_sc_height_param_name = t_fm_sc_height_param_name.ToString();
                        }
                    }
                    catch
                    {
                    }

                    // With a null type, the search goes straight to the instance names.
                    ElementType etype = CollectorUtils.GetObjectType(oBeam);
                    if (etype != null)
                    {
                        //first check b
                        if (!string.IsNullOrWhiteSpace(param_fm_sc_height_param_name))
                        {
                            // The configured width name is tried on the type only when it holds
                            // visible text.
                            oParam = ParameterUtilsAc.GetParameter(etype, param_fm_sc_height_param_name);
                        }
                        if (oParam != null)
                        {
                            bParameter = oParam;
                            return oParam.AsDouble();
                        }
                        // Inside the type block, so an instance hit under the configured name is
                        // still reported as coming from the type.
                        oParam = ParameterUtilsAc.GetParameter(oBeam, param_fm_sc_height_param_name);
                        if (oParam != null)
                        {
                            bParameter = oParam;
                            return oParam.AsDouble();
                        }

                        // Type short names run "b", "bf", then "B", after the configured name.
                        oParam = ParameterUtilsAc.GetParameter(etype, "b");
                        if (oParam != null)
                        {
                            bParameter = oParam;
                            return oParam.AsDouble();
                        }
                        oParam = ParameterUtilsAc.GetParameter(etype, "bf");
                        if (oParam != null)
                        {
                            bParameter = oParam;
                            return oParam.AsDouble();
                        }
                        // This is the last short name on the type. "BF" is not tried here, and the
                        // instance search later never tries "B".
                        oParam = ParameterUtilsAc.GetParameter(etype, "B");
                        if (oParam != null)
                        {
                            bParameter = oParam;
                            return oParam.AsDouble();
                        }
                        // The built-in section width comes after the short names, so a family
                        // parameter "b" on the type wins over it.
                        oParam = ParameterUtilsAc.GetParameter(etype, BuiltInParameter.STRUCTURAL_SECTION_COMMON_WIDTH);
                        if (oParam != null)
                        {
                            bParameter = oParam;
                            return oParam.AsDouble();
                        }
                        oParam = ParameterUtilsAc.GetParameter(etype, "width");
                        if (oParam != null)
                        {
                            bParameter = oParam;
                            return oParam.AsDouble();
                        }
                        oParam = ParameterUtilsAc.GetParameter(etype, "Width");
                        if (oParam != null)
                        {
                            bParameter = oParam;
                            return oParam.AsDouble();
                        }
                    }
                    // From here on, any hit is reported as an instance value, except for the
                    // built-in section width read from the type below.
                    isFromTypeParameter = false;
                    if (!string.IsNullOrWhiteSpace(param_fm_sc_height_param_name))
                    {
                        oParam = ParameterUtilsAc.GetParameter(oBeam, param_fm_sc_height_param_name);
                    }
                    if (oParam != null)
                    {
                        bParameter = oParam;
                        return oParam.AsDouble();
                    }

                    // Only "b" and "bf" are tried on the instance before the built-in width.
                    oParam = ParameterUtilsAc.GetParameter(oBeam, "b");
                    if (oParam != null)
                    {
                        bParameter = oParam;
                        return oParam.AsDouble();
                    }
                    oParam = ParameterUtilsAc.GetParameter(oBeam, "bf");
                    if (oParam != null)
                    {
                        bParameter = oParam;
                        return oParam.AsDouble();
                    }
                    // This is the only hit in the instance block that is reported with
                    // isFromTypeParameter true, because the value is read from the type.
                    oParam = ParameterUtilsAc.GetParameter(etype, BuiltInParameter.STRUCTURAL_SECTION_COMMON_WIDTH);
                    if (oParam != null)
                    {
                        isFromTypeParameter = true;
                        bParameter = oParam;
                        return oParam.AsDouble();
                    }
                    oParam = ParameterUtilsAc.GetParameter(oBeam, "width");
                    if (oParam != null)
                    {
                        bParameter = oParam;
                        return oParam.AsDouble();
                    }
                    oParam = ParameterUtilsAc.GetParameter(oBeam, "Width");
                    if (oParam != null)
                    {
                        bParameter = oParam;
                        return oParam.AsDouble();
                    }
                    // German spellings are tried on the instance, lowercase first, after the
                    // English width names.
                    oParam = ParameterUtilsAc.GetParameter(oBeam, "breite");
                    if (oParam != null)
                    {
                        bParameter = oParam;
                        return oParam.AsDouble();
                    }
                    oParam = ParameterUtilsAc.GetParameter(oBeam, "Breite");
                    if (oParam != null)
                    {
                        bParameter = oParam;
                        return oParam.AsDouble();
                    }
                    // The localised display name of the built-in section width, so a matching
                    // instance parameter is found in a non-English session.
                    var labelB = LabelUtils.GetLabelFor(BuiltInParameter.STRUCTURAL_SECTION_COMMON_WIDTH);
                    oParam = ParameterUtilsAc.GetParameter(oBeam, labelB);

                    if (oParam != null)
                    {
                        bParameter = oParam;
                        return oParam.AsDouble();
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // bParameter is null when nothing matched. A caller can use that to tell "not found"
            // from a found value of 0.
            return 0;
        }

        /// <summary>
        /// "tw" is checked before "t" and "tf", type before instance. The first one found is
        /// returned.
        /// </summary>
        public static double GetBeamTF(Element oBeam, out Parameter bParameter)
        {
            // Stays null unless a thickness parameter is found, so a caller can tell a missing
            // parameter from a found zero.
            bParameter = null;
            try
            {
                Parameter oParam = null;
                if (oBeam != null)
                {
                    // The type is searched before the instance, which is the reverse of
                    // GetBeamH(Element) and GetBeamB(Element).
                    ElementType etype = CollectorUtils.GetObjectType(oBeam);
                    if (etype != null)
                    {
                        //first check tw
                        oParam = ParameterUtilsAc.GetParameter(etype, "tw");
                        if (oParam != null)
                        {
                            bParameter = oParam;
                            return oParam.AsDouble();
                        }
                        oParam = ParameterUtilsAc.GetParameter(etype, "t");
                        if (oParam != null)
                        {
                            bParameter = oParam;
                            return oParam.AsDouble();
                        }
                        oParam = ParameterUtilsAc.GetParameter(etype, "tf");
                        if (oParam != null)
                        {
                            bParameter = oParam;
                            return oParam.AsDouble();
                        }
                    }
                    // Instance names are tried only when there is no type or the type has none of
                    // the three names.
                    oParam = ParameterUtilsAc.GetParameter(oBeam, "tw");
                    if (oParam != null)
                    {
                        bParameter = oParam;
                        return oParam.AsDouble();
                    }
                    oParam = ParameterUtilsAc.GetParameter(oBeam, "t");
                    if (oParam != null)
                    {
                        bParameter = oParam;
                        return oParam.AsDouble();
                    }
                    oParam = ParameterUtilsAc.GetParameter(oBeam, "tf");
                    if (oParam != null)
                    {
                        bParameter = oParam;
                        return oParam.AsDouble();
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // Returned for a null element, no thickness name, or any exception.
            return 0;
        }

        /// <summary>
        /// Searches the names in beamHParameters through the GetParameter extension. Unlike
        /// GetHParameter, no configured name, built-in section height or localised label is tried.
        /// </summary>
        public static Parameter GetBeamHParameter(Element oBeam)
        {
            // Where the extension looks (instance, type, or both) and how it orders the names is
            // decided inside that extension.
            return oBeam.GetParameter(beamHParameters);
        }

        /// <summary>
        /// Searches the names in beamBParameters through the GetParameter extension. Unlike
        /// GetBParameter, no configured name, built-in width or localised label is tried.
        /// </summary>
        public static Parameter GetBeamBParameter(Element oBeam)
        {
            return oBeam.GetParameter(beamBParameters);
        }

        /// <summary>
        /// Writes to the first parameter found, using the same order as GetBeamH(Element). Instance
        /// parameters are checked first, so a type value is only changed when the instance has none
        /// of the names. Failures are swallowed.
        /// </summary>
        public static void SetBeamH(Element oBeam, double valueAPI)
        {
            try
            {
                Parameter oParam = null;
                if (oBeam != null)
                {
                    //first check h
                    oParam = ParameterUtilsAc.GetParameter(oBeam, "h");
                    if (oParam != null)
                    {
                        // Set needs an open Revit transaction. Its bool result is ignored, and any
                        // exception is swallowed by the catch below, so a failed write goes
                        // unnoticed.
                        oParam.Set(valueAPI);
                        return;
                    }
                    oParam = ParameterUtilsAc.GetParameter(oBeam, "d");
                    if (oParam != null)
                    {
                        oParam.Set(valueAPI);
                        return;
                    }
                    oParam = ParameterUtilsAc.GetParameter(oBeam, "H");
                    if (oParam != null)
                    {
                        oParam.Set(valueAPI);
                        return;
                    }
                    oParam = ParameterUtilsAc.GetParameter(oBeam, "D");
                    if (oParam != null)
                    {
                        oParam.Set(valueAPI);
                        return;
                    }
                    // Writing to the type changes every instance of that type in the model, not
                    // just oBeam.
                    ElementType etype = CollectorUtils.GetObjectType(oBeam);
                    if (etype != null)
                    {
                        //first check h
                        oParam = ParameterUtilsAc.GetParameter(etype, "h");
                        if (oParam != null)
                        {
                            oParam.Set(valueAPI);
                            return;
                        }
                        oParam = ParameterUtilsAc.GetParameter(etype, "d");
                        if (oParam != null)
                        {
                            oParam.Set(valueAPI);
                            return;
                        }
                        oParam = ParameterUtilsAc.GetParameter(etype, "H");
                        if (oParam != null)
                        {
                            oParam.Set(valueAPI);
                            return;
                        }
                        oParam = ParameterUtilsAc.GetParameter(etype, "D");
                        if (oParam != null)
                        {
                            oParam.Set(valueAPI);
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Same scheme as SetBeamH, with "b" then "bf", instance before type. The first parameter
        /// found is written and the search stops. valueAPI is passed to Set as it is, so it must
        /// already be in internal units.
        /// </summary>
        public static void SetBeamB(Element oBeam, double valueAPI)
        {
            try
            {
                Parameter oParam = null;
                if (oBeam != null)
                {
                    //first check b
                    oParam = ParameterUtilsAc.GetParameter(oBeam, "b");
                    if (oParam != null)
                    {
                        oParam.Set(valueAPI);
                        return;
                    }
                    oParam = ParameterUtilsAc.GetParameter(oBeam, "bf");
                    if (oParam != null)
                    {
                        oParam.Set(valueAPI);
                        return;
                    }

                    // A write to the type affects all instances of the type. This happens only
                    // when the instance has neither "b" nor "bf".
                    ElementType etype = CollectorUtils.GetObjectType(oBeam);
                    if (etype != null)
                    {
                        //first check b
                        oParam = ParameterUtilsAc.GetParameter(etype, "b");
                        if (oParam != null)
                        {
                            oParam.Set(valueAPI);
                            return;
                        }
                        oParam = ParameterUtilsAc.GetParameter(etype, "bf");
                        if (oParam != null)
                        {
                            oParam.Set(valueAPI);
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Moves a location point to the justified reference position. It takes the cross-section
        /// axes, reads the size through GetH and GetB, gets the top and side coefficients, and
        /// hands everything to RecalculatePointForBeamLocation.
        /// </summary>
        public static XYZ RecalculateBeamPoint(Element element, XYZ point)
        {
            XYZ vectorX = null;
            XYZ vectorY = null;

            // Both vectors are filled by reference. They stay null when the cross-section axes
            // cannot be found, and the point is then returned as it came in.
            VectorUtils.GetVectorsOfElementCrossSection(element, ref vectorX, ref vectorY);

            if (vectorX == null || vectorY == null)
            {
                return point;
            }

            // GetH and GetB use the full lookup chains, including configured names, built-in
            // section sizes and localised labels.
            double h = GetH(element);
            double b = GetB(element);

            // A height or width below 0.001 means the section size could not be read, so the point
            // is returned unchanged rather than moved by a zero-sized section.
            if (h < 0.001 || b < 0.001)
            {
                return point;
            }

            // coeffh follows the Z justification and coeffb the Y justification. Both are 0 for
            // elements without a Y justification parameter, which leaves only the offsets to move
            // the point.
            double coeffh = GetBeamTopZDirectionMoveCoef(element);
            double coeffb = GetBeamSideMoveCoef(element);

            return RecalculatePointForBeamLocation(element, point, vectorX, vectorY, h, b, coeffh, coeffb);
        }

        /// <summary>
        /// Same steps as RecalculateBeamPoint, but the vertical coefficient comes from
        /// GetBeamTopZDirectionMoveCoefToCenter, which is 0.5 lower for elements with a Y
        /// justification parameter. The point therefore lands at mid-height instead of at the top.
        /// </summary>
        public static XYZ RecalculateBeamPointOnCenter(Element element, XYZ point)
        {
            XYZ vectorX = null;
            XYZ vectorY = null;

            // Axes are taken from the element itself, as in RecalculateBeamPoint.
            VectorUtils.GetVectorsOfElementCrossSection(element, ref vectorX, ref vectorY);

            if (vectorX == null || vectorY == null)
            {
                return point;
            }

            double h = GetH(element);
            double b = GetB(element);

            if (h < 0.001 || b < 0.001)
            {
                return point;
            }

            // For a top-justified beam with h = 0.6, the coefficient is -0.5, a shift of -0.3
            // along the height axis before rotation.
            double coeffh = GetBeamTopZDirectionMoveCoefToCenter(element);
            double coeffb = GetBeamSideMoveCoef(element);

            return RecalculatePointForBeamLocation(element, point, vectorX, vectorY, h, b, coeffh, coeffb);
        }

        /// <summary>
        /// This overload ignores the justification coefficients. It first centres the point on the
        /// section, then moves it half a section dimension along vectorY.
        /// </summary>
        public static XYZ RecalculateBeamPoint(Element element, XYZ point, XYZ vectorX, XYZ vectorY)
        {
            // Both vectors must be supplied by the caller. If either is null, the point is
            // returned unchanged.
            if (vectorX == null || vectorY == null)
            {
                return point;
            }

            double h = GetH(element);
            double b = GetB(element);

            if (h < 0.001 || b < 0.001)
            {
                return point;
            }

            // The centred point is computed with the element's own cross-section vectors, not with
            // the vectorX and vectorY passed to this overload.
            XYZ onCenterPoint = RecalculateBeamPointOnCenter(element, point);

            // When vectorY runs along the facing direction in either sense, the half-width is used
            // instead of the half-height, because the shift is then across the beam's width.
            double dir = h;
            // For h = 0.6 and b = 0.3, a vectorY along the facing in either sense shifts by 0.15,
            // and any other vectorY shifts by 0.3.
            if (VectorUtils.IsVectorsEqualAnySide(vectorY, VectorUtils.GetFacingOrientation(element)))
            {
                dir = b;
            }

            // vectorY is not normalised here, so the shift grows with its length. A vectorY of
            // length 2 doubles the move.
            return onCenterPoint + vectorY * (dir / 2);
        }

        /// <summary>
        /// Moves the point toward the bottom face. It uses GetBeamBottomZDirectionMoveCoef, which
        /// ranges from 0 to -1 of the height, with the same side coefficient as the other
        /// recalculations.
        /// </summary>
        public static XYZ RecalculateBeamPointToBottomFace(Element element, XYZ point)
        {
            XYZ vectorX = null;
            XYZ vectorY = null;

            // Axes come from the element. Null vectors leave the point unchanged.
            VectorUtils.GetVectorsOfElementCrossSection(element, ref vectorX, ref vectorY);

            if (vectorX == null || vectorY == null)
            {
                return point;
            }

            // This method reads the section size through GetBeamH and GetBeamB, while the other
            // recalculation methods use GetH and GetB. The two sets search different parameter
            // names, so the results can differ.
            double h = GetBeamH(element);
            double b = GetBeamB(element);

            if (h < 0.001 || b < 0.001)
            {
                return point;
            }

            // For a top-justified beam with h = 0.5, the coefficient is -1, a shift of -0.5 along
            // the height axis before rotation.
            double coeffh = GetBeamBottomZDirectionMoveCoef(element);
            double coeffb = GetBeamSideMoveCoef(element);

            return RecalculatePointForBeamLocation(element, point, vectorX, vectorY, h, b, coeffh, coeffb);
        }

        /// <summary>
        /// Shifts a beam location point across the section by the justification coefficients,
        /// rotated by the cross-section rotation angle (negated here) and adjusted by the Y and Z
        /// offset parameters.
        /// </summary>
        private static XYZ RecalculatePointForBeamLocation(Element element, XYZ point, XYZ vectorX, XYZ vectorY, double h, double b, double coeffh, double coeffb, bool setAngleToZero = false)
        {
            // STRUCTURAL_BEND_DIR_ANGLE is the cross-section rotation in radians. Negating it
            // reverses the sense in which the shift is rotated below.
            double alpha = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(element, BuiltInParameter.STRUCTURAL_BEND_DIR_ANGLE) * -1;
            if (setAngleToZero)
            {
                alpha = 0;
            }
            // The Z offset is read into dx and the Y offset into dy. dy is subtracted from the
            // width shift, and dx is added along the rotated height direction.
            double dx = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(element, BuiltInParameter.Z_OFFSET_VALUE);
            double dy = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(element, BuiltInParameter.Y_OFFSET_VALUE);
            int zRefViewParam = ParameterUtilsAc.GetParameterValueAsInteger(element, BuiltInParameter.Z_JUSTIFICATION, 0);

            // With alpha = 0, b = 0.5, coeffb = 0.5, dy = 0, h = 1 and coeffh = 0.5, this gives rx
            // = 0.25 and ry = 0.5, so the point moves a quarter of the width along vectorX and
            // half the height along vectorY.
            double rx = (b * coeffb - dy) * Math.Cos(alpha) + h * coeffh * Math.Sin(alpha);
            // With the negated angle at PI/2, b * coeffb = 0.25, dy = 0 and h * coeffh = 0.5, this
            // gives rx = 0.5 and ry = -0.25. The width and height shifts swap axes, and the width
            // shift changes sign.
            double ry = h * coeffh * Math.Cos(alpha) - (b * coeffb - dy) * Math.Sin(alpha);

            // The Z offset only adds to the shift when it is non-zero. At alpha = 0 all of it goes
            // into ry.
            if (!DoubleUtilities.IsDoublesEqual(dx, 0))
            {
                // With the negated angle at PI/2, the whole Z offset goes into rx instead.
                rx += dx * Math.Sin(alpha);
                ry += dx * Math.Cos(alpha);
            }

            // Both vectors are normalized so that rx and ry are plain lengths along them, whatever
            // length the callers pass in.
            vectorX = vectorX.Normalize();
            vectorY = vectorY.Normalize();

            // The across-width move along vectorX is applied first, then the height move along
            // vectorY, both from the original point.
            XYZ internalPoint = point + vectorX * rx;

            return internalPoint + vectorY * ry;
        }

        /// <summary>
        /// Maps the Z justification value to the fraction of the section height to move from the
        /// location line to the top. Value 0 gives 0, values 1 and 2 give 0.5, and any other value
        /// gives 1.
        /// </summary>
        public static double GetBeamTopZDirectionMoveCoef(Element e)
        {
            double coeffh = 0;
            // A Y justification parameter is used only as a presence check. Elements without it
            // get a coefficient of 0, so no vertical shift.
            var parameter_BeamZJust = ParameterUtilsAc.GetParameter(e, BuiltInParameter.Y_JUSTIFICATION);
            if (parameter_BeamZJust != null)
            {
                //mean that valid beam
                int baseref = ParameterUtilsAc.GetParameterValueAsInteger(e, BuiltInParameter.Z_JUSTIFICATION, 0);
                //mean middle
                if (baseref == 1 || baseref == 2)
                {
                    coeffh = 0.5;
                }
                //mean top
                else if (baseref == 0)
                {
                    coeffh = 0;
                }
                //mean bottom
                else
                {
                    // Any Z justification value other than 0, 1 or 2 lands here. For h = 0.6 this
                    // gives a shift of the full 0.6 along the height axis.
                    coeffh = 1;
                }
            }
            return coeffh;
        }

        /// <summary>
        /// Same mapping as GetBeamTopZDirectionMoveCoef, but shifted by -0.5 so the result lands on
        /// the section centre. Top gives -0.5, middle gives 0, bottom gives 0.5.
        /// </summary>
        public static double GetBeamTopZDirectionMoveCoefToCenter(Element e)
        {
            double coeffh = 0;
            var parameter_BeamZJust = ParameterUtilsAc.GetParameter(e, BuiltInParameter.Y_JUSTIFICATION);
            if (parameter_BeamZJust != null)
            {
                //mean that valid beam
                int baseref = ParameterUtilsAc.GetParameterValueAsInteger(e, BuiltInParameter.Z_JUSTIFICATION, 0);
                //mean middle
                if (baseref == 1 || baseref == 2)
                {
                    coeffh = 0;
                }
                //mean top
                else if (baseref == 0)
                {
                    coeffh = -0.5;
                }
                //mean bottom
                else
                {
                    // For h = 0.6 and a bottom-justified beam, this is a shift of 0.3 along the
                    // height axis, from the location line to mid-height.
                    coeffh = 0.5;
                }
            }
            return coeffh;
        }

        /// <summary>
        /// Unlike the other two coefficient methods, this one does not check for a Y justification
        /// parameter. It reads the Z justification directly and returns 0 (bottom) when that value
        /// is missing.
        /// </summary>
        private static double GetBeamBottomZDirectionMoveCoef(Element e)
        {
            double coeffh = 0;
            // Read without checking for a Y justification parameter, so elements without one still
            // get a coefficient from this value.
            int baseref = ParameterUtilsAc.GetParameterValueAsInteger(e, BuiltInParameter.Z_JUSTIFICATION, 0);
            //mean middle
            if (baseref == 1 || baseref == 2)
            {
                coeffh = -0.5;
            }
            //mean top
            else if (baseref == 0)
            {
                // For h = 0.5 and a top-justified beam, this gives -0.5, moving the point down by
                // the full section height.
                coeffh = -1;
            }
            //mean bottom
            else
            {
                coeffh = 0;
            }
            return coeffh;
        }

        /// <summary>
        /// Y justification value 3 gives -0.5, values 1 and 2 give 0, and anything else, including
        /// the default 0, gives 0.5 of the width.
        /// </summary>
        public static double GetBeamSideMoveCoef(Element e)
        {
            double coeffb = 0;
            var parameter_BeamZJust = ParameterUtilsAc.GetParameter(e, BuiltInParameter.Y_JUSTIFICATION);
            if (parameter_BeamZJust != null)
            {
                //mean that valid beam
                int yRefViewParam = ParameterUtilsAc.GetParameterValueAsInteger(e, BuiltInParameter.Y_JUSTIFICATION, 0);
                //mean centered
                if (yRefViewParam == 1 || yRefViewParam == 2)
                {
                    coeffb = 0;
                }
                else if (yRefViewParam == 3)
                {
                    coeffb = -0.5;
                }
                else
                {
                    coeffb = 0.5;
                }
            }
            // 0 when the element has no Y justification parameter, the same as a centred beam.
            return coeffb;
        }

        /// <summary>
        /// Returns the beam location line raised to the beam top, according to the vertical
        /// justification. Returns null for beams that are not line-located or when anything fails.
        /// </summary>
        public static Line GetTopBoundLine(Application oApplication, FamilyInstance beam)
        {
            // Every failure below, including a missing parameter or a failed line creation, lands
            // in the catch and gives null.
            try
            {
                if (beam.Location == null)
                {
                    return null;
                }
                Autodesk.Revit.DB.Location curLocation = beam.Location;
                if (!(curLocation is LocationCurve))
                {
                    return null;
                }
                LocationCurve lc = curLocation as LocationCurve;
                if (!(lc.Curve is Line))
                {
                    return null;
                }
                Line line = lc.Curve as Line;
                // The two ends of the location line are raised by the same amount below, so
                // direction and length are kept.
                XYZ p1 = LineUtils.GetEndPoint(line, 0);
                XYZ p2 = LineUtils.GetEndPoint(line, 1);
                double invisible_movevalue = 0;

                // The height comes from the GetBeamH(Element) chain of h, d, H, D on instance then
                // type, not from GetH. The built-in section height is not consulted here.
                double H = GetBeamH(beam);

                // oParam is read without a null test on the next line, so a beam lacking this
                // parameter throws and the catch returns null.
                Autodesk.Revit.DB.Parameter oParam = ParameterUtilsAc.GetParameter(beam, BuiltInParameter.BEAM_V_JUSTIFICATION);
                int val = oParam.AsInteger();
                // Justification 0 leaves the line where it is, 1 raises it by half the height, and
                // 2 raises it by the full height. Value 3 uses the "other" offset value, divided
                // by the cosine of the beam's slope so it applies along the vertical. Any other
                // value leaves the line unmoved.
                switch (val)
                {
                    case 0:
                        invisible_movevalue = 0;
                        break;
                    case 1:
                        invisible_movevalue = H / 2.0;
                        break;
                    case 2:
                        invisible_movevalue = H;
                        break;
                    case 3:
                        var oParam3 = ParameterUtilsAc.GetParameter(beam, BuiltInParameter.BEAM_V_JUSTIFICATION_OTHER_VALUE);
                        if (oParam3 != null)
                        {
                            // The value of the other-offset parameter is taken as the raw vertical
                            // move, in internal units.
                            var angle = oParam3.AsDouble();
                            invisible_movevalue = angle;

                            // For a slope of 0.5 rad, a value of 1 becomes 1 / cos(0.5), about
                            // 1.14. Slopes at or under 0.001 rad are left undivided.
                            var xangle = beam.GetAngleWithHorizontalPlain();
                            if (Math.Abs(xangle) > 0.001)
                            {
                                invisible_movevalue = invisible_movevalue / Math.Cos(xangle);
                            }
                        }
                        break;
                }

                // NewLineBound builds the raised line. Justification values outside 0 to 3 leave
                // it at the original height.
                Line newLine = LineUtils.NewLineBound(new XYZ(p1.X, p1.Y, p1.Z + invisible_movevalue), new XYZ(p2.X, p2.Y, p2.Z + invisible_movevalue));

                // The cross-section rotation decides whether the geometric correction below runs.
                double ang = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(beam, BuiltInParameter.STRUCTURAL_BEND_DIR_ANGLE);

                // For a rotated section, the top is found geometrically: a vertical line is cast
                // through the midpoint, and the line is moved by the distance to the nearest face
                // hit, plus 0.001.
                if (Math.Abs(ang) > 0.001)
                {
                    // The midpoint of the raised line is used as the probe point for the vertical
                    // ray.
                    XYZ middlePoint = newLine.GetLineMiddle();
                    // An unbound line along +Z through the midpoint, so faces above and below the
                    // midpoint are both found.
                    var verticalline_for_middle = LineUtils.NewLineUnbound(middlePoint, new XYZ(0, 0, 1));

                    List<Face> intfaces = null;
                    // GetIntersections hits the beam's own geometry and fills intfaces by
                    // reference.
                    var integnersections_for_vertical_middleline = verticalline_for_middle.GetIntersections(beam, ref intfaces);
                    // Each hit is paired with its distance to the midpoint and sorted by that
                    // distance. The closest one is kept, and FirstOrDefault gives null when there
                    // are no hits.
                    var nearestpoint = integnersections_for_vertical_middleline.Select(point => new { point, dist = middlePoint.DistanceTo(point) }).OrderBy(b => b.dist).Select(b => new { b.dist, b.point }).FirstOrDefault();
                    XYZ n1 = null;
                    XYZ n2 = null;
                    // A hit below the midpoint moves the line down and any other hit moves it up.
                    // With no hit at all, the line moves up by only 0.001.
                    if (nearestpoint != null && nearestpoint.point != null && middlePoint.Z - nearestpoint.point.Z > 0)
                    {
                        // With the midpoint at Z 10 and the nearest hit at Z 9.8, the distance is
                        // 0.2 and both ends move down by 0.201.
                        n1 = new XYZ(LineUtils.GetEndPoint(newLine, 0).X, LineUtils.GetEndPoint(newLine, 0).Y, LineUtils.GetEndPoint(newLine, 0).Z - (nearestpoint.dist + 0.001));
                        n2 = new XYZ(LineUtils.GetEndPoint(newLine, 1).X, LineUtils.GetEndPoint(newLine, 1).Y, LineUtils.GetEndPoint(newLine, 1).Z - (nearestpoint.dist + 0.001));
                    }
                    else if (nearestpoint != null)
                    {
                        // With the nearest hit at Z 10.3 above a midpoint at Z 10, both ends move
                        // up by 0.301.
                        n1 = new XYZ(LineUtils.GetEndPoint(newLine, 0).X, LineUtils.GetEndPoint(newLine, 0).Y, LineUtils.GetEndPoint(newLine, 0).Z + (nearestpoint.dist + 0.001));
                        n2 = new XYZ(LineUtils.GetEndPoint(newLine, 1).X, LineUtils.GetEndPoint(newLine, 1).Y, LineUtils.GetEndPoint(newLine, 1).Z + (nearestpoint.dist + 0.001));
                    }
                    else
                    {
                        n1 = new XYZ(LineUtils.GetEndPoint(newLine, 0).X, LineUtils.GetEndPoint(newLine, 0).Y, LineUtils.GetEndPoint(newLine, 0).Z + 0.001);
                        n2 = new XYZ(LineUtils.GetEndPoint(newLine, 1).X, LineUtils.GetEndPoint(newLine, 1).Y, LineUtils.GetEndPoint(newLine, 1).Z + 0.001);
                    }
                    // The corrected line replaces the raised one only for rotated sections.
                    newLine = LineUtils.NewLineBound(n1, n2);
                }

                return newLine;
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Width and Height are only overwritten when a double-valued parameter is found. The order
        /// of lookup is: instance nominal, then instance rough, then type nominal, then type rough,
        /// then the name lists from resources.
        /// </summary>
        public static void GetWidthAndHeight(FamilyInstance oFamilyInstance, ref double Width, ref double Height)
        {
            // Nominal width and height are read on the instance first. Each may be null when the
            // family lacks it.
            Parameter parameter = ParameterUtilsAc.GetParameter(oFamilyInstance, BuiltInParameter.FAMILY_WIDTH_PARAM);
            Parameter parameter2 = ParameterUtilsAc.GetParameter(oFamilyInstance, BuiltInParameter.FAMILY_HEIGHT_PARAM);

            // A parameter that exists but reads 0 is replaced by its rough counterpart, which may
            // itself be null.
            if (parameter == null || (parameter != null && DoubleUtilities.IsDoublesEqual(parameter.AsDouble(), 0)))
            {
                parameter = ParameterUtilsAc.GetParameter(oFamilyInstance, BuiltInParameter.FAMILY_ROUGH_WIDTH_PARAM);
            }
            if (parameter2 == null || (parameter2 != null && DoubleUtilities.IsDoublesEqual(parameter2.AsDouble(), 0)))
            {
                parameter2 = ParameterUtilsAc.GetParameter(oFamilyInstance, BuiltInParameter.FAMILY_ROUGH_HEIGHT_PARAM);
            }
            if (parameter != null)
            {
                // The storage-type check stops non-double parameters with the same built-in id
                // from being read as lengths.
                if (parameter.StorageType == StorageType.Double)
                {
                    Width = parameter.AsDouble();
                }
            }
            if (parameter2 != null)
            {
                if (parameter2.StorageType == StorageType.Double)
                {
                    Height = parameter2.AsDouble();
                }
            }
            // The type is consulted only for a dimension whose absolute value is still under 0.001
            // after the instance pass.
            if (oFamilyInstance.Symbol != null)
            {
                if (Math.Abs(Width) < 0.001)
                {
                    parameter = ParameterUtilsAc.GetParameter(oFamilyInstance.Symbol, BuiltInParameter.FAMILY_WIDTH_PARAM);
                    // The same nominal-then-rough fallback, now on the family type.
                    if (parameter == null || (parameter != null && DoubleUtilities.IsDoublesEqual(parameter.AsDouble(), 0)))
                    {
                        parameter = ParameterUtilsAc.GetParameter(oFamilyInstance.Symbol, BuiltInParameter.FAMILY_ROUGH_WIDTH_PARAM);
                    }
                    if (parameter != null)
                    {
                        if (parameter.StorageType == StorageType.Double)
                        {
                            Width = parameter.AsDouble();
                        }
                    }
                }
                if (Math.Abs(Height) < 0.001)
                {
                    parameter2 = ParameterUtilsAc.GetParameter(oFamilyInstance.Symbol, BuiltInParameter.FAMILY_HEIGHT_PARAM);
                    if (parameter2 == null || (parameter2 != null && DoubleUtilities.IsDoublesEqual(parameter2.AsDouble(), 0)))
                    {
                        parameter2 = ParameterUtilsAc.GetParameter(oFamilyInstance.Symbol, BuiltInParameter.FAMILY_ROUGH_HEIGHT_PARAM);
                    }
                    if (parameter2 != null)
                    {
                        if (parameter2.StorageType == StorageType.Double)
                        {
                            Height = parameter2.AsDouble();
                        }
                    }
                }
            }
            // The name-list fallback depends only on whether the last parameter looked up is null,
            // not on the value found. A width already read can still be replaced here.
            if (parameter == null)
            {
                // Example: an instance width of 0.9 is found, and no height exists anywhere.
                // parameter is still the instance width, so Width stays 0.9, while parameter2 is
                // null and Height comes from the name list.
                Width = GetWidthByName(oFamilyInstance);
            }
            if (parameter2 == null)
            {
                // The name list can return 0, which overwrites any Height set earlier.
                Height = GetHeightByName(oFamilyInstance);
            }
        }

        public static double GetWidthByName(FamilyInstance oFamilyInstance)
        {
            // The resource holds parameter names separated by semicolons. Instance parameters are
            // searched before type parameters, and the first double-valued match wins.
            string widthParamNames = Properties.Resources.mlWidth;
            // Each entry between semicolons is used as a parameter name as it stands, with no
            // trimming.
            var names = widthParamNames.Split(new char[] { ';' });
            Parameter param;
            foreach (var cur in names)
            {
                // Each name is tried on the instance. A match that is not double-valued is passed
                // over, and the next name is tried.
                param = ParameterUtilsAc.GetParameter(oFamilyInstance, cur);
                if (param != null)
                {
                    if (param.StorageType == StorageType.Double)
                    {
                        return param.AsDouble();
                    }
                }
            }
            foreach (var cur in names)
            {
                // Symbol is the family type. The same names are retried there only after every
                // instance lookup has failed.
                param = ParameterUtilsAc.GetParameter(oFamilyInstance.Symbol, cur);
                if (param != null)
                {
                    if (param.StorageType == StorageType.Double)
                    {
                        return param.AsDouble();
                    }
                }
            }
            // 0 when no name in the resource matches a double parameter on either the instance or
            // the type.
            return 0;
        }

        /// <summary>
        /// Same two-pass search as GetWidthByName, using the mlHeight resource list: every name on
        /// the instance first, then every name on the type.
        /// </summary>
        public static double GetHeightByName(FamilyInstance oFamilyInstance)
        {
            string heightParamNames = Properties.Resources.mlHeight;
            // Each entry between semicolons is taken as a parameter name as it stands.
            var names = heightParamNames.Split(new char[] { ';' });
            Parameter param;
            foreach (var cur in names)
            {
                param = ParameterUtilsAc.GetParameter(oFamilyInstance, cur);
                if (param != null)
                {
                    if (param.StorageType == StorageType.Double)
                    {
                        return param.AsDouble();
                    }
                }
            }
            foreach (var cur in names)
            {
                param = ParameterUtilsAc.GetParameter(oFamilyInstance.Symbol, cur);
                if (param != null)
                {
                    if (param.StorageType == StorageType.Double)
                    {
                        return param.AsDouble();
                    }
                }
            }
            // 0 when no name in the list matches a double parameter.
            return 0;
        }


        /// <summary>
        /// Returns the larger visible dimension. When GetBeamTransformedWay reports the section as
        /// turned, the roles of width and height are swapped.
        /// </summary>
        public static double GetBeamBTransformed(this Element oBeam)
        {
            double biggerValue = 0;
            // Read outside the try. GetBeamTransformedWay catches its own exceptions and returns
            // true on failure, so the width is read in that case.
            bool isNotTransformed = GetBeamTransformedWay(oBeam);
            try
            {
                if (isNotTransformed)
                {
                    biggerValue = GetBeamB(oBeam);
                }
                else
                {
                    // For a beam rotated 90 degrees with b = 0.3 and h = 0.6, this branch returns
                    // 0.6.
                    biggerValue = GetBeamH(oBeam);
                }
            }
            catch (Exception ex)
            {
            }
            return biggerValue;
        }

        /// <summary>
        /// Mirror of GetBeamBTransformed: it returns the height when GetBeamTransformedWay reports
        /// true and the width otherwise, both through the short GetBeamH and GetBeamB chains.
        /// </summary>
        public static double GetBeamHTransformed(Element oBeam)
        {
            double lessValue = 0;
            bool isNotTransformed = GetBeamTransformedWay(oBeam);
            try
            {
                if (isNotTransformed)
                {
                    lessValue = GetBeamH(oBeam);
                }
                else
                {
                    // For a truss chord with no cross-section rotation, this returns the width.
                    lessValue = GetBeamB(oBeam);
                }
            }
            catch (Exception ex)
            {
            }
            return lessValue;
        }

        /// <summary>
        /// Returns true when width and height keep their usual meaning. Truss chord or web usage
        /// flips the result once, and a cross-section rotation outside the tolerance around 0 or PI
        /// flips it again. Both together cancel out.
        /// </summary>
        public static bool GetBeamTransformedWay(Element oBeam)
        {
            // Starts as "not turned". Each of the two conditions below toggles it, so applying
            // both leaves it true.
            bool isNotTransformed = true;
            try
            {
                var fi = oBeam as FamilyInstance;
                if (fi != null)
                {
                    // Non-instances keep true. The rotation read below is cast straight from an
                    // object, so a missing value throws and the catch returns the flag as it
                    // stood.
                    if (fi.StructuralUsage == StructuralInstanceUsage.TrussChord || fi.StructuralUsage == StructuralInstanceUsage.TrussWeb)
                    {
                        isNotTransformed = !isNotTransformed;
                    }

                    //Turned
                    double baseOffsetBeam = (double)ParameterUtilsAc.GetParameterValue(fi, BuiltInParameter.STRUCTURAL_BEND_DIR_ANGLE);
                    // 15 degrees
                    if (Math.Abs(baseOffsetBeam) <= 0.2617993877991495 || Math.Abs(Math.PI - baseOffsetBeam) <= 0.2617993877991495)
                    {
                        //not turned
                    }
                    else
                    {
                        // Example: 0.1 rad and 3.1 rad count as not turned, and 1.57 rad as
                        // turned. -3.1 rad gives an absolute difference from PI of about 6.24, so
                        // it counts as turned.
                        isNotTransformed = !isNotTransformed;
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return isNotTransformed;
        }

        /// <summary>
        /// Tests whether oLine lies along the beam's location line, or along the short line
        /// GetLocationCurveForBeam builds for point-placed instances.
        /// </summary>
        public static bool CheckLocationLineColinearityWithBeamLocationLine(Line oLine, Element beam)
        {
            bool isCollinear = false;
            try
            {
                // Null for curved or missing locations, which then count as collinear below.
                var beamLocationCurve = GetLocationCurveForBeam(beam);

                if (beamLocationCurve != null)
                {
                    // Collinearity is judged entirely by CurveUtils.IsCollinearCurves.
                    isCollinear = CurveUtils.IsCollinearCurves(oLine, beamLocationCurve);
                }
                else
                {
                    // An element with no usable location line counts as collinear, so callers do
                    // not reject it.
                    isCollinear = true;
                }
            }
            catch
            {
            }
            // False only when IsCollinearCurves says so or when an exception is thrown.
            return isCollinear;
        }

        public static Line GetLocationCurveForBeam(Element beam)
        {
            Line beamLocationCurve = null;
            try
            {
                if (beam.Location != null)
                {
                    if (beam.Location is LocationCurve)
                    {
                        // as Line yields null for arcs and other non-linear location curves.
                        beamLocationCurve = (beam.Location as LocationCurve).Curve as Line;
                    }
                    else if (beam is FamilyInstance && beam.Location is LocationPoint)
                    {
                        FamilyInstance tempri = beam as FamilyInstance;
                        if (tempri != null)
                        {
                            Transform trans = tempri.GetTransform();
                            if (trans != null)
                            {
                                XYZ point = (beam.Location as LocationPoint).Point;
                                // BasisZ of the instance transform is a unit vector, so the line
                                // is exactly 3 units long.
                                XYZ end = trans.BasisZ * 3 + point;//ordinate
                                beamLocationCurve = LineUtils.NewLineBound(point, end);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return beamLocationCurve;
        }

        public static XYZ GetBeamLocationLineVector(Element beam)
        {
            // The line comes from GetLocationCurveForBeam, which covers both curve-located and
            // point-placed instances.
            Line beamLocationCurve = GetLocationCurveForBeam(beam);
            // The direction comes from the GetVectorOfCurve extension.
            return beamLocationCurve.GetVectorOfCurve();
        }

        public static XYZ GetBeamLocationLineVectorPositive(Element beam)
        {
            Line beamLocationCurve = GetLocationCurveForBeam(beam);
            // Same line as GetBeamLocationLineVector, passed to the positive-direction variant of
            // the vector extension. GetSideVectors uses this one.
            return beamLocationCurve.GetVectorOfCurveByToPositiveDirection();
        }

        /// <summary>
        /// Adds exactly two faces and two points, or nothing. The solid intersection is tried
        /// first, keeping its transform. If it does not reduce to two faces, all the beam's faces
        /// are tried with a null transform.
        /// </summary>
        public static void GetOuterIntersectionDataFromBeam(UIApplication _uiApp, Element beam, Line oLine, ref List<XYZ> outerIntersectionPoints, ref List<Tuple<Face, Transform>> outerFaces)
        {
            try
            {
                Transform trans = null;
                List<Face> solids = null;
                // FindIntersectionsMethodEPP fills solids and trans by reference. trans is kept
                // with both faces, so callers can map them.
                List<XYZ> crosspoints = IntersectionUtils.FindIntersectionsMethodEPP(oLine, beam, ref solids, _uiApp.ActiveUIDocument.Document.Application, ref trans);
                // At least two crossing points are needed, one at each side of the beam.
                if (crosspoints != null && crosspoints.Count > 1)
                {
                    List<Tuple<Face, XYZ>> data = new List<Tuple<Face, XYZ>>();
                    // One entry per crossing point, with the face at the same index.
                    for (int m = 0; m < crosspoints.Count; m++)
                    {
                        // This pairing relies on the solids list being index-aligned with
                        // crosspoints.
                        data.Add(new Tuple<Face, XYZ>(solids[m], crosspoints[m]));
                    }

                    // FindNearestFacesToLineEndPoints narrows the list toward the ends of oLine.
                    // Only an exact result of two is accepted.
                    data = FaceUtils.FindNearestFacesToLineEndPoints(oLine, data);
                    if (data != null && data.Count == 2)
                    {
                        outerFaces.Add(new Tuple<Face, Transform>(data[0].Item1, trans));
                        outerIntersectionPoints.Add(data[0].Item2);
                        outerFaces.Add(new Tuple<Face, Transform>(data[1].Item1, trans));
                        outerIntersectionPoints.Add(data[1].Item2);

                        // Returns before the face-by-face fallback, so the lists never get both
                        // results.
                        return;
                    }
                }

                // Fallback that tests the line against every face of the beam when the solid
                // intersection gave fewer than two points or did not reduce to two faces.
                var facesBeam = FaceUtils.GetFacesAll(beam);
                if (facesBeam != null && facesBeam.Count > 1)
                {
                    var data = IntersectionUtils.GetIntersectingFaces(oLine, facesBeam);
                    if (data != null && data.Count > 1)
                    {
                        data = FaceUtils.FindNearestFacesToLineEndPoints(oLine, data);
                        if (data != null && data.Count == 2)
                        {
                            outerFaces.Add(new Tuple<Face, Transform>(data[0].Item1, null));
                            outerIntersectionPoints.Add(data[0].Item2);
                            outerFaces.Add(new Tuple<Face, Transform>(data[1].Item1, null));
                            outerIntersectionPoints.Add(data[1].Item2);

                            // If neither path yields exactly two faces, or an exception occurs,
                            // the caller's lists are left as they were.
                            return;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The thickness comes from the tw, t, tf chain of GetBeamTF, type before instance. The
        /// found parameter is discarded, and a null beam gives 0.
        /// </summary>
        public static double GetTF(Element beam)
        {
            if (beam != null)
            {
                Parameter param = null;
                return GetBeamTF(beam, out param);
            }
            return 0;
        }

        /// <summary>
        /// Extension wrapper over the full width chain. The found parameter and the type flag are
        /// discarded, and a null beam gives 0.
        /// </summary>
        public static double GetB(this Element beam)
        {
            if (beam != null)
            {
                Parameter param = null;
                bool isFromTypeParameter = false;
                return GetBeamB(beam, out param, out isFromTypeParameter);
            }
            return 0;
        }

        /// <summary>
        /// Also reports whether the width came from the type. A null beam reports true with a width
        /// of 0.
        /// </summary>
        public static double GetB(this Element beam, out bool isFromTypeParameter)
        {
            isFromTypeParameter = true;
            if (beam != null)
            {
                Parameter param = null;
                return GetBeamB(beam, out param, out isFromTypeParameter);
            }
            return 0;
        }

        /// <summary>
        /// Extension wrapper over the full height chain. The found parameter and the type flag are
        /// discarded, and a null beam gives 0.
        /// </summary>
        public static double GetH(this Element beam)
        {
            if (beam != null)
            {
                Parameter param = null;
                bool isFromTypeParameter = false;
                return GetBeamH(beam, out param, out isFromTypeParameter);
            }
            return 0;
        }

        /// <summary>
        /// Unlike GetH(this Element), this is not an extension method. A null beam reports
        /// isFromTypeParameter as true with a height of 0.
        /// </summary>
        public static double GetH(Element beam, out bool isFromTypeParameter)
        {
            isFromTypeParameter = true;
            if (beam != null)
            {
                Parameter param = null;
                return GetBeamH(beam, out param, out isFromTypeParameter);
            }
            return 0;
        }

        /// <summary>
        /// Returns the parameter the full width chain settled on, so a caller can read or write it.
        /// The result is null for a null beam or when nothing matched.
        /// </summary>
        public static Parameter GetBParameter(Element beam)
        {
            Parameter param = null;
            if (beam != null)
            {
                bool isFromTypeParameter = false;
                GetBeamB(beam, out param, out isFromTypeParameter);
            }
            return param;
        }

        /// <summary>
        /// Returns the parameter the full height chain settled on. The result is null for a null
        /// beam or when nothing matched.
        /// </summary>
        public static Parameter GetHParameter(Element beam)
        {
            Parameter param = null;
            if (beam != null)
            {
                bool isFromTypeParameter = false;
                GetBeamH(beam, out param, out isFromTypeParameter);
            }
            return param;
        }

        /// <summary>
        /// Returns true when the beam ends up flipped, including when it was already flipped.
        /// rightDir is not used.
        /// </summary>
        public static bool FlipFacingIfNeeded(this FamilyInstance beam, XYZ rightDir = null)
        {
            bool result = false;
            try
            {
                if (beam != null && beam.CanFlipFacing)
                {
                    result = true;
                    if (!beam.FacingFlipped)
                    {
                        // The return of flipFacing is passed through, so when it reports false,
                        // the result is false even though CanFlipFacing held.
                        result = beam.flipFacing();
                    }
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Counterpart of FlipFacingIfNeeded that flips only a beam that is currently flipped. It
        /// returns false for a beam that is already unflipped, because result changes only when
        /// flipFacing runs.
        /// </summary>
        public static bool UnFlipFacingIfNeeded(FamilyInstance beam)
        {
            bool result = false;
            try
            {
                if (beam != null && beam.CanFlipFacing)
                {
                    if (beam.FacingFlipped)
                    {
                        result = beam.flipFacing();
                    }
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Toggles the facing without looking at its current state, so two calls restore the
        /// original facing. It returns false when the beam cannot flip or the call throws.
        /// </summary>
        public static bool FlipFacing(this FamilyInstance beam)
        {
            bool result = false;
            try
            {
                if (beam != null && beam.CanFlipFacing)
                {
                    result = beam.flipFacing();
                }
            }
            catch
            {
            }
            return result;
        }


        /// <summary>
        /// Places the lintel at the opening's insertion point, raised by the opening height plus
        /// the beam depth, relative to the level elevation.
        /// </summary>
        public static FamilyInstance _CreateBeam(UIApplication uiApp, FamilyInstance element, FamilySymbol optimalBeam)
        {
            double Width = 0;
            double Height = 0;
            // Width and Height are the opening's sizes, and only Height is used for the placement.
            BeamUtils.GetWidthAndHeight(element, ref Width, ref Height);

            var lp = element.Location as LocationPoint;
            var lev = LevelUtils.Level(element);
            // Example: insertion Z 3, opening height 2.1, beam depth 0.25 and level elevation 3
            // give a point Z of 2.35, which is then passed with the level.
            XYZ beamPoint = new XYZ(lp.Point.X, lp.Point.Y, lp.Point.Z + Height + GetBeamH(optimalBeam) - lev.Elevation);


            // The beam is created as a structural beam on the opening's level. The caller then
            // sets HostID, rotates it and moves it.
            return CreateFamilyInstanceUtils.NewFamilyInstance(uiApp.ActiveUIDocument.Document, beamPoint, optimalBeam, lev, StructuralType.Beam);
        }

        /// <summary>
        /// The wall parameters are looked up by their English names "Length" and "Unconnected
        /// Height". The result of a failed lookup is dereferenced directly.
        /// </summary>
        public static FamilyInstance CreateCurtainBeam(UIApplication uiApp, Wall curtainWall, FamilySymbol optimalCurtainBeam)
        {
            double Width = 0;
            double Height = 0;
            double Lenght = 0;
            Width = curtainWall.Width;
            // The length is read from the wall parameter named "Length".
            Lenght = ParameterUtilsAc.GetParameter(curtainWall, "Length").AsDouble();
            Height = ParameterUtilsAc.GetParameter(curtainWall, "Unconnected Height").AsDouble();
            var baseoffset = ParameterUtilsAc.GetParameter(curtainWall, BuiltInParameter.WALL_BASE_OFFSET).AsDouble();

            var lc = curtainWall.Location as LocationCurve;
            var wallcurve = lc.Curve as Line;
            // The beam is placed over the middle of the wall's location line, which must be
            // straight.
            var wallmiddle = LineUtils.GetLineMiddle(wallcurve);
            var wallLevel = LevelUtils.Level(curtainWall);
            // Example: midpoint Z 0, unconnected height 3, beam depth 0.3, base offset 0.1 and
            // level elevation 0 give a Z of 3.4.
            wallmiddle = new XYZ(wallmiddle.X, wallmiddle.Y, wallmiddle.Z + Height + GetBeamH(optimalCurtainBeam) + baseoffset - wallLevel.Elevation);

            return CreateFamilyInstanceUtils.NewFamilyInstance(uiApp.ActiveUIDocument.Document, wallmiddle, optimalCurtainBeam, wallLevel, StructuralType.Beam);
        }

        /// <summary>
        /// A rotation about the location line is tried first. If the facing still does not match
        /// after regenerating, a second rotation about a vertical axis through the start point
        /// follows. Angles close to 0 or 2*PI are treated as already aligned.
        /// </summary>
        public static void RotateBeamByVector(FamilyInstance fi, XYZ direction)
        {
            if (fi != null)
            {
                // Regenerating first makes FacingOrientation reflect changes made earlier in the
                // same transaction.
                DocumentRefreshUtils.RegenerateDocument(fi.Document);

                Line axisLine;
                // AngleOnPlaneTo measures counterclockwise about BasisZ in the range [0, 2*PI), so
                // any misalignment gives a positive angle.
                var angle = fi.FacingOrientation.AngleOnPlaneTo(direction, XYZ.BasisZ);
                if (angle > 0.001 && !DoubleUtilities.IsDoublesEqual(angle, Math.PI * 2))
                {
                    axisLine = LocationUtils.GetLocationCurveCurve(fi) as Line;
                    // The first attempt rotates about the beam's location line.
                    ElementTransformUtils.RotateElement(fi.Document, fi.Id, axisLine, angle);

                    DocumentRefreshUtils.RegenerateDocument(fi.Document);
                    // The facing is measured again after regeneration, so the second step corrects
                    // only what the first left over.
                    angle = fi.FacingOrientation.AngleOnPlaneTo(direction, XYZ.BasisZ);
                    if (angle > 0.001 && !DoubleUtilities.IsDoublesEqual(angle, Math.PI * 2))
                    {
                        // An unbound vertical axis through the start of the location curve turns
                        // the beam in plan by the remaining angle.
                        axisLine = LineUtils.NewLineUnbound(CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve(fi), 0), XYZ.BasisZ);
                        ElementTransformUtils.RotateElement(fi.Document, fi.Id, axisLine, angle);
                        DocumentRefreshUtils.RegenerateDocument(fi.Document);
                    }
                }
            }
        }





        /// <summary>
        /// The angle is chosen so the beam faces opposite the opening's facing. The axis is
        /// vertical through the opening's insertion point.
        /// </summary>
        public static void _RotateBeam(UIApplication uiApp, FamilyInstance element, FamilyInstance beam)
        {
            LocationPoint lp = element.Location as LocationPoint;
            LocationPoint lpBeam = beam.Location as LocationPoint;
            double angle = 0;
            // AngleTo is unsigned, in [0, PI]. With positive X facing, PI is added to the angle.
            // Otherwise the X of the opening's facing is mirrored and the angle is measured to its
            // negation.
            if (element.FacingOrientation.X > 0)
            {
                angle = beam.FacingOrientation.AngleTo(element.FacingOrientation);
                angle += Math.PI;
            }
            else
            {
                XYZ neworientation = new XYZ(-element.FacingOrientation.X, element.FacingOrientation.Y, 0);
                angle = beam.FacingOrientation.AngleTo(-neworientation);
            }

            // The axis runs downward from the opening's insertion point, which sets the sense in
            // which a positive angle turns the beam.
            var axislongSideLine = LineUtils.NewLineBound(lp.Point, lp.Point - new XYZ(0, 0, 1));

            TransformationUtils.RotateElement(uiApp.ActiveUIDocument.Document, beam.Id, axislongSideLine, angle, true);
        }

        /// <summary>
        /// Moves the beam along the wall normal from the wall centre to the middle of the first
        /// structural layer, plus offdist. Walls without a structural layer leave the beam where it
        /// is.
        /// </summary>
        public static void _MoveBeam(UIApplication uiApp, FamilyInstance element, FamilyInstance beam, double offdist)
        {
            // Hosts that are not walls, and unhosted openings, give null here, and the beam is not
            // moved.
            Wall host = element.Host as Wall;
            bool can = false;
            if (host != null)
            {
                CompoundStructure structure = host.WallType.GetCompoundStructure();
                if (structure != null)
                {
                    IList<CompoundStructureLayer> layers = structure.GetLayers();
                    if (layers != null)
                    {
                        // The first pass only checks whether any layer is structural.
                        foreach (CompoundStructureLayer layer in layers)
                        {
                            if (layer.Function == MaterialFunctionAssignment.Structure)
                            {
                                can = true;
                            }
                        }

                        if (can)
                        {
                            double wholeWidth = 0;
                            double beforeCoreWidth = 0;
                            bool foundCore = false;
                            // The second pass adds up all layer widths, and the widths up to the
                            // middle of the first structural layer.
                            foreach (CompoundStructureLayer layer in layers)
                            {
                                wholeWidth = wholeWidth + layer.Width;
                                if (!foundCore)
                                {
                                    if (layer.Function == MaterialFunctionAssignment.Structure)
                                    {
                                        beforeCoreWidth = beforeCoreWidth + (layer.Width / 2);
                                        foundCore = true;
                                    }
                                    else
                                    {
                                        beforeCoreWidth = beforeCoreWidth + layer.Width;
                                    }
                                }
                            }
                            // For layers of 0.1, 0.2 and 0.1, the whole width is 0.4 and
                            // beforeCore is 0.2, so the distance is 0. The sign follows the layer
                            // order against host.Orientation.
                            var distance = wholeWidth / 2 - beforeCoreWidth;
                            // offdist is added along the same normalised wall orientation, so a
                            // negative offdist moves the beam the other way.
                            TransformationUtils.MoveElement(beam, host.Orientation.Normalize() * (distance + offdist), true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same angle rule as _RotateBeam, using the wall's Orientation in place of an opening's
        /// facing and a vertical axis through the middle of the wall line.
        /// </summary>
        public static void RotateCurtainBeam(UIApplication uiApp, Wall curtainWall, FamilyInstance beam)
        {
            LocationPoint lpBeam = beam.Location as LocationPoint;
            LocationCurve lc = curtainWall.Location as LocationCurve;
            Line wallcurve = lc.Curve as Line;
            XYZ wallmiddle = LineUtils.GetLineMiddle(wallcurve);
            double angle = 0;
            if (curtainWall.Orientation.X > 0)
            {
                angle = beam.FacingOrientation.AngleTo(curtainWall.Orientation);
                angle += Math.PI;
            }
            else
            {
                XYZ neworientation = new XYZ(-curtainWall.Orientation.X, curtainWall.Orientation.Y, 0);
                angle = beam.FacingOrientation.AngleTo(-neworientation);
            }

            // The axis points downward from the wall-line midpoint, so a positive angle turns in
            // the same sense as in _RotateBeam.
            var axislongSideLine = LineUtils.NewLineBound(wallmiddle, wallmiddle - new XYZ(0, 0, 1));

            TransformationUtils.RotateElement(uiApp.ActiveUIDocument.Document, beam.Id, axislongSideLine, angle, true);
        }

        public static void Insert(UIApplication uiApp, HashSet<Element> relatedElements, HashSet<FamilySymbol> family, string quantity, string SortOptimization, bool fixType)
        {
            var forCompareBeamTypes = new List<FamilySymbol>();
            // Any quantity other than 1 or 2 creates no beams for openings.
            int quantityInt = Convert.ToInt16(quantity);
            // With fixType, only the selected types compete.
            if (fixType)
            {
                foreach (FamilySymbol cur in family)
                {
                    var ccc = cur;
                    forCompareBeamTypes.Add(ccc);
                }
            }
            else
            {
                // Without fixType, every type of each chosen family competes, not just the
                // selected types.
                foreach (FamilySymbol cur in family)
                {
                    Family fff = cur.Family;
                    // Symbols is an extension on Family. An empty or null result adds nothing for
                    // that family.
                    var typessss = fff.Symbols();
                    if (!typessss.IsNullOrEmptyIList())
                    {
                        forCompareBeamTypes.AddRange(typessss);
                    }
                }
            }

            foreach (Element element in relatedElements)
            {
                // Windows, doors and generic-model family instances are treated as openings.
                // Everything else goes to the curtain-wall branch.
                if ((element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows ||
                    element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors ||
                    element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_GenericModel) &&
                    element is FamilyInstance)
                {
                    FamilyInstance fi = element as FamilyInstance;

                    FamilySymbol optimalBeam = null;
                    FamilySymbol[] setOfOptimalBeams = new FamilySymbol[2];

                    if (quantityInt == 1)
                    {
                        // The result can be null when no type fits, and it is then passed straight
                        // to _CreateBeam.
                        optimalBeam = _FindOptimalBeam(uiApp, fi, forCompareBeamTypes, SortOptimization);
                    }
                    else if (quantityInt == 2)
                    {
                        setOfOptimalBeams = FindOptimalBeamSet(uiApp, fi, forCompareBeamTypes, SortOptimization);
                    }

                    if (quantityInt == 1)
                    {
                        FamilyInstance beam = _CreateBeam(uiApp, fi, optimalBeam);
                        // When the beam type has a "HostID" parameter, it receives the opening's
                        // integer id, linking the beam to its opening.
                        int id = fi.Id.IntegerValue;
                        var hostIDBeam = ParameterUtilsAc.GetParameter(beam, "HostID");
                        if (hostIDBeam != null)
                        {
                            hostIDBeam.Set(id);
                        }
                        // The beam is rotated about the opening's insertion point, then moved to
                        // the middle of the wall's first structural layer with no extra offset.
                        _RotateBeam(uiApp, fi, beam);
                        _MoveBeam(uiApp, fi, beam, 0);
                    }
                    else if (quantityInt == 2)
                    {
                        // A second slot left null means no matching pair was found, so a single
                        // beam is placed.
                        if (setOfOptimalBeams[1] == null)
                        {
                            // Single fallback beam, placed the same way as the quantity-1 case.
                            FamilyInstance beam = _CreateBeam(uiApp, fi, setOfOptimalBeams[0]);
                            int id = fi.Id.IntegerValue;
                            var hostIDBeam = ParameterUtilsAc.GetParameter(beam, "HostID");
                            if (hostIDBeam != null)
                            {
                                hostIDBeam.Set(id);
                            }
                            _RotateBeam(uiApp, fi, beam);
                            _MoveBeam(uiApp, fi, beam, 0);
                        }
                        else
                        {
                            // A pair needs a wall host with a compound structure and layers. Other
                            // hosts get nothing in this branch.
                            Wall host = fi.Host as Wall;
                            double coreWidth = 0;
                            if (host != null)
                            {
                                CompoundStructure structure = host.WallType.GetCompoundStructure();
                                if (structure != null)
                                {
                                    IList<CompoundStructureLayer> layers = structure.GetLayers();
                                    if (layers != null)
                                    {
                                        foreach (CompoundStructureLayer layer in layers)
                                        {
                                            if (layer.Function == MaterialFunctionAssignment.Structure)
                                            {
                                                // coreWidth stays 0 when the wall has no structural
                                                // layer.
                                                coreWidth = layer.Width;
                                                break;
                                            }
                                        }

                                        // Both beams are created at the same point over the
                                        // opening and then separated by the moves below.
                                        FamilyInstance beam1 = _CreateBeam(uiApp, fi, setOfOptimalBeams[0]);
                                        FamilyInstance beam2 = _CreateBeam(uiApp, fi, setOfOptimalBeams[1]);

                                        int id = fi.Id.IntegerValue;
                                        var hostIDBeam1 = ParameterUtilsAc.GetParameter(beam1, "HostID");
                                        var hostIDBeam2 = ParameterUtilsAc.GetParameter(beam2, "HostID");
                                        if (hostIDBeam1 != null)
                                        {
                                            hostIDBeam1.Set(id);
                                        }
                                        if (hostIDBeam2 != null)
                                        {
                                            hostIDBeam2.Set(id);
                                        }
                                        _RotateBeam(uiApp, fi, beam1);
                                        _RotateBeam(uiApp, fi, beam2);


                                        // The widths come from the "b" parameter of each chosen
                                        // type.
                                        double beam1Width = ParameterUtilsAc.GetParameter(setOfOptimalBeams[0], "b").AsDouble();
                                        double beam2Width = ParameterUtilsAc.GetParameter(setOfOptimalBeams[1], "b").AsDouble();
                                        double beamWidthSumm = beam1Width + beam2Width;
                                        var delta = coreWidth - beamWidthSumm;
                                        // Equal widths sit on either side of the wall-core centre.
                                        // Unequal widths use offsets based on the core width and
                                        // the leftover gap, delta.
                                        if (beam1Width == beam2Width)
                                        {
                                            // Example: two beams 0.12 wide are moved by +0.06 and
                                            // -0.06 from the core centre, so they meet at the
                                            // centre.
                                            _MoveBeam(uiApp, fi, beam1, beam1Width / 2);
                                            _MoveBeam(uiApp, fi, beam2, -beam1Width / 2);
                                        }
                                        else if (beam1Width < beam2Width)
                                        {
                                            // Example: core 0.3, widths 0.1 and 0.15 give delta
                                            // 0.05. beam1 moves by 0.2 and beam2 by 0.075.
                                            _MoveBeam(uiApp, fi, beam1, coreWidth / 2 + beam1Width / 2);
                                            _MoveBeam(uiApp, fi, beam2, (coreWidth / 2) - (beam2Width / 2));
                                        }
                                        else if (beam1Width > beam2Width)
                                        {
                                            // Example: core 0.3, widths 0.2 and 0.1 give delta 0.
                                            // beam1 moves by 0.05 and beam2 by 0.2.
                                            _MoveBeam(uiApp, fi, beam1, (coreWidth / 2) - (beam1Width / 2) - delta);
                                            _MoveBeam(uiApp, fi, beam2, (coreWidth / 2) + (beam2Width / 2) - delta);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Elements that are not openings are treated as walls. Only curtain walls get
                    // a beam.
                    FamilySymbol optimalCurtainBeam = null;
                    // The element is treated as a wall from here on.
                    FamilyInstance curtainWallElement = element as FamilyInstance;
                    Wall curtainWall = element as Wall;
                    var kind = curtainWall.WallType.Kind.ToString();
                    // Walls of any other kind are passed over.
                    if (curtainWall.WallType.Kind == WallKind.Curtain)
                    {
                        // The curtain beam is chosen by length alone, so SortOptimization has no
                        // effect on it.
                        optimalCurtainBeam = FindCurtainOptimalBeam(uiApp, curtainWall, forCompareBeamTypes, SortOptimization);
                        FamilyInstance curtainBeam = CreateCurtainBeam(uiApp, curtainWall, optimalCurtainBeam);
                        // Curtain beams are rotated to face the wall, with no HostID and no move
                        // into a core.
                        RotateCurtainBeam(uiApp, curtainWall, curtainBeam);
                    }
                }
            }
        }

        public static FamilyInstance Insert(Document doc, Curve curve, FamilySymbol BeamType, bool NonStructural = false)
        {
            // The level comes from the curve's lower end through FindLevelByLc. It can be null,
            // and the overload below then returns null.
            Level interestedlevel = FindLevelByLc(doc, curve);

            return Insert(doc, curve, BeamType, interestedlevel, NonStructural);
        }

        /// <summary>
        /// Levels are walked in document order. The chosen level is the last one before the first
        /// level lying above the curve's lower end, and the first level is the fallback.
        /// </summary>
        public static Level FindLevelByLc(Document doc, Curve lc)
        {
            Level interestedlevel = null;
            // Levels are used in the order GetDocumentLevels returns them, with no sorting here.
            // An empty list gives null.
            List<Level> levels = doc.GetDocumentLevels();
            double max = Math.Max(CurveUtils.GetEndPoint(lc, 0).Z, CurveUtils.GetEndPoint(lc, 1).Z);
            double min = Math.Min(CurveUtils.GetEndPoint(lc, 0).Z, CurveUtils.GetEndPoint(lc, 1).Z);
            foreach (var lev in levels)
            {
                // Elevations are rounded to 5 decimals before comparing. Example with levels
                // listed at 0, 3 and 6 and a curve whose lower end is at 4: the loop keeps 0, then
                // 3, and stops at 6, returning the level at 3.
                if (Math.Round(lev.ProjectElevation, 5) > Math.Round(min, 5) && interestedlevel != null)
                {
                    break;
                }
                interestedlevel = lev;
            }
            return interestedlevel;
        }

        /// <summary>
        /// Returns null without a level. Structural beams get the curve projected to the level,
        /// with end elevations holding the Z offsets. Non-structural instances use one offset taken
        /// from the start point.
        /// </summary>
        public static FamilyInstance Insert(Document doc, Curve curve, FamilySymbol beamSymbol, Level oBeamLevel, bool NonStructural = false)
        {
            if (oBeamLevel == null)
            {
                return null;
            }

            FamilyInstance Beam = null;

            if (NonStructural == false)
            {
                // A vertical curve is assigned as it is, without projection, and both end offsets
                // are still set.
                if (curve.IsCurveVertical())
                {
                    // Created at the curve's start point as a structural beam. The location curve
                    // is replaced a few lines later.
                    Beam = CreateFamilyInstanceUtils.NewFamilyInstance(doc, CurveUtils.GetEndPoint(curve, 0), beamSymbol, oBeamLevel, StructuralType.Beam);
                    if (Beam != null)
                    {
                        // The reference level is reassigned only when it is writable and differs
                        // from oBeamLevel.
                        Parameter level = ParameterUtilsAc.GetParameter(Beam, BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM);
                        if (!level.IsReadOnly)
                        {
                            if (!(level.AsElementId().IntegerValue == oBeamLevel.Id.IntegerValue))
                            {
                                ParameterUtilsAc.SetParameterValue(level, oBeamLevel.Id);
                            }
                        }
                        LocationCurve lc = LocationUtils.GetLocationCurve(Beam);
                        if (lc != null)
                        {
                            // Setting LocationCurve.Curve moves the beam onto the full vertical
                            // curve without projecting it.
                            lc.Curve = curve;
                        }
                        Parameter zOffset = ParameterUtilsAc.GetParameter(Beam, BuiltInParameter.STRUCTURAL_BEAM_END0_ELEVATION);
                        Parameter zOffset2 = ParameterUtilsAc.GetParameter(Beam, BuiltInParameter.STRUCTURAL_BEAM_END1_ELEVATION);

                        // Each end offset is that end's Z minus the level's ProjectElevation. Ends
                        // at 3.2 and 5.0 over a level at 3 give 0.2 and 2.0.
                        zOffset.Set(CurveUtils.GetEndPoint(curve, 0).Z - oBeamLevel.ProjectElevation);
                        zOffset2.Set(CurveUtils.GetEndPoint(curve, 1).Z - oBeamLevel.ProjectElevation);
                    }
                }
                else
                {
                    // Both ends are dropped to the level's elevation. The real heights are then
                    // carried by the end elevation parameters.
                    XYZ p0 = new XYZ(CurveUtils.GetEndPoint(curve, 0).X, CurveUtils.GetEndPoint(curve, 0).Y, oBeamLevel.ProjectElevation);
                    XYZ p1 = new XYZ(CurveUtils.GetEndPoint(curve, 1).X, CurveUtils.GetEndPoint(curve, 1).Y, oBeamLevel.ProjectElevation);
                    Line curvenew = LineUtils.NewLine(p0, p1, true);

                    // Created at the curve's start point. The projected line is assigned to the
                    // location afterwards.
                    Beam = CreateFamilyInstanceUtils.NewFamilyInstance(doc, CurveUtils.GetEndPoint(curve, 0), beamSymbol, oBeamLevel, StructuralType.Beam);
                    if (Beam == null)
                    {
                        return null;
                    }

                    // Same level reassignment as in the vertical branch.
                    Parameter level = ParameterUtilsAc.GetParameter(Beam, BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM);
                    if (!level.IsReadOnly)
                    {
                        if (!(level.AsElementId().IntegerValue == oBeamLevel.Id.IntegerValue))
                        {
                            ParameterUtilsAc.SetParameterValue(level, oBeamLevel.Id);
                        }
                    }
                    LocationCurve lc = LocationUtils.GetLocationCurve(Beam);
                    if (lc != null)
                    {
                        lc.Curve = curvenew;
                    }

                    Parameter zOffset = ParameterUtilsAc.GetParameter(Beam, BuiltInParameter.STRUCTURAL_BEAM_END0_ELEVATION);
                    Parameter zOffset2 = ParameterUtilsAc.GetParameter(Beam, BuiltInParameter.STRUCTURAL_BEAM_END1_ELEVATION);
                    // Each end offset is set only when the beam has that parameter.
                    if (zOffset != null)
                    {
                        zOffset.Set(CurveUtils.GetEndPoint(curve, 0).Z - oBeamLevel.ProjectElevation);
                    }
                    if (zOffset2 != null)
                    {
                        zOffset2.Set(CurveUtils.GetEndPoint(curve, 1).Z - oBeamLevel.ProjectElevation);
                    }
                }
            }
            else//NonStructural
            {
                //projecting
                XYZ p0 = new XYZ(CurveUtils.GetEndPoint(curve, 0).X, CurveUtils.GetEndPoint(curve, 0).Y, oBeamLevel.ProjectElevation);
                XYZ p1 = new XYZ(CurveUtils.GetEndPoint(curve, 1).X, CurveUtils.GetEndPoint(curve, 1).Y, oBeamLevel.ProjectElevation);
                Line curvenew = LineUtils.NewLine(p0, p1, true);

                // The non-structural instance is created from the original curve, and its location
                // is then replaced by the projected line.
                Beam = CreateFamilyInstanceUtils.NewFamilyInstance(doc, curve, beamSymbol, oBeamLevel, StructuralType.NonStructural);

                if (Beam == null)
                {
                    return null;
                }

                Parameter level = ParameterUtilsAc.GetParameter(Beam, BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM);
                if (!level.IsReadOnly)
                {
                    if (!(level.AsElementId().IntegerValue == oBeamLevel.Id.IntegerValue))
                    {
                        ParameterUtilsAc.SetParameterValue(level, oBeamLevel.Id);
                    }
                }
                LocationCurve lc = LocationUtils.GetLocationCurve(Beam);
                if (lc != null)
                {
                    lc.Curve = curvenew;
                }

                // INSTANCE_ELEVATION_PARAM holds a single offset, so only the start point's height
                // is kept, and a sloped input curve comes out level.
                Parameter zOffset = ParameterUtilsAc.GetParameter(Beam, BuiltInParameter.INSTANCE_ELEVATION_PARAM);

                zOffset.Set(CurveUtils.GetEndPoint(curve, 0).Z - oBeamLevel.ProjectElevation);
            }

            return Beam;
        }

        /// <summary>
        /// Picks the type whose Length leaves the smallest non-negative remainder after the wall
        /// length and two MinSupport bearings. For Length 5, wall 4 and MinSupport 0.25, the
        /// remainder is 0.5. Returns null when no type is long enough.
        /// </summary>
        public static FamilySymbol FindCurtainOptimalBeam(UIApplication uiApp, Wall curtainWall, List<FamilySymbol> list, string SortOptimization)
        {
            FamilySymbol optimalBeam = null;
            double wallwidth = 0;
            double wallLenght = 0;
            wallwidth = curtainWall.Width;
            // The wall length comes from the wall parameter named "Length".
            wallLenght = ParameterUtilsAc.GetParameter(curtainWall, "Length").AsDouble();

            // Starts at the largest double, so the first type that is long enough always replaces
            // it.
            double bestclippinvalue = Double.MaxValue;
            double clippingvalue;

            double lengthridge;
            double minsupport;

            //sets optimal beam parameters
            foreach (FamilySymbol oBeamType in list)
            {
                // Every candidate type must carry "Length" and "MinSupport".
                lengthridge = (ParameterUtilsAc.GetParameter(oBeamType, "Length")).AsDouble();
                minsupport = (ParameterUtilsAc.GetParameter(oBeamType, "MinSupport")).AsDouble();
                clippingvalue = lengthridge - wallLenght - 2 * minsupport;
                // A strict less-than keeps the earlier type on a tie, and a negative remainder
                // means the type is too short.
                if (clippingvalue >= 0 && clippingvalue < bestclippinvalue)
                {
                    bestclippinvalue = clippingvalue;
                    optimalBeam = oBeamType;
                }
            }
            return optimalBeam;
        }

        /// <summary>
        /// Both criteria are tracked together. With "W", width closeness to the wall core gates the
        /// length test. With "L", the length remainder gates the width test. Any other mode returns
        /// null.
        /// </summary>
        public static FamilySymbol _FindOptimalBeam(UIApplication uiApp, FamilyInstance element, List<FamilySymbol> list, string SortOptimization)
        {
            FamilySymbol optimalBeam = null;
            // The core width is taken from the first structural layer of the host wall. It is 0
            // when there is no wall host or no structural layer.
            Wall wall = element.Host as Wall;
            double wallcore = 0;
            if (wall != null)
            {
                CompoundStructure structure = wall.WallType.GetCompoundStructure();
                if (structure != null)
                {
                    IList<CompoundStructureLayer> layers = structure.GetLayers();
                    if (layers != null)
                    {
                        foreach (CompoundStructureLayer layer in layers)
                        {
                            if (layer.Function == MaterialFunctionAssignment.Structure)
                            {
                                wallcore = layer.Width;
                                break;
                            }
                        }
                    }
                }
            }

            double beamB = 0;
            double beamH = 0;

            // beamB and beamH receive the opening's width and height, not sizes of any beam type.
            GetWidthAndHeight(element, ref beamB, ref beamH);

            double bestclippinvalue = Double.MaxValue;
            double clippingvalue;
            double bestdivergencevalue = Double.MaxValue;

            double lengthridge;
            double minsupport;
            double ridgewidth;
            double divergencehpluswidth;

            //sets optimal beam parameters
            foreach (FamilySymbol oBeamType in list)
            {
                // Every candidate type must carry "b", "Length" and "MinSupport".
                ridgewidth = (ParameterUtilsAc.GetParameter(oBeamType, "b")).AsDouble();
                lengthridge = (ParameterUtilsAc.GetParameter(oBeamType, "Length")).AsDouble();
                minsupport = (ParameterUtilsAc.GetParameter(oBeamType, "MinSupport")).AsDouble();
                // Uses the opening width from GetWidthAndHeight, not the beam's own width.
                clippingvalue = lengthridge - beamB - 2 * minsupport;
                // Signed gap between the wall core and this type's width. Its absolute value is
                // compared below.
                divergencehpluswidth = wallcore - ridgewidth;

                // Example for "W" with a core of 0.3: if the first type is exactly 0.3 wide but
                // too short, bestdivergencevalue still drops to 0, so later types must also match
                // the core exactly to be considered.
                if (SortOptimization == "W")
                {
                    if (Math.Abs(divergencehpluswidth) <= bestdivergencevalue)
                    {
                        bestdivergencevalue = Math.Abs(divergencehpluswidth);

                        if (clippingvalue >= 0 && clippingvalue < bestclippinvalue)
                        {
                            bestclippinvalue = clippingvalue;
                            optimalBeam = oBeamType;
                        }
                    }
                }
                else if (SortOptimization == "L")
                {
                    // In "L" mode, bestclippinvalue drops as soon as a closer length fit is seen,
                    // even if its width test then fails. A later type must beat that remainder to
                    // be considered.
                    if (clippingvalue >= 0 && clippingvalue < bestclippinvalue)
                    {
                        bestclippinvalue = clippingvalue;

                        if (Math.Abs(divergencehpluswidth) <= bestdivergencevalue)
                        {
                            bestdivergencevalue = Math.Abs(divergencehpluswidth);
                            optimalBeam = oBeamType;
                        }
                    }
                }
            }
            // Null for modes other than "W" and "L", or when no type passes both gates.
            return optimalBeam;
        }

        /// <summary>
        /// Returns a two-slot array. Both slots filled means a pair, only slot 0 means a single
        /// fallback beam, and both null means no wall host or no layers.
        /// </summary>
        public static FamilySymbol[] FindOptimalBeamSet(UIApplication uiApp, FamilyInstance element, List<FamilySymbol> list, string SortOptimization)
        {
            // Only openings hosted in a wall can get a pair.
            Wall wall = element.Host as Wall;
            double wallcore = 0;

            FamilySymbol[] setofOptimalBeams = new FamilySymbol[2];

            if (wall != null)
            {
                CompoundStructure structure = wall.WallType.GetCompoundStructure();
                if (structure != null)
                {
                    IList<CompoundStructureLayer> layers = structure.GetLayers();
                    if (layers != null)
                    {
                        foreach (CompoundStructureLayer layer in layers)
                        {
                            if (layer.Function == MaterialFunctionAssignment.Structure)
                            {
                                // wallcore is the width of the first structural layer. It stays 0
                                // when there is none.
                                wallcore = layer.Width;
                                break;
                            }
                        }

                        double beamSecondB = 0;
                        double beamSecondH = 0;

                        // beamSecondB receives the opening's width, which the length tests below
                        // compare against.
                        GetWidthAndHeight(element, ref beamSecondB, ref beamSecondH);

                        FamilySymbol optimalBeam1 = null;
                        FamilySymbol optimalBeam2 = null;

                        HashSet<double> clippingLengthsHS = new HashSet<double>();
                        HashSet<double> clippingDividedHS = new HashSet<double>();
                        HashSet<double> divergencesHS = new HashSet<double>();

                        double bestclippingLengthsValue = Double.MaxValue;
                        double excessOfWidths = 0;
                        double widthSumm = 0;
                        double minSupport = 0;

                        if (SortOptimization == "L")
                        {
                            foreach (FamilySymbol oSymbol in list)
                            {
                                var lengthridge = (ParameterUtilsAc.GetParameter(oSymbol, "Length")).AsDouble();
                                minSupport = (ParameterUtilsAc.GetParameter(oSymbol, "MinSupport")).AsDouble();
                                // excessOfWidths holds the Length of the best-fitting type. The
                                // pairing loop then considers only types with exactly that length.
                                var clippingvalue = lengthridge - beamSecondB - 2 * minSupport;
                                // Example: opening width 1.2, types of length 1.8 and 2.0, both
                                // with MinSupport 0.2. The remainders are 0.2 and 0.4, so 1.8 is
                                // kept.
                                if (clippingvalue >= 0 && clippingvalue < bestclippingLengthsValue)
                                {
                                    bestclippingLengthsValue = clippingvalue;
                                    excessOfWidths = lengthridge;
                                }
                            }
                        }
                        else if (SortOptimization == "W")
                        {
                            // Every ordered pair of types is scored, including a type paired with
                            // itself, by the wall core minus both widths.
                            for (int i = 0; i < list.Count(); i++)
                            {
                                var beamAwidth = (ParameterUtilsAc.GetParameter(list.ElementAt(i), "b")).AsDouble();
                                for (int l = 0; l < list.Count(); l++)
                                {
                                    var beamBwidth = (ParameterUtilsAc.GetParameter(list.ElementAt(l), "b")).AsDouble();
                                    double divergenceValue = wallcore - beamAwidth - beamBwidth;
                                    divergencesHS.Add(Math.Abs(divergenceValue));

                                    if (divergencesHS.Min() >= divergenceValue)
                                    {
                                        // widthSumm keeps the combined width of the last pair that
                                        // passes this test. The pairing loop then accepts only
                                        // pairs with exactly that sum.
                                        widthSumm = beamAwidth + beamBwidth;
                                    }
                                }
                            }
                        }

                        //select two symbols of type to summ of two beams equal wall core
                        if (SortOptimization == "L")
                        {
                            for (int i = 0; i < list.Count(); i++)
                            {
                                var beamAwidth = (ParameterUtilsAc.GetParameter(list.ElementAt(i), "b")).AsDouble();
                                var beamAheight = (ParameterUtilsAc.GetParameter(list.ElementAt(i), "d")).AsDouble();
                                var beamAlength = (ParameterUtilsAc.GetParameter(list.ElementAt(i), "Length")).AsDouble();
                                var supportA = (ParameterUtilsAc.GetParameter(list.ElementAt(i), "MinSupport")).AsDouble();

                                // Doubles are compared exactly, so only types whose Length equals
                                // the chosen value take part.
                                if (beamAlength == excessOfWidths)
                                {
                                    for (int l = 0; l < list.Count(); l++)
                                    {
                                        var beamBwidth = (ParameterUtilsAc.GetParameter(list.ElementAt(l), "b")).AsDouble();
                                        var beamBheight = (ParameterUtilsAc.GetParameter(list.ElementAt(l), "d")).AsDouble();
                                        var beamBlength = (ParameterUtilsAc.GetParameter(list.ElementAt(l), "Length")).AsDouble();
                                        var supportB = (ParameterUtilsAc.GetParameter(list.ElementAt(l), "MinSupport")).AsDouble();

                                        if (beamBlength == excessOfWidths)
                                        {
                                            // The leftover core width must not be negative, so the
                                            // two beams together must fit inside the core.
                                            var clippinvalue = wallcore - beamAwidth - beamBwidth;

                                            if (clippinvalue >= 0)
                                            {
                                                // The gap is recorded before the MinSupport and
                                                // depth test, so a pair that fails that test still
                                                // raises the bar for later pairs.
                                                divergencesHS.Add(Math.Abs(clippinvalue));

                                                // A pair must share MinSupport and depth "d", so
                                                // both beams bear and sit alike.
                                                if (supportA == supportB && beamAheight == beamBheight)
                                                {
                                                    // A pair is accepted only if its gap is the smallest
                                                    // seen so far. A later pair with an equal gap
                                                    // replaces it.
                                                    if (divergencesHS.Min() >= clippinvalue)
                                                    {
                                                        optimalBeam1 = list.ElementAt(i);
                                                        optimalBeam2 = list.ElementAt(l);
                                                        setofOptimalBeams[0] = optimalBeam1;
                                                        setofOptimalBeams[1] = optimalBeam2;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if (SortOptimization == "W")
                        {
                            double validResultMin = double.MaxValue;

                            for (int i = 0; i < list.Count(); i++)
                            {
                                var beamAwidth = (ParameterUtilsAc.GetParameter(list.ElementAt(i), "b")).AsDouble();
                                var beamAheight = (ParameterUtilsAc.GetParameter(list.ElementAt(i), "d")).AsDouble();
                                var beamAlength = (ParameterUtilsAc.GetParameter(list.ElementAt(i), "Length")).AsDouble();

                                var supportA = (ParameterUtilsAc.GetParameter(list.ElementAt(i), "MinSupport")).AsDouble();

                                for (int l = 0; l < list.Count(); l++)
                                {
                                    var beamBwidth = (ParameterUtilsAc.GetParameter(list.ElementAt(l), "b")).AsDouble();
                                    var beamBheight = (ParameterUtilsAc.GetParameter(list.ElementAt(l), "d")).AsDouble();
                                    var beamBlength = (ParameterUtilsAc.GetParameter(list.ElementAt(l), "Length")).AsDouble();

                                    var supportB = (ParameterUtilsAc.GetParameter(list.ElementAt(l), "MinSupport")).AsDouble();

                                    // The sum of the two widths must equal widthSumm exactly.
                                    if (beamAwidth + beamBwidth == widthSumm)
                                    {
                                        // Both types must share Length, MinSupport and depth "d"
                                        // exactly.
                                        if (beamBlength == beamAlength && supportB == supportA && beamBheight == beamAheight)
                                        {
                                            // The length remainder uses the opening width. The
                                            // smallest non-negative remainder wins, and a strict
                                            // less-than keeps the first pair on a tie.
                                            var validResult = beamAlength - beamSecondB - 2 * supportA;
                                            if (validResult >= 0 && validResult < validResultMin)
                                            {
                                                validResultMin = validResult;
                                                optimalBeam1 = list.ElementAt(i);
                                                optimalBeam2 = list.ElementAt(l);
                                                setofOptimalBeams[0] = optimalBeam1;
                                                setofOptimalBeams[1] = optimalBeam2;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // When no pair qualifies, the single-beam selector fills slot 0.
                        if (optimalBeam1 == null && optimalBeam2 == null)
                        {
                            // The single-beam selector can also return null, which leaves both
                            // slots empty.
                            optimalBeam1 = _FindOptimalBeam(uiApp, element, list, SortOptimization);
                            setofOptimalBeams[0] = optimalBeam1;
                        }
                    }
                }
            }
            return setofOptimalBeams;
        }

        /// <summary>
        /// Collects the edges of the beam and, recursively, of all its subcomponents.
        /// </summary>
        public static List<Line> GetBeamEdges(Autodesk.Revit.Creation.Application appCreate, FamilyInstance oMainBeam)
        {
            // The beam's own edges come first, then those of its subcomponents.
            List<Line> beamEdges = GetBeamEdgesSingleElement(appCreate, oMainBeam);

            List<Autodesk.Revit.DB.Element> subBeams = new List<Element>();

            // subBeams is filled by reference.
            SubComponentsUtils.GetAllSubcomonents(oMainBeam, ref subBeams);

            foreach (var element in subBeams)
            {
                if (element is FamilyInstance)
                {
                    // Each subcomponent is handled with the same recursive method, so its own
                    // subcomponents are collected too.
                    beamEdges.AddRange(GetBeamEdges(appCreate, element as FamilyInstance));
                }
            }

            return beamEdges;
        }

        public static List<Line> GetBeamEdgesSingleElement(Autodesk.Revit.Creation.Application appCreate, FamilyInstance oMainBeam)
        {
            List<Line> beamEdges = new List<Line>();
            // Geometry is read through the GetGeometryElement extension with the creation
            // application.
            GeometryElement ele = oMainBeam.GetGeometryElement(appCreate);
            if (ele != null)
            {
                foreach (GeometryObject o in ele)
                {
                    if (o != null && o is Solid)
                    {
                        Solid s = o as Solid;
                        if (s != null && s.Edges != null)
                        {
                            EdgeArrayIterator eai2 = s.Edges.ForwardIterator();
                            while (eai2.MoveNext())
                            {
                                if (eai2.Current is Edge)
                                {
                                    var cede = eai2.Current as Edge;
                                    // Each edge is reduced to the segment between its first two
                                    // tessellation points, so curved edges become short chords.
                                    // Edges too short for a line are skipped.
                                    IList<XYZ> pointsOfCurve = cede.Tessellate();
                                    Line newLineIn = null;
                                    try
                                    {
                                        // A failure to build the line, such as with fewer than two
                                        // tessellation points, is caught and the edge is skipped.
                                        newLineIn = LineUtils.NewLine(pointsOfCurve[0], pointsOfCurve[1], true);
                                    }
                                    catch (Exception ex)
                                    {
                                        continue;
                                    }
                                    beamEdges.Add(newLineIn);
                                }
                            }
                        }
                    }

                    if (o != null && o is GeometryInstance)
                    {
                        // The instance geometry is read through an extension. Edges are taken from
                        // its solids in the same way, one level deep.
                        GeometryElement geoinstElement = o.GetInstanceGeometryElementFromGeometryInstance();
                        if (geoinstElement != null)
                        {
                            foreach (GeometryObject og in geoinstElement)
                            {
                                if (og != null && og is Solid)
                                {
                                    Solid s = og as Solid;
                                    if (s != null && s.Edges != null)
                                    {
                                        EdgeArrayIterator eai2 = s.Edges.ForwardIterator();
                                        while (eai2.MoveNext())
                                        {
                                            if (eai2.Current is Edge)
                                            {
                                                var cede = eai2.Current as Edge;
                                                IList<XYZ> pointsOfCurve = cede.Tessellate();
                                                Line newLineIn = null;
                                                try
                                                {
                                                    newLineIn = LineUtils.NewLine(pointsOfCurve[0], pointsOfCurve[1], true);
                                                }
                                                catch (Exception ex)
                                                {
                                                    continue;
                                                }
                                                beamEdges.Add(newLineIn);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return beamEdges;
        }

        /// <summary>
        /// Returns true on the first face that the line overlaps, checking solids directly and
        /// inside geometry instances.
        /// </summary>
        public static bool FindIntersection(Autodesk.Revit.Creation.Application appCreate, Line oMainLine, FamilyInstance oBeam)
        {
            if (oMainLine != null && oBeam != null && appCreate != null)
            {
                // Geometry is read through GeometryObjectUtils.GetGeometryElement with the
                // creation application.
                GeometryElement ele = GeometryObjectUtils.GetGeometryElement(oBeam, appCreate);
                if (ele != null)
                {
                    foreach (GeometryObject o in ele)
                    {
                        if (o != null && o is Solid)
                        {
                            Solid s = o as Solid;
                            if (s != null && s.Faces != null)
                            {
                                FaceArrayIterator eai2 = s.Faces.ForwardIterator();
                                while (eai2.MoveNext())
                                {
                                    if (eai2.Current is Face)
                                    {
                                        var cede = eai2.Current as Face;
                                        // Only SetComparisonResult.Overlap counts as a hit. Any
                                        // other result moves on to the next face.
                                        SetComparisonResult etalons = cede.Intersect(oMainLine);
                                        if (etalons == SetComparisonResult.Overlap)
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }

                        if (o != null && o is GeometryInstance)
                        {
                            GeometryElement geoinstElement = o.GetInstanceGeometryElementFromGeometryInstance();
                            if (geoinstElement != null)
                            {
                                foreach (GeometryObject og in geoinstElement)
                                {
                                    if (og != null && og is Solid)
                                    {
                                        Solid s = og as Solid;
                                        if (s != null && s.Faces != null)
                                        {
                                            FaceArrayIterator eai2 = s.Faces.ForwardIterator();
                                            while (eai2.MoveNext())
                                            {
                                                if (eai2.Current is Face)
                                                {
                                                    var cede = eai2.Current as Face;
                                                    SetComparisonResult etalons = cede.Intersect(oMainLine);
                                                    if (etalons == SetComparisonResult.Overlap)
                                                    {
                                                        return true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Also the result when any argument is null or the element has no geometry.
            return false;
        }

        /// <summary>
        /// Line-based mode keeps curve-based framing types. Otherwise it keeps work-plane-based
        /// framing and structural connection types. Generic models are added under the same
        /// placement rule.
        /// </summary>
        public static List<FamilySymbol> GetValidBeamTypes(Autodesk.Revit.DB.Document doc, bool allowGenericModel, bool onlyLineBased = true, bool orderByName = true)
        {
            var validBeamTypes = new List<FamilySymbol>();
            try
            {
                if (doc != null)
                {
                    FilteredElementCollector collector = new FilteredElementCollector(doc);

                    ElementMulticategoryFilter filter = null;
                    if (onlyLineBased)
                    {
                        // A filter on the single framing category.
                        filter = new ElementMulticategoryFilter(new List<BuiltInCategory>() { BuiltInCategory.OST_StructuralFraming });
                    }
                    else
                    {
                        filter = new ElementMulticategoryFilter(new List<BuiltInCategory>() { BuiltInCategory.OST_StructuralFraming, BuiltInCategory.OST_StructConnections });
                    }
                    // WhereElementIsElementType keeps types only, never placed instances.
                    foreach (var el in collector.WherePasses(filter).WhereElementIsElementType())
                    {
                        var familySymbol = el as FamilySymbol;
                        if (familySymbol != null)
                        {
                            // The placement type belongs to the family, so all types of one family
                            // pass or fail together.
                            var valref = familySymbol.Family.FamilyPlacementType;
                            if (onlyLineBased)
                            {
                                if (valref == FamilyPlacementType.CurveBased ||
                                    valref == FamilyPlacementType.CurveBasedDetail ||
                                    valref == FamilyPlacementType.CurveDrivenStructural)
                                {
                                    validBeamTypes.Add(familySymbol);
                                }
                            }
                            else
                            {
                                if (valref == FamilyPlacementType.WorkPlaneBased)
                                {
                                    validBeamTypes.Add(familySymbol);
                                }
                            }
                        }
                    }

                    if (allowGenericModel)
                    {
                        // A fresh collector is used, because filters added to the first one would
                        // also narrow this search.
                        collector = new FilteredElementCollector(doc);
                        foreach (var el in collector.OfCategory(BuiltInCategory.OST_GenericModel).WhereElementIsElementType())
                        {
                            var familySymbol = el as FamilySymbol;
                            if (familySymbol != null)
                            {
                                var valref = familySymbol.Family.FamilyPlacementType;
                                if (onlyLineBased)
                                {
                                    if (valref == FamilyPlacementType.CurveBased ||
                                        valref == FamilyPlacementType.CurveBasedDetail ||
                                        valref == FamilyPlacementType.CurveDrivenStructural)
                                    {
                                        validBeamTypes.Add(familySymbol);
                                    }
                                }
                                else
                                {
                                    if (valref == FamilyPlacementType.WorkPlaneBased)
                                    {
                                        validBeamTypes.Add(familySymbol);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            // Sorting is by family name, then type name, using alphanumeric order so that numbered
            // names sort by their numeric value.
            if (!validBeamTypes.IsNullOrEmpty() & orderByName)
            {
                // The comparator is built with false, and the sort is by family name first, then
                // by type name.
                validBeamTypes = validBeamTypes.OrderBy(x => x.Family.Name, new AlphanumComparatorFast<string>(false)).ThenBy(x => x.Name, new AlphanumComparatorFast<string>(false)).ToList();
            }
            // An exception during collection keeps the types gathered so far. They are still
            // sorted and returned.
            return validBeamTypes;
        }

        /// <summary>
        /// Sets, through the instance's ExtensionUtility, whether the given chord end is extended.
        /// A null chord, a missing utility or an API exception leaves it unchanged.
        /// </summary>
        public static void SetExtended(FamilyInstance chord, int endPoint, bool extendced)
        {
            try
            {
                if (chord != null && chord.ExtensionUtility != null)
                {
                    chord.ExtensionUtility.set_Extended(endPoint, extendced);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Locks or unlocks the miter at the given end through ExtensionUtility. A null chord, a
        /// missing utility or any exception does nothing.
        /// </summary>
        public static void LockMitter(FamilyInstance chord, int endPoint, bool lockMiter)
        {
            try
            {
                if (chord != null && chord.ExtensionUtility != null)
                {
                    chord.ExtensionUtility.set_IsMiterLocked(endPoint, lockMiter);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// wV is the facing direction and hV is the cross product of the positive location
        /// direction with it. Both are normalized only when the cross product exists.
        /// </summary>
        public static void GetSideVectors(Element beam, ref XYZ wV, ref XYZ hV)
        {
            try
            {
                if (beam != null)
                {
                    // The direction comes from the positive-direction variant of the location-line
                    // vector.
                    var lV = GetBeamLocationLineVectorPositive(beam);
                    var fV = VectorUtils.GetFacingOrientation(beam);
                    if (lV != null && fV != null)
                    {
                        wV = fV;
                        // For a location line along +X with facing +Y, hV is X cross Y, which is
                        // +Z.
                        hV = VectorUtils.GetCrossProduct(lV, fV);
                        if (hV != null)
                        {
                            // If the cross product comes back null, wV keeps the facing
                            // unnormalised and hV is null.
                            wV = wV.Normalize();
                            hV = hV.Normalize();
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns true when a cut is possible. Both elements must be non-null
        /// and pass the solid-cut checks. Exceptions give false.
        /// </summary>
        public static bool CanCutSolids(this Element elementToBeCut, Element cuttingElement)
        {
            CutFailureReason cutFailureReason;
            bool result;
            try
            {
                // && short-circuits, so null elements never reach the API. The cutting element is
                // the first argument of CanElementCutElement, and elementToBeCut the second.
                result = (elementToBeCut != null) && (cuttingElement != null) && 
                                SolidSolidCutUtils.CanElementCutElement(cuttingElement, elementToBeCut, out cutFailureReason) && 
                                    SolidSolidCutUtils.IsAllowedForSolidCut(cuttingElement);
            }
            catch
            {
                result = false;
            }
            return result;
        }


        /// <summary>
        /// Also returns true when a void cut is possible.
        /// </summary>
        public static bool CanCutVoids(this Element elementToBeCut, Element cuttingElement)
        {
            bool result;
            try
            {
                // Needs elementToBeCut to accept void cuts and cuttingElement to be a void-cutting
                // instance. Whether a solid cut is possible is not checked.
                result = (elementToBeCut != null) && (cuttingElement != null) &&
                        InstanceVoidCutUtils.CanBeCutWithVoid(elementToBeCut) && InstanceVoidCutUtils.IsVoidInstanceCuttingElement(cuttingElement);
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// A sort mark that is empty or whitespace counts as missing, and the model Mark is used
        /// instead.
        /// </summary>
        public static string GetFMSortMarkOrMark(Element element)
        {
            string sectionMark = GetFMSortMark(element);
            if (string.IsNullOrWhiteSpace(sectionMark))
            {
                sectionMark = GetMark(element);
            }
            return sectionMark;
        }

        public static string GetFMSortMark(Element element)
        {
            // The value is read by the parameter name "FM SortMark" through the string extension.
            return element.GetParameterValueString("FM SortMark");
        }
        public static string GetMark(Element element)
        {
            // ALL_MODEL_MARK is the built-in Mark parameter.
            return element.GetParameterValueString(BuiltInParameter.ALL_MODEL_MARK);
        }

        /// <summary>
        /// Unlike GetBeamH, this lookup prefers "d" over "h", and checks type parameters before the
        /// named height parameter.
        /// </summary>
        public static double GetBeamD(Element oBeam)
        {
            try
            {
                Parameter oParam = null;
                if (oBeam != null)
                {
                    // Holds the name configured through "FM SC Height Parameter Name". It stays
                    // empty when that name is missing or the read throws.
                    var param_fm_sc_height_param_name = "";
                    try
                    {
                        object t_fm_sc_height_param_name = ParameterUtilsAc.GetParameterValueInstaceOrType(oBeam, "FM SC Height Parameter Name");
                        if (t_fm_sc_height_param_name != null)
                        {
                            param_fm_sc_height_param_name = t_fm_sc_height_param_name.ToString();
                        }
                    }
                    catch
                    {
                    }
                    ElementType etype = CollectorUtils.GetObjectType(oBeam);
                    if (etype != null)
                    {
                        // "d" is tried on the type before "h".
                        oParam = ParameterUtilsAc.GetParameter(etype, "d");
                        if (oParam != null)
                        {
                            return oParam.AsDouble();
                        }
                        oParam = ParameterUtilsAc.GetParameter(etype, "h");
                        if (oParam != null)
                        {
                            return oParam.AsDouble();
                        }

                        // The configured name is tried on the type only after "d" and "h".
                        oParam = ParameterUtilsAc.GetParameter(etype, param_fm_sc_height_param_name);
                        if (oParam != null)
                        {
                            return oParam.AsDouble();
                        }
                        // A hit on the instance under the configured name is still inside the type
                        // block.
                        oParam = ParameterUtilsAc.GetParameter(oBeam, param_fm_sc_height_param_name);
                        if (oParam != null)
                        {
                            return oParam.AsDouble();
                        }

                        // The built-in section height comes after the configured name.
                        oParam = ParameterUtilsAc.GetParameter(etype, BuiltInParameter.STRUCTURAL_SECTION_COMMON_HEIGHT);
                        if (oParam != null)
                        {
                            return oParam.AsDouble();
                        }
                        oParam = ParameterUtilsAc.GetParameter(etype, "height");
                        if (oParam != null)
                        {
                            return oParam.AsDouble();
                        }
                        oParam = ParameterUtilsAc.GetParameter(etype, "Height");
                        if (oParam != null)
                        {
                            return oParam.AsDouble();
                        }
                    }
                    //then instance
                    oParam = ParameterUtilsAc.GetParameter(oBeam, "d");
                    // Instance names are tried only when the type has none of its names, or when
                    // there is no type.
                    if (oParam != null)
                    {
                        return oParam.AsDouble();
                    }
                    oParam = ParameterUtilsAc.GetParameter(oBeam, "h");
                    if (oParam != null)
                    {
                        return oParam.AsDouble();
                    }
                    oParam = ParameterUtilsAc.GetParameter(oBeam, param_fm_sc_height_param_name);
                    if (oParam != null)
                    {
                        return oParam.AsDouble();
                    }
                    // The built-in height is read from the type while the instance names are being
                    // searched.
                    oParam = ParameterUtilsAc.GetParameter(etype, BuiltInParameter.STRUCTURAL_SECTION_COMMON_HEIGHT);
                    if (oParam != null)
                    {
                        return oParam.AsDouble();
                    }
                    oParam = ParameterUtilsAc.GetParameter(oBeam, "height");
                    if (oParam != null)
                    {
                        return oParam.AsDouble();
                    }
                    oParam = ParameterUtilsAc.GetParameter(oBeam, "Height");
                    if (oParam != null)
                    {
                        return oParam.AsDouble();
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // Returned for a null element, no height found, or any exception.
            return 0;
        }

        /// <summary>
        /// Offsets the recalculated location line by half the section height along GetVectorByZ.
        /// When both extension parameters are visible, the line is lengthened by the start and end
        /// extensions. Any failure returns null.
        /// </summary>
        public static Curve GetCenterline(Element e, bool evaluateExtensionsParameter)
        {
            try
            {
                Curve value = null;
                XYZ beamLocationLineVector = LocationUtils.GetVectorOfElementLocationLine(e);
                // The recalculated location curve is the base of the centreline.
                value = e.GetLocationCurveCurveRecalculated();

                // The half height comes from the full GetH chain.
                var half_section_thickness = GetH(e) / 2;

                double value2 = value.GetLength();
                // A curved location gives null here, and the Direction read on the next line then
                // throws, which the catch turns into null.
                Line line = value as Line;
                XYZ direction = line.Direction;
                XYZ beamPointWithViewVector = value.GetEndPoint(0);
                XYZ vectorByZ = GetVectorByZ(e);
                // Example: start (0,0,3), vectorByZ (0,0,1) and h = 0.5 give p = (0,0,3.25).
                XYZ p = beamPointWithViewVector + vectorByZ * half_section_thickness;
                // p2 is rebuilt from the direction and the original length, so the offset line is
                // parallel to the original and just as long.
                XYZ p2 = p + direction * value2;
                Line curve = LineUtils.NewLineBound(p, p2);
                if (evaluateExtensionsParameter)
                {
                    var extL = ParameterUtilsAc.GetParameter(e, BuiltInParameter.START_EXTENSION);
                    var extR = ParameterUtilsAc.GetParameter(e, BuiltInParameter.END_EXTENSION);
                    // The lengthening happens only when both extension parameters are visible.
                    if (extL.IsVisible() && extR.IsVisible())
                    {
                        curve = curve.LengthenLine(e.GetParameterValueAsDoubleNotNullable(BuiltInParameter.START_EXTENSION), 
                                                        e.GetParameterValueAsDoubleNotNullable(BuiltInParameter.END_EXTENSION));
                    }
                }


                return curve;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The cross product order depends on the flip state, so the result keeps a consistent
        /// side. Flipping both or neither uses facing × hand, and flipping one uses hand × facing.
        /// </summary>
        public static XYZ GetVectorByZ(Element element)
        {
            XYZ vectorByZ;
            if (element is FamilyInstance)
            {
                FamilyInstance familyInstance = element as FamilyInstance;

                if (familyInstance.FacingFlipped && familyInstance.HandFlipped)
                {
                    // Example with facing +Y and hand +X: facing cross hand is -Z.
                    vectorByZ = familyInstance.FacingOrientation.CrossProduct(familyInstance.HandOrientation);
                }
                else if (!familyInstance.HandFlipped && familyInstance.FacingFlipped == false)
                {
                    vectorByZ = familyInstance.FacingOrientation.CrossProduct(familyInstance.HandOrientation);
                }
                else
                {
                    // Example with facing +Y and hand +X: hand cross facing is +Z.
                    vectorByZ = familyInstance.HandOrientation.CrossProduct(familyInstance.FacingOrientation);
                }
            }
            else
            {
                // Elements that are not family instances get the global Z axis.
                vectorByZ = XYZ.BasisZ;
            }

            return vectorByZ;
        }

        /// <summary>
        /// Counts as sloped when the line is neither horizontal nor vertical. A level line still
        /// counts when checkFacinig is set and the facing is not horizontal, which means the
        /// section is tilted.
        /// </summary>
        public static bool IsStructuralFramingAndSloped(Element mainElement, bool checkFacinig = true)
        {
            if (mainElement.IsElementOfCategory(BuiltInCategory.OST_StructuralFraming))
            {
                // GetLocationCurveLine gives null for curved locations, which then count as not
                // sloped.
                var line = LocationUtils.GetLocationCurveLine(mainElement);
                if (line != null)
                {
                    bool not = line.IsHorizontal() || line.IsCurveVertical();
                    bool slopedTrue = !not;
                    // A vertical line with a non-horizontal facing is also reported as sloped when
                    // checkFacinig is set. The facing test runs only when the line is level or
                    // vertical.
                    if (!slopedTrue && !((FamilyInstance)mainElement).FacingOrientation.IsHorizontal() && checkFacinig)
                    {
                        slopedTrue = true;
                    }
                    return slopedTrue;
                }
            }
            return false;
        }

        /// <summary>
        /// A zero "Cut Offset" falls back to half the section width.
        /// </summary>
        public static double GetCutOffset(Element joinsTo)
        {
            // "Cut Offset" is read from the instance or its type.
            double cutOffset = ParameterUtilsAc.GetParameterValueInstaceOrTypeDoubleNotNulable(joinsTo, "Cut Offset");
            if (DoubleUtilities.IsZero(cutOffset))
            {
                // Example: a zero cut offset on a section 0.3 wide gives 0.15.
                cutOffset = GetB(joinsTo) / 2;
            }
            return cutOffset;
        }

        /// <summary>
        /// Reads "vy" from the instance or its type as a non-nullable double.
        /// </summary>
        private static double GetVy(Element joinsTo)
        {
            return ParameterUtilsAc.GetParameterValueInstaceOrTypeDoubleNotNulable(joinsTo, "vy");
        }

        /// <summary>
        /// Reads the built-in cut length of the framing element as a double in internal units.
        /// </summary>
        public static double GetCutLength(Element beam)
        {
            return ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(beam, BuiltInParameter.STRUCTURAL_FRAME_CUT_LENGTH);
        }
    }
}
