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
            
                var sheetCount = sheets.Count;
                
                progress.SetMaximum(sheetCount);

                var shapes = new List<CleaningNode>();
                
                for (int i = 1; i <= sheets.Count; i++)
                {
                    object s = null;
                    
                    Microsoft.Office.Interop.Excel.Shapes shps = null;
                    
                    try
                    {
                        progress.Increment();

                        s = sheets[i];
                        if (s == null || COMUtil.GetType(s) != ComType.Worksheet)
                        {
                            continue;
                        }
                        shps = ((Microsoft.Office.Interop.Excel.Worksheet)s).Shapes;

                        if (shps == null || shps.Count <= 0)
                        {
                            continue;
                        }

                        for (var j = 1; j <= shps.Count; j++)
                        {
                            Shape shape = null;
                            try
                            {
                                shape = shps.Item(j);
                                    if (shape == null)
                                    {
                                        continue;
                                    }
    
                                    switch (shape.Type)
                                    {
                                        case MsoShapeType.msoPicture:
                                        case MsoShapeType.msoLinkedPicture:
                                        case MsoShapeType.msoDiagram:
                                        case MsoShapeType.msoMedia:
                                            shapes.Add(new ImageNode(shape, (Microsoft.Office.Interop.Excel.Worksheet)s, workbook));

                                            break;
                                    }
                            }
                            catch
                            {
    
                            }
                            finally {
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
                        
                        if (shps != null)
                        {
                            Marshal.ReleaseComObject(shps);
                        }
                        
                        if (s != null && Marshal.IsComObject(s))
                        {
                            Marshal.ReleaseComObject(s);
                        }
                    }
                }

                progress.Finish();
                return shapes;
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

        public override List<OLVColumn> GetViewColumns()
        {
            var columns = new List<OLVColumn>();
            columns.AddRange(GetBaseViewColumns());

            var colNameCol = new OLVColumn()
            {
                Text = @"Top left cell",
                AspectName = "TopLeftAddress",
                IsEditable = false,
                Width = 150
            };

            var width = new OLVColumn()
            {
                Text = @"W (px)",
                AspectName = "Width",
                IsEditable = false,
                Width = 70
            };

            var height = new OLVColumn()
            {
                Text = @"H (px)",
                AspectName = "Height",
                IsEditable = false,
                Width = 70
            };

            columns.Add(colNameCol);
            columns.Add(width);
            columns.Add(height);
            return columns;
        }

        public override ToolStripMenuItem[] GetFilterItems(FilterController filterController)
        {
            return null;
        }
    }

    public class ImageNode : CleaningNode
    {
        public float Height { get; set; }

        public float Width { get; set; }

        public string TopLeftAddress { get; set; }

        public ImageNode(Shape s, Microsoft.Office.Interop.Excel.Worksheet w, Workbook wb)
        {
            ExcelSource = new Selection.ExcelItem(s, w, wb);
            Name = s.Name;
            Height = s.Height;
            Width = s.Width;
            Source = w.Name;
            TopLeftAddress = ExcelSource.RangeAddress;
        }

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
