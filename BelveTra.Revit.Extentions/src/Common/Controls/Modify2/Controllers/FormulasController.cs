using System.Collections.Generic;
using System.IO;
using BelveTra.ElementExtentions;
using BelveTra.Revit.Extentions.CalculateValue;
using BelveTra.Utilities;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers
{
    /// <summary>
    /// The value formulas saved with a configuration: kept beside its selected-parameters file,
    /// as "&lt;file&gt;_formulas.xml".
    /// </summary>
    public class FormulasController
    {
        public AvailableFormulas AvailableFormulasForParameters = new AvailableFormulas();

        /// <summary>
        /// The formulas of the parameters of one configuration, and whether they are recalculated
        /// when the configuration opens.
        /// </summary>
        public class AvailableFormulas
        {
            public List<ParameterFormulas> Formulas = new List<ParameterFormulas>();
            public bool automaticRecalculateOnLoad;
        }

        /// <summary>
        /// A full path is used as it is; a bare name resolves in the application data folder.
        /// </summary>
        static string GetFormulasFile(string selectedParametersFile)
        {
            string path = Path.IsPathRooted(selectedParametersFile) ? selectedParametersFile : ApplicationData.GetFileName(selectedParametersFile);
            return Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + "_formulas.xml");
        }

        public void OpenFormulasByCurrentSelectedParametersFile(string selectedParametersFile)
        {
            AvailableFormulasForParameters = ApplicationData.DeserializeXmlFromPath(typeof(AvailableFormulas), GetFormulasFile(selectedParametersFile)) as AvailableFormulas ?? new AvailableFormulas();
        }

        public void SaveFormulas(string selectedParametersFile)
        {
            ApplicationData.SerializeXmlWithPath(AvailableFormulasForParameters, GetFormulasFile(selectedParametersFile));
        }

        public ParameterFormulas GetFormulasForParameter(ParameterInfo parameterInfo)
        {
            return AvailableFormulasForParameters.Formulas.Find(f => f.Parameter != null && f.Parameter.Name == parameterInfo.Name);
        }

        /// <summary>
        /// Keeps the formulas of a parameter in place of the ones saved for it before.
        /// </summary>
        public void AddUpdateFormulas(ParameterFormulas formulas)
        {
            if (formulas == null)
                return;
            AvailableFormulasForParameters.Formulas.RemoveAll(f => f.Parameter != null && f.Parameter.Name == formulas.Parameter.Name);
            AvailableFormulasForParameters.Formulas.Add(formulas);
        }

        public void CopyFormulasFilesBySelectedParametersFile(string sourceSelectedParametersFile, string destinationSelectedParametersFile)
        {
            InputOutputUtilities.CopyFile(GetFormulasFile(sourceSelectedParametersFile), GetFormulasFile(destinationSelectedParametersFile));
        }

        public void CopyFormulasToApropriateConfigurationBySelectedParametersFile(string sourceSelectedParametersFile, string destinationSelectedParametersFile)
        {
            CopyFormulasFilesBySelectedParametersFile(sourceSelectedParametersFile, destinationSelectedParametersFile);
        }

        public void MoveFileBySelectedParametersFile(string sourceSelectedParametersFile, string destinationSelectedParametersFile)
        {
            if (InputOutputUtilities.CopyFile(GetFormulasFile(sourceSelectedParametersFile), GetFormulasFile(destinationSelectedParametersFile)))
                InputOutputUtilities.DeleteFile(GetFormulasFile(sourceSelectedParametersFile));
        }
    }
}
