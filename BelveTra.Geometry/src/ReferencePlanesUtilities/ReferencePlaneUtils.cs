using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.Geometry.ReferencePlanesUtilities
{
    /// <summary>
    /// Утилиты для работы с расчетными плоскостями (рабочей (несуществующей) плоскостью).
    /// </summary>
    public class ReferencePlaneUtils
    {
        #region public static methods
        /// <summary>
        /// создает расчетную плоскость (рабочую)
        /// </summary>
        /// <param name="doc">документ, в котором будет создаваться плоскость</param>
        /// <param name="start">начальная точка рабочей плоскости</param>
        /// <param name="end">конечная точка рабочей плоскости</param>
        /// <returns>созданная рабочая плоскость</returns>
        public static ReferencePlane CreateReferencePlane(Document doc, XYZ start, XYZ end)
        {
            ReferencePlane referencePlane = null;
            try
            {
                // The plane passes through start and end with the Z axis as its cut vector, and no
                // view is given. Creation needs an open transaction, and any failure returns null.
                referencePlane = doc.Create.NewReferencePlane(start, end, XYZ.BasisZ, null);
            }
            catch (Exception)
            {
            }

            return referencePlane;
        }

        /// <summary>
        /// создает расчетную плоскость (рабочую)
        /// </summary>
        /// <param name="doc">документ, в котором будет создаваться плоскость</param>
        /// <param name="view">вид, в котором будет создаваться плоскость</param>
        /// <param name="bubbleEnd">точка начала плоскости</param>
        /// <param name="freeEnd">точка конца плоскости</param>
        /// <param name="cutVec">нормаль плоскости</param>
        /// <param name="name">имя плоскости</param>
        /// <returns>созданная рабочая плоскость</returns>
        public static ReferencePlane CreateReferencePlane(Document doc, View view, XYZ bubbleEnd, XYZ freeEnd, XYZ cutVec, string name)
        {
            ReferencePlane referencePlane = null;
            try
            {
                // If setting the name throws, the plane stays created and is returned under its
                // default name. Null comes back only when creation itself fails.
                referencePlane = doc.Create.NewReferencePlane(bubbleEnd, freeEnd, cutVec, view);
                referencePlane.Name = name;
                return referencePlane;
            }
            catch (Exception)
            {
            }
            return referencePlane;
        }
        #endregion

        #region other methods
        /// <summary>
        /// получение ссылки определенного типа из плоскости
        /// </summary>
        /// <param name="fi">экземпляр суперкомпонента. если его нет, то вернется null</param>
        /// <param name="referenceType">тип получаемой ссылки. если null, или нет ссылок такого типа, то вернет null</param>
        /// <returns>первая ссылка данного типа. если элементы не были найдены, то вернет null</returns>
        public static Reference GetReferenceFromInstanceByType(FamilyInstance fi, FamilyInstanceReferenceType referenceType)
        {
            Reference reference = null;
            try
            {
                if (fi != null)
                {
                    IList<Reference> references = GetReferencesFromInstanceByType(fi, referenceType);
                    // An empty list and a null list from the lookup both give null here.
                    reference = references?.FirstOrDefault();
                }
            }
            catch (Exception)
            {
            }
            return reference;
        }

        /// <summary>
        /// получение ссылок определенного типа из плоскости
        /// </summary>
        /// <param name="fi">экземпляр суперкомпонента. если его нет, то вернется null</param>
        /// <param name="referenceType">тип получаемой ссылки. если null, или нет ссылок такого типа, то вернет null</param>
        /// <returns>список ссылок заданного типа. если элементы не были найдены, то вернет null</returns>
        public static IList<Reference> GetReferencesFromInstanceByType(FamilyInstance fi, FamilyInstanceReferenceType referenceType)
        {
            IList<Reference> reference = null;
            try
            {
                if (fi != null)
                {
                    // Any exception from the lookup is swallowed and null is returned. A null
                    // instance also gives null.
                    reference = fi.GetReferences(referenceType);
                }
            }
            catch (Exception)
            {
            }
            return reference;
        }

        /// <summary>
        /// получение ссылки определенного типа из плоскости
        /// </summary>
        /// <param name="fi">экземпляр суперкомпонента. если его нет, то вернется null</param>
        /// <param name="referenceName">имя элемента, возвращаемого из метода GetReferences</param>
        /// <returns>первая ссылка данного типа. если элемент не были найдены, то вернет null</returns>
        public static Reference GetReferenceFromInstanceByType(FamilyInstance fi, string referenceName)
        {
            Reference reference = null;
            try
            {
                if (fi != null)
                {
                    // The reference is matched by its name, not by type. A null instance or any
                    // exception gives null.
                    reference = fi.GetReferenceByName(referenceName);
                }
            }
            catch (Exception)
            {
            }
            return reference;
        }
        #endregion
    }
}
