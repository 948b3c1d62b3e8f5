/*
 * Finds the linked text fields in a Word document and turns them into updatable items. Scanning
 * pairs document-variable fields with ref or empty fields whose link ID parses to a valid Excel
 * link; a pair forms when the link's name equals the variable name. GetFields then looks up each
 * paired field and its document variable, recreates a missing variable where it can, and wraps
 * each survivor in an Updateable. FieldWithMetadata carries the pairing between the two stages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Word;
using IxreLio.Common.ExcelLinks;
using IxreLio.Common.Links.Updating;
using IxreLio.Common.UI;
using IxreLio.Common.Util;

namespace IxreLio.Word.Shapes
{
    static class FieldController
    {
        /// <summary>
        /// Returns the document-variable fields found, in field order, each filled with its
        /// matching link field's index and ID when one exists. shallowCheck scans only the active
        /// page, looks only at variable fields and stops at the first. selectionOnly keeps only
        /// variable fields whose result overlaps r. onlyOne stops once a link's name matches an
        /// already seen variable.
        /// </summary>
        internal static List<FieldWithMetadata> GetLinkVariableNamesInRange(Range r, Document d, bool shallowCheck,
            bool selectionOnly, bool onlyOne)
        {
            var result = new List<FieldWithMetadata>();
            // Maps each variable name to the positions in result of its variable fields, so one
            // name can have several fields.
            var varFieldInfos = new Dictionary<string, List<int>>();
            var validLinkFields = new List<FieldWithMetadata>();

            Fields fields = null; Range checkRange = null;
            int cStart = r.Start; int cEnd = r.End;
            try
            {
                // A collapsed selection outside any field result is treated as touching no field,
                // so the scan is skipped.
                if (selectionOnly && cStart == cEnd && !((bool)r.Information[WdInformation.wdInFieldResult]))
                {
                    return result;
                }

                // Scanning covers the active page or the whole document, not r itself; r only
                // bounds the overlap test below.
                checkRange = shallowCheck ? WordUtil.GetActivePage() : WordUtil.GetDocumentRange();
                fields = checkRange.Fields;

                if (fields == null || fields.Count <= 0)
                {
                    return result;
                }

                bool doBreak = false;
                for (int i = 1; i <= fields.Count; i++) // Indexes begin with 1
                {
                    if (doBreak) { break; }

                    Field f = null;
                    try
                    {
                        f = fields[i];
                        if (f == null) { continue; }

                        // In a shallow check only the presence of a variable field matters.
                        if (shallowCheck && f.Type != WdFieldType.wdFieldDocVariable)
                        {
                            continue;
                        }

                        switch (f.Type)
                        {
                            case WdFieldType.wdFieldDocVariable:
                                {
                                    string varName = WordUtil.GetCleanVariableNameFromFieldCode(f);
                                    if (string.IsNullOrEmpty(varName))
                                    {
                                        continue;
                                    }

                                    if (selectionOnly)
                                    {
                                        Range fRange = f.Result;
                                        try
                                        {
                                            if (fRange == null) { continue; }
                                            // This overlap test also accepts fields touching
                                            // either edge. For example, a selection at 10 to 20
                                            // keeps a result spanning 20 to 25 but drops one at 21
                                            // to 25. If reading the range throws, the field is
                                            // still kept.
                                            if (fRange.End < cStart || fRange.Start > cEnd)
                                            {
                                                continue;
                                            }
                                        }
                                        catch
                                        {
                                        }
                                        finally
                                        {
                                            if (fRange != null) { System.Runtime.InteropServices.Marshal.ReleaseComObject(fRange); }
                                        }
                                    }

                                    result.Add(new FieldWithMetadata(f.Index, varName, d.Name));
                                    if (shallowCheck) { return result; }

                                    if (!varFieldInfos.ContainsKey(varName)) { varFieldInfos.Add(varName, new List<int>()); }
                                    // Records the position the field just took in result; for
                                    // example, the third variable field added gets position 2.
                                    varFieldInfos[varName].Add(result.Count - 1);

                                    break;
                                }
                            case WdFieldType.wdFieldEmpty:
                            case WdFieldType.wdFieldRef:
                                {
                                    string linkId = WordUtil.GetLinkIdFromField(f);
                                    if (string.IsNullOrEmpty(linkId))
                                    {
                                        continue;
                                    }
                                    var excelLink = new ExcelLink(linkId);
                                    if (!excelLink.IsValid)
                                    {
                                        continue;
                                    }
                                    validLinkFields.Add(new FieldWithMetadata(linkId, excelLink.Name, f.Index));
                                    if (onlyOne)
                                    {
                                        // The scan stops only when the matching variable field
                                        // came earlier; a link field seen before its variable does
                                        // not stop it.
                                        doBreak = varFieldInfos.ContainsKey(excelLink.Name);
                                    }
                                    break;
                                }
                        }
                    }
                    finally
                    {
                        if (f != null) { System.Runtime.InteropServices.Marshal.ReleaseComObject(f); }
                    }
                }
            }
            finally
            {
                // The COM collections are released here, before pairing, which uses only the
                // managed lists.
                if (checkRange != null) { System.Runtime.InteropServices.Marshal.ReleaseComObject(checkRange); }
                if (fields != null) { System.Runtime.InteropServices.Marshal.ReleaseComObject(fields); }
            }

            if (!shallowCheck && validLinkFields.Count > 0)
            {
                foreach (var linkField in validLinkFields)
                {
                    List<int> indexToFind;
                    if (varFieldInfos.TryGetValue(linkField.DocVariableName, out indexToFind))
                    {
                        foreach (int resultIndex in indexToFind)
                        {
                            // Every variable field with this name receives the link's field index
                            // and ID; if several link fields share a name, the last one in field
                            // order wins. For example, variable A at result position 0 and a link
                            // named A at field index 5 give result[0] a ref index of 5.
                            result[resultIndex].SetRefFieldIndex(linkField.RefFieldIndex, linkField.LinkId);
                        }
                    }
                }
            }

            return result;
        }

        internal static bool DoesSelectionContainLinkFields(Range r, Document d)
        {
            // Uses the shallow, selection-bounded, first-match mode, so at most one variable field
            // from the active page is returned.
            return GetLinkVariableNamesInRange(r, d, true, true, true).Count > 0;
        }

        /// <summary>
        /// Returns an empty list, never null, when no candidates are found; firstOnly becomes the
        /// scan's early-stop option.
        /// </summary>
        internal static UpdateablesList GetFields(Range r, Document d, ProgressForm p = null,
            bool selectionOnly = false, bool firstOnly = false)
        {
            var result = new UpdateablesList(UpdateMode.All);

            System.Collections.Generic.List<FieldWithMetadata> linkFields = GetLinkVariableNamesInRange(
                r, d, false, selectionOnly, firstOnly);

            if (linkFields == null || linkFields.Count <= 0)
            {
                return result;
            }

            int foundCount = 0;
            foreach (var linkField in linkFields)
            {
                Field vField = null;
                Microsoft.Office.Interop.Word.Variable docVar = null;
                try
                {
                    vField = WordUtil.GetFieldVariableAtIndex(linkField);
                    docVar = WordUtil.GetDocVariable(linkField);


                    if (docVar == null)
                    {
                        // A missing document variable is recreated under the field's variable
                        // name; the item is skipped only if that fails.
                        if (!linkField.AttemptRepair(d))
                        {
                            continue;
                        }
                    }

                    foundCount++;
                    // The count covers only kept items while the total covers all candidates,
                    // giving for example "Processing link 2 of 5" after one was skipped. An
                    // exception on one candidate drops only that candidate.
                    p?.SetText($"Processing link {foundCount} of {linkFields.Count}...");

                    result.Add(new Updateable(vField, linkField));
                }
                catch
                {
                }
                finally
                {
                    if (vField != null) { System.Runtime.InteropServices.Marshal.ReleaseComObject(vField); }
                    if (docVar != null) { System.Runtime.InteropServices.Marshal.ReleaseComObject(docVar); }
                }
            }

            return result;
        }
    }
    /// <summary>
    /// Pairing record for one linked field: the variable field's index and name, the matching link
    /// field's index and ID, and the document name.
    /// </summary>
    class FieldWithMetadata
    {
        internal string DocVariableName { get; private set; } = null;
        internal int VarFieldIndex { get; private set; }
        internal int RefFieldIndex { get; private set; }
        internal string LinkId { get; private set; } = null;
        internal string DocumentName { get; private set; } = null;
        internal bool RequiresRepair { get; private set; } = false;

        /// <summary>
        /// Built for a link field; the name is the link's name, used later to find its variable
        /// field.
        /// </summary>
        internal FieldWithMetadata(string linkId, string docVarName, int refFieldIndex)
        {
            RefFieldIndex = refFieldIndex;
            DocVariableName = docVarName;
            LinkId = linkId;
        }

        internal FieldWithMetadata(int refFieldIndex, int varFieldIndex, string varName, string docName, string linkId)
        {
            RefFieldIndex = refFieldIndex;
            VarFieldIndex = varFieldIndex;
            DocVariableName = varName;
            DocumentName = docName;
            LinkId = linkId;
        }

        internal FieldWithMetadata(int varFieldIndex, string docVarName, string docName)
        {
            VarFieldIndex = varFieldIndex;
            DocVariableName = docVarName;
            DocumentName = docName;
        }

        internal void SetRefFieldIndex(int refFieldIndex, string linkId)
        {
            RefFieldIndex = refFieldIndex;
            LinkId = linkId;
        }

        /// <summary>
        /// Adds a document variable named after this field's variable through the export controller
        /// and reports whether one came back.
        /// </summary>
        internal bool AttemptRepair(Document d)
        {
            Microsoft.Office.Interop.Word.Variable newVar = null;
            try
            {
                newVar = IxreLio.Common.Links.ExportController.AddLinkVariable(d, DocVariableName);
                return newVar != null;
            }
            finally
            {
                if (newVar != null) { System.Runtime.InteropServices.Marshal.ReleaseComObject(newVar); }
            }
        }

    }
}
