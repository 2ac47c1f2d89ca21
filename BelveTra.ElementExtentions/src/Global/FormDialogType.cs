namespace BelveTra.Global
{
    /// <summary>
    /// How a tool's form is shown: modal, modeless inside the host's own window handling, or as a
    /// free modeless form (each with its own way of reaching the model).
    /// </summary>
    public enum FormDialogType
    {
        Modal,
        Modeless,
        ModlessForm
    }
}
