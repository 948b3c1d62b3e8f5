/*
 * Finds the pictures in a Word range whose id from GetIdFromShape passes
 * ExcelLinkUtil.IsValidLink. ForEachLinkedPicture walks the range's inline shapes first, then its
 * ShapeRange. For each match it calls a callback with the shape, an inline flag and the shape's
 * 1-based position in its own collection, and stops once the callback returns false. GetPictures
 * collects every match as an Updateable, and HasLinkedPicture stops at the first. Each shape and
 * collection taken from Word is released after use.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Word;
using IxreLio.Common.Links.Updating;
using IxreLio.Common.Util;

namespace IxreLio.Word.Shapes
{
    static partial class ShapeController
    {
        /// <summary>
        /// The linked inline shapes and shapes in a range, as updateables
        /// </summary>
        internal static UpdateablesList GetPictures(Range r)
        {
            var result = new UpdateablesList(UpdateMode.All);
            if (r == null) { return result; }

            // Start, end and document name are read once, so every Updateable stores the range's
            // position and document as they were when listed, without holding the Range itself.
            int start = r.Start, end = r.End;
            string documentName = null;
            Document d = null;
            try
            {
                d = r.Document;
                documentName = d?.Name;
            }
            finally
            {
                if (d != null) { Marshal.ReleaseComObject(d); }
            }

            ForEachLinkedPicture(r, (shape, inline, index) =>
            {
                result.Add(new Updateable(shape, inline, index, start, end, documentName));
                return true;
            });
            return result;
        }

        internal static bool HasLinkedPicture(Range r)
        {
            bool found = false;
            // The assignment sets found and the lambda returns false, so the walk stops after the
            // first linked picture.
            ForEachLinkedPicture(r, (shape, inline, index) => !(found = true));
            return found;
        }

        /// <summary>
        /// Calls f(shape, isInline, index in its collection) for each picture whose alternative text is a link, while f returns true
        /// </summary>
        private static void ForEachLinkedPicture(Range r, Func<object, bool, int, bool> f)
        {
            InlineShapes inlineShapes = null;
            dynamic shapes = null;
            try
            {
                inlineShapes = r.InlineShapes;
                // i counts inline shapes from 1 as they are enumerated, so the index passed on
                // matches the collection's 1-based position.
                int i = 0;
                if (inlineShapes != null)
                {
                    foreach (InlineShape s in inlineShapes)
                    {
                        i++;
                        try
                        {
                            if (ExcelLinkUtil.IsValidLink(GetIdFromShape(s)) && !f(s, true, i)) { return; }
                        }
                        finally
                        {
                            Marshal.ReleaseComObject(s);
                        }
                    }
                }

                // Any exception from ShapeRange ends the walk after the inline shapes instead of
                // failing it.
                try
                {
                    shapes = r.ShapeRange;
                }
                catch
                {
                    shapes = null; // no shapes in the range
                }
                if (shapes == null) { return; }
                // i restarts at 1, so floating shapes are numbered apart from inline ones, and
                // Count is read again through the dynamic binder on each pass.
                for (i = 1; i <= shapes.Count; i++)
                {
                    Shape s = shapes[i];
                    if (s == null) { continue; }
                    try
                    {
                        if (ExcelLinkUtil.IsValidLink(GetIdFromShape(s)) && !f(s, false, i)) { return; }
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(s);
                    }
                }
            }
            finally
            {
                if (inlineShapes != null) { Marshal.ReleaseComObject(inlineShapes); }
                if (shapes != null) { Marshal.ReleaseComObject(shapes); }
            }
        }
    }
}
