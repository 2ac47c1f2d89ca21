using System;
using System.Collections.Generic;
using System.Drawing;
using BelveTra.Utilities;
using Autodesk.Revit.DB;

namespace BelveTra.Geometry.Polygons.Polygons
{
    /// <summary>
    /// Класс для работы с многоугольниками.
    /// </summary>
    public class PolygonXYZ
    {
        /// <summary>
        /// edge, neededPoint1 and neededPoint2 must be set before FindSmallestBoundingRectangle,
        /// since they decide which rectangles may count as best.
        /// </summary>
        public Curve edge;
        public XYZ neededPoint1;
        public XYZ neededPoint2;
        public Document _document;
        public double ZCoord = 0;
        private XYZ m_lastGoodXYZ1;
        private XYZ m_lastGoodXYZ2;

        private int m_CurrentControlPoint = -1;          // текущая контрольная точка
        private int m_lastGoodI1 = -1;
        private int m_lastGoodI2 = -1;
        private int m_NumPoints = 0;			         // Кол-во точек
        public XYZ[] Points;					       // Точки
        private XYZ[] m_CurrentRectangle = null;   // Текущий прямоугольник
        private int[] m_ControlPoints = new int[4];      // Контрольные точки для каждой стороны

        // Минимальное значение площади
        private double m_CurrentArea = double.MaxValue;   // Текущее
        private double m_BestArea = double.MaxValue;      // Лучшее
        private XYZ[] m_BestRectangle = null;        // Лучший прямоугольник (если есть)
        private bool[] m_EdgeChecked;   // проверенные стороны (для проверки)


        public PolygonXYZ()
        {

        }

        #region Construction
        /// <summary>
        /// Вершины
        /// </summary>
        /// <param name="points">Точки</param>
        public PolygonXYZ(XYZ[] points)
        {
            // The array is stored by reference, so in-place changes such as Array.Reverse are seen
            // by the caller.
            Points = points;
        }
        #endregion

        #region Clockwise orientation
        /// <summary>
        /// Проверка направления полигона
        /// </summary>
        /// <returns>Истина, если многоугольник ориентирован по часовой стрелке</returns>
        public bool PolygonIsOrientedClockwise()
        {
            return SignedPolygonArea() < 0;
        }
        /// <summary>
        /// Переворачивает полигон по часовой стрелке
        /// </summary>
        private void OrientPolygonClockwise()
        {
            // Ориентация полигона (если надо)
            if (!PolygonIsOrientedClockwise()) Array.Reverse(Points);
        }
        /// <summary>
        /// Area (общая)
        /// </summary>
        /// <returns>Площадь</returns>
        public double PolygonArea()
        {
            return Math.Abs(SignedPolygonArea());
        }
        /// <summary>
        /// Area (подписанная)
        /// </summary>
        /// <returns>Рассчитанная площадь</returns>
        private double SignedPolygonArea()
        {
            // Add the first point to the end
            int num_pts = Points.Length;
            // The first point is appended to close the ring. Each term is the trapezoid under one
            // edge, and Z is ignored. With Y up, (0,0), (1,0), (1,1), (0,1) sums to -1.
            XYZ[] pts = new XYZ[num_pts + 1];
            Points.CopyTo(pts, 0);
            pts[num_pts] = Points[0];

            // Get the areas.
            double area = 0;
            for (int i = 0; i < num_pts; i++)
                area +=
                    (pts[i + 1].X - pts[i].X) *
                    (pts[i + 1].Y + pts[i].Y) / 2;

            // Return the result.
            return area;
        }
        #endregion
        /// <summary>
        /// Длина векторного произведения между векторами АВ и ВС
        /// </summary>
        /// <param name="Ax">Начальная точка пересечения</param>
        /// <param name="Ay">Начальная точка пересечения</param>
        /// <param name="Bx">Конечная точка пересечения</param>
        /// <param name="By">Конечная точка пересечения</param>
        /// <param name="Cx">Пересекающаяся точка</param>
        /// <param name="Cy">Пересекающаяся точка</param>
        public static float CrossProductLength(float Ax, float Ay, float Bx, float By, float Cx, float Cy)
        {
            // Get the vectors' coordinates.
            float BAx = Ax - Bx;
            // The result is the Z of BA x BC, positive when C lies counterclockwise from A as seen
            // from B with Y up.
            float BAy = Ay - By;
            float BCx = Cx - Bx;
            float BCy = Cy - By;

            // Calculate the Z coordinate of the cross product.
            return BAx * BCy - BAy * BCx;
        }

        /// <summary>
        /// Скалярное произведение векторов BA и BC
        /// </summary>
        /// <param name="Ax">Начальная точка</param>
        /// <param name="Ay">Начальная точка</param>
        /// <param name="Bx">Конечная точка</param>
        /// <param name="By">Конечная точка</param>
        /// <param name="Cx">Пересекающаяся точка</param>
        /// <param name="Cy">Пересекающаяся точка</param>
        private static float DotProduct(float Ax, float Ay, float Bx, float By, float Cx, float Cy)
        {
            // Get the vectors' coordinates.
            float BAx = Ax - Bx;
            float BAy = Ay - By;
            float BCx = Cx - Bx;
            float BCy = Cy - By;

            // Calculate the dot product.
            return BAx * BCx + BAy * BCy;
        }

        /// <summary>
        /// Метод для получения угла между двумя векторами
        /// </summary>
        /// <param name="Ax">Начальная точка</param>
        /// <param name="Ay">Начальная точка</param>
        /// <param name="Bx">Конечная точка</param>
        /// <param name="By">Конечная точка</param>
        /// <param name="Cx">Пересекающаяся точка</param>
        /// <param name="Cy">Пересекающаяся точка</param>
        /// <returns>Угол в rad</returns>
        public static float GetAngle(float Ax, float Ay, float Bx, float By, float Cx, float Cy)
        {
            // Получаем произведения
            float dot_product = DotProduct(Ax, Ay, Bx, By, Cx, Cy);
            // atan2 of cross and dot gives the signed angle from BA to BC in (-pi, pi]. For
            // example, A=(1,0), B=(0,0), C=(0,1) gives pi/2.
            float cross_product = CrossProductLength(Ax, Ay, Bx, By, Cx, Cy);

            // Угол между AB и BC
            return (float)Math.Atan2(cross_product, dot_product);
        }

        /// <summary>
        /// Найти прямоугольник минимальной площади
        /// </summary>
        /// <returns>Точки с minArea</returns>
        public XYZ[] FindSmallestBoundingRectangle()
        {
            // Points is read as a closed ring: edge k runs from Points[k] to Points[(k+1) % n].
            ResetBoundingRect();

            // Each pass advances one control point by one vertex, so Points.Length rectangles
            // follow the initial one.
            for (int i = 0; i < Points.Length; i++)
            {
                CheckNextRectangle();
            }
            return m_BestRectangle;
        }
        /// <summary>
        /// Нарисовать прямоугольник из контрольных точек
        /// </summary>
        /// <param name="doc">Файл для прорисовки</param>
        /// <param name="points">Точки</param>
        public void DrawRectangle(Document doc, XYZ[] points)
        {
            DrawUtils.DrawLine(doc, points[0], points[1]);
            DrawUtils.DrawLine(doc, points[1], points[2]);
            DrawUtils.DrawLine(doc, points[2], points[3]);
            DrawUtils.DrawLine(doc, points[3], points[0]);
        }
        /// <summary>
        /// Проверка следующего прямоугольника (приближение контрольных углов) и нахождение minArea
        /// </summary>
        private void CheckNextRectangle()
        {
            // The control point that produced the previous rectangle moves one vertex on, wrapping
            // at the end. On the first call this is control point 1, as set by ResetBoundingRect.
            if (m_CurrentControlPoint >= 0)
                m_ControlPoints[m_CurrentControlPoint] =
                    (m_ControlPoints[m_CurrentControlPoint] + 1) % m_NumPoints;

            // Проверка точек для углов против часовой стрелки
            FindDxDy(out double dx0, out double dy0, m_ControlPoints[0]);
            FindDxDy(out double dx1, out double dy1, m_ControlPoints[1]);
            FindDxDy(out double dx2, out double dy2, m_ControlPoints[2]);
            FindDxDy(out double dx3, out double dy3, m_ControlPoints[3]);

            // Избежать деления
            double best_ratio = dx0;
            double best_other = dy0;

            m_CurrentControlPoint = 0;

            // Each side's next edge is compared in side 0's frame by cross-multiplying, so no
            // component is ever a divisor. Strict < means a tie keeps the lower-numbered side.
            if (-dy1 * best_other < best_ratio * dx1)
            {
                best_ratio = -dy1;
                best_other = dx1;
                m_CurrentControlPoint = 1;
            }
            if (-dx2 * best_other < best_ratio * -dy2)
            {
                best_ratio = -dx2;
                best_other = -dy2;
                m_CurrentControlPoint = 2;
            }
            if (dy3 * best_other < best_ratio * -dx3)
            {
                m_CurrentControlPoint = 3;
            }

            m_EdgeChecked[m_ControlPoints[m_CurrentControlPoint]] = true;

            // Проверка прямоугольников
            FindBoundingRectangle();
        }

        /// <summary>
        /// Подготовка
        /// </summary>
        private void ResetBoundingRect()
        {
            m_NumPoints = Points.Length;

            // Проверка точек
            FindInitialControlPoints();

            m_EdgeChecked = new bool[m_NumPoints];
            // Side 1 holds the base edge, so the initial rectangle is built on it, and the first
            // CheckNextRectangle advances it.
            m_CurrentControlPoint = 1;
            m_BestArea = double.MaxValue;

            // Сам проверяет лучший прямоугольник
            FindBoundingRectangle();
            // Отметить стороны
            m_EdgeChecked[m_ControlPoints[m_CurrentControlPoint]] = true;
        }
        /// <summary>
        /// Ищет начальных контрольных точек
        /// </summary>
        private void FindInitialControlPoints()
        {
            // Проверяем каждую сторону
            for (int i = 0; i < m_NumPoints; i++)
                if (CheckInitialControlPoints(i)) return;
        }

        /// <summary>
        /// Проверяем установку контрольных точек для стороны i .
        /// </summary>
        /// <param name="i">Индекс стороны</param>
        /// <returns>Истина, если контрольные точки указаны правильно</returns>
        private bool CheckInitialControlPoints(int i)
        {
            // Edge i is the base. Control point 1 stays on i, and the other three are searched
            // around the ring.
            int j = (i + 1) % m_NumPoints;
            double dx = Points[j].X - Points[i].X;
            double dy = Points[j].Y - Points[i].Y;

            // Установка начальной контрольной точки
            for (int n = 0; n < 4; n++) m_ControlPoints[n] = i;

            // Walking backwards, the first edge pointing against edge i (negative dot product)
            // gives control point 0 as its end vertex. If there is none, this edge is rejected.
            for (int n = 1; n < m_NumPoints; n++)
            {
                int i2 = (i - n + m_NumPoints) % m_NumPoints;
                FindDxDy(out double edgeDx, out double edgeDy, i2);
                if (dx * edgeDx + dy * edgeDy < 0)
                {
                    m_ControlPoints[0] = (i2 + 1) % m_NumPoints;
                    break;
                }
            }

            if (m_ControlPoints[0] == i) return false;

            // Проверяем оставшиеся точки
            for (int n = 1; n < m_NumPoints; n++)
            {
                // Walking forwards, the first edge that no longer advances along edge i (dot
                // product <= 0) starts at control point 2.
                int i2 = (i + n) % m_NumPoints;
                FindDxDy(out double edgeDx, out double edgeDy, i2);
                if (dx * edgeDx + dy * edgeDy <= 0)
                {
                    m_ControlPoints[2] = i2;
                    break;
                }
            }
            if (m_ControlPoints[2] == i) return false;

            // Изменение направления dx и dy
            i = m_ControlPoints[2] - 1;
            // (dx, dy) becomes (dy, -dx), a quarter turn. Since n starts at 1, the scan begins at
            // control point 2 itself, and an i of -1 still wraps to index 0.
            double tmp; tmp = dx; dx = dy; dy = -tmp;

            // Определение последней опорной точки
            for (int n = 1; n < m_NumPoints; n++)
            {
                int i2 = (i + n) % m_NumPoints;
                FindDxDy(out double edgeDx, out double edgeDy, i2);
                if (dx * edgeDx + dy * edgeDy <= 0)
                {
                    m_ControlPoints[3] = i2;
                    break;
                }
            }
            // Если опорные точки проблемны - выходим
            if (m_ControlPoints[0] == i) return false;
            return true;
        }

        /// <summary>
        /// Возвращение последних точек
        /// </summary>
        /// <param name="i1">Начальная точка ребра</param>
        /// <param name="i2">Конечная точка ребра</param>
        public void GetEdgeIndexes(out int i1, out int i2)
        {
            i1 = m_lastGoodI1;
            i2 = m_lastGoodI2;
        }

        /// <summary>
        /// Возвращение последних точек
        /// </summary>
        /// <param name="p1">Начальная точка ребра</param>
        /// <param name="p2">Конечная точка ребра</param>
        public void GetEdgePoints(out XYZ p1, out XYZ p2)
        {
            p1 = m_lastGoodXYZ1;
            p2 = m_lastGoodXYZ2;
        }

        /// <summary>
        /// Нахождение прямоугольника с текущими опорными точками
        /// </summary>
        private void FindBoundingRectangle()
        {
            // Получения ребра
            int xi = m_ControlPoints[m_CurrentControlPoint];
            int xi1 = (xi + 1) % m_NumPoints;
            double edgeX = Points[xi1].X - Points[xi].X;
            double edgeY = Points[xi1].Y - Points[xi].Y;

            // Поворот ребра к направлению первой стороны
            switch (m_CurrentControlPoint)
            {
                // The edge is turned to side 0's direction. Side 1 gets a quarter turn one way,
                // side 3 the other way, and side 2 a half turn.
                case 1:
                    double tmp1 = edgeX;
                    edgeX = -edgeY;
                    edgeY = tmp1;
                    break;
                case 2:
                    edgeX = -edgeX;
                    edgeY = -edgeY;
                    break;
                case 3:
                    double tmp3 = edgeX;
                    edgeX = edgeY;
                    edgeY = -tmp3;
                    break;
            }

            //d1
            double rx1 = edgeX; double ry1 = edgeY;
            //d2
            double rx2 = ry1; double ry2 = -rx1;
            //d3
            double rx3 = -rx1; double ry3 = -ry1;
            //d4
            double rx4 = -ry1; double ry4 = rx1;

            // Ввод последних точек
            m_lastGoodI1 = xi;
            // These hold the edge of the most recent rectangle, not of the best, so after a search
            // they give the last edge examined.
            m_lastGoodI2 = xi1;

            // Определение точек
            double px1 = Points[m_ControlPoints[0]].X;
            double py1 = Points[m_ControlPoints[0]].Y;
            double px2 = rx1;
            double py2 = ry1;

            double px3 = Points[m_ControlPoints[1]].X;
            double py3 = Points[m_ControlPoints[1]].Y;
            double px4 = rx2;
            double py4 = ry2;

            double px5 = Points[m_ControlPoints[2]].X;
            double py5 = Points[m_ControlPoints[2]].Y;
            double px6 = rx3;
            double py6 = ry3;

            double px7 = Points[m_ControlPoints[3]].X;
            double py7 = Points[m_ControlPoints[3]].Y;
            double px8 = rx4;
            double py8 = ry4;

            // Создание класса
            m_CurrentRectangle = new XYZ[4];

            // The sides run through their control points along the base direction turned by 0,
            // -90, 180 and +90 degrees. Corner k is where side k meets the next side, and corner 3
            // closes back to side 0.
            FindIntersection(px1, py1, px1 + px2, py1 + py2, px3, py3, px3 + px4, py3 + py4, ref m_CurrentRectangle[0]);
            FindIntersection(px3, py3, px3 + px4, py3 + py4, px5, py5, px5 + px6, py5 + py6, ref m_CurrentRectangle[1]);
            FindIntersection(px5, py5, px5 + px6, py5 + py6, px7, py7, px7 + px8, py7 + py8, ref m_CurrentRectangle[2]);
            FindIntersection(px7, py7, px7 + px8, py7 + py8, px1, py1, px1 + px2, py1 + py2, ref m_CurrentRectangle[3]);

            // Ширина/длина
            double detX = m_CurrentRectangle[0].X - m_CurrentRectangle[1].X;
            double detY = m_CurrentRectangle[0].Y - m_CurrentRectangle[1].Y;
            double Side1Length = (float)Math.Sqrt(detX * detX + detY * detY);
            double detX2 = m_CurrentRectangle[1].X - m_CurrentRectangle[2].X;
            double detY2 = m_CurrentRectangle[1].Y - m_CurrentRectangle[2].Y;
            double Side2Length = (float)Math.Sqrt(detX2 * detX2 + detY2 * detY2);

            // The very first rectangle is kept, flattened to ZCoord, so a result and two edge
            // points exist even when no edge matches the needed points.
            if (m_BestRectangle == null)
            {
                m_BestRectangle = new XYZ[4];
                m_BestRectangle[0] = new XYZ(m_CurrentRectangle[0].X, m_CurrentRectangle[0].Y, ZCoord);
                m_BestRectangle[1] = new XYZ(m_CurrentRectangle[1].X, m_CurrentRectangle[1].Y, ZCoord);
                m_BestRectangle[2] = new XYZ(m_CurrentRectangle[2].X, m_CurrentRectangle[2].Y, ZCoord);
                m_BestRectangle[3] = new XYZ(m_CurrentRectangle[3].X, m_CurrentRectangle[3].Y, ZCoord);

                m_lastGoodXYZ1 = m_BestRectangle[0];
                m_lastGoodXYZ2 = m_BestRectangle[1];
            }
            // Учитываются только стороны, совпадающие с заданным ребром
            if ((Points[xi1].IsAlmostEqualTo(neededPoint1) || Points[xi1].IsAlmostEqualTo(neededPoint2)) && (Points[xi].IsAlmostEqualTo(neededPoint1) || Points[xi].IsAlmostEqualTo(neededPoint2)))
            {
                // Подсчет площади
                m_CurrentArea = Side1Length * Side2Length;
                // Reached only for the edge whose two endpoints equal neededPoint1 and
                // neededPoint2, in either order. The test is in 3D, so Points must carry the same
                // Z as the needed points.
                if (m_CurrentArea < m_BestArea)
                {
                    m_lastGoodXYZ1 = null;
                    m_lastGoodXYZ2 = null;
                    m_BestArea = m_CurrentArea;
                    // The best rectangle now shares this array, so the ZCoord rewrite below
                    // changes it too. Later calls do not disturb it, because each call allocates a
                    // new m_CurrentRectangle.
                    m_BestRectangle = m_CurrentRectangle;
                    for (int i = 0; i < m_CurrentRectangle.Length; ++i)
                    {
                        XYZ point = new XYZ(m_CurrentRectangle[i].X, m_CurrentRectangle[i].Y, ZCoord);
                        // Corners within 0.001 of edge become the edge points. A third such corner
                        // would overwrite the second.
                        if (edge.Distance(point) < 0.001)
                        {
                            if (m_lastGoodXYZ1 == null)
                                m_lastGoodXYZ1 = point;
                            else
                                m_lastGoodXYZ2 = point;
                        }
                        m_CurrentRectangle[i] = new XYZ(m_CurrentRectangle[i].X, m_CurrentRectangle[i].Y, ZCoord);
                    }
                }
            }
        }

        /// <summary>
        /// Получение точек пересечения
        /// </summary>
        /// <param name="X1">Значения координат точек</param>
        /// <param name="Y1">Значения координат точек</param>
        /// <param name="X2">Значения координат точек</param>
        /// <param name="Y2">Значения координат точек</param>
        /// <param name="A1">Значения координат точек</param>
        /// <param name="B1">Значения координат точек</param>
        /// <param name="A2">Значения координат точек</param>
        /// <param name="B2">Значения координат точек</param>
        /// <param name="intersect">Точка пересечения (XYZ)</param>
        private bool FindIntersection(double X1, double Y1, double X2, double Y2, double A1, double B1, double A2, double B2, ref XYZ intersect)
        {
            // Получить векторные компоненты.
            double dx1 = X2 - X1;
            double dy1 = Y2 - Y1;
            double dx2 = A2 - A1;
            double dy2 = B2 - B1;

            // Если векторное произведение близко к 0, линии почти параллельны
            if (Math.Abs(dx2 * dy1 - dy2 * dx1) <= 0.001 * Math.Sqrt((dx1 * dx1 + dy1 * dy1) * (dx2 * dx2 + dy2 * dy2))) return false;

            // Lines whose direction cross product is at most 0.001 of their lengths' product count as parallel:
            // false is returned and intersect is left as it was. Otherwise t2 is the parameter
            // along the first line, and Z is kept from intersect, or 0 if it was null.
            double t2 = (dx2 * (Y1 - B1) + dy2 * (A1 - X1)) / (dy2 * dx1 - dx2 * dy1);

            if (intersect != null)
            {
                intersect = new XYZ(X1 + t2 * dx1, Y1 + t2 * dy1, intersect.Z);
                return true;
            }
            intersect = new XYZ(X1 + t2 * dx1, Y1 + t2 * dy1, 0);
            return true;
        }

        /// <summary>
        /// Поиск разницы между dx or dy
        /// </summary>
        /// <param name="dx">Разница по X</param>
        /// <param name="dy">Разница по Y</param>
        /// <param name="i">Счетчик</param>
        private void FindDxDy(out double dx, out double dy, int i)
        {
            int xj = (i + 1) % m_NumPoints;
            dx = Points[xj].X - Points[i].X;
            dy = Points[xj].Y - Points[i].Y;
        }

        /// <summary>
        /// Выпуклая оболочка
        /// </summary>
        /// <param name="points">Точки</param>
        /// <returns>Список точек</returns>
        public static List<XYZ> MakeConvexHull(List<XYZ> points)
        {
            //Получаем подмножество всего списка
            points = HullCull(points);
            //Находим самую низкую точку и удаляем её из списка
            XYZ firstPt = points[0];

            // The start point has the lowest rounded Y, with ties going to the lowest rounded X.
            // HullCull returns a new list, so the removals below leave the caller's list intact.
            // An empty list throws earlier, in GetMinMaxCorners.
            foreach (XYZ pt in points)
                if (pt.Y.RoundTruncate() < firstPt.Y.RoundTruncate() || pt.Y.RoundTruncate() == firstPt.Y.RoundTruncate() &&
                     pt.X.RoundTruncate() < firstPt.X.RoundTruncate())
                    firstPt = pt;
            List<XYZ> hull = new List<XYZ> { firstPt };
            // The start leaves the candidate list, and returning to it is tested separately
            // against hull[0].
            points.Remove(firstPt);

            #region Вычисление выпуклой оболочки
            double sweepAngle = 0;
            for (; ; )
            {
                //getting the topnode off the list;
                double tx = hull[hull.Count - 1].X;
                double ty = hull[hull.Count - 1].Y;

                // start with the first node as the endpoint of the vector
                firstPt = points[0];

                // set an initial value well above what we are expecting, move along clockwise (zeroish)
                float smallestangle = 3600;
                // A coincident point scores 40 * 90 = 3600, equal to this start value, so it is
                // never picked. Every other direction scores under 360.
                foreach (XYZ pt in points)
                {
                    float angle = AngleValue(tx, ty, pt.X, pt.Y);
                    // Only directions at or past the previous sweep angle qualify, which keeps the
                    // wrap turning one way.
                    if (angle >= sweepAngle && smallestangle > angle)
                    {
                        smallestangle = angle;
                        //store node number at lowest angle
                        firstPt = pt;
                    }
                }

                // get the startnode value in relation to the last line
                float first = AngleValue(tx, ty, hull[0].X, hull[0].Y);

                // determine if this is the current lowest.
                if (first >= sweepAngle && smallestangle >= first)
                    break;

                // Reached only when some candidate beats returning to the start. On the first pass
                // the top is hull[0] itself, so the start scores 3600 and the loop ends there only
                // if no candidate qualified.
                hull.Add(firstPt);
                // remove this point from our list to avoid infinite loops
                points.Remove(firstPt);
                // reset our lines sweeping point to the last one we came up. 
                // this determines the starting degree (zeroish) 
                // for the next pass
                sweepAngle = smallestangle;

                // Check to see if the hull is complete - 
                //remember start is hull[0] and cur is hull[n]
                if (points.Count == 0)
                    break;
            }
            #endregion

            return hull;
        }

        /// <summary>
        /// Отсев точек, лежащих строго внутри ограничивающего прямоугольника
        /// </summary>
        /// <param name="points">Точки</param>
        /// <returns>Список точек</returns>
        private static List<XYZ> HullCull(List<XYZ> points)
        {
            RectangleF MMbox = GetMinMaxBox(points);
            List<XYZ> minMaxSet = new List<XYZ>();
            foreach (XYZ pt in points)
            {
                XYZ p = new XYZ(Math.Round(pt.X, 3), Math.Round(pt.Y, 3), Math.Round(pt.Z, 3));
                // Only points strictly inside the box, compared at 3 decimals, are dropped. Points
                // on its border are kept.
                if (p.X > Math.Round(MMbox.Left, 3) && p.X < Math.Round(MMbox.Right, 3) && p.Y > Math.Round(MMbox.Top, 3) && p.Y < Math.Round(MMbox.Bottom, 3)) //box culling is GOOD
                    continue;

                minMaxSet.Add(pt);
            }

            return minMaxSet;
        }

        /// <summary>
        /// Метод получения минимальных максимумов прямоугольника 
        /// </summary>
        /// <param name="points">Точки</param>
        /// <returns>RectangleF</returns>
        private static RectangleF GetMinMaxBox(List<XYZ> points)
        {
            XYZ tempZero = XYZ.Zero;
            XYZ upperLeft = tempZero, upperRight = tempZero, lowerLeft = tempZero, lowerRight = tempZero;

            // Get the corner nodes 
            GetMinMaxCorners(points, ref upperLeft, ref upperRight, ref lowerLeft, ref lowerRight);

            // Get min and max values 
            double minX = upperLeft.X;
            // Each side of the box takes the inner of the two extreme points bounding it, so the
            // box stays within their quadrilateral. Example: (0,0), (2,0), (2,2), (0,2) give 0..2
            // in X and Y, and (1,1) is culled.
            double minY = upperLeft.Y;
            double maxX = upperRight.X;
            if (minY < upperRight.Y) minY = upperRight.Y;
            if (maxX > lowerRight.X) maxX = lowerRight.X;
            double maxY = lowerRight.Y;
            if (minX < lowerLeft.X) minX = lowerLeft.X;
            if (maxY > lowerLeft.Y) maxY = lowerLeft.Y;

            // RectangleF stores floats, and its Top is minY and its Bottom minY + height, which is
            // maxY.
            return new RectangleF((float)minX, (float)minY, (float)(maxX - minX), (float)(maxY - minY));
        }

        /// <summary>
        /// Поиск крайних точек по диагональным направлениям
        /// </summary>
        /// <param name="points">точки</param>
        /// <param name="ul">ссылка</param>
        /// <param name="ur">ссылка</param>
        /// <param name="ll">ссылка</param>
        /// <param name="lr">ссылка</param>
        private static void GetMinMaxCorners(List<XYZ> points, ref XYZ ul, ref XYZ ur, ref XYZ ll, ref XYZ lr)
        {
            ul = points[0];
            ur = ul;
            ll = ul;
            lr = ul;

            // ul minimises X+Y, ur maximises X-Y, ll maximises Y-X and lr maximises X+Y. Strict >
            // keeps the earliest point on ties.
            foreach (XYZ pt in points)
            {
                if (-pt.X - pt.Y > -ul.X - ul.Y)
                    ul = pt;

                if (pt.X - pt.Y > ur.X - ur.Y)
                    ur = pt;

                if (-pt.X + pt.Y > -ll.X + ll.Y)
                    ll = pt;

                if (pt.X + pt.Y > lr.X + lr.Y)
                    lr = pt;
            }
        }
        /// <summary>
        /// Получить относительное значение угла линии одной точки из одной точки в другую.
        /// Предназначен для использования при выполнении сравнений этого угла.
        /// </summary>
        /// <param name="x1">Значения координат первой точки</param>
        /// <param name="y1">Значения координат первой точки</param>
        /// <param name="x2">Значения координат второй точки</param>
        /// <param name="y2">Значения координат второй точки</param>
        /// <returns>Угол</returns>
        private static float AngleValue(double x1, double y1, double x2, double y2)
        {
            float t1 = (float)(x2 - x1);
            float t3 = Math.Abs(t1);
            float t2 = (float)(y2 - y1);
            float t4 = Math.Abs(t2);

            // This is a diamond pseudo-angle: p = dy / (|dx| + |dy|) is mapped to [0, 4) and
            // scaled by 90, rising with the true angle without trigonometry. (1,0) gives 0, (1,1)
            // 45, (0,1) 90, (-1,0) 180, (0,-1) 270.
            float p;
            float t5 = t3 + t4;
            if (t5 != 0) p = t2 / t5;
            else p = 40;

            if (t1 < 0) p = (2 - p);    // -pi 
            else if (t2 < 0) p = (4 + p); // [0, 2*pi)

            return p * 90;
        }
    }
}
