using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementExtentions.StorageClasses;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.Extentions.VB.Commands
{
    /// <summary>
    /// The VB tools' commands (BelveTra.Revit.Extentions.VB.addin): each runs its tool through the element tools' licence gate (010's StartCommand).
    /// </summary>
    public abstract class StartCommand : BelveTra.Revit.Extentions.Commands.StartCommand
    {
        protected StartCommand(Func<UIApplication, Result> start) : base(start)
        {
        }

        protected StartCommand(Action<UIApplication> start) : base(start)
        {
        }
    }

    /// <summary>The insertion rules editor, over the rules of the library.</summary>
    [Transaction(TransactionMode.Manual)]
    public class cConfigureRules : StartCommand
    {
        public cConfigureRules() : base(a => { using (var form = new ConfigureRulesForm(a, "Insertion rules", ConfigAppDomain.GetComponentLibaryPath())) form.ShowDialog(); }) { }
    }

    /// <summary>The quantity analysis of the selection, with its legend, in one transaction.</summary>
    [Transaction(TransactionMode.Manual)]
    public class cAnalyseQuantities : StartCommand
    {
        public cAnalyseQuantities() : base(a =>
        {
            using (var transaction = new Autodesk.Revit.DB.Transaction(a.ActiveUIDocument.Document, "Analyse quantities"))
            {
                transaction.Start();
                Result result = new AnalyzeQuantities(a, "Analyse quantities").InformationDetailing();
                if (result == Result.Succeeded) transaction.Commit(); else transaction.RollBack();
                return result;
            }
        }) { }
    }

    /// <summary>
    /// The rule-based insertion for the selected elements: each family type of the project that a
    /// saved rule (of the rules editor) fits for their category is a component, with those rules.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class cInsertComponents : StartCommand
    {
        public cInsertComponents() : base(a => Insert(a).Items.Count > 0 ? Result.Succeeded : Result.Cancelled) { }

        public static InsertedElementData Insert(UIApplication uiApp)
        {
            var selection = SelectionUtils.GetSelectionElements(uiApp.ActiveUIDocument);
            var categories = selection.Where(e => e.Category != null).GroupBy(e => e.Category.Id.IntegerValue).Select(g => g.First().Category).ToList();
            var rules = RulesConfiguration.Deserialize();
            var insert = new InsertElements.InsertElements(uiApp, "Insert components", ConfigAppDomain.GetComponentLibaryPath());
            foreach (FamilySymbol type in new FilteredElementCollector(uiApp.ActiveUIDocument.Document).OfClass(typeof(FamilySymbol)))
            {
                FamilyHostingBehavior hosting = type.GetFamilyHostingBehavior();
                var fits = rules == null ? new List<RulesConfigurationItem>() : categories.SelectMany(c => rules.GetRules(c, hosting)).ToList();
                if (fits.Count > 0)
                    insert.AddComponent(type, fits.Select(r => new KeyValuePair<string, RulesConfigurationItem>(r.RuleName, r)), hosting.ToString());
            }
            insert.SetRelatedElements(selection);
            return insert.InsertComponents();
        }
    }
}
