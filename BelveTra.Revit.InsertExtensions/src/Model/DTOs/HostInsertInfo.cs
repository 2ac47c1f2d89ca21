/*
 * Bundles one host element with the rule applied to it, the direction used to search for a face on
 * it, and the insert records collected for that host; the properties can be set only through the
 * constructors, though the list's contents can still change.
 */
using System.Collections.Generic;
using BelveTra.Revit.InsertExtensions.Model.Base;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;

namespace BelveTra.Revit.InsertExtensions.Model.DTOs
{
    public class HostInsertInfo
    {
        public HostInsertInfo(ElementHostBase host, SDRule rule, XYZ faceSearchingDirection) : 
            this(host, rule, faceSearchingDirection, new List<InsertInfo>()) {}

        public HostInsertInfo(ElementHostBase host, SDRule rule, XYZ faceSearchingDirection, List<InsertInfo> insertInfos)
        {
            Host = host;
            Rule = rule;
            FaceSearchingDirection = faceSearchingDirection;
            InsertInfos = insertInfos;
        }

        public ElementHostBase Host { get; private set; }
        public SDRule Rule { get; private set; }
        public XYZ FaceSearchingDirection { get; private set; }
        public List<InsertInfo> InsertInfos { get; private set; }
    }
}
