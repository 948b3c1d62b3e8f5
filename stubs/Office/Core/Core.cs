// Stand-in for Microsoft.Office.Core (office.dll): shared Office enums, crop, document properties, theme colours.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using OfficeStandIn;

namespace Microsoft.Office.Core
{
    public enum MsoTriState { msoTrue = -1, msoFalse = 0, msoCTrue = 1, msoTriStateMixed = -2, msoTriStateToggle = -3 }
    public enum MsoAppLanguageID { msoLanguageIDInstall = 1, msoLanguageIDUI = 2, msoLanguageIDHelp = 3, msoLanguageIDExeMode = 4 }
    public enum MsoAutoShapeType { msoShapeRectangle = 1 }
    public enum MsoDocProperties { msoPropertyTypeNumber = 1, msoPropertyTypeBoolean = 2, msoPropertyTypeDate = 3, msoPropertyTypeString = 4, msoPropertyTypeFloat = 5 }
    public enum MsoShapeType
    {
        msoShapeTypeMixed = -2, msoAutoShape = 1, msoChart = 3, msoGroup = 6, msoLinkedPicture = 11, msoPicture = 13,
        msoPlaceholder = 14, msoMedia = 16, msoTextBox = 17, msoTable = 19, msoDiagram = 21
    }
    public enum MsoTextOrientation { msoTextOrientationHorizontal = 1 }
    public enum MsoThemeColorSchemeIndex
    {
        msoThemeDark1 = 1, msoThemeLight1 = 2, msoThemeDark2 = 3, msoThemeLight2 = 4, msoThemeAccent1 = 5, msoThemeAccent2 = 6,
        msoThemeAccent3 = 7, msoThemeAccent4 = 8, msoThemeAccent5 = 9, msoThemeAccent6 = 10, msoThemeHyperlink = 11, msoThemeFollowedHyperlink = 12
    }
    public enum MsoZOrderCmd { msoBringToFront = 0, msoSendToBack = 1, msoBringForward = 2, msoSendBackward = 3 }

    /// <summary>The crop of a picture: picture size and offset of its centre from the shape's centre; the shape box is kept in step by its owner.</summary>
    public class Crop : ComObject
    {
        public float PictureHeight { get; set; }
        public float PictureWidth { get; set; }
        public float PictureOffsetX { get; set; }
        public float PictureOffsetY { get; set; }
        public float ShapeHeight { get; set; }
        public float ShapeWidth { get; set; }
        public float ShapeLeft { get; set; }
        public float ShapeTop { get; set; }
    }

    public class DocumentProperty : ComObject
    {
        public string Name { get; }
        public MsoDocProperties Type { get; }
        public dynamic Value { get; set; }
        public DocumentProperty(string name, MsoDocProperties type, object value) { Name = name; Type = type; Value = value; }
    }

    /// <summary>Custom document properties by name; the indexer throws for a missing name, as Office does.</summary>
    public class DocumentProperties : ComObject, IEnumerable
    {
        public readonly List<DocumentProperty> Items = new List<DocumentProperty>();
        public int Count => Items.Count;
        public DocumentProperty this[object index] => index is string s
            ? Items.FirstOrDefault(p => string.Equals(p.Name, s, StringComparison.OrdinalIgnoreCase)) ?? throw new ArgumentException("No property " + s)
            : Items[Convert.ToInt32(index) - 1];
        public DocumentProperty Add(string Name, bool LinkToContent, object Type = null, object Value = null, object LinkSource = null)
        {
            Items.RemoveAll(p => string.Equals(p.Name, Name, StringComparison.OrdinalIgnoreCase));
            var p = new DocumentProperty(Name, Type is MsoDocProperties t ? t : MsoDocProperties.msoPropertyTypeString, Value);
            Items.Add(p);
            return p;
        }
        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }

    public class ThemeColor : ComObject
    {
        public int RGB { get; set; }
        public MsoThemeColorSchemeIndex ThemeColorSchemeIndex { get; internal set; }
    }

    /// <summary>The twelve colours of a theme (RGB as Office stores it: red in the low byte).</summary>
    public class ThemeColorScheme : ComObject
    {
        private readonly Dictionary<MsoThemeColorSchemeIndex, ThemeColor> colors = new Dictionary<MsoThemeColorSchemeIndex, ThemeColor>();
        public ThemeColorScheme()
        {
            // Office's default theme
            int[] rgb = { 0x000000, 0xFFFFFF, 0x7D491F, 0xE1ECEE, 0xBD814F, 0x4D50C0, 0x59BB9B, 0xA26480, 0xC6AC4B, 0x4696F7, 0xFF0000, 0x800080 };
            for (int i = 0; i < rgb.Length; i++)
                colors[(MsoThemeColorSchemeIndex)(i + 1)] = new ThemeColor { RGB = rgb[i], ThemeColorSchemeIndex = (MsoThemeColorSchemeIndex)(i + 1) };
        }
        public ThemeColor Colors(MsoThemeColorSchemeIndex Index) => colors.TryGetValue(Index, out var c) ? c : throw new ArgumentException("Bad theme colour index");
    }

    public class OfficeTheme : ComObject
    {
        /// <summary>
        /// Office returns the document's own theme here. This stub gives every OfficeTheme a fresh
        /// scheme with the same built-in colours, so the colours read back are the same for every
        /// document.
        /// </summary>
        public ThemeColorScheme ThemeColorScheme { get; } = new ThemeColorScheme();
    }
}
