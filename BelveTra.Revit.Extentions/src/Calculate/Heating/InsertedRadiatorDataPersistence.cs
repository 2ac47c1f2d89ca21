/*
 * Keeps a table that pairs each inserted radiator with its window or wall, loaded and saved
 * through methods of the ProjectInfoPersistence base, and moves radiators back onto the nearby
 * room boundary. A row holds the radiator UniqueId, the link instance UniqueId when the window
 * sits in a linked model, and the window UniqueId. GetData turns a row back into elements, looking
 * the window up in the linked document taken from LinkedDocumentInformationData.
 * CorrectRadiatorsPositions walks the rows, records or deletes radiators whose pair no longer
 * resolves, and moves the rest. Version 2 adds a serialized rule parameter set per row and a
 * working copy of the table that position correction fills with room data for
 * GetPower_ParameterName.
 */
using Autodesk.Revit.DB;
using BelveTra.ElementExtentions;
using BelveTra.Revit.Extentions.Common.Persistence;
using System.Collections.Generic;
using System;
using System.Data;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.UnitUtilities;

namespace BelveTra.Revit.Extentions.Calculate.Heating
{
    /// <summary>
    /// Inserted radiator serialization data (version 1).
    /// </summary>
    public class InsertedRadiatorDataPersistence : ProjectInfoPersistence
    {
        /// <summary>
        /// Name of the extra column that holds the UniqueId of the paired window or wall. Init adds
        /// it when the loaded table lacks it, and GetData reads the window from it.
        /// </summary>
        protected static string _linkedElement_FieldName = "LinkedElement";
        /// <summary>
        /// Link list used to tell whether a window lives in a linked model. It must be set before
        /// GetData, ClearData or position correction run, because all of them resolve windows
        /// through it.
        /// </summary>
        public List<DocumentInfo> LinkedDocumentInformationData;

        /// <summary>
        /// Initialize inserted radiator persistence data.
        /// </summary>
        /// <param name="document">Document.</param>
        /// <param name="linkedDocumentInformationData">Linked document information.</param>
        /// <param name="initNewOnFailure">new if not exitst and init new on failer.</param>
        /// <returns>Data.</returns>
        public static InsertedRadiatorDataPersistence Init(Document document, List<DocumentInfo> linkedDocumentInformationData, bool initNewOnFailure)
        {
            // Loads the version 1 data with the schema constants from RadiatorParameters. On any
            // exception, initNewOnFailure decides between an instance that never went through
            // InitData and null.
            try
            {
                InsertedRadiatorDataPersistence result = new InsertedRadiatorDataPersistence();
                result.InitData(document,
                    RadiatorParameters.InsertedRadiatorData1_SchemaName,
                    new Guid(RadiatorParameters.InsertedRadiatorData1_GUID),
                    RadiatorParameters.InsertedRadiatorData1_FieldName,
                    RadiatorParameters.InsertedRadiatorData1_Documentation
                   );

                // A loaded table may lack the window column. Adding it here lets the three-value
                // rows from AddInsertedRadiatorData and the column reads in GetData work.
                if (!result._dataTable.Columns.Contains(InsertedRadiatorDataPersistence._linkedElement_FieldName))
                {
                    result._dataTable.Columns.Add(InsertedRadiatorDataPersistence._linkedElement_FieldName);
                }

                result.LinkedDocumentInformationData = linkedDocumentInformationData;

                return result;
            }
            catch (Exception) { }

            if (initNewOnFailure)
            {
                // This fallback skipped InitData and has no LinkedDocumentInformationData.
                return new InsertedRadiatorDataPersistence();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Add inserted radiator pair.
        /// </summary>
        /// <param name="radiator">Radiator or radiator instance.</param>
        /// <param name="window">Window, external wall, or wall instance.</param>
        /// <param name="serialize">To serialize data.</param>
        /// <param name="ruleParametersSet_Serialized">Rule parameters set serialized.</param>
        public void AddInsertedRadiatorData(Element radiator, Element window, bool serialize = false, string ruleParametersSet_Serialized = null)
        {
            // Starting from null lets this overload discard the created row that the ref overload
            // reports.
            DataRow dataRow = null; 
            AddInsertedRadiatorData(ref dataRow, radiator, window, serialize, ruleParametersSet_Serialized);
        }

        /// <summary>
        /// Add inserted radiator pair.
        /// </summary>
        /// <param name="dataRow">Created datarow.</param>
        /// <param name="radiator">Radiator or radiator instance.</param>
        /// <param name="window">Window, external wall, or wall instance.</param>
        /// <param name="serialize">To serialize data.</param>
        /// <param name="ruleParametersSet_Serialized">Rule parameters set serialized.</param>
        public virtual void AddInsertedRadiatorData(ref DataRow dataRow, Element radiator, Element window, bool serialize = false, string ruleParametersSet_Serialized = null)
        {
            // Adds a row only when the radiator has none yet, so each radiator stays paired with
            // one window. A second call for the same radiator keeps the first pair and leaves
            // dataRow unchanged. Every exception is swallowed, so the only sign of success is
            // dataRow.
            try
            {
                if (_dataTable == null)
                {
                    return;
                }

                // linkUniqueId stays null when the window belongs to the host document. GetData
                // then finds no link instance for the row and looks the window up in _document.
                string linkUniqueId = null;
                DocumentInfo di = DocumentInfo.GetLinkedDocument(LinkedDocumentInformationData, window);
                if (di != null && di.LinkDocInst != null)
                {
                    linkUniqueId = di.LinkDocInst.UniqueId;
                }

                // GetDataView is asked for rows of this radiator's UniqueId. A null view ends the
                // method without adding a row.
                DataView dv = GetDataView(radiator.UniqueId);

                if (dv == null)
                {
                    return;
                }
                if (dv.Count == 0)
                {
                    // The three values follow the table's column order. GetData reads the radiator
                    // from the code column, the link instance from the value column and the window
                    // from the window column.
                    dataRow = _dataTable.Rows.Add(new object[] { radiator.UniqueId, linkUniqueId, window.UniqueId });
                }

                if (serialize)
                {
                    // Serialize(false) runs whenever serialize is true, even when no row was added
                    // because the radiator already had one.
                    Serialize(false);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Get radiator and window.
        /// </summary>
        /// <param name="dr">Datarow.</param>
        /// <param name="radiator">Radiator reference.</param>
        /// <param name="instance">Radiator instance reference.</param>
        /// <param name="window">Window reference.</param>
        public void GetData(DataRow dr, out Element radiator, out Instance instance, out Element window)
        {
            // Resolves a stored row into elements. The radiator and the link instance come from
            // the host document, and the window comes from the linked document whose entry matches
            // the instance. Elements that no longer exist come back null, which ClearData and
            // CorrectRadiatorsPositions treat as a broken pair.
            radiator = CollectorUtils.GetElement(_document, dr[Code_FieldName].ToString());
            instance = CollectorUtils.GetElement(_document, dr[Value_FieldName].ToString()) as Instance;

            Document windowDoc = _document;
            string linkInstUID = null;
            if (instance != null)
            {
                linkInstUID = instance.UniqueId;
            }

            // When no entry matches, for example when the row has no link instance, windowDoc
            // stays the host document.
            DocumentInfo di = DocumentInfo.GetLinkedDocument(LinkedDocumentInformationData, linkInstUID);
            if (di != null)
            {
                windowDoc = di.Doc;
            }

            window = CollectorUtils.GetElement(windowDoc, dr[_linkedElement_FieldName].ToString());
        }

        /// <summary>
        /// Get radiator and window.
        /// </summary>
        /// <param name="radiator">Radiator or radiator instance.</param>
        /// <param name="instance">Radiator instance reference.</param>
        /// <param name="window">Window.</param>
        public void GetData(Element radiator, out Instance instance, out Element window)
        {
            // Outputs start null, so the caller gets nulls when the radiator has no row or has
            // more than one. This overload has no catch, so a null view from GetDataView throws to
            // the caller.
            instance = null;
            window = null;
            DataView dv = GetDataView(radiator.UniqueId);
            if (dv.Count == 1)
            {
                DataRow dr = dv[0].Row;
                radiator = CollectorUtils.GetElement(_document, dr[Code_FieldName].ToString());

                instance = CollectorUtils.GetElement(_document, dr[Value_FieldName].ToString()) as Instance;

                Document windowDoc = _document;
                string linkInstUID = null;
                if (instance != null)
                {
                    linkInstUID = instance.UniqueId;
                }

                DocumentInfo di = DocumentInfo.GetLinkedDocument(LinkedDocumentInformationData, linkInstUID);
                if (di != null)
                {
                    windowDoc = di.Doc;
                }

                window = CollectorUtils.GetElement(windowDoc, dr[_linkedElement_FieldName].ToString());
            }
        }

        /// <summary>
        /// Clear data.
        /// </summary>
        /// <param name="result">Result.</param>
        protected static void ClearData(InsertedRadiatorDataPersistence2 result)
        {
            // Removes rows whose radiator or window no longer resolves. Removing a row while
            // foreach enumerates Rows invalidates the enumerator, so after each removal the loop
            // breaks and restarts from the first row. It ends after a full pass with no removal. A
            // row whose GetData throws is left in place.
            try
            {
                bool restart = true;
                while (restart)
                {
                    restart = false;
                    foreach (DataRow dr in result._dataTable.Rows)
                    {
                        try
                        {
                            Element radiator; Instance instance; Element window;

                            result.GetData(dr, out radiator, out instance, out window);

                            if (radiator == null || window == null)
                            {
                                result._dataTable.Rows.Remove(dr);
                                restart = true;
                                break;
                            }
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Correct radiators positions.
        /// </summary>
        /// <param name="dr">Datarow.</param>
        /// <param name="deletedUids">Deleted uids.</param>
        public virtual void CorrectRadiatorsPositions(DataRow dr, ref List<string> deletedUids)
        {
            // Repairs one pair. A radiator that no longer exists only has its stored UniqueId
            // added to deletedUids. A radiator whose window is gone is passed to DeleteElement.
            // Otherwise the radiator is moved horizontally to the boundary point that
            // GetInsertedRadiatorData finds.
            try
            {
                Element radiator; Instance instance; Element window;

                GetData(dr, out radiator, out instance, out window);

                if (window == null || radiator == null)
                {
                    if (radiator == null)
                    {
                        deletedUids.Add(dr[Code_FieldName].ToString());
                    }
                    else
                    {
                        DeleteElement(radiator, ref deletedUids);
                    }
                    return;
                }

                // If that lookup fails partway, lpRadiator can be set while checkPoint stays null.
                // DistanceTo then throws, and the catch leaves the radiator in place.
                XYZ checkPoint = null; XYZ lpRadiator = null;
                GetInsertedRadiatorData(window, radiator, ref checkPoint, ref lpRadiator);

                if (lpRadiator != null)
                {
                    // A radiator whose size lock parameter is true is not moved.
                    if (ParameterUtilsAc.GetParameterValueAsBooleanNotNullable(radiator, RadiatorParameters.SizeLock_ParameterName))
                    {
                        return;
                    }

                    // Distances are in Revit internal units (feet), and gaps up to 0.001 are
                    // ignored. Example: a check point at (10, 5, 3) and a radiator at (10, 5.5, 3)
                    // are 0.5 apart, so the radiator moves by (0, -0.5, 0).
                    double lin = checkPoint.DistanceTo(lpRadiator);
                    if (lin > 0.001)
                    {
                        XYZ transla = checkPoint - lpRadiator;
                        TransformationUtils.MoveElement(radiator, transla, true);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Get inserted radiator data.
        /// </summary>
        /// <param name="window">Window - host element.</param>
        /// <param name="radiator">Radiator beeing moved.</param>
        /// <param name="checkPoint">Check point result.</param>
        /// <param name="lpRadiator">Location point of radiator result.</param>
        public void GetInsertedRadiatorData(Element window, Element radiator, ref XYZ checkPoint, ref XYZ lpRadiator)
        {
            // Shorthand that discards the spatial element and wall orientation outputs.
            SpatialElement spatialElement = null;
            XYZ wallOrientation = null;
            GetInsertedRadiatorData(window, radiator, ref checkPoint, ref lpRadiator, out spatialElement, out wallOrientation);
        }

        /// <summary>
        /// Get inserted radiator data.
        /// </summary>
        /// <param name="window">Window - host element.</param>
        /// <param name="radiator">Radiator beeing moved.</param>
        /// <param name="checkPoint">Check point result.</param>
        /// <param name="lpRadiator">Location point of radiator result.</param>
        /// <param name="spatialElement">Gets spatial.</param>
        /// <param name="wallOrientation">Wall orientation.</param>
        public void GetInsertedRadiatorData(Element window, Element radiator, ref XYZ checkPoint, ref XYZ lpRadiator, out SpatialElement spatialElement, out XYZ wallOrientation)
        {
            // Finds where the radiator should sit: the point on the room boundary, taken at wall
            // centers, nearest the window, at the radiator's own height. Outputs are assigned step
            // by step inside one try. A failure therefore leaves the later outputs at their
            // incoming values; lpRadiator may be set while checkPoint is not.
            spatialElement = null;
            wallOrientation = null;

            try
            {
                ElementInfoCS eInfoSElement = new ElementInfoCS(window, null, true, LinkedDocumentInformationData);

                // When the window's host is not a wall, the host of its parent family instance is
                // tried. wall may still end up null.
                Wall wall = eInfoSElement.HostElement as Wall;
                if (wall == null)
                {
                    FamilyInstance fi = eInfoSElement.Element as FamilyInstance;
                    if (fi != null)
                    {
                        if (fi.SuperComponent is FamilyInstance instTCOM)
                        {
                            wall = instTCOM.Host as Wall;
                        }
                    }
                }

                // The spatial element comes from the window's element info, and its boundary
                // curves are taken at wall centers.
                spatialElement = ElementInfoCS.GetSpatialElement(eInfoSElement);

                SpatialElementBoundaryOptions opt = new SpatialElementBoundaryOptions();
                opt.SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Center;
                List<Curve> curves = SpatialElementUtils.GetBoundaryCurveList(spatialElement, opt);

                XYZ wLoc = null;
                // The radiator point is used as read, in its own document's coordinates.
                lpRadiator = LocationUtils.GetLocationPointPoint(radiator);

                // For a window in a linked model, its location and the wall orientation are mapped
                // into host coordinates with the link instance's transform. The nearest-curve
                // search then compares points in one coordinate system.
                DocumentInfo di = DocumentInfo.GetLinkedDocument(LinkedDocumentInformationData, window);
                if (di != null)
                {
                    XYZ lp = LocationUtils.GetLocationPointPoint(window);
                    wLoc = di.LinkDocInst.GetTransform().OfPoint(lp);
                    if (wall != null)
                    {
                        wallOrientation = di.LinkDocInst.GetTransform().OfVector(wall.Orientation);
                    }
                }
                // Windows in the host model keep their own location point.
                if (wLoc == null)
                {
                    wLoc = LocationUtils.GetLocationPointPoint(window);
                }

                if (wallOrientation == null)
                {
                    // wall.Orientation throws when no wall was found, and the catch leaves
                    // wallOrientation null.
                    try
                    {
                        wallOrientation = wall.Orientation;
                    }
                    catch { }
                }

                XYZ seLocationPoint = null;
                Curve cv = CurveArrayUtils.GetNearestCurve(curves, wLoc, ref seLocationPoint);
                // Only X and Y come from the boundary, and Z stays the radiator's, so the
                // correction is a horizontal move. Example: a nearest point (4, 2, 0) with the
                // radiator at (4, 2.3, 1.5) gives a check point of (4, 2, 1.5).
                checkPoint = new XYZ(seLocationPoint.X, seLocationPoint.Y, lpRadiator.Z);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Correct radiators positions.
        /// </summary>
        public virtual void CorrectRadiatorsPositions()
        {
            try
            {
                // Corrects every row of the main table. UniqueIds of lost radiators are collected
                // during the loop and handed to RefreshSerialization once it ends. The document is
                // then regenerated so the moves show in the model.
                List<string> deletedUids = new List<string>();
                DataTable dt = GetDataTableMain();
                foreach (DataRow dr in dt.Rows)
                {
                    CorrectRadiatorsPositions(dr, ref deletedUids);
                }

                if (deletedUids.Count > 0)
                {
                    RefreshSerialization(deletedUids);
                }

                DocumentRefreshUtils.RegenerateDocument(_document);
            }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// Inserted radiator serialization data (version 2).
    /// </summary>
    public class InsertedRadiatorDataPersistence2 : InsertedRadiatorDataPersistence
    {
        /// <summary>
        /// Column for the rule parameter set as serialized XML text. The next name is the column
        /// that holds the deserialized object in the working copy.
        /// </summary>
        protected static string _rss_FieldName = "RuleParameterSet";
        protected static string _rss_Object_FieldName = "RuleParameterSet_Object";
        /// <summary>
        /// These names are columns of _extendetData, and PowerParameter and SEExtension also serve
        /// as keys read from the rule parameter set. MinimalWidth works the same way.
        /// </summary>
        protected static string PowerParameter_FieldName = "PowerParameter";
        /// <summary>
        /// These two columns are empty after InitExtendetData. Only CorrectRadiatorsPositions fills
        /// them, so GetPower_ParameterName finds rooms only after a correction pass.
        /// </summary>
        protected static string SpatialElementNumber_FieldName = "SpatialElementNumber";
        protected static string SpatialElement_FieldName = "SpatialElement";
        protected static string SEExtension_FieldName = "SEExtension";
        protected static string MinimalWidth_FieldName = "MinimalWidth";

        /// <summary>
        /// Working copy of the main table with extra typed columns, built only on the Init path
        /// that finds an existing window column. Elsewhere it stays unset, and the
        /// CorrectRadiatorsPositions override and GetPower_ParameterName end in their catch blocks.
        /// </summary>
        private DataTable _extendetData;

        /// <summary>
        /// Initialize inserted radiator persistence data.
        /// </summary>
        /// <param name="document">Document.</param>
        /// <param name="linkedDocumentInformationData">Linked document information.</param>
        /// <param name="initNewOnFailure">new if not exitst and init new on failer.</param>
        /// <returns>Data.</returns>
        public static InsertedRadiatorDataPersistence2 Init(Document document, List<DocumentInfo> linkedDocumentInformationData, bool initNewOnFailure)
        {
            // Three outcomes depend on the loaded table's columns. With neither the window nor the
            // rule-set column, both are added and the instance is returned without ClearData or a
            // working copy. With the window column present, broken pairs are removed and the
            // working copy is built. With only the rule-set column, the table is dropped,
            // Serialize(true) runs, and control falls through to the initNewOnFailure result.
            try
            {
                InsertedRadiatorDataPersistence2 result = new InsertedRadiatorDataPersistence2();
                // Set before InitData and ClearData, because ClearData resolves windows through
                // this link list.
                result.LinkedDocumentInformationData = linkedDocumentInformationData;
                result.InitData(document,
                    RadiatorParameters.InsertedRadiatorData2_SchemaName,
                    new Guid(RadiatorParameters.InsertedRadiatorData2_GUID),
                    RadiatorParameters.InsertedRadiatorData2_FieldName,
                    RadiatorParameters.InsertedRadiatorData2_Documentation
                   );

                if (!result._dataTable.Columns.Contains(InsertedRadiatorDataPersistence._linkedElement_FieldName))
                {
                    result._dataTable.Columns.Add(InsertedRadiatorDataPersistence._linkedElement_FieldName);
                    if (!result._dataTable.Columns.Contains(_rss_FieldName))
                    {
                        result._dataTable.Columns.Add(_rss_FieldName);
                        return result;
                    }

                    result._dataTable = null;
                    result.Serialize(true);
                }
                else
                {
                    // ClearData runs before the working copy is built.
                    ClearData(result);
                    result.InitExtendetData();
                    return result;
                }
            }
            catch (Exception) { }

            if (initNewOnFailure)
            {
                return new InsertedRadiatorDataPersistence2();
            }
            else
            {
                return null;
            }
        }

        private bool InitExtendetData()
        {
            try
            {
                // Builds the working copy: a copy of the main table plus, per row, the
                // deserialized rule set and values read from it. A row whose XML fails to
                // deserialize keeps DBNull in the columns not yet written. The method returns
                // false only when copying or adding columns fails.
                _extendetData = _dataSet.Tables[ProjectInfoPersistence.Main_TableName].Copy();

                _extendetData.Columns.Add(_rss_Object_FieldName, typeof(Common.Serializations.RuleParameters.RuleParameterSet));
                _extendetData.Columns.Add(PowerParameter_FieldName);
                _extendetData.Columns.Add(SpatialElementNumber_FieldName);
                _extendetData.Columns.Add(SpatialElement_FieldName, typeof(SpatialElement));
                _extendetData.Columns.Add(SEExtension_FieldName, typeof(double));
                _extendetData.Columns.Add(MinimalWidth_FieldName, typeof(double));

                foreach (DataRow dr in _extendetData.Rows)
                {
                    try
                    {
                        Common.Serializations.RuleParameters.RuleParameterSet rps = BelveTra.Utilities.SerializationUtils.Serializer.
                            DeserializeXml(dr[_rss_FieldName].ToString(),
                                           typeof(Common.Serializations.RuleParameters.RuleParameterSet), true) as
                                           Common.Serializations.RuleParameters.RuleParameterSet;

                        dr[_rss_Object_FieldName] = rps;
                        dr[PowerParameter_FieldName] = rps.GetValueString(PowerParameter_FieldName);
                        // SEExtension defaults to 0 and is stored after Document_Length_DUT_ToApi,
                        // doubled and negated. A converted 0.25 is stored as -0.5.
                        double seExtension = rps.GetValueDouble(SEExtension_FieldName, 0);
                        dr[SEExtension_FieldName] = (seExtension.Document_Length_DUT_ToApi(_document)) * 2 * (-1);

                        // MinimalWidth defaults to 1.5 and, unlike SEExtension, is stored without
                        // unit conversion.
                        double minimalWidth = rps.GetValueDouble(MinimalWidth_FieldName, 1.5);
                        dr[MinimalWidth_FieldName] = minimalWidth;
                    }
                    catch { }

                }

                return true;
            }
            catch (Exception) { }

            return false;
        }

        /// <summary>
        /// Add inserted radiator pair.
        /// </summary>
        /// <param name="dataRow">Created datarow.</param>
        /// <param name="radiator">Radiator or radiator instance.</param>
        /// <param name="window">Window, external wall, or wall instance.</param>
        /// <param name="serialize">To serialize data.</param>
        /// <param name="ruleParametersSet_Serialized">Rule parameters set serialized.</param>
        public override void AddInsertedRadiatorData(ref DataRow dataRow, Element radiator, Element window, bool serialize = false, string ruleParametersSet_Serialized = null)
        {
            // When the base adds no row, dataRow keeps what the caller passed; from the
            // four-argument overload that is null and nothing is written. Serialization requested
            // through serialize has already run inside the base call before the text is set here.
            base.AddInsertedRadiatorData(ref dataRow, radiator, window, serialize, ruleParametersSet_Serialized);

            if (ruleParametersSet_Serialized != null && dataRow != null)
            {
                dataRow[_rss_FieldName] = ruleParametersSet_Serialized;
            }
        }

        /// <summary>
        /// Correct radiators positions.
        /// </summary>
        public override void CorrectRadiatorsPositions()
        {
            try
            {
                // Iterates _extendetData rather than the main table, because the per-row override
                // writes spatial element columns that only the working copy has.
                List<string> deletedUids = new List<string>();

                DataTable dt = _extendetData;

                foreach (DataRow dr in dt.Rows)
                {
                    CorrectRadiatorsPositions(dr, ref deletedUids);
                }

                if (deletedUids.Count > 0)
                {
                    RefreshSerialization(deletedUids);
                }

                DocumentRefreshUtils.RegenerateDocument(_document);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Correct radiators positions.
        /// </summary>
        /// <param name="dr">Datarow.</param>
        /// <param name="deletedUids">Deleted uids.</param>
        public override void CorrectRadiatorsPositions(DataRow dr, ref List<string> deletedUids)
        {
            try
            {
                Element radiator; Instance instance; Element window;

                GetData(dr, out radiator, out instance, out window);

                if (window == null || radiator == null)
                {
                    if (radiator == null)
                    {
                        deletedUids.Add(dr[Code_FieldName].ToString());
                    }
                    else
                    {
                        DeleteElement(radiator, ref deletedUids);
                    }
                    return;
                }

                XYZ checkPoint = null; XYZ lpRadiator = null; SpatialElement spatialElement = null; XYZ wallOrientation = null;
                GetInsertedRadiatorData(window, radiator, ref checkPoint, ref lpRadiator, out spatialElement, out wallOrientation);

                // A null spatialElement makes the Number read throw, which ends the method through
                // the catch without moving the radiator.
                dr[SpatialElement_FieldName] = spatialElement;
                dr[SpatialElementNumber_FieldName] = spatialElement.Number;

                Common.Serializations.RuleParameters.RuleParameterSet rps = dr[_rss_Object_FieldName] as Common.Serializations.RuleParameters.RuleParameterSet;
                // The offset is 0 when the row has no deserialized rule set, and 0 is also the
                // default when the set lacks an Offset value.
                double offset = rps != null ? rps.GetValueDouble("Offset", 0) : 0;

                // Offsets up to 0.001 are ignored. Otherwise the check point is shifted by the
                // converted offset along the vector GetVector2SpaceElement returns. Example: os
                // 0.3 with vector (0, 1, 0) moves (4, 2, 1.5) to (4, 2.3, 1.5).
                if (Math.Abs(offset) > 0.001)
                {
                    double os = offset.Document_Length_DUT_ToApi(_document);

                    XYZ vec = SpatialElementUtils.GetVector2SpaceElement(spatialElement, checkPoint, wallOrientation);

                    checkPoint = checkPoint + vec * os;
                }

                // The same size lock and 0.001 threshold apply as in the base version.
                if (lpRadiator != null)
                {
                    if (ParameterUtilsAc.GetParameterValueAsBooleanNotNullable(radiator, RadiatorParameters.SizeLock_ParameterName))
                    {
                        return;
                    }

                    double lin = checkPoint.DistanceTo(lpRadiator);
                    if (lin > 0.001)
                    {
                        XYZ transla = checkPoint - lpRadiator;
                        TransformationUtils.MoveElement(radiator, transla, true);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Get power parameter name from deserialized extendet data.
        /// </summary>
        /// <param name="roomNumber">Room number.</param>
        /// <param name="seExtention">Spatial element extention.</param>
        /// <param name="minimalWidth">Minimal width.</param>
        /// <returns>Parameter name.</returns>
        public string GetPower_ParameterName(string roomNumber, ref double seExtention, ref double minimalWidth)
        {
            try
            {
                // Filters the working copy by room number, escaped with SqlEncode for the filter
                // expression, then keeps distinct pairs of room number and power parameter. A name
                // is returned only when all rows of the room share one power parameter. Example:
                // "P1" twice gives "P1", while "P1" and "P2" give null, as does an unknown room.
                DataView dv = new DataView(_extendetData, SpatialElementNumber_FieldName + "='" + DataSetUtilities.SqlEncode(roomNumber) + "'", "", DataViewRowState.CurrentRows);
                DataTable dt = dv.ToTable(true, new string[] { SpatialElementNumber_FieldName, PowerParameter_FieldName });

                if (dt.Rows.Count == 1)
                {
                    try
                    {
                        // The ref values are overwritten from the first matching row only when the
                        // cells hold doubles. DBNull makes the cast throw, and the caller's value
                        // stays.
                        seExtention = (double)dv[0][SEExtension_FieldName];
                    }
                    catch { }

                    try
                    {
                        minimalWidth = (double)dv[0][MinimalWidth_FieldName];
                    }
                    catch { }

                    return dt.Rows[0][PowerParameter_FieldName].ToString();
                }
            }
            catch (Exception) { }

            return null;
        }
    }
}
