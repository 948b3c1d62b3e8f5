/*
 * Builds the list of picture-like shapes found on every worksheet of the workbook that
 * ExcelUtil.GetWorkbook returns, and defines the list columns and the node type that shows and
 * deletes each one. GetItems walks sheets and then shapes through Excel's one-based COM
 * collections, advancing the progress bar once per sheet and releasing each COM object in finally
 * blocks as it goes. Each matching shape becomes an ImageNode, which copies its name, size, sheet
 * name and top-left address when it is created. Deleting a node later looks the shape up again
 * through its ExcelSource rather than keeping the shape it was built from.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using BrightIdeasSoftware;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Core;
using System.Windows.Forms;
using IxreLio.Common.Util;
using Application = Microsoft.Office.Interop.Excel.Application;
using Point = System.Drawing.Point;
using Shape = Microsoft.Office.Interop.Excel.Shape;

namespace IxreLio.Excel.FileCleaner.Cleaners
{
    public class ImageCleaningController : CleaningNodeView
    {
        /// <summary>
        /// Returns null when there is no workbook or no worksheets collection, but an empty list
        /// when the workbook has no matching shapes.
        /// </summary>
        public override List<CleaningNode> GetItems(ProgressBarController progress)
        {
            var workbook = ExcelUtil.GetWorkbook();

            Sheets sheets = null;
            
            try
            {
                sheets = workbook?.Worksheets;
            
                if (sheets == null)
                {
                    return null;
                }
            
                // The maximum is the number of sheets, so a workbook with 3 sheets gets 3
                // increments, one per pass of the loop below.
                progress.SetMaximum(sheets.Count);

                var nodes = new List<CleaningNode>();
                
                for (int i = 1; i <= sheets.Count; i++)
                {
                    object sheet = null;
                    
                    Microsoft.Office.Interop.Excel.Shapes shapes = null;
                    
                    try
                    {
                        // The increment comes before any check, so chart sheets and sheets without
                        // shapes still advance the bar and the count reaches the maximum.
                        progress.Increment();

                        sheet = sheets[i];
                        // Sheets holds chart sheets as well as worksheets, and only worksheets are
                        // searched.
                        if (sheet == null || COMUtil.GetType(sheet) != ComType.Worksheet)
                        {
                            continue;
                        }
                        shapes = ((Microsoft.Office.Interop.Excel.Worksheet)sheet).Shapes;

                        if (shapes == null || shapes.Count <= 0)
                        {
                            continue;
                        }

                        // Shape indexes start at 1, as in every Excel COM collection.
                        for (var j = 1; j <= shapes.Count; j++)
                        {
                            Shape shape = null;
                            // A failure on one shape is caught here, so the loop goes on to the
                            // next shape instead of giving up the whole sheet.
                            try
                            {
                                shape = shapes.Item(j);
                                    if (shape == null)
                                    {
                                        continue;
                                    }
    
                                    // Only pictures, linked pictures, diagrams and media are
                                    // listed; every other shape type falls through the switch and
                                    // is skipped.
                                    switch (shape.Type)
                                    {
                                        case MsoShapeType.msoPicture:
                                        case MsoShapeType.msoLinkedPicture:
                                        case MsoShapeType.msoDiagram:
                                        case MsoShapeType.msoMedia:
                                            nodes.Add(new ImageNode(shape, (Microsoft.Office.Interop.Excel.Worksheet)sheet, workbook));

                                            break;
                                    }
                            }
                            catch
                            {
    
                            }
                            finally {
                                // The shape is released once its values have been read, so the
                                // node relies on what its constructor copied and on its
                                // ExcelSource.
                                if (shape != null)
                                {
                                    Marshal.ReleaseComObject(shape);
                                }
                            }
                        }


                    }
                    catch
                    {
                        //do nothing
                    }
                    finally
                    {
                        
                        if (shapes != null)
                        {
                            Marshal.ReleaseComObject(shapes);
                        }
                        
                        // The item from sheets[i] is typed as object, so it is checked to be a COM
                        // object before it is released.
                        if (sheet != null && Marshal.IsComObject(sheet))
                        {
                            Marshal.ReleaseComObject(sheet);
                        }
                    }
                }

                progress.Finish();
                return nodes;
            }
            finally
            {
                if (workbook != null)
                {
                    Marshal.ReleaseComObject(workbook);
                }

                if (sheets != null)
                {
                    Marshal.ReleaseComObject(sheets);
                }
            }
        }

        /// <summary>
        /// ObjectListView fills each column by reading the model property named in AspectName, so
        /// these names must match the ImageNode properties.
        /// </summary>
        public override List<OLVColumn> GetViewColumns()
        {
            var columns = new List<OLVColumn>();
            columns.AddRange(GetBaseViewColumns());

            var topLeftColumn = new OLVColumn()
            {
                Text = @"Top left cell",
                AspectName = "TopLeftAddress",
                IsEditable = false,
                Width = 150
            };

            var widthColumn = new OLVColumn()
            {
                Text = @"W (px)",
                AspectName = "Width",
                IsEditable = false,
                Width = 70
            };

            var heightColumn = new OLVColumn()
            {
                Text = @"H (px)",
                AspectName = "Height",
                IsEditable = false,
                Width = 70
            };

            columns.Add(topLeftColumn);
            columns.Add(widthColumn);
            columns.Add(heightColumn);
            return columns;
        }

        /// <summary>
        /// No filter menu items are offered for images.
        /// </summary>
        public override ToolStripMenuItem[] GetFilterItems(FilterController filterController)
        {
            return null;
        }
    }

    /// <summary>
    /// One listed shape, with values fixed at the moment of the scan; later changes in Excel are
    /// not reflected until the items are gathered again.
    /// </summary>
    public class ImageNode : CleaningNode
    {
        public float Height { get; set; }

        public float Width { get; set; }

        public string TopLeftAddress { get; set; }

        public ImageNode(Shape shape, Microsoft.Office.Interop.Excel.Worksheet worksheet, Workbook workbook)
        {
            ExcelSource = new Selection.ExcelItem(shape, worksheet, workbook);
            Name = shape.Name;
            Height = shape.Height;
            Width = shape.Width;
            Source = worksheet.Name;
            TopLeftAddress = ExcelSource.RangeAddress;
        }

        /// <summary>
        /// Does nothing when the shape can no longer be found, for example after it was deleted in
        /// Excel, and any error raised by the delete is caught.
        /// </summary>
        public override void Delete()
        {
            var shape = ExcelUtil.GetShape(ExcelSource);

            if (shape == null)
            {
                return;
            }
            
            try
            {
                shape.Delete();
            }
            catch
            {
            }
            finally 
            {
                Marshal.ReleaseComObject(shape);
            }
        }

        public override string GetTooltip(int columnIndex)
        {
            return string.Empty;
        }
    }
}
