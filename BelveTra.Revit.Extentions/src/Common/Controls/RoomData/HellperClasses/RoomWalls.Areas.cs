using Autodesk.Revit.Creation;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using BelveTra.Geometry;
using BelveTra.ElementUtils;
using BelveTra.Revit.UnitUtilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BelveTra.Revit.Extentions.Common.Controls.RoomData.HellperClasses
{
    public partial class RoomWalls
    {


        /// <summary>
        /// Создает и обновляет таблицу FoundHosted для родительских элементов (окон или дверей), 
        /// которые были учтены при вычислении площади нетто, чтобы избежать повторного использования тех же опенингов/проемов
        /// при обработке последующих дочерних элементов (курных стен, проходок и тд).
        /// Также вычисляет площадь Брутто и Нетто.
        /// </summary>
        /// <param name="document">Документ Revit</param>
        /// <param name="oDataSet">Набор данных, содержащий таблицы Walls, HostedObjects и NotHosted</param>
        /// <param name="oWallCalculationMetod">Метод вычисления площади брутто и нетто</param>
        private static void CalculateArea(IEnumerable<Autodesk.Revit.DB.Document> documents, Autodesk.Revit.DB.Document document, ref DataSet oDataSet, WallCalculationMetod oWallCalculationMetod)
        {
            // FoundHosted is rebuilt from scratch on every call. Rows left over from an earlier
            // run would otherwise make Check4FoundHostedObject skip items that have not yet been
            // counted in this run.
            DataTable dtFound = null;
            if (oDataSet.Tables.Contains("FoundHosted"))
            {
                oDataSet.Tables.Remove("FoundHosted");
            }
            else
            {
            }
            dtFound = new DataTable("FoundHosted");
            dtFound.Columns.Add("agaId", typeof(int));
            dtFound.Columns.Add("ElementObject", typeof(Element));
            dtFound.Columns.Add("Width", typeof(double));
            dtFound.Columns.Add("Height", typeof(double));
            oDataSet.Tables.Add(dtFound);

            DataTable dtWalls = oDataSet.Tables["Walls"];
            DataView dvHostedObjects = oDataSet.Tables["HostedObjects"].DefaultView;
            // Hosted objects are read in order of distance to the host, so nearer openings are
            // subtracted and registered in FoundHosted first.
            dvHostedObjects.Sort = "Distance2Host";

            foreach (DataRow dr in dtWalls.Rows)//проходим по всем стенам
            {
                Element eWall = dr["WallElement"] is DBNull ? null : dr["WallElement"] as Element;
                if (eWall is Wall)
                {
                }
                else
                {
                    continue;
                }
                Wall oWall = eWall as Wall;
                Room oRoom = dr["RoomElement"] is DBNull ? null : dr["RoomElement"] as Room;
                double Width = 0;
                double Height = 0;
                double? HeightMax = null;

                switch(oWallCalculationMetod)
                {
                    case WallCalculationMetod.Room:
                        dr["AreaBrutto"] = Convert.ToDouble(dr["RoomUnboundedHeight"]) * Convert.ToDouble(dr["Length"]);
                        break;
                    case WallCalculationMetod.LessWall:
                        //Высота подсчета определяется по стене
                        GetWidthAndHeightInWall(oWall, null, oRoom, ref Width, ref Height, dr, ref HeightMax);//вычисление ширины и высоты, без HeightMax
                        var CalculatingHeigth = Height;
                        dr["CalculatingHeigth"] = CalculatingHeigth;
                        dr["AreaBrutto"] = CalculatingHeigth * Convert.ToDouble(dr["Length"]);
                        break;
                    case WallCalculationMetod.CeilingHeight:
                        //Высота определяется потолком и стеной
                        var HeightCeiling = GetRoomHeight2Ceiling(documents, oDataSet, int.Parse(dr["RoomId"].ToString()), ref HeightMax);
                        GetWidthAndHeightInWall(oWall, null, oRoom, ref Width, ref Height, dr, ref HeightMax);//вычисление ширины и высоты с HeightMax
                        // The ceiling offset is overwritten by the wall-derived Height. The
                        // ceiling affects the result only through the HeightMax set in the call
                        // above, which must therefore run before GetWidthAndHeightInWall.
                        HeightCeiling = Height;
                        dr["CalculatingHeigth"] = HeightCeiling;
                        dr["AreaBrutto"] = HeightCeiling * Convert.ToDouble(dr["Length"]);
                        break;
                }
                dr["AreaBruttoDisplay"] = Convert.ToDouble(dr["AreaBrutto"]).Document_Area_DUT_FromApi(document);//Целевая

                // The same DefaultView is refiltered for each wall. Its Count is read again after
                // the not-hosted pass to decide whether the room-wide pass runs, so nothing may
                // change this filter in between.
                dvHostedObjects.RowFilter = "agaId=" + dr["agaId"]?.ToString() + " AND Qualified = true";

                if (dvHostedObjects.Count == 0)
                {
                    dr["AreaNetto"] = Convert.ToDouble(dr["AreaBrutto"]);
                }
                else //если найдены какие то окна или двери или внутренние стены у дынной стены
                {
                    double dValue = 0;

                    //высчитать Width и Height для этих объектов, и каждый из этих объетков, которые считались ранее не учитывать 
                    foreach (DataRowView drw in dvHostedObjects)
                    {
                        Element eHostedElement = drw.Row["HostedElement"] as Element;
                        if (eHostedElement is FamilyInstance)//дверь, окно, дымоход
                        {
                            FamilyInstance oFamilyInstance = eHostedElement as FamilyInstance;

                            Element eHostElement = drw.Row["HostElement"] as Element;
                            // Width and Height are measured against the wall that actually hosts
                            // the instance when it differs from the current wall. Measuring
                            // against the current wall can fail at corners when inner corners are
                            // included in the settings.
                            if (eHostElement != null && eHostElement.Id != oWall.Id && eHostElement is Wall)
                            {
                                //При настройке углов стен бывает выдает ошибку, так как можно включить внутренние углы в настройках, при расчете
                                //Поэтому подсставляем стену, которой он принадлежит - чтобы таких ошибки избежать
                                GetWidthAndHeightInWall(eHostElement as Wall, oFamilyInstance, oRoom, ref Width, ref Height, dr, ref HeightMax);
                            }
                            else
                            {
                                GetWidthAndHeightInWall(oWall, oFamilyInstance, oRoom, ref Width, ref Height, dr, ref HeightMax);
                            }
   
                            var iValue = Width * Height;

                            dValue += iValue;

                            // Every hosted instance is registered under this wall's agaId, so the
                            // room-wide pass in CalculateNettoAreaByRoom will not subtract it a
                            // second time.
                            AddFoundHostedRow(ref dtFound, int.Parse(dr["agaId"].ToString()), oFamilyInstance, Width, Height);
                        }
                        else if (eHostedElement is Opening)//проем
                        {
                            // Any exception while measuring an opening skips only that opening.
                            // Nothing is subtracted for it and nothing is registered in
                            // FoundHosted.
                            try
                            {
                                Opening oOpening = eHostedElement as Opening;

                                if (oOpening.IsRectBoundary)//учитываются только прямоугольные проёмы
                                {
                                    GetRectOpeningWidthAndHeightInWall(oWall, oOpening, oRoom, ref Width, ref Height, dr, ref HeightMax);

                                    var iValue = Width * Height;
                                    dValue += iValue;

                                    AddFoundHostedRow(ref dtFound, int.Parse(dr["agaId"].ToString()), oOpening, Width, Height);
                                }
                            }
                            catch
                            {
                                //Объект пропускаем так, как произошла ошибка
                            }
                        }
                    }
                    // Unlike the later passes, this subtraction is not clamped. AreaNetto can go
                    // negative here until a later pass clamps it to 0.
                    dr["AreaNetto"] = Convert.ToDouble(dr["AreaBrutto"]) - dValue;
                }

                DataView dvNotHosted = oDataSet.Tables["NotHosted"].DefaultView;
                // Only not-hosted items of this room that have no host id are considered. oRoom
                // must be non-null here, so a wall row without a RoomElement throws at this point.
                dvNotHosted.RowFilter = "RoomId=" + oRoom.Id.IntegerValue.ToString() + " AND FamilyInstanceHostId IS NULL";
                foreach (DataRowView drv in dvNotHosted)//курную стену, которые не вырезают фронтон, потолок и тд.
                {
                    if (IsNotHostedInWall(documents, drv.Row, dr))
                    {
                        Wall oCurtainWall = drv["FamilyInstanceElement"] as Wall;
                        GetWidthAndHeightInWallForCurtain(oWall, oCurtainWall, oRoom, ref Width, ref Height, dr, ref HeightMax);

                        var iValue = Width * Height;
                        // A near-zero area under 0.001 sq ft is ignored. It is neither subtracted
                        // nor registered, so the item stays free to be counted by a later pass.
                        if (Math.Abs(iValue)>0.001)//Нулевая площадь не учитывается
                        {
                            dr["AreaNetto"] = Convert.ToDouble(dr["AreaNetto"]) - iValue;
                            if (Convert.ToDouble(dr["AreaNetto"]) <= 0)
                            {
                                dr["AreaNetto"] = 0d;
                            }
                            AddFoundHostedRow(ref dtFound, int.Parse(dr["agaId"].ToString()), oCurtainWall, Width, Height);
                        }
                    }
                }

                // The room-wide pass runs only when the wall had qualified hosted objects. A wall
                // with none never has room windows, doors or generic models subtracted.
                if (dvHostedObjects.Count > 0)
                {
                    CalculateNettoAreaByRoom(ref oDataSet, dr, HeightMax, dtFound);
                }

                dr["AreaNettoDisplay"] = Convert.ToDouble(dr["AreaNetto"]).Document_Area_DUT_FromApi(document);//Целевая
            }
        }


        /// <summary>
        /// Вычисляет высоту Room до Ceiling.
        /// </summary>
        /// <param name="documents">Коллекция документов для проверки</param>
        /// <param name="oDataSet">Набор данных, содержащий таблицу RoomCeilings</param>
        /// <param name="iRoomId">Идентификатор Room, для расчета которого требуется определить высоту</param>
        /// <param name="HeightMax">Переменная, которая будет содержать значение максимальной высоты</param>
        /// <returns>Высота Room до Ceiling в футах (или 0, если не найдена соответствующая запись)</returns>
        private static double GetRoomHeight2Ceiling(IEnumerable<Autodesk.Revit.DB.Document> documents, DataSet oDataSet, Int32 iRoomId, ref double? HeightMax)
        {
            // Rows are sorted by CeilingOffset ascending, so index 0 is the lowest ceiling linked
            // to the room; that one sets both the returned offset and HeightMax.
            DataView dvRoomCeilings = new DataView(oDataSet.Tables["RoomCeilings"], "RoomId=" + iRoomId.ToString(), "CeilingOffset", DataViewRowState.CurrentRows);
            if (dvRoomCeilings.Count > 0)//если для Room найдены Ceilings - то вычисляем высоту
            {
                Element e = dvRoomCeilings[0]["CeilingElement"] as Element;
                // HeightMax is an absolute elevation: the ceiling level elevation plus the offset.
                // Example: level at 10.0 ft with offset 8.5 ft gives 18.5 ft, and later wall tops
                // are clipped to that value.
                HeightMax = e.Level().Elevation + double.Parse(dvRoomCeilings[0]["CeilingOffset"].ToString());
                return double.Parse(dvRoomCeilings[0]["CeilingOffset"].ToString());
            }
            else
                return 0;//Если по Room не найден Потолок тогда 0
        }

        /// <summary>
        /// Windows are processed before doors, and doors before generic models. Each pass sees the
        /// FoundHosted rows added by the passes before it.
        /// </summary>
        private static void CalculateNettoAreaByRoom(ref DataSet oDataSet, DataRow dr, double? HeightMax, DataTable dtFound)
        {
            CalculateNettoAreaByRoom(oDataSet.Tables["Windows"], ref dr, HeightMax, ref dtFound);
            CalculateNettoAreaByRoom(oDataSet.Tables["Doors"], ref dr, HeightMax, ref dtFound);
            CalculateNettoAreaByRoom(oDataSet.Tables["GenericModels"], ref dr, HeightMax, ref dtFound);
        }

        /// <summary>
        /// Обрабатывает объекты, относящиеся к Room, и вычисляет их высоту, ширину и площадь, чтобы 
        /// учесть их в общеё площади помещения. Объекты, которые выходят за пределы помещения, не учитываются.
        /// </summary>
        /// <param name="oDataTable">Таблица данных, содержащая объекты, относящиеся к Room</param>
        /// <param name="oDataRow">Строка данных, содержащая информацию о Room</param>
        /// <param name="HeightMax">Максимальная высота Room</param>
        /// <param name="dtFound">Таблица данных, которая содержит информацию о найденных объектах</param>
        private static void CalculateNettoAreaByRoom(DataTable oDataTable, ref DataRow oDataRow, double? HeightMax, ref DataTable dtFound)
        {
            Room oRoom = oDataRow["RoomElement"] as Room;
            Wall oWall = oDataRow["WallElement"] as Wall;
            string sRoomUid = oRoom.UniqueId;
            int iWallId = int.Parse(oDataRow["WallId"].ToString());

            // This picks items that belong to the room through FromRoom, ToRoom or Room but are
            // hosted by a different wall. Items hosted by this wall were already handled through
            // HostedObjects.
            string sFilter = "(FromRoomUid='{Uid}' OR ToRoomUid='{Uid}' OR RoomUid='{Uid}') AND HostId<>{WallId}";
            sFilter = sFilter.Replace("{Uid}", sRoomUid);
            sFilter = sFilter.Replace("{WallId}", iWallId.ToString());

            DataView dv = new DataView(oDataTable, sFilter, "", DataViewRowState.CurrentRows);
            double dValue = 0;
            if (dv.Count > 0)//если найдены какие то окна или двери у стены (комнаты)
            {
                foreach (DataRowView drv in dv)
                {
                    Element oElement = drv.Row["ElementObject"] as Element;
                    if (oElement is FamilyInstance)
                    {
                        FamilyInstance oFamilyInstance = oElement as FamilyInstance;

                        double Width = 0; double Height = 0;
                        // The measurement runs before the duplicate check, so an item that has
                        // already been counted is still measured and then discarded.
                        GetWidthAndHeightInWall(oWall, oFamilyInstance, oRoom, ref Width, ref Height, oDataRow, ref HeightMax, 3);//вычисление ширины и высоты по точке интз стенами

                        // Duplicates are matched by agaId and UniqueId. Any error inside the check
                        // also counts as found, so the item is skipped rather than counted twice.
                        if (Check4FoundHostedObject(dtFound, int.Parse(oDataRow["agaId"].ToString()), oFamilyInstance))
                        {
                            continue;
                        }

                        var iValue = Width * Height;

                        if (Math.Abs(iValue) > 0.001)
                        {
                            dValue += iValue;

                            AddFoundHostedRow(ref dtFound, int.Parse(oDataRow["agaId"].ToString()), oFamilyInstance, Width, Height);
                        }
                    }
                }

                // The sum of this table is subtracted and the result is clamped at 0. Each of the
                // three table passes clamps on its own.
                oDataRow["AreaNetto"] = Convert.ToDouble(oDataRow["AreaNetto"]) - dValue;
                if (Convert.ToDouble(oDataRow["AreaNetto"]) <= 0)
                {
                    oDataRow["AreaNetto"] = 0d;
                }
            }
        }

        /// <summary>
        /// Проверяет, содержит ли таблица найденных объектов dtFound переданный объект FamilyInstance для данного agaId.
        /// </summary>
        /// <param name="dtFound">Таблица данных, содержащая информацию о найденных объектах</param>
        /// <param name="agaId">Идентификатор объекта, который нужно проверить</param>
        /// <param name="oFamilyInstance">Объект FamilyInstance, который нужно проверить</param>
        /// <returns>Если объект уже учтён или произошла ошибка - возвращает true, иначе false</returns>
        private static bool Check4FoundHostedObject(DataTable dtFound, int agaId, FamilyInstance oFamilyInstance)
        {
            #region Check Found obj
            try
            {
                // Only rows of the same agaId are searched, so the same element may still be
                // subtracted once under each different wall.
                DataView dvFound = new DataView(dtFound, "agaId=" + agaId.ToString(), "", DataViewRowState.CurrentRows);
                foreach (DataRowView drv in dvFound)
                {
                    Element dtFoundElement = drv["ElementObject"] as Element;
                    if (dtFoundElement.UniqueId == oFamilyInstance.UniqueId)
                    {
                        return true;
                    }
                }

                //Если объект не был найден, то он не учтен и его нужно учесть
                return false;
            }
            catch
            {
                //Если произошла ошибка, то перестраховались
                return true;
            }
            #endregion
        }

        /// <summary>
        /// Проверяет, является ли размещенный вне стены элемент недостающим внутри этой стены.
        /// </summary>
        /// <param name="documents">Коллекция документов Revit</param>
        /// <param name="drNotHosted">Строка данных с информацией о размещенном вне стены элементе</param>
        /// <param name="dr">Строка данных с информацией о стене</param>
        /// <returns>True, если размещенный вне стены элемент недостает внутри этой стены, в противном случае - false</returns>
        private static bool IsNotHostedInWall(IEnumerable<Autodesk.Revit.DB.Document> documents, DataRow drNotHosted, DataRow dr)
        {
            Element eHost = null;
            // When no host wall is stored, the curtain element itself is used as the host, so the
            // wall checks below apply to its own geometry.
            if (drNotHosted["FamilyInstanceHostElement"] is DBNull)
            {
                //Если по некоторым причинам курная стена не содержит хоста-стены, то мы присваиваем значение самой курной стены, чтобы ошибку обойти
                eHost = drNotHosted["FamilyInstanceElement"] as Element;
            }
            else
            {
                eHost = drNotHosted["FamilyInstanceHostElement"] as Element;
            }

            if (eHost is Wall)
            {
                //Если элемент является стеной
                Wall oHostWall = eHost as Wall;
                Wall eWall = dr["WallElement"] as Wall;//Стена, у которой расчитывает

                if (oHostWall.Location != null)
                {
                    if (oHostWall.Location is LocationCurve)
                    {
                        LocationCurve lc = oHostWall.Location as LocationCurve;
                        if (lc.Curve != null)
                        {
                            if (lc.Curve is Line)
                            {
                                Line oLine = lc.Curve as Line;
                                XYZ from = new XYZ(double.Parse(dr["LineStartX"].ToString()), double.Parse(dr["LineStartY"].ToString()), double.Parse(dr["LineStartZ"].ToString()));
                                XYZ to = new XYZ(double.Parse(dr["LineEndX"].ToString()), double.Parse(dr["LineEndY"].ToString()), double.Parse(dr["LineEndZ"].ToString()));
                                XYZ fromPoint = new XYZ(double.Parse(drNotHosted["X"].ToString()), double.Parse(drNotHosted["Y"].ToString()), double.Parse(drNotHosted["Z"].ToString()));

                                var sign = 1d;
                                // The probe point is the middle of this wall's line, shifted by
                                // one host-wall width along the host's orientation. The room found
                                // there tells which side of the host faces the current room.
                                var p = ((to + from) / 2) + (oHostWall.Orientation.Normalize() * sign * oHostWall.Width);
                                Autodesk.Revit.DB.Architecture.Room oRoomP = null; Autodesk.Revit.DB.Document doc = null;
                                // Documents are tried in order and the first one with a room at
                                // the point wins. doc keeps that document for the fromPoint lookup
                                // below.
                                foreach (var d in documents)
                                {
                                    oRoomP = d.GetRoomAtPoint(p);//Находим комнату от точки 
                                    doc = d;
                                    if (oRoomP != null)
                                    {
                                        break;
                                    }
                                }
                                if (oRoomP != null)
                                {
                                    // If the first side does not belong to this room, the opposite
                                    // side is probed. sign then stays -1 and is used for the
                                    // offset lines below.
                                    if (oRoomP.Id.IntegerValue != int.Parse(dr["RoomId"].ToString()))
                                    {
                                        sign = -1;
                                        p = ((to + from) / 2) + (oHostWall.Orientation.Normalize() * sign * oHostWall.Width);
                                        foreach (var d in documents)
                                        {
                                            oRoomP = d.GetRoomAtPoint(p);//Находим комнату от точки 
                                            doc = d;
                                            if (oRoomP != null)
                                            {
                                                break;
                                            }
                                        }
                                        if (oRoomP != null)
                                        {
                                            if (oRoomP.Id.IntegerValue != int.Parse(dr["RoomId"].ToString()))
                                            {
                                                // When neither side matches, the item is kept only
                                                // if its own point lies in this room. The
                                                // item is dropped when its point lies in no
                                                // room.
                                                Autodesk.Revit.DB.Architecture.Room oRoomFromPoint = doc.GetRoomAtPoint(fromPoint);//Находим комнату от точки 
                                                if (oRoomFromPoint != null && oRoomFromPoint.Id.IntegerValue == int.Parse(dr["RoomId"].ToString()))
                                                {
                                                    //Если точка, от которой зависит курная стена, находится в текущей комнате, то продолжаем
                                                }
                                                else
                                                {
                                                    //нет
                                                    return false;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            return false;
                                        }
                                    }
                                }
                                else
                                {
                                    sign = -1;
                                    p = ((to + from) / 2) + (oHostWall.Orientation.Normalize() * sign * oHostWall.Width);
                                    foreach (var d in documents)
                                    {
                                        oRoomP = d.GetRoomAtPoint(p);//Находим комнату от точки 
                                        doc = d;
                                        if (oRoomP != null)
                                        {
                                            break;
                                        }
                                    }
                                    if (oRoomP != null)
                                    {
                                        if (oRoomP.Id.IntegerValue != int.Parse(dr["RoomId"].ToString()))
                                        {
                                            Autodesk.Revit.DB.Architecture.Room oRoomFromPoint = doc.GetRoomAtPoint(fromPoint);//Находим комнату от точки 
                                            if (oRoomFromPoint != null && oRoomFromPoint.Id.IntegerValue == int.Parse(dr["RoomId"].ToString()))
                                            {
                                                //Если точка, от которой зависит курная стена, находится в текущей комнате, то продолжаем
                                            }
                                            else
                                            {
                                                //нет
                                                return false;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        //Комнаты нет
                                        return false;
                                    }
                                }


                                //Если хостовая стена является внешней, то возможно такое у внннешних стен может быть, что длина внутренней должна быть чуть меньше ширину наружной, то указывается длина внеш-ей
                                XYZ DispFrom2 = new XYZ(oLine.GetEndPoint(0).X + oHostWall.Orientation.Normalize().X * sign * eWall.Width / 2, oLine.GetEndPoint(0).Y + oHostWall.Orientation.Normalize().Y * sign * eWall.Width / 2, double.Parse(dr["LineStartZ"].ToString()));
                                XYZ DispTo2 = new XYZ(oLine.GetEndPoint(1).X + oHostWall.Orientation.Normalize().X * sign * eWall.Width / 2, oLine.GetEndPoint(1).Y + oHostWall.Orientation.Normalize().Y * sign * eWall.Width / 2, double.Parse(dr["LineStartZ"].ToString()));

                                Line oLine1 = LineUtils.NewLine(from, to);
                                Line oLine2 = LineUtils.NewLine(DispFrom2, DispTo2);

                                //Близко ли к LocationPoint
                                XYZ oPnt = null;
                                Element eELement = drNotHosted["FamilyInstanceElement"] as Element;
                                if (eELement != null)
                                {
                                    if (eELement.Location != null)
                                    {
                                        if (eELement.Location is LocationPoint)
                                        {
                                            LocationPoint lp = eELement.Location as LocationPoint;
                                            oPnt = new XYZ(lp.Point.X, lp.Point.Y, double.Parse(dr["LineStartZ"].ToString()));
                                            IntersectionResult iRes = oLine1.Project(oPnt);//Point2Curve
                                            if (iRes != null)
                                            {
                                                if (iRes.XYZPoint != null)
                                                {
                                                    double ValueX = 0;
                                                    double ValueY = 0;
                                                    if (eELement is FamilyInstance)
                                                    {
                                                        FamilyInstance oFamilyInstance = eELement as FamilyInstance;
                                                        GetWidthAndHeight(oFamilyInstance, ref ValueX, ref ValueY);
                                                        // The element counts when its projected distance to
                                                        // the wall line is at most half its width. Example:
                                                        // a width of 3 ft accepts points up to 1.5 ft away.
                                                        if (iRes.XYZPoint.DistanceTo(oPnt) <= ValueX / 2)
                                                        {
                                                            //То это точно курный
                                                            return true;
                                                        }
                                                    }

                                                }
                                            }
                                        }
                                        else if (eELement.Location is LocationCurve)
                                        {
                                            //LocationCurve
                                            LocationCurve elementLocation = eELement.Location as LocationCurve;
                                            if (elementLocation.Curve is Line)
                                            {
                                                Line l = elementLocation.Curve as Line;
                                                XYZ l_ = (oLine1.GetEndPoint(1) - oLine1.GetEndPoint(0)).Normalize();//Направление линии стены
                                                XYZ l___ = (l.GetEndPoint(1) - l.GetEndPoint(0)).Normalize();//Направление линии элемента
                                                // Only a wall line that is parallel or anti-parallel
                                                // to this wall, within 0.001 rad, is tested by its
                                                // midpoint.
                                                if (Math.Abs(l_.AngleTo(l___)) < 0.001 || Math.Abs(Math.PI - l_.AngleTo(l___)) < 0.001)
                                                {
                                                    //То это точно направление по оси курной стены
                                                    //Когда проверяем ось курной стены, далжно образовыватсья пересекающая хост-стену, 
                                                    //чтобы проверить, есть ли она в рамках хост-стены
                                                    XYZ pMiddle = l.Evaluate(0.5, true);
                                                    oPnt = new XYZ(pMiddle.X, pMiddle.Y, double.Parse(dr["LineStartZ"].ToString()));
                                                    IntersectionResult iRes = oLine1.Project(oPnt);//Point2Curve
                                                    if (iRes != null)
                                                    {
                                                        if (iRes.XYZPoint != null)
                                                        {
                                                            double ValueX = 0D;
                                                            double ValueY = 0D;
                                                            if (eELement is Wall)
                                                            {
                                                                Wall oWall = eELement as Wall;
                                                                ValueX = l.Length;//Длина стены
                                                                // Here half the element's line length is the
                                                                // tolerance used instead of a width.
                                                                if (iRes.XYZPoint.DistanceTo(oPnt) <= ValueX / 2)
                                                                {
                                                                    //То это точно курный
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
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Извлекает значения Width и Height из FamilyInstance. Если параметры не найдены у экземпляра, то пытается использовать параметры его типа, а затем параметры по имени.
        /// </summary>
        /// <param name="oFamilyInstance">FamilyInstance, из которого извлекаются значения Width и Height</param>
        /// <param name="Width">Переменная для сохранения значения Width</param>
        /// <param name="Height">Переменная для сохранения значения Height</param>
        public static void GetWidthAndHeight(FamilyInstance oFamilyInstance, ref double Width, ref double Height)
        {
            Autodesk.Revit.DB.Parameter oParameterW = oFamilyInstance.GetParameter(BuiltInParameter.FAMILY_WIDTH_PARAM);
            Autodesk.Revit.DB.Parameter oParameterH = oFamilyInstance.GetParameter(BuiltInParameter.FAMILY_HEIGHT_PARAM);
            if (oParameterW != null)
            {
                if (oParameterW.StorageType == StorageType.Double)
                {
                    Width = oParameterW.AsDouble();
                }
            }
            if (oParameterH != null)
            {
                if (oParameterH.StorageType == StorageType.Double)
                {
                    Height = oParameterH.AsDouble();
                }
            }

            if (oFamilyInstance.Symbol != null)
            {
                if (Math.Abs(Width) < 0.001)
                {
                    oParameterW = oFamilyInstance.Symbol.GetParameter(BuiltInParameter.FAMILY_WIDTH_PARAM);
                    if (oParameterW != null)
                    {
                        if (oParameterW.StorageType == StorageType.Double)
                        {
                            Width = oParameterW.AsDouble();
                        }
                    }
                }
                if (Math.Abs(Height) < 0.001)
                {
                    oParameterH = oFamilyInstance.Symbol.GetParameter(BuiltInParameter.FAMILY_HEIGHT_PARAM);
                    if (oParameterH != null)
                    {
                        if (oParameterH.StorageType == StorageType.Double)
                        {
                            Height = oParameterH.AsDouble();
                        }
                    }
                }
            }
            // The name lookup runs only when the built-in parameter is missing entirely. A
            // parameter that exists but holds zero keeps zero.
            if (oParameterW == null)//Если так и не были найдены то ищем по заданному имени
            {
                Width = GetWidthByName(oFamilyInstance);//ищем параметр по имени
            }
            if (oParameterH == null)//Если так и не были найдены то ищем по заданному имени
            {
                Height = GetHeightByName(oFamilyInstance);//ищем параметр по имени
            }
        }

        /// <summary>
        /// Получает значение ширины элемента по заранее определенному имени.
        /// </summary>
        /// <param name="oFamilyInstance">FamilyInstance - элемент, для которого требуется получить значение ширины</param>
        /// <returns>Значение ширины элемента, найденное по определенному имени</returns>
        private static double GetWidthByName(FamilyInstance oFamilyInstance)
        {
            string sWidth = "Width";
            // The name string may list several alternatives separated by ';'. The instance is
            // checked before its type, and the first Double parameter found wins.
            string[] sWidths = sWidth.Split(';');
            Autodesk.Revit.DB.Parameter oParameter = null;
            foreach (var j in sWidths)
            {
                oParameter = oFamilyInstance.GetParameter(j);
                if (oParameter != null)
                {
                    if (oParameter.StorageType == StorageType.Double)
                    {
                        return oParameter.AsDouble();
                    }
                }
            }
            foreach (var j in sWidths)
            {
                oParameter = oFamilyInstance.Symbol.GetParameter(j);
                if (oParameter != null)
                {
                    if (oParameter.StorageType == StorageType.Double)
                    {
                        return oParameter.AsDouble();
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Получает значение высоты элемента FamilyInstance по определенному имени.
        /// </summary>
        /// <param name="oFamilyInstance">Экземпляр FamilyInstance, для которого нужно получить значение высоты.</param>
        /// <returns>Возвращает значение высоты элемента или 0, если не удалось найти нужный параметр.</returns>
        private static double GetHeightByName(FamilyInstance oFamilyInstance)
        {
            string sHeight = "Height";
            string[] sHeights = sHeight.Split(';');
            Autodesk.Revit.DB.Parameter oParameter = null;
            foreach (var j in sHeights)
            {
                oParameter = oFamilyInstance.GetParameter(j);
                if (oParameter != null)
                {
                    if (oParameter.StorageType == StorageType.Double)
                    {
                        return oParameter.AsDouble();
                    }
                }
            }
            foreach (var j in sHeights)
            {
                oParameter = oFamilyInstance.Symbol.GetParameter(j);
                if (oParameter != null)
                {
                    if (oParameter.StorageType == StorageType.Double)
                    {
                        return oParameter.AsDouble();
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Добавляет новую строку в таблицу найденных элементов, связанных с элементом стены.
        /// </summary>
        /// <param name="dtFound">Таблица, содержащая найденные элементы, связанные с элементом стены.</param>
        /// <param name="agaId">Идентификатор элемента, к которому привязана стена.</param>
        /// <param name="ElementObject">Найденный элемент, связанный с элементом стены.</param>
        /// <param name="Width">Ширина найденного элемента, связанного с элементом стены.</param>
        /// <param name="Height">Высота найденного элемента, связанного с элементом стены.</param>
        private static void AddFoundHostedRow(ref DataTable dtFound, int agaId, Element ElementObject, double Width, double Height)
        {
            DataRow dtFoundRow = dtFound.NewRow();
            dtFoundRow["agaId"] = agaId;
            dtFoundRow["ElementObject"] = ElementObject;
            dtFoundRow["Width"] = Width;
            dtFoundRow["Height"] = Height;
            dtFound.Rows.Add(dtFoundRow);
        }

        /// <summary>
        /// Вычисляет ширину и высоту части курной стены, вырезаемой из стены в пределах помещения.
        /// </summary>
        internal static void GetWidthAndHeightInWallForCurtain(Wall oWall, Wall oCurtainWall, Room oRoom, ref double Width, ref double Height, DataRow dr, ref double? HeightMax)
        {
            double FromZ = 0; double ToZ = 0;
            // The base offset of the wall plus its level elevation gives the bottom of the wall,
            // and the user height gives the top. All values are in feet.
            double dispTop = (double)oWall.GetParameterValue(BuiltInParameter.WALL_BASE_OFFSET);//в футах
            double wallH = (double)oWall.GetParameterValue(BuiltInParameter.WALL_USER_HEIGHT_PARAM);//в футах
            double LoZ = oWall.Level().Elevation + dispTop;//в футах
            double HiZ = LoZ + wallH;//в футах

            LocationPoint lp = oRoom.Location as LocationPoint;
            double roomZ = lp.Point.Z;
            double roomUnboundedH = roomZ + oRoom.UnboundedHeight;//Высота необитаемости

            XYZ oPntMid = null;
            if (oCurtainWall != null)
            {
                GetWidthAndHeight(oCurtainWall, ref Width, ref Height);
                LocationCurve lc = oCurtainWall.Location as LocationCurve;
                if (lc.Curve is Line)
                {
                }
                else
                {
                    return;
                }

                double dispTopC = (double)oCurtainWall.GetParameterValue(BuiltInParameter.WALL_BASE_OFFSET);

                Line oLine = lc.Curve as Line;
                Line oLineBound = LineUtils.NewLineBound(new XYZ(oLine.GetEndPoint(0).X, oLine.GetEndPoint(0).Y, oLine.GetEndPoint(0).Z + dispTopC), new XYZ(oLine.GetEndPoint(1).X, oLine.GetEndPoint(1).Y, oLine.GetEndPoint(1).Z + dispTopC));//Длина со всеми присоединениями
                oPntMid = oLineBound.Evaluate(0.5, true);
                double LoZC = oPntMid.Z;
                double HiZC = LoZC + Height;

                // The cut band is the overlap of the two vertical ranges: the higher of the two
                // bottoms and the lower of the two tops. Example: wall 0–10 and curtain 2–12 give
                // 2–10.
                if (LoZ >= LoZC)
                {
                    FromZ = LoZ;
                }
                else
                {
                    FromZ = LoZC;
                }
                if (HiZ >= HiZC)
                {
                    ToZ = HiZC;
                }
                else
                {
                    ToZ = HiZ;
                }
            }
            else
            {
                FromZ = LoZ;//вселенская нижняя граница от Level стены + BASE_OFFSET
                ToZ = HiZ;//вселенская верхняя граница 
            }

            // The band is then clamped to the room: it starts no lower than the room's Z and ends
            // no higher than its unbounded top or HeightMax.
            if (FromZ <= roomZ)
            {
                FromZ = roomZ;
            }

            if (ToZ >= roomUnboundedH)
            {
                ToZ = roomUnboundedH;
            }

            if (HeightMax != null)
            {
                if (ToZ >= HeightMax)
                {
                    ToZ = (double)HeightMax;
                }
            }
            Height = ToZ - FromZ;

            if (oCurtainWall != null)
            {
                if (oPntMid != null)
                {
                    XYZ pMiddle = oPntMid;
                    XYZ midPoint = new XYZ(pMiddle.X, pMiddle.Y, double.Parse(dr["LineStartZ"].ToString()));
                    XYZ from = new XYZ(double.Parse(dr["LineStartX"].ToString()), double.Parse(dr["LineStartY"].ToString()), double.Parse(dr["LineStartZ"].ToString()));
                    XYZ to = new XYZ(double.Parse(dr["LineEndX"].ToString()), double.Parse(dr["LineEndY"].ToString()), double.Parse(dr["LineEndZ"].ToString()));
                    XYZ sub = (to - from).Normalize();
                    // Only a curtain wall whose orientation is perpendicular to this wall's
                    // direction cuts. Any other curtain wall gets Width 0, which makes the caller
                    // skip it.
                    if (Math.Abs((Math.PI / 2) - sub.AngleTo(oCurtainWall.Orientation)) < 0.001)
                    {
                        //То это стена является поперечной к стене и должна вырезать
                        var create = oWall.Document.Application.Create;
                        Line lineWall = LineUtils.NewLineBound(from, to);
                        Line lineNormal = LineUtils.NewLineUnbound(from, sub);

                        XYZ p = ProjectionUtils.GetPointProjected(lineNormal, midPoint);
                        // The cut width is changed only when the curtain midpoint lies within one
                        // wall thickness of the line. Otherwise the parameter width is kept.
                        if (p.DistanceTo(midPoint) <= oWall.Width)
                        {
                            XYZ p1 = p + (sub * Width / 2);
                            XYZ p2 = p + ((sub * Width / 2) * -1);
                            XYZ pp12 = ProjectionUtils.GetPointProjected(lineWall, p1);
                            XYZ pp22 = ProjectionUtils.GetPointProjected(lineWall, p2);

                            // The curtain's width is projected onto this wall's line, so the cut
                            // is measured along this wall.
                            Width = pp12.DistanceTo(pp22);
                        }
                    }
                    else
                    {
                        //То стена не является поперечной к стене и не должна вырезать
                        Width = 0;//Ширина обнуляется, чтобы не вырезать
                    }
                }
            }
            // Both dimensions are clamped at 0, so an empty overlap yields zero area instead of a
            // negative one.
            if (Height <= 0)
            {
                Height = 0;
            }
            if (Width <= 0)
            {
                Width = 0;
            }
        }
    }
}
