namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.CncNailing
{
    /// <summary>
    /// Nailing settings of a part side kept per line kind: the offsets of the nailing lines from the part's edges (numbered as in the CNC settings), their spacings and the nailing device.
    /// </summary>
    public enum NailingLineOffsetType
    {
        FromSideEdge_Nr1,
        FromSideEdge_Nr1_Vertical,
        FromParallelSplitEdge_Nr2,
        FromSelf_Nr3,
        FromSelfEnd_Nr4,
        FromSelfEnd_Nr4Studs,
        FromSplitingEdge_Nr5,
        FromSplitingEdgeVertical_Nr5,
        MinimalFromSideEdge_Nr6,
        HorizontalCenterNailingbyLength,
        VerticalCenterNailingbyWidth,
        NailToStuds,
        TopHeaderNailedWithStuds,
        NailersFilteringRules,
        NailingSpacing,
        NailingSpacingExterior,
        NailingSpacingInterior,
        NailingDeviceIndex
    }
}
