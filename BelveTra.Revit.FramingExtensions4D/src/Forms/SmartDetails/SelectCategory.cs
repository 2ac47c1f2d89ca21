namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails
{
    /// <summary>
    /// Category of the detail family a smart detail rule inserts (see
    /// SmartDetailSupportedCategories.DetailCategoryToNameMap).
    /// </summary>
    public enum SelectCategory
    {
        Invalid = -1,
        allcategories,
        Detail,
        structuralframing,
        structuralconnections,
        genericmodel,
        MechanicalEquipment,
        ElectricalEquipment,
        DuctAccesories,
        PipeAccesories,
        CableTrayFitting,
        ConduitFitting,
        DuctFitting,
        PipeFitting,
        FabricationDuctwork,
    }
}
