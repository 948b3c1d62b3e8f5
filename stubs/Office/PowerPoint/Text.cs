// Stand-in for Microsoft.Office.Interop.PowerPoint: text frames, text ranges, formatting and hyperlinks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;
using OfficeStandIn;

namespace Microsoft.Office.Interop.PowerPoint
{
    /// <summary>A hyperlink on characters [Start, Start+Length) of a shape's text.</summary>
    internal class LinkSpan
    {
        internal int Start, Length;
        internal string Address = "", SubAddress = "", ScreenTip = "";
    }

    /// <summary>The text of one shape or table cell, its hyperlinks and its formatting.</summary>
    internal class TextBody
    {
        internal readonly Shape Owner;
        internal string Text = "";
        internal readonly List<LinkSpan> Links = new List<LinkSpan>();
        internal bool Bold, Bullet = true;
        internal float FontSize = 18, SpaceBefore;
        internal readonly List<(PpTabStopType type, float pos)> TabStops = new List<(PpTabStopType, float)>();
        internal TextBody(Shape owner) { Owner = owner; }

        /// <summary>Replaces characters [start, start+len) by s; only the part that really changes is edited, so hyperlinks
        /// on unchanged text stay, links covering the edit stretch with it, and links inside removed text go.</summary>
        internal void Replace(int start, int len, string s)
        {
            string old = Text.Substring(start, len);
            int p = 0;
            while (p < old.Length && p < s.Length && old[p] == s[p]) p++;
            int q = 0;
            while (q < old.Length - p && q < s.Length - p && old[old.Length - 1 - q] == s[s.Length - 1 - q]) q++;
            int a = start + p, removed = len - p - q, e = a + removed;
            string ins = s.Substring(p, s.Length - p - q);
            if (removed == 0 && ins.Length == 0) return;
            Text = Text.Remove(a, removed).Insert(a, ins);
            int delta = ins.Length - removed;
            foreach (var l in Links.ToList())
            {
                int ls = l.Start, le = l.Start + l.Length;
                bool covers = removed > 0 ? ls <= a && le >= e : ls < a && le > a;
                int ns = covers || ls < a ? ls : ls >= e ? ls + delta : a + ins.Length;
                int ne = covers ? le + delta : le <= a ? le : le >= e ? le + delta : a;
                if (ne <= ns) Links.Remove(l); else { l.Start = ns; l.Length = ne - ns; }
            }
        }

        internal LinkSpan SetLink(int start, int len)
        {
            if (len <= 0) throw new InvalidOperationException("A hyperlink needs at least one character of text.");
            foreach (var l in Links.Where(l => l.Start < start + len && l.Start + l.Length > start).ToList())
            {
                Links.Remove(l);
                if (l.Start < start) Links.Add(new LinkSpan { Start = l.Start, Length = start - l.Start, Address = l.Address, SubAddress = l.SubAddress, ScreenTip = l.ScreenTip });
                if (l.Start + l.Length > start + len) Links.Add(new LinkSpan { Start = start + len, Length = l.Start + l.Length - start - len, Address = l.Address, SubAddress = l.SubAddress, ScreenTip = l.ScreenTip });
            }
            var n = new LinkSpan { Start = start, Length = len };
            Links.Add(n);
            return n;
        }
    }

    public class TextFrame : ComObject
    {
        private readonly Shape s;
        internal TextFrame(Shape s) { this.s = s; }
        public dynamic Parent => s;
        public MsoTriState HasText => s.Body.Text.Length > 0 ? MsoTriState.msoTrue : MsoTriState.msoFalse;
        public TextRange TextRange => new TextRange(s.Body, 0, s.Body.Text.Length);
        public Ruler Ruler => new Ruler(s.Body);
    }

    public class Ruler : ComObject
    {
        private readonly TextBody b;
        internal Ruler(TextBody b) { this.b = b; }
        public TabStops TabStops => new TabStops(b);
    }

    public class TabStops : ComObject
    {
        private readonly TextBody b;
        internal TabStops(TextBody b) { this.b = b; }
        public TabStop Add(PpTabStopType Type, float Position)
        {
            b.TabStops.Add((Type, Position));
            return new TabStop(b, b.TabStops.Count - 1);
        }
    }

    public class TabStop : ComObject
    {
        private readonly TextBody b;
        private readonly int i;
        internal TabStop(TextBody b, int i) { this.b = b; this.i = i; }
        public float Position { get => b.TabStops[i].pos; set => b.TabStops[i] = (b.TabStops[i].type, value); }
    }

    /// <summary>Font of a text range (kept for the whole text of the shape).</summary>
    public class Font : ComObject
    {
        private readonly TextBody b;
        internal Font(TextBody b) { this.b = b; }
        public MsoTriState Bold { get => b.Bold ? MsoTriState.msoTrue : MsoTriState.msoFalse; set => b.Bold = value != MsoTriState.msoFalse; }
        public float Size { get => b.FontSize; set => b.FontSize = value; }
    }

    /// <summary>
    /// Bullet visibility and SpaceBefore are stored once per shape, so setting them through any
    /// range changes every paragraph of the text, unlike PowerPoint, which keeps them per
    /// paragraph.
    /// </summary>
    public class ParagraphFormat : ComObject
    {
        private readonly TextBody b;
        internal ParagraphFormat(TextBody b) { this.b = b; }
        public BulletFormat Bullet => new BulletFormat(b);
        public float SpaceBefore { get => b.SpaceBefore; set => b.SpaceBefore = value; }
    }

    public class BulletFormat : ComObject
    {
        private readonly TextBody b;
        internal BulletFormat(TextBody b) { this.b = b; }
        public MsoTriState Visible { get => b.Bullet ? MsoTriState.msoTrue : MsoTriState.msoFalse; set => b.Bullet = value != MsoTriState.msoFalse; }
    }

    /// <summary>Characters [S0, S0+Length) of a shape's text; Start is 1-based.</summary>
    public class TextRange : ComObject, IEnumerable
    {
        internal readonly TextBody Body;
        internal readonly int S0;
        private int len;
        internal TextRange(TextBody body, int s0, int length) { Body = body; S0 = Math.Min(s0, body.Text.Length); len = Math.Max(0, Math.Min(length, body.Text.Length - S0)); }

        public int Start => S0 + 1;
        public int Length => len;
        public string Text
        {
            get => Body.Text.Substring(S0, Math.Min(len, Body.Text.Length - S0));
            set { Body.Replace(S0, Math.Min(len, Body.Text.Length - S0), value ?? ""); len = (value ?? "").Length; }
        }
        public dynamic Parent => new TextFrame(Body.Owner);
        public ActionSettings ActionSettings => new ActionSettings(this);
        public Font Font => new Font(Body);
        public ParagraphFormat ParagraphFormat => new ParagraphFormat(Body);

        /// <summary>Length characters from the 1-based Start within this range (one character when Length is omitted).</summary>
        public TextRange Characters(int Start = -1, int Length = -1)
        {
            int s = S0 + Math.Max(Start, 1) - 1;
            s = Math.Min(s, S0 + len);
            int l = Length < 0 ? 1 : Length;
            return new TextRange(Body, s, Math.Min(l, S0 + len - s));
        }

        /// <summary>The first occurrence of FindWhat after the first After characters of this range, or null.</summary>
        public TextRange Find(string FindWhat, int After = 0, MsoTriState MatchCase = MsoTriState.msoFalse, MsoTriState WholeWords = MsoTriState.msoFalse)
        {
            if (string.IsNullOrEmpty(FindWhat)) return null;
            string t = Text;
            var cmp = MatchCase == MsoTriState.msoFalse ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            for (int i = t.IndexOf(FindWhat, Math.Max(0, Math.Min(After, t.Length)), cmp); i >= 0; i = t.IndexOf(FindWhat, i + 1, cmp))
            {
                bool whole = (i == 0 || !char.IsLetterOrDigit(t[i - 1])) && (i + FindWhat.Length == t.Length || !char.IsLetterOrDigit(t[i + FindWhat.Length]));
                if (WholeWords == MsoTriState.msoFalse || whole) return new TextRange(Body, S0 + i, FindWhat.Length);
                if (i + 1 >= t.Length) break;
            }
            return null;
        }

        public void Select() => Body.Owner.Slide.Pres.Window.SetSelection(this, true);
        public IEnumerator GetEnumerator() { for (int i = 1; i <= len; i++) yield return Characters(i, 1); }
    }

    public class ActionSettings : ComObject, IEnumerable
    {
        private readonly TextRange r;
        internal ActionSettings(TextRange r) { this.r = r; }
        public dynamic Parent => r;
        public ActionSetting this[PpMouseActivation index] => new ActionSetting(this, r, index);
        public IEnumerator GetEnumerator() { yield return this[PpMouseActivation.ppMouseClick]; yield return this[PpMouseActivation.ppMouseOver]; }
    }

    /// <summary>What clicking the range does: a hyperlink when one link covers all of it, mixed when links cover part of it.</summary>
    public class ActionSetting : ComObject
    {
        private readonly ActionSettings owner;
        internal readonly TextRange Range;
        private readonly PpMouseActivation activation;
        internal ActionSetting(ActionSettings owner, TextRange r, PpMouseActivation a) { this.owner = owner; Range = r; activation = a; }

        public dynamic Parent => owner;
        internal LinkSpan Covering => Range.Body.Links.FirstOrDefault(l => l.Start <= Range.S0 && l.Start + l.Length >= Range.S0 + Math.Max(Range.Length, 1));
        public PpActionType Action
        {
            get
            {
                // Mouse-over actions always report no action in this stub, unlike PowerPoint,
                // where a range can carry its own mouse-over hyperlink.
                if (activation != PpMouseActivation.ppMouseClick) return PpActionType.ppActionNone;
                if (Covering != null) return PpActionType.ppActionHyperlink;
                bool any = Range.Body.Links.Any(l => l.Start < Range.S0 + Range.Length && l.Start + l.Length > Range.S0);
                return any ? PpActionType.ppActionMixed : PpActionType.ppActionNone;
            }
        }
        /// <summary>The range's hyperlink; setting an address, sub-address or screen tip on it links the range.</summary>
        public Hyperlink Hyperlink => new Hyperlink(this, activation == PpMouseActivation.ppMouseClick ? Covering : null);
    }

    public class Hyperlink : ComObject
    {
        private readonly ActionSetting setting;
        private LinkSpan span;
        internal Hyperlink(ActionSetting s, LinkSpan span) { setting = s; this.span = span; }
        internal static Hyperlink Of(TextBody b, LinkSpan l) => new Hyperlink(new ActionSettings(new TextRange(b, l.Start, l.Length))[PpMouseActivation.ppMouseClick], l);

        private TextBody Body => setting.Range.Body;
        private LinkSpan Live => span != null && Body.Links.Contains(span) ? span : null;
        /// <summary>
        /// Links the range as a click link even when the setting came from ppMouseOver, unlike
        /// PowerPoint, which keeps a separate mouse-over hyperlink.
        /// </summary>
        private LinkSpan Ensure() => Live ?? (span = Body.SetLink(setting.Range.S0, setting.Range.Length));

        public dynamic Parent => setting;
        public string Address { get => Live?.Address ?? ""; set => Ensure().Address = value ?? ""; }
        public string SubAddress { get => Live?.SubAddress ?? ""; set => Ensure().SubAddress = value ?? ""; }
        public string ScreenTip { get => Live?.ScreenTip ?? ""; set => Ensure().ScreenTip = value ?? ""; }
        public string TextToDisplay => Live != null ? Body.Text.Substring(span.Start, span.Length) : setting.Range.Text;
        public void Delete() { if (Live != null) Body.Links.Remove(span); span = null; }
    }

    public class Hyperlinks : ComList<Hyperlink>
    {
        internal Hyperlinks(List<Hyperlink> l) : base(l) { }
    }
}
