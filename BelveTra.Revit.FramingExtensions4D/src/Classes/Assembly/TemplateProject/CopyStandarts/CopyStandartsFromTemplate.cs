/*
 * Copies drafting standards from a configured Revit template document into the current project:
 * schedules, legends with their contents, section and callout head types, detail/section view
 * types, and title block and tag families. CopyStandart drives the whole sequence. It opens the
 * template, runs each copy step, re-links the copied view types and head types by matching
 * family-and-type names, then closes the template. Document-to-document copies go through
 * DuplicateElementsAcrossDocuments, which records copied template ids in _alreadyCopied, and the
 * legend-content copy uses the same list, so no template id is sent twice. Several steps clear
 * reference parameters inside a template transaction that is then rolled back. The template ends
 * up unchanged, while the copies arrive without those references, which are set afterwards from
 * the mapping dictionaries.
 */
using Autodesk.Revit.DB;
using BelveTra.CollectionExtensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.TemplateProject.CopyStandarts
{
    /// <summary>
    /// Keeps the template and project documents in fields between steps. Template-side helpers read
    /// _templateDocument and project-side helpers read _projectDoc, so the private methods only
    /// make sense while CopyStandart has set both.
    /// </summary>
    public class CopyStandartsFromTemplate
    {
        /// <summary>
        /// Template element ids already handed to a copy call. The list is only ever appended to,
        /// so on one instance an id is copied at most once, even across repeated CopyStandart
        /// calls. Ids are added before their copy runs, so an id is skipped later even if its copy
        /// threw.
        /// </summary>
        List<ElementId> _alreadyCopied = new List<ElementId>();
        /// <summary>
        /// Opened in CopyStandart from the configured path and closed without saving at the end of
        /// the copy sequence. Every Get*ToCopy, Copy* and mapping method reads from it.
        /// </summary>
        Document _templateDocument;
        Document _projectDoc;

        private Forms.SmartAssemblies.CopyElementsBetweenProjectOptions _copyOption = Forms.SmartAssemblies.CopyElementsBetweenProjectOptions.DoNotOverwriteExisting;
        /// <summary>
        /// Filtering strategy used by FilterOutAlreadyInProject. It is assigned only in
        /// CopyStandart, so every filter method needs CopyStandart to have run that assignment
        /// first.
        /// </summary>
        ICopyOptions _copyOptions;



        /// <summary>
        /// Runs the full copy for projectDoc behind a progress window titled progressCaption. A
        /// blank configured path, or an open call that returns null, leads to the "no template"
        /// message. A template judged equal to the project leads to the "equal" message and nothing
        /// is copied. The outer catch swallows any exception, so the caller gets no failure signal
        /// either way.
        /// </summary>
        public void CopyStandart(Document projectDoc, string progressCaption)
        {
            _projectDoc = projectDoc;
            try
            {
                string templateDocument = Forms.SmartAssemblies.ConfigureRevitTemplateFilesConfig.GetTemplateFileIfExists();
                bool noTemplateDocument = string.IsNullOrWhiteSpace(templateDocument);


                if (!noTemplateDocument)
                {
                    bool equal = false;
                    // The finally block below hides this window even when a step throws, and it
                    // does so before any message box appears.
                    Ac.ProgressBar.Progress.Show(progressCaption, true);
                    try
                    {
                        // Existing project items are not overwritten. The options object built
                        // here decides which template items each Get*ToCopy method keeps.
                        _copyOption = Forms.SmartAssemblies.CopyElementsBetweenProjectOptions.DoNotOverwriteExisting;
                        _copyOptions = new CopyOptionsAtFamilyLevel(_copyOption, _projectDoc);

                        _templateDocument = ElementUtils.DocumentUtils.OpenDocument(projectDoc.Application, templateDocument);
                        equal = ElementUtils.DocumentUtils.IsDocumentsEqual(projectDoc, _templateDocument);
                        // Recomputed from the opened document, so a configured path that yields no
                        // document still reaches the "no template" message below.
                        noTemplateDocument = _templateDocument == null;
                        if (_templateDocument != null && !equal)
                        {

                            bool skipAnnotation = true;


                            // Section head and callout head families are loaded before any element
                            // types are copied, so the project already holds those families when
                            // the annotation types are re-linked later.
                            LoadFamilyOverwriteExisting(BuiltInCategory.OST_SectionHeads);
                            LoadFamilyOverwriteExisting(BuiltInCategory.OST_CalloutHeads);


                            // The project is regenerated after each batch of copies, so the next
                            // collector query sees the newly added elements.
                            DuplicateElementsAcrossDocuments(GetSchedulesToCopy());
                            ElementUtils.DocumentRefreshUtils.RegenerateDocument(_projectDoc);
                            // The returned map pairs each template legend id with its new project
                            // legend. The content copy below needs it to know which project view
                            // to fill.
                            Dictionary<ElementId, ElementId> legendsCopyMap = DuplicateElementsAcrossDocuments(GetLegendsToCopy());

                            // The content of each copied legend is copied separately, view to
                            // view. This step runs only when at least one legend was actually
                            // copied.
                            if (legendsCopyMap != null && legendsCopyMap.Count > 0)
                            {
                                ElementUtils.DocumentRefreshUtils.RegenerateDocument(_projectDoc);
                                DuplicateElementsAcrossViewsDocuments(legendsCopyMap);
                            }

                            ElementUtils.DocumentRefreshUtils.RegenerateDocument(_projectDoc);
                            Dictionary<ElementId, ElementId> sectionCalloutTypesMap = new Dictionary<ElementId, ElementId>();

                            if (skipAnnotation)
                            {
                                // Both calls copy head/callout types with their head and tail
                                // references cleared. Each returns a template id → project id map;
                                // the callout map is later extended and used to set callout
                                // symbols.
                                Dictionary<ElementId, ElementId> sectionHeadersMap = CopySectionHeads();
                                sectionCalloutTypesMap = CopySectionCallouts();

                                // Adds name-matched pairs for head types the project already had.
                                // The map then covers types the copy options left out as well as
                                // the copied ones.
                                GetFillSectionHeadTypesMapping(sectionHeadersMap);
                                ElementUtils.DocumentRefreshUtils.RegenerateDocument(_projectDoc);
                            }

                            // View types are copied after the head and callout types, so the
                            // symbol ids they are re-linked to already exist in the project.
                            Dictionary<ElementId, ElementId> sectionViewCopyMap = CopySectionTypes();
                            // Extends the view-type map with project types whose family-and-type
                            // name matches a template type, so pre-existing types also get their
                            // symbols fixed.
                            GetFillSectionViewTypesMapping(sectionViewCopyMap);
                            FixSectionViewTagParameters(sectionViewCopyMap, sectionCalloutTypesMap);
                            // Title block and tag families are loaded last, after all annotation
                            // re-linking is done.
                            LoadFamilyOverwriteExisting(ElementUtils.CollectorUtils.GetTitleBlocksFamilySymbols(_templateDocument));
                            LoadFamilyOverwriteExisting(GetAllTagTypes(_templateDocument));

                            // Closed without saving, so the template file stays as it was on disk.
                            _templateDocument.Close(false);
                        }
                    }
                    finally
                    {
                        if (Ac.ProgressBar.Progress.IsShown)
                        {
                            Ac.ProgressBar.Progress.Hide(true);
                        }
                    }

                    // Shown only after the progress window is gone. Equal documents skip every
                    // copy step.
                    if (equal)
                    {
                        Extentions.Utilities.MessageBoxUtilities.ShowMessage1(Ac.Mui.Localization.GetString("messageTemplateDocumentIsEqualToCurrentDocument"), System.Windows.Forms.MessageBoxIcon.Exclamation, true, false);
                    }


                }

                // Reached both when no path is configured and when the template could not be
                // opened.
                if (noTemplateDocument)
                {
                    Extentions.Utilities.MessageBoxUtilities.ShowMessage1(Ac.Mui.Localization.GetString("messageNoTemplateDocumentDefined"), System.Windows.Forms.MessageBoxIcon.Exclamation, true, false);
                }




            }
            catch
            {

            }

        }



        /// <summary>
        /// Copies the detail and section view family types kept by the copy options. Inside a
        /// template transaction it first clears each type's annotation and callout symbol, so the
        /// copies carry no reference to template symbol types. The transaction is then rolled back,
        /// which restores the template's own values. Returns the template → project id map, or an
        /// empty map if any step throws.
        /// </summary>
        Dictionary<ElementId, ElementId> CopySectionTypes()
        {
            List<ViewFamilyType> sectionViewTypes = ElementUtils.ViewUtils.GetAllViewTypesDetailAndSection(_templateDocument, false);

            using (Transaction transaction = new Transaction(_templateDocument, "Fix Callout/Section Tags"))
            {
                transaction.Start();
                try
                {
                    foreach (ViewFamilyType sectionViewType in sectionViewTypes)
                    {
                        ElementUtils.ParameterUtilsAc.SetParameterValue(sectionViewType, BuiltInParameter.VIEWER_ANNOTATION_SYMBOL_ID, ElementId.InvalidElementId);
                        ElementUtils.ParameterUtilsAc.SetParameterValue(sectionViewType, BuiltInParameter.VIEWER_CALLOUT_SYMBOL_ID, ElementId.InvalidElementId);
                    }
                    ElementUtils.DocumentRefreshUtils.RegenerateDocument(_templateDocument);

                    // The copy runs while the template transaction is still open, so it sees the
                    // cleared symbol values.
                    Dictionary<ElementId, ElementId> sectionViewMap = DuplicateElementsAcrossDocuments(GetSectionViewTypesToCopy());

                    // Rolling back restores the template's symbol parameters.
                    // FixSectionViewTagParametersaa later reads those original values to decide
                    // what to set on each copy.
                    transaction.RollBack();
                    return sectionViewMap;
                }
                catch { }
            }

            return new Dictionary<ElementId, ElementId>();
        }

        /// <summary>
        /// Adds one entry to the given map per project section head type. The key is the template
        /// type with the same family-and-type name and the value is the project type. Keys already
        /// present are kept, so ids written by an earlier copy win. A project type with no template
        /// match gets the key InvalidElementId, and only the first such type is stored. Example:
        /// template "Head : A" with id 101 and project "Head : A" with id 505 add 101→505, unless
        /// 101 is already a key.
        /// </summary>
        void GetFillSectionHeadTypesMapping(Dictionary<ElementId, ElementId> sectionViewCopyMap)
        {
            try
            {
                var fromTemplate = ElementUtils.ViewUtils.GetAllSectionHeadTypes(_templateDocument)
                .Select(x => new { Element = x, FamilyAndType = ElementUtils.ElementInfoUtils.GetFamilyAndTypeNameFromParameter(x) })
                .ToList();

                var fromProject = ElementUtils.ViewUtils.GetAllSectionHeadTypes(_projectDoc)
                .Select(x => new { Element = x, FamilyAndType = ElementUtils.ElementInfoUtils.GetFamilyAndTypeNameFromParameter(x) })
                .ToList();


                foreach (var current in fromProject)
                {
                    // Linear search per project type; if template names repeat, the first template
                    // entry wins.
                    var found = fromTemplate.Find(x => x.FamilyAndType == current.FamilyAndType);
                    ElementId src = ElementId.InvalidElementId;
                    if (found != null)
                    {
                        src = found.Element.Id;
                    }
                    if (!sectionViewCopyMap.ContainsKey(src))
                    {
                        sectionViewCopyMap.Add(src, current.Element.Id);
                    }
                }
            }
            catch { }

        }

        /// <summary>
        /// Same name matching as the section head version, but over the callout symbol types that
        /// detail and section view types reference, as gathered by GetCalloutTypes.
        /// </summary>
        void GetFillSectionCalloutTypesMapping(Dictionary<ElementId, ElementId> sectionViewCopyMap)
        {
            try
            {
                var fromTemplate = GetCalloutTypes(_templateDocument)
                .Select(x => new { Element = x, FamilyAndType = ElementUtils.ElementInfoUtils.GetFamilyAndTypeNameFromParameter(x) })
                .ToList();

                var fromProject = GetCalloutTypes(_projectDoc)
                .Select(x => new { Element = x, FamilyAndType = ElementUtils.ElementInfoUtils.GetFamilyAndTypeNameFromParameter(x) })
                .ToList();


                foreach (var current in fromProject)
                {
                    var found = fromTemplate.Find(x => x.FamilyAndType == current.FamilyAndType);
                    ElementId src = ElementId.InvalidElementId;
                    if (found != null)
                    {
                        src = found.Element.Id;
                    }
                    if (!sectionViewCopyMap.ContainsKey(src))
                    {
                        sectionViewCopyMap.Add(src, current.Element.Id);
                    }
                }
            }
            catch { }

        }


        /// <summary>
        /// Collects the elements referenced by the callout symbol parameter of each detail and
        /// section view type in doc. Types without a callout symbol are skipped, ids that resolve
        /// to no element are dropped, and each id appears once. If a step throws, the list gathered
        /// so far is returned without the null and duplicate filtering.
        /// </summary>
        List<Element> GetCalloutTypes(Document doc)
        {
            List<Element> headAndTailTypes = new List<Element>();
            try
            {
                List<ViewFamilyType> sectionViewTypes = ElementUtils.ViewUtils.GetAllViewTypesDetailAndSection(doc, false);
                foreach (ViewFamilyType sectionViewType in sectionViewTypes)
                {
                    ElementId hteid = ElementUtils.ParameterUtilsAc.GetParameterValueAsElementId(sectionViewType, BuiltInParameter.VIEWER_CALLOUT_SYMBOL_ID);
                    if (hteid != ElementId.InvalidElementId)
                    {
                        Element ht = ElementUtils.CollectorUtils.GetElement(doc, hteid);
                        headAndTailTypes.Add(ht);
                    }
                }
                headAndTailTypes = headAndTailTypes.Where(x => x != null).DistinctByExt(x => x.Id).ToList();
            }
            catch { }
            return headAndTailTypes;
        }


        /// <summary>
        /// Same pairing for detail and section view family types: template type id → project type
        /// id by family-and-type name. Only keys not already in the map are added, so entries
        /// written by CopySectionTypes stay as they are.
        /// </summary>
        void GetFillSectionViewTypesMapping(Dictionary<ElementId, ElementId> sectionViewCopyMap)
        {
            try
            {
                var fromTemplate = ElementUtils.ViewUtils.GetAllViewTypesDetailAndSection(_templateDocument, false)
                .Select(x => new { Element = x, FamilyAndType = ElementUtils.ElementInfoUtils.GetFamilyAndTypeNameFromParameter(x) })
                .ToList();

                var fromProject = ElementUtils.ViewUtils.GetAllViewTypesDetailAndSection(_projectDoc, false)
                .Select(x => new { Element = x, FamilyAndType = ElementUtils.ElementInfoUtils.GetFamilyAndTypeNameFromParameter(x) })
                .ToList();


                foreach (var current in fromProject)
                {
                    var found = fromTemplate.Find(x => x.FamilyAndType == current.FamilyAndType);
                    ElementId src = ElementId.InvalidElementId;
                    if (found != null)
                    {
                        src = found.Element.Id;
                    }
                    if (!sectionViewCopyMap.ContainsKey(src))
                    {
                        sectionViewCopyMap.Add(src, current.Element.Id);
                    }
                }
            }
            catch { }
        }


        /// <summary>
        /// Renames each project family that has a type in bic by appending " renamed", each in its
        /// own transaction. The new name is made unique only against this category's families by
        /// appending "1" until it differs. Example: if "Tag renamed" exists, "Tag renamed1" is
        /// tried, then "Tag renamed11". A rename that throws is swallowed and the transaction is
        /// still committed.
        /// </summary>
        void RenameFamiliesOfCategory(BuiltInCategory bic)
        {
            try
            {
                List<Element> allTypes = GetAllTypesOfCategory(_projectDoc, bic);
                List<Family> allFamilies = ElementUtils.FamilyUtils.FamilyUtilities.ExtractUniqueFamilies(allTypes);
                foreach (Family fam in allFamilies)
                {
                    using (Transaction transaction = new Transaction(_projectDoc))
                    {
                        transaction.Start("Rename");
                        try
                        {
                            var newName = fam.Name + " renamed";
                            // allFamilies holds the live Family objects, so names changed earlier
                            // in this loop are part of the check.
                            while (allFamilies.Any(x => x.Name == newName))
                            {
                                newName += "1";
                            }
                            fam.Name = newName;
                        }
                        catch { }
                        transaction.Commit();
                    }
                }
            }
            catch { }



        }

        /// <summary>
        /// Loads the families of all template element types in the given category into the project.
        /// </summary>
        void LoadFamilyOverwriteExisting(BuiltInCategory builtInCategory)
        {
            List<Element> loadElements = GetAllTypesOfCategory(_templateDocument, builtInCategory);
            LoadFamilyOverwriteExisting(loadElements);
        }
        /// <summary>
        /// Reduces the types to their distinct families and loads each one into the project through
        /// FamilyLoaderUtilities. A throw ends the loop, so families after a failing one are not
        /// loaded, and nothing is reported.
        /// </summary>
        void LoadFamilyOverwriteExisting<T>(List<T> types) where T : Element
        {
            try
            {
                List<Family> uniqueFamilies = ElementUtils.FamilyUtils.FamilyUtilities.ExtractUniqueFamilies(types);
                if (uniqueFamilies.Any())
                {
                    using (Transaction transaction = new Transaction(_projectDoc, "Load Family"))
                    {
                        foreach (Family fam in uniqueFamilies)
                        {
                            ElementExtentions.FamilyLoaderUtilities.LoadFamilyToOtherDocument(fam, _projectDoc);
                        }
                    }
                }
            }
            catch { }


        }

        /// <summary>
        /// Re-links copied annotation types in two passes. FixSectionViewTagParametersaa first sets
        /// each project view type's section and callout symbol. This method then takes each
        /// template → project view type pair and sets the head, tail and callout head of those
        /// symbols to project types matched by name. The order matters because the second pass
        /// reads the symbol that the first pass sets.
        /// </summary>
        void FixSectionViewTagParameters(Dictionary<ElementId, ElementId> sectionViewCopyMap, Dictionary<ElementId, ElementId> sectionCalloutTypesMap)
        {
            try
            {
                FixSectionViewTagParametersaa(sectionViewCopyMap, sectionCalloutTypesMap);

                using (Transaction transaction = new Transaction(_projectDoc, "Set section view head/tail parameters"))
                {
                    transaction.Start();

                    // Candidate head/tail types are the project element types of the section head,
                    // callout head and elevation mark categories, matched later by Name only.
                    var tails = GetAllTypesOfCategory(_projectDoc, BuiltInCategory.OST_SectionHeads);
                    tails.AddRange(GetAllTypesOfCategory(_projectDoc, BuiltInCategory.OST_CalloutHeads));
                    tails.AddRange(GetAllTypesOfCategory(_projectDoc, BuiltInCategory.OST_ElevationMarks));
                    foreach (KeyValuePair<ElementId, ElementId> headType in sectionViewCopyMap)
                    {
                        ElementId oldVal = headType.Key;
                        ElementId newVal = headType.Value;
                        // Keys are template ids and values are project ids. Pairs where either
                        // element cannot be found are skipped.
                        Element dest = ElementUtils.CollectorUtils.GetElement(_templateDocument, oldVal);
                        Element proj = ElementUtils.CollectorUtils.GetElement(_projectDoc, newVal);
                        if (dest != null && proj != null)
                        {
                            FixSectionTag(dest, proj, tails);
                            FixCalloutTag(dest, proj, tails);

                        }

                    }


                    transaction.Commit();
                }
            }
            catch { }



        }

        /// <summary>
        /// Makes each project view type's section and callout symbols mirror its template
        /// counterpart. A fresh section-head map and the callout map (extended here in place)
        /// translate template symbol ids to project ids. If the template type has no symbol, the
        /// project one is cleared. If its symbol is in the map, the project gets the mapped id;
        /// otherwise the project value stays. Example: template symbol 101 with map entry 101→505
        /// sets 505.
        /// </summary>
        void FixSectionViewTagParametersaa(Dictionary<ElementId, ElementId> sectionViewCopyMap, Dictionary<ElementId, ElementId> sectionCalloutTypesMap)
        {
            try
            {
                Dictionary<ElementId, ElementId> sectionHeadTypeMapping = new Dictionary<ElementId, ElementId>();
                GetFillSectionHeadTypesMapping(sectionHeadTypeMapping);
                // Extends the caller's map in place, adding name matches alongside the ids copied
                // by CopySectionCallouts.
                GetFillSectionCalloutTypesMapping(sectionCalloutTypesMap);


                using (Transaction transaction = new Transaction(_projectDoc, "Set section view head/tail parameters"))
                {
                    transaction.Start();

                    foreach (KeyValuePair<ElementId, ElementId> madeType in sectionViewCopyMap)
                    {
                        ElementId oldVal = madeType.Key;
                        ElementId newVal = madeType.Value;
                        Element dest = ElementUtils.CollectorUtils.GetElement(_templateDocument, oldVal);
                        Element proj = ElementUtils.CollectorUtils.GetElement(_projectDoc, newVal);
                        if (dest != null && proj != null)
                        {
                            ElementId hteid = ElementUtils.ParameterUtilsAc.GetParameterValueAsElementId(dest, BuiltInParameter.VIEWER_ANNOTATION_SYMBOL_ID);
                            if (hteid == ElementId.InvalidElementId)
                            {
                                ElementUtils.ParameterUtilsAc.SetParameterValue(proj, BuiltInParameter.VIEWER_ANNOTATION_SYMBOL_ID, ElementId.InvalidElementId);
                            }
                            else
                            {
                                if (sectionHeadTypeMapping.ContainsKey(hteid))
                                {
                                    ElementUtils.ParameterUtilsAc.SetParameterValue(proj, BuiltInParameter.VIEWER_ANNOTATION_SYMBOL_ID, sectionHeadTypeMapping[hteid]);
                                }
                            }


                            ElementId htid = ElementUtils.ParameterUtilsAc.GetParameterValueAsElementId(dest, BuiltInParameter.VIEWER_CALLOUT_SYMBOL_ID);
                            if (htid == ElementId.InvalidElementId)
                            {
                                ElementUtils.ParameterUtilsAc.SetParameterValue(proj, BuiltInParameter.VIEWER_CALLOUT_SYMBOL_ID, ElementId.InvalidElementId);
                            }
                            else
                            {
                                if (sectionCalloutTypesMap.ContainsKey(htid))
                                {
                                    ElementUtils.ParameterUtilsAc.SetParameterValue(proj, BuiltInParameter.VIEWER_CALLOUT_SYMBOL_ID, sectionCalloutTypesMap[htid]);
                                }

                            }
                        }
                    }


                    transaction.Commit();
                }
            }
            catch { }

        }

        /// <summary>
        /// Copies the head and tail choice of the template view type's section symbol onto the
        /// project view type's symbol. Head and tail are resolved in the template, then matched by
        /// Name alone against headAndTailTypes, and the first candidate with that name wins. No
        /// match sets InvalidElementId, which clears that end. Line weight is copied as is. The
        /// parameter changes need the open project transaction that FixSectionViewTagParameters
        /// provides.
        /// </summary>
        void FixSectionTag(Element templateViewSection, Element projectViewSection, List<Element> headAndTailTypes)
        {

            ElementId hteid = ElementUtils.ParameterUtilsAc.GetParameterValueAsElementId(templateViewSection, BuiltInParameter.VIEWER_ANNOTATION_SYMBOL_ID);
            if (hteid != ElementId.InvalidElementId)
            {
                // Read from the project type, so it reflects the symbol
                // FixSectionViewTagParametersaa set just before.
                Element destAnn = ElementUtils.CollectorUtils.GetElement(_projectDoc, ElementUtils.ParameterUtilsAc.GetParameterValueAsElementId(projectViewSection, BuiltInParameter.VIEWER_ANNOTATION_SYMBOL_ID));
                Element src = ElementUtils.CollectorUtils.GetElement(_templateDocument, ElementUtils.ParameterUtilsAc.GetParameterValueAsElementId(templateViewSection, BuiltInParameter.VIEWER_ANNOTATION_SYMBOL_ID));
                if (destAnn != null && src != null)
                {
                    Element templateHead = ElementUtils.CollectorUtils.GetElement(_templateDocument, ElementUtils.ParameterUtilsAc.GetParameterValueAsElementId(src, BuiltInParameter.SECTION_HEAD));
                    Element templateTail = ElementUtils.CollectorUtils.GetElement(_templateDocument, ElementUtils.ParameterUtilsAc.GetParameterValueAsElementId(src, BuiltInParameter.SECTION_TAIL));
                    ElementId headId = ElementId.InvalidElementId;
                    ElementId tailId = ElementId.InvalidElementId;
                    if (templateHead != null)
                    {
                        var w = headAndTailTypes.Find(x => x.Name == templateHead.Name);
                        if (w != null)
                        {
                            headId = w.Id;
                        }
                    }
                    if (templateTail != null)
                    {
                        var w = headAndTailTypes.Find(x => x.Name == templateTail.Name);
                        if (w != null)
                        {
                            tailId = w.Id;
                        }
                    }

                    ElementUtils.ParameterUtilsAc.SetParameterValue(destAnn, BuiltInParameter.SECTION_HEAD, headId);
                    ElementUtils.ParameterUtilsAc.SetParameterValue(destAnn, BuiltInParameter.SECTION_TAIL, tailId);
                    ElementUtils.ParameterUtilsAc.CopyParameterValue(src, destAnn, BuiltInParameter.SECTION_LINE_WEIGHT);

                }

            }
        }
        /// <summary>
        /// Callout counterpart of FixSectionTag. It matches the template callout symbol's line-end
        /// head by name among headAndTailTypes and sets it on the project type's callout symbol,
        /// using InvalidElementId when nothing matches. It also copies the corner radius.
        /// </summary>
        void FixCalloutTag(Element templateViewSection, Element projectViewSection, List<Element> headAndTailTypes)
        {

            ElementId hteid = ElementUtils.ParameterUtilsAc.GetParameterValueAsElementId(templateViewSection, BuiltInParameter.VIEWER_CALLOUT_SYMBOL_ID);
            if (hteid != ElementId.InvalidElementId)
            {
                Element destAnn = ElementUtils.CollectorUtils.GetElement(_projectDoc, ElementUtils.ParameterUtilsAc.GetParameterValueAsElementId(projectViewSection, BuiltInParameter.VIEWER_CALLOUT_SYMBOL_ID));
                Element src = ElementUtils.CollectorUtils.GetElement(_templateDocument, ElementUtils.ParameterUtilsAc.GetParameterValueAsElementId(templateViewSection, BuiltInParameter.VIEWER_CALLOUT_SYMBOL_ID));
                if (destAnn != null && src != null)
                {
                    Element templateHead = ElementUtils.CollectorUtils.GetElement(_templateDocument, ElementUtils.ParameterUtilsAc.GetParameterValueAsElementId(src, BuiltInParameter.LINE_TAIL_HEAD));

                    ElementId headId = ElementId.InvalidElementId;
                    if (templateHead != null)
                    {
                        var w = headAndTailTypes.Find(x => x.Name == templateHead.Name);
                        if (w != null)
                        {
                            headId = w.Id;
                        }
                    }

                    ElementUtils.ParameterUtilsAc.SetParameterValue(destAnn, BuiltInParameter.LINE_TAIL_HEAD, headId);
                    ElementUtils.ParameterUtilsAc.CopyParameterValue(src, destAnn, BuiltInParameter.CALLOUT_CORNER_RADIUS);

                }

            }
        }

        /// <summary>
        /// Like the other Get*ToCopy methods, this gathers the same kind of element from both
        /// documents and lets the copy options pick which template ids to send. This one covers
        /// viewport types.
        /// </summary>
        IEnumerable<ElementId> GetViewPortTypesToCopy()
        {
            return FilterOutAlreadyInProject(ElementUtils.ViewUtils.GetViewPortTypes(_templateDocument), ElementUtils.ViewUtils.GetViewPortTypes(_projectDoc));
        }

        IEnumerable<ElementId> GetTitleBlockTypesToCopy()
        {
            return FilterOutAlreadyInProject(ElementUtils.CollectorUtils.GetTitleBlocksFamilySymbols(_templateDocument), ElementUtils.CollectorUtils.GetTitleBlocksFamilySymbols(_projectDoc));
        }

        IEnumerable<ElementId> GetViewTemplatesToCopy()
        {
            return FilterOutAlreadyInProject(ElementUtils.ViewUtils.GetViewTemplatesInDocument(_templateDocument), ElementUtils.ViewUtils.GetViewTemplatesInDocument(_projectDoc));
        }
        IEnumerable<ElementId> GetDraftingViewsToCopy()
        {
            return FilterOutAlreadyInProject(ElementUtils.ViewUtils.GetAllDraftingViews(_templateDocument), ElementUtils.ViewUtils.GetAllDraftingViews(_projectDoc));
        }

        IEnumerable<ElementId> GetSectionViewTypesToCopy()
        {
            return FilterOutAlreadyInProject(ElementUtils.ViewUtils.GetAllViewTypesDetailAndSection(_templateDocument, false), ElementUtils.ViewUtils.GetAllViewTypesDetailAndSection(_projectDoc, false));
        }

        /// <summary>
        /// Copies the section head types kept by the copy options. Their head and tail are cleared
        /// first in a template transaction that is rolled back, so the copies arrive without them
        /// and FixSectionTag sets them later by name. Returns template id → project id, or an empty
        /// map on any exception.
        /// </summary>
        Dictionary<ElementId, ElementId> CopySectionHeads()
        {
            List<LineAndTextAttrSymbol> sectionHeads = ElementUtils.ViewUtils.GetAllSectionHeadTypes(_templateDocument);
            using (Transaction transaction = new Transaction(_templateDocument, "Fix Callout/Section Tags"))
            {
                transaction.Start();
                try
                {
                    foreach (LineAndTextAttrSymbol sectionHead in sectionHeads)
                    {
                        ElementUtils.ParameterUtilsAc.SetParameterValue(sectionHead, BuiltInParameter.SECTION_HEAD, ElementId.InvalidElementId);
                        ElementUtils.ParameterUtilsAc.SetParameterValue(sectionHead, BuiltInParameter.SECTION_TAIL, ElementId.InvalidElementId);
                    }
                    ElementUtils.DocumentRefreshUtils.RegenerateDocument(_templateDocument);

                    Dictionary<ElementId, ElementId> map = DuplicateElementsAcrossDocuments(GetSectionHeadTypesToCopy());


                    transaction.RollBack();
                    return map;
                }
                catch { }
            }


            return new Dictionary<ElementId, ElementId>();
        }

        /// <summary>
        /// Same pattern for the callout symbol types referenced by view types: their line-end head
        /// is cleared, the types are copied, and the template change is rolled back. FixCalloutTag
        /// sets the project-side head afterwards.
        /// </summary>
        Dictionary<ElementId, ElementId> CopySectionCallouts()
        {
            List<Element> sectionCallouts = GetCalloutTypes(_templateDocument);
            using (Transaction transaction = new Transaction(_templateDocument, "Fix Callout/Section Tags"))
            {
                transaction.Start();
                try
                {
                    foreach (Element sectionCallout in sectionCallouts)
                    {
                        ElementUtils.ParameterUtilsAc.SetParameterValue(sectionCallout, BuiltInParameter.LINE_TAIL_HEAD, ElementId.InvalidElementId);
                    }
                    ElementUtils.DocumentRefreshUtils.RegenerateDocument(_templateDocument);

                    Dictionary<ElementId, ElementId> map = DuplicateElementsAcrossDocuments(GetCalloutTypesToCopy());


                    transaction.RollBack();
                    return map;
                }
                catch { }
            }


            return new Dictionary<ElementId, ElementId>();
        }

        IEnumerable<ElementId> GetSectionHeadTypesToCopy()
        {
            return FilterOutAlreadyInProject(ElementUtils.ViewUtils.GetAllSectionHeadTypes(_templateDocument), ElementUtils.ViewUtils.GetAllSectionHeadTypes(_projectDoc));
        }

        IEnumerable<ElementId> GetCalloutTypesToCopy()
        {
            return FilterOutAlreadyInProject(GetCalloutTypes(_templateDocument), GetCalloutTypes(_projectDoc));
        }

        IEnumerable<ElementId> GetTextNoteTypesToCopy()
        {
            return FilterOutAlreadyInProject(ElementUtils.TextNoteUtils.GetAllTextNoteTypes(_templateDocument), ElementUtils.TextNoteUtils.GetAllTextNoteTypes(_projectDoc));
        }

        IEnumerable<ElementId> GetLinearDiemnsionTypesToCopy()
        {
            return FilterOutAlreadyInProject(ElementUtils.DimensionUtils.GetLinearDimensionTypesInProject(_templateDocument), ElementUtils.DimensionUtils.GetLinearDimensionTypesInProject(_projectDoc));
        }

        IEnumerable<ElementId> GetCategoryTypesToCopy(BuiltInCategory bic)
        {
            return FilterOutAlreadyInProject(GetAllTypesOfCategory(_templateDocument, bic), GetAllTypesOfCategory(_projectDoc, bic));
        }

        /// <summary>
        /// Only legend views that are not view templates take part, compared through the copy
        /// options.
        /// </summary>
        IEnumerable<ElementId> GetLegendsToCopy()
        {
            IEnumerable<View> templateViews = ElementUtils.CollectorUtils.GetElementsOfClass(_templateDocument, typeof(View)).Cast<View>();
            List<View> templateLegends = templateViews.Where(x => x.ViewType == ViewType.Legend && !x.IsTemplate).ToList();

            IEnumerable<View> projectViews = ElementUtils.CollectorUtils.GetElementsOfClass(_projectDoc, typeof(View)).Cast<View>();
            List<View> projectLegends = projectViews.Where(x => x.ViewType == ViewType.Legend && !x.IsTemplate).ToList();

            return FilterOutAlreadyInProject(templateLegends, projectLegends);
        }

        /// <summary>
        /// For each template legend → project legend pair, copies the template legend's
        /// view-specific elements into the project legend. Each pair has its own try, so one
        /// failing legend does not stop the others. Ids already in _alreadyCopied are skipped, and
        /// the rest are recorded before copying.
        /// </summary>
        void DuplicateElementsAcrossViewsDocuments(Dictionary<ElementId, ElementId> dublicatedViewsMap)
        {
            try
            {
                foreach (KeyValuePair<ElementId, ElementId> pair in dublicatedViewsMap)
                {
                    try
                    {
                        View fromTemplate = ElementUtils.CollectorUtils.GetElement(_templateDocument, pair.Key) as View;
                        View toCurrentDocument = ElementUtils.CollectorUtils.GetElement(_projectDoc, pair.Value) as View;
                        if (toCurrentDocument != null && fromTemplate != null)
                        {
                            List<Element> viewElements = ElementUtils.CollectorUtils.GetElementsOfViewViewSpecific(fromTemplate);
                            if (!Utilities.CollectionUtils.IsNullOrEmptyIList(viewElements))
                            {
                                viewElements.RemoveAll(x => x.Category != null && x.Category.Id.IntegerValue == -2000055);
                                viewElements.RemoveAll(x => x.Category == null);
                                if (!Utilities.CollectionUtils.IsNullOrEmptyIList(viewElements))
                                {
                                    List<ElementId> copyFrom = viewElements.Where(x => !(x is ReferencePlane)).Select(x => x.Id).Distinct().ToList(); // don't copy reference planes, will throw exception
                                    copyFrom.RemoveAll(x => _alreadyCopied.Contains(x));
                                    _alreadyCopied.AddRange(copyFrom);

                                    ElementUtils.CopyUtils.TransfferBetweenProjects.DuplicateElementsAcrossViews(fromTemplate, copyFrom, toCurrentDocument, true);
                                }
                            }
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }


        /// <summary>
        /// Only stand-alone schedules take part. Schedules attached to an assembly instance and
        /// schedule templates are excluded on both sides before the copy options compare them.
        /// </summary>
        IEnumerable<ElementId> GetSchedulesToCopy()
        {
            List<ViewSchedule> templateSchedules = BelveTra.Revit.Extentions.Migrate2014.DuplicateViewUtils.GetSchedules(_templateDocument).Where(x => x.AssociatedAssemblyInstanceId == ElementId.InvalidElementId && !x.IsTemplate).ToList();
            List<ViewSchedule> projectSchedules = BelveTra.Revit.Extentions.Migrate2014.DuplicateViewUtils.GetSchedules(_projectDoc).Where(x => x.AssociatedAssemblyInstanceId == ElementId.InvalidElementId && !x.IsTemplate).ToList();

            return FilterOutAlreadyInProject(templateSchedules, projectSchedules);
        }

        /// <summary>
        /// Hands the template and project lists to the copy options and returns the ids of the
        /// elements it keeps. Despite the parameter names, it serves every element kind. It needs
        /// _copyOptions to have been set by CopyStandart.
        /// </summary>
        IEnumerable<ElementId> FilterOutAlreadyInProject<T>(List<T> templateSchedules, List<T> projectSchedules) where T : Element
        {
            List<Element> result = _copyOptions.ApplyCopyOptions(templateSchedules, projectSchedules);
            List<ElementId> ids = result.Select(x => x.Id).ToList();

            return ids;
        }

        static IEnumerable<T> FilterOutExistingNamesInCurrentProject<T>(IEnumerable<T> fromTemplate, IEnumerable<T> toDocument) where T : Element
        {
            try
            {
                return fromTemplate.Where(x => !toDocument.Any(y => y.Name == x.Name));
            }
            catch
            {
            }
            return fromTemplate;
        }

        /// <summary>
        /// Copies the given template ids into the project after removing duplicates and ids already
        /// in _alreadyCopied. Returns the dictionary from TransfferBetweenProjects, which callers
        /// read as template id → project id. If nothing is left to copy, the copy is not called and
        /// an empty map comes back. An exception also returns the map as it stood.
        /// </summary>
        Dictionary<ElementId, ElementId> DuplicateElementsAcrossDocuments(IEnumerable<ElementId> copyElements)
        {
            Dictionary<ElementId, ElementId> fromTemplateToDest = new Dictionary<ElementId, ElementId>();
            try
            {
                List<ElementId> copyFrom = copyElements.Distinct().ToList();
                copyFrom.RemoveAll(x => _alreadyCopied.Contains(x));
                _alreadyCopied.AddRange(copyFrom);


                if (copyFrom != null && copyFrom.Count > 0)
                {
                    fromTemplateToDest = ElementUtils.CopyUtils.TransfferBetweenProjects.DuplicateElementsAcrossDocuments(_templateDocument, copyFrom, _projectDoc, true);
                }
            }
            catch
            {
            }
            return fromTemplateToDest;
        }

        /// <summary>
        /// Tag types from both documents, filtered through the copy options.
        /// </summary>
        IEnumerable<ElementId> GetTagTypesToCopy()
        {
            return FilterOutAlreadyInProject(GetAllTagTypes(_templateDocument), GetAllTagTypes(_projectDoc));
        }

        /// <summary>
        /// Element types of all annotation categories from both documents, filtered through the
        /// copy options.
        /// </summary>
        IEnumerable<ElementId> GetAnnotationTypesToCopy()
        {
            return FilterOutAlreadyInProject(GetAllAnotationTypes(_templateDocument), GetAllAnotationTypes(_projectDoc));
        }


        /// <summary>
        /// Returns the element types found in doc's annotation categories.
        /// </summary>
        public List<Element> GetAllAnotationTypes(Document doc)
        {
            List<Element> ret = ElementUtils.CollectorUtils.GetElementsOfCategoriesWhereIsElementType(doc, ElementUtils.CategoryUtils.GetAnnotationCategories(doc));

            List<Element> detailNumberTypes = ret.FindAll(x => x.Name == "Detail Number");

            List<string> names = new List<string>();
            foreach (Element ret1 in ret)
            {
                names.Add(ElementUtils.ElementInfoUtils.GetFamilyAndTypeName(ret1, false));
            }
            names = names.OrderBy(x => x).ToList();

            List<string> m = names.Distinct().ToList();




            return ret;
        }

        /// <summary>
        /// Picks the annotation categories whose BuiltInCategory name ends in "Tags" or "Tag"
        /// (OST_DoorTags qualifies, OST_SectionHeads does not) and returns the element types in
        /// them. Categories that map to no built-in category are left out.
        /// </summary>
        public List<Element> GetAllTagTypes(Document doc)
        {
            var guessTagCategories = ElementUtils.CategoryUtils.GetAnnotationCategories(doc)
                    .Select(cat => new { cat, bic = ElementUtils.CategoryUtils.GetBuiltInCategory(cat) })
                    .Where(a => a.bic != BuiltInCategory.INVALID)
                    .Select(a => new { a.cat, categoryName = a.bic.ToString() })
                    .Where(a => a.categoryName.EndsWith("Tags") || a.categoryName.EndsWith("Tag"))
                    .Select(a => a.cat);

            return ElementUtils.CollectorUtils.GetElementsOfCategoriesWhereIsElementType(doc, guessTagCategories.ToList());
        }

        /// <summary>
        /// Element types of a single built-in category in doc. Both the family-loading and the
        /// rename steps build on it.
        /// </summary>
        public List<Element> GetAllTypesOfCategory(Document doc, BuiltInCategory bic)
        {

            return ElementUtils.CollectorUtils.GetElementsOfCategoriesWhereIsElementType(doc, bic);
        }
    }
}
