/*
 * Looks up Word objects: a document by name, by full name or the active one; the page range around
 * the selection; the highest-indexed shape without alternative text; and a document variable by
 * name. The loops release each item they pass over and the collections they walk, but return the
 * matching item unreleased, so the caller owns it. GetDocument, GetPage and GetPastedShape turn
 * failures into null, while GetVariableByName has no handler and lets exceptions through.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Word;

namespace IxreLio.Common.Util
{
    internal static partial class WordUtil
    {
        /// <summary>
        /// The open document of that name (or full name), or the active document
        /// </summary>
        internal static Document GetDocument(string documentName = null)
        {
            // The out flag decides whether the finally block releases app.
            _Application app = GetWordApp(out bool release);
            Documents docs = null;
            try
            {
                if (app == null) { return null; }
                if (string.IsNullOrEmpty(documentName)) { return app.ActiveDocument; }

                docs = app.Documents;
                foreach (Document d in docs)
                {
                    // Matches either the short name, such as Report.docx, or the full path; the
                    // string comparison is ordinal and case-sensitive.
                    if (documentName.Equals(d.Name) || documentName.Equals(d.FullName)) { return d; }
                    // Non-matching documents are released at once; only the match leaves the loop
                    // unreleased.
                    Marshal.ReleaseComObject(d);
                }
            }
            catch
            {
                // no document open
            }
            finally
            {
                if (docs != null) { Marshal.ReleaseComObject(docs); }
                if (app != null && release) { Marshal.ReleaseComObject(app); }
            }
            return null;
        }

        /// <summary>
        /// The range of the page the selection is on
        /// </summary>
        internal static Range GetPage(Document d)
        {
            Bookmarks bookmarks = null; Bookmark page = null;
            try
            {
                bookmarks = d.Bookmarks;
                // \Page is Word's predefined bookmark for the page holding the selection; Item
                // takes the name by ref as an object.
                object name = "\\Page";
                page = bookmarks.Item(ref name);
                // Returns the bookmark's range; the Bookmark itself is released in finally, the
                // range is not.
                return page?.Range;
            }
            catch
            {
                return null;
            }
            finally
            {
                if (page != null) { Marshal.ReleaseComObject(page); }
                if (bookmarks != null) { Marshal.ReleaseComObject(bookmarks); }
            }
        }

        /// <summary>
        /// The floating shape just pasted at the range: the last shape of its document without alternative text
        /// </summary>
        internal static Shape GetPastedShape(Range r)
        {
            Document d = null; dynamic shapes = null;
            try
            {
                d = r.Document;
                shapes = d?.Shapes;
                if (shapes == null) { return null; }
                // Walks from the last shape down to the first (Word collections are 1-based), so
                // the highest-indexed shape without alternative text wins.
                for (int i = shapes.Count; i >= 1; i--)
                {
                    Shape s = shapes[i];
                    if (s == null) { continue; }
                    // For example, with three shapes where shape 3 has alternative text and shape
                    // 2 has none, shape 2 is returned.
                    if (string.IsNullOrEmpty(s.AlternativeText)) { return s; }
                    Marshal.ReleaseComObject(s);
                }
            }
            catch (Exception ex)
            {
                // A failure is logged and ends in null, the same result as finding no match.
                Errors.ErrorLogger.LogError(ex, Errors.MethodSource.Library);
            }
            finally
            {
                if (shapes != null) { Marshal.ReleaseComObject(shapes); }
                if (d != null) { Marshal.ReleaseComObject(d); }
            }
            return null;
        }

        /// <summary>
        /// Returns the first variable whose name matches exactly, or null for a null collection, an
        /// empty name or no match; exceptions from the loop propagate.
        /// </summary>
        internal static Variable GetVariableByName(Variables vars, string name)
        {
            if (vars == null || string.IsNullOrEmpty(name)) { return null; }
            foreach (Variable v in vars)
            {
                if (name.Equals(v.Name)) { return v; }
                Marshal.ReleaseComObject(v);
            }
            return null;
        }
    }
}
