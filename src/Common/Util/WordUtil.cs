/*
 * Locates Word objects through COM interop: page numbers, the active page, ranges, the selection,
 * floating and inline shapes, fields and document variables. Most lookups start from GetDocument,
 * optionally by document name, then narrow to a range or collection and return one element,
 * releasing in finally blocks the intermediate COM objects they obtained. Shapes and inline shapes
 * are found either by a stored 1-based index inside a stored character range or by matching an
 * ExcelLink name in their alternative text; both the Updateable and the explicit-parameter
 * overloads end in GetShapeFromShapeCollection. Field helpers read a field's code text and keep it
 * only when it carries the link marker, while GetWordApp tells callers whether the application
 * object they received must be released.
 */
using IxreLio.Common.ExcelLinks;
using IxreLio.Common.Links.Updating;
using IxreLio.Common.Util;
using IxreLio.Word.Shapes;

using Microsoft.Office.Interop.Word;

using System;
using System.Linq;
using System.Runtime.InteropServices;

using IxreLio.Common.Errors;
using Field = Microsoft.Office.Interop.Word.Field;

namespace IxreLio.Common.Util
{
    using Selection = Microsoft.Office.Interop.Word.Selection;
    internal static partial class WordUtil
    {
        /// <summary>
        /// Returns the page holding the range's active end, or -1 when Word returns nothing,
        /// returns text that is not an integer, or throws. For example, a returned value of 3
        /// converts to "3" and parses to 3.
        /// </summary>
        internal static int GetPageNumber(Range range)
        {
            try
            {
                string pageText = Convert.ToString(range.get_Information(WdInformation.wdActiveEndPageNumber));
                if (string.IsNullOrEmpty(pageText)) return -1;
                int pageNumber;
                if (!int.TryParse(pageText, out pageNumber)) return -1;
                return pageNumber;
            }
            catch
            {
                // ignore
                return -1;
            }
        }

        internal static Range GetActivePage()
        {
            Document d = GetDocument();
            if (d == null) { return null; }

            try
            {
                return GetPage(d);
            }
            finally
            {
                // This finally runs only after GetPage has produced its result, so the document
                // stays usable for the whole lookup.
                if (d != null) { Marshal.ReleaseComObject(d); }
            }


        }

        /// <summary>
        /// Returns the first inline shape in the range's first paragraph whose alternative text is
        /// empty, skipping shapes that already carry text. Errors are logged and give null.
        /// </summary>
        internal static InlineShape GetPastedInlineShape(Range range)
        {
            try
            {
                Range firstParagraphRange = range.Paragraphs.First.Range;
                if (firstParagraphRange.InlineShapes == null) { return null; }
                if (firstParagraphRange.InlineShapes.Count == 0) { return null; }
                foreach (InlineShape inlineShape in firstParagraphRange.InlineShapes)
                {
                    if (string.IsNullOrEmpty(inlineShape.AlternativeText))
                    {
                        return inlineShape;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.LogError(ex, MethodSource.Library);
            }

            return null;
        }

        internal static Shape GetShape(Updateable updateable)
        {
            if (updateable == null) { return null; }

            return GetShape(updateable.WDShapeIndex, updateable.WDRangeStart, updateable.WDRangeEnd, updateable.WDShapeAlternativeText, updateable.DocumentName);
        }

        internal static Shape GetShape(int index, int rangeStart, int rangeEnd, string alternativeText, string documentName = null)
        {
            Range range = null;
            Microsoft.Office.Interop.Word.Document document = null;
            dynamic shapes = null;

            try
            {

                // The stored range is searched only when both index and rangeStart are positive.
                // Otherwise the whole document's Shapes collection is searched, where the index
                // can still apply: index 2 with rangeStart 0 returns the document's second shape
                // if it has at least two.
                if (index > 0 && rangeStart > 0)
                {
                    range = GetRange(rangeStart, rangeEnd, documentName);
                    if (range == null) { return null; }
                    shapes = range.ShapeRange; // this may be null if there are no shapes within the range
                }
                else
                {
                    document = GetDocument(documentName);
                    if (document == null) { return null; }

                    shapes = document.Shapes;
                }

                return GetShapeFromShapeCollection(shapes, index, alternativeText);
            }
            finally
            {
                // Only the container and the collection are released here; the shape returned from
                // the collection is left for the caller.
                if (range != null) { Marshal.ReleaseComObject(range); }

                if (document != null) { Marshal.ReleaseComObject(document); }

                if (shapes != null) { Marshal.ReleaseComObject(shapes); }
            }

        }

        internal static InlineShape GetInlineShape(Updateable updateable)
        {
            if (updateable == null) { return null; }

            // Inline shapes use their own stored index and collection range, but share the
            // alternative text with floating shapes.
            return GetInlineShape(updateable.WDInlineShapeIndex, updateable.WDShapeCollectionRangeStart, updateable.WDShapeCollectionRangeEnd, updateable.WDShapeAlternativeText, updateable.DocumentName);
        }


        internal static InlineShape GetInlineShape(int index, int rangeStart, int rangeEnd, string alternativeText, string documentName = null)
        {
            InlineShapes shapes = null;
            // Dynamic because it holds either a Range or a Document, and both expose InlineShapes.
            dynamic shapesContainer;

            if (index > 0 && rangeStart > 0)
            {
                shapesContainer = GetRange(rangeStart, rangeEnd, documentName);
            }
            else
            {
                shapesContainer = GetDocument(documentName);
            }

            try
            {
                if (shapesContainer == null) { return null; }

                shapes = shapesContainer.InlineShapes;

                return GetShapeFromShapeCollection(shapes, index, alternativeText);
            }
            finally
            {
                if (shapesContainer != null)
                {
                    Marshal.ReleaseComObject(shapesContainer);
                }

                if (shapes != null)
                {
                    Marshal.ReleaseComObject(shapes);
                }
            }
        }


        /// <summary>
        /// The index is 1-based like Word collections, and an index from 1 to Count wins without
        /// any text check. An index outside that range, such as 5 in a collection of 3, falls back
        /// to parsing the alternative text as an ExcelLink; null is returned when that text is
        /// empty or the link is invalid.
        /// </summary>
        internal static dynamic GetShapeFromShapeCollection(dynamic shapes, int index, string alternativeText)
        {
            if (shapes == null || shapes.Count <= 0) { return null; }

            if (index > 0 && index <= shapes.Count)
            {
                return shapes[index];
            }

            if (string.IsNullOrEmpty(alternativeText)) { return null; }

            ExcelLink link = new ExcelLink(alternativeText);
            if (!link.IsValid) { return null; }

            // check for shape with ExcelLink
            for (int i = 1; i <= shapes.Count; i++)
            {
                dynamic shape = shapes[i];
                // Keeps the matching shape alive for the caller, while the finally releases every
                // shape that is skipped, including those left by continue.
                bool release = true;
                try
                {
                    if (shape == null) { continue; }

                    string id = shape.AlternativeText;
                    if (string.IsNullOrEmpty(id)) { continue; }

                    // Matching is by substring, so the first shape in collection order whose
                    // alternative text contains the link name is returned.
                    if (!id.Contains(link.Name)) { continue; }

                    release = false;
                    return shape;
                }
                finally
                {
                    if (release && shape != null)
                    {
                        Marshal.ReleaseComObject(shape);
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Returns the whole document's range, or null when no document is found.
        /// </summary>
        internal static Range GetDocumentRange(string documentName = null)
        {
            Microsoft.Office.Interop.Word.Document d = GetDocument(documentName);

            try
            {
                return d?.Range();
            }
            finally
            {
                if (d != null)
                {
                    Marshal.ReleaseComObject(d);
                }
            }
        }

        /// <summary>
        /// start and end are character positions in the named document, or in the document
        /// GetDocument picks when no name is given.
        /// </summary>
        internal static Range GetRange(int start, int end, string documentName = null)
        {
            Microsoft.Office.Interop.Word.Document d = GetDocument(documentName);
            if (d == null) { return null; }

            try
            {
                return d.Range(start, end);
            }
            finally
            {
                if (d != null)
                {
                    Marshal.ReleaseComObject(d);
                }
            }
        }


        /// <summary>
        /// The application is released only when GetWordApp reports it did not come from the add-in
        /// host. The selection is released after its Range has been read, and the range goes to the
        /// caller.
        /// </summary>
        internal static Range GetSelectedRange()
        {
            bool release;
            _Application wordApp = GetWordApp(out release);
            if (wordApp == null) { return null; }

            Selection sel = null;

            try
            {
                sel = wordApp.Selection;
                if (sel == null) { return null; }

                return sel.Range;
            }
            finally
            {
                if (wordApp != null && release)
                {
                    Marshal.ReleaseComObject(wordApp);
                }
                if (sel != null) { Marshal.ReleaseComObject(sel); }
            }
        }

        /// <summary>
        /// Uses the stored index of the variable field.
        /// </summary>
        internal static Field GetFieldVariableAtIndex(FieldWithMetadata field)
        {
            return GetFieldAtIndex(field.VarFieldIndex, field.DocumentName);
        }

        /// <summary>
        /// Uses the stored index of the reference field.
        /// </summary>
        internal static Field GetRefFieldAtIndex(FieldWithMetadata field)
        {
            return GetFieldAtIndex(field.RefFieldIndex, field.DocumentName);
        }
        /// <summary>
        /// The index is passed straight to the Fields collection, which is 1-based. A document with
        /// no fields returns null before any indexing.
        /// </summary>
        internal static Field GetFieldAtIndex(int index, string documentName = null)
        {
            Microsoft.Office.Interop.Word.Document d = GetDocument(documentName);
            if (d == null) { return null; }

            Fields fields = null;
            try
            {
                fields = d.Fields;
                if (fields == null || fields.Count <= 0) { return null; }

                return fields[index];

            }
            finally
            {
                if (fields != null) { Marshal.ReleaseComObject(fields); }
                if (d != null) { Marshal.ReleaseComObject(d); }
            }

        }

        /// <summary>
        /// Delegates the name search to the overload that takes the Variables collection; the
        /// collection and the document are released afterwards.
        /// </summary>
        internal static Variable GetVariableByName(string varName, string documentName = null)
        {
            Microsoft.Office.Interop.Word.Document d = GetDocument(documentName);
            Variables vars = null;
            try
            {
                if (d == null) { return null; }

                vars = d.Variables;

                return GetVariableByName(vars, varName);
            }
            finally
            {
                if (vars != null) { Marshal.ReleaseComObject(vars); }
                if (d != null) { Marshal.ReleaseComObject(d); }
            }
        }

        /// <summary>
        /// Gives the field code text only when it is non-empty and contains the ___VVRNG_ marker;
        /// any COM error also yields null.
        /// </summary>
        private static String GetLinkRelevantCodeTextFromField(Field field)
        {
            Range code = null;
            try
            {
                code = field.Code;
                if (code == null) { return null; }

                if (string.IsNullOrEmpty(code.Text))
                {
                    return null;
                }

                // header links do not contain any text
                // the codetext would then be: DOCVARIABLE  
                if (!code.Text.Contains("___VVRNG_"))
                {
                    return null;
                }

                // The whole code text is returned, keyword and switches included;
                // GetCleanVariableNameFromFieldCode strips those.
                return code.Text;
            }
            catch
            {
                //ignore
            }
            finally
            {
                if (code != null)
                {
                    Marshal.ReleaseComObject(code);
                }
            }
            return null;
        }

        /// <summary>
        /// The link id is the complete field code text, not a trimmed name.
        /// </summary>
        internal static string GetLinkIdFromField(Field field)
        {
            return GetLinkRelevantCodeTextFromField(field);
        }

        /// <summary>
        /// Removes the DOCVARIABLE keyword and the MERGEFORMAT switch, then trims. For example, "
        /// DOCVARIABLE ___VVRNG_a \* MERGEFORMAT " becomes "___VVRNG_a".
        /// </summary>
        internal static string GetCleanVariableNameFromFieldCode(Field field)
        {
            String codeText = GetLinkRelevantCodeTextFromField(field);
            if (string.IsNullOrEmpty(codeText)) { return null; }
            String docVariableString = "DOCVARIABLE";
            String mergeFormatString = "\\* MERGEFORMAT";
            return codeText.Replace(docVariableString, "").Replace(mergeFormatString, "").Trim();

        }

        internal static _Application GetWordApp(out bool release)
        {
            // release is true only when the host application is not a Word application. The object
            // then comes from COMUtil.GetCOMObject and the caller must release it, whereas the
            // host's own object must not be released.
            release = !(ThisAddIn.Instance.HostApplication is _Application);

            return ThisAddIn.Instance.HostApplication as _Application ?? COMUtil.GetCOMObject<_Application>(COMNames.Word);

        }


        internal static Selection GetSelection(out WdSelectionType type)
        {
            bool release;
            _Application wordApp = GetWordApp(out release);

            Window curWin = null;

            try
            {
                // type is set before the early returns so every exit reports wdNoSelection unless
                // a selection was found.
                type = WdSelectionType.wdNoSelection;
                if (wordApp == null) { return null; }

                curWin = wordApp.ActiveWindow;
                if (curWin == null) { return null; }

                Selection sel = curWin.Selection;

                if (sel == null) { return null; }

                type = sel.Type;

                // The selection is returned unreleased for the caller; only the window and, when
                // required, the application are released.
                return sel;
            }
            finally
            {
                if (wordApp != null && release)
                {
                    Marshal.ReleaseComObject(wordApp);
                }
                if (curWin != null) { Marshal.ReleaseComObject(curWin); }
            }

        }


        /// <summary>
        /// Looks the variable up by the field's stored DocVariableName in the field's document.
        /// </summary>
        internal static Variable GetDocVariable(FieldWithMetadata field)
        {
            return GetVariableByName(field.DocVariableName, field.DocumentName);
        }
    }
}
