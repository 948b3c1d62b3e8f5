// Stand-in for Add-in Express (AddinExpress.MSO): the ribbon components (tab, groups, buttons, separators, context menus).
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;

namespace AddinExpress.MSO
{
    /// <summary>Common part of the ribbon components (stand-in's own base class).</summary>
    public abstract class ADXRibbonComponent : Component
    {
        protected ADXRibbonComponent(IContainer container) { container?.Add(this); }

        public string Id { get; set; }
        public string Caption { get; set; }
        public ADXRibbons Ribbons { get; set; }
        /// <summary>The collection this control was added to (its Owner is the tab, group or context menu).</summary>
        public ADXRibbonControls Collection { get; internal set; }

        public event ADXRibbonPropertyChanging_EventHandler PropertyChanging;

        /// <summary>Stand-in only: raised by Invalidate(); the host then asks the properties again.</summary>
        public event EventHandler StandInInvalidated;

        public void Invalidate() => StandInInvalidated?.Invoke(this, EventArgs.Empty);

        /// <summary>Stand-in only: the host asks a property; PropertyChanging lets the add-in change <paramref name="current"/>.</summary>
        public object StandInGetProperty(ADXRibbonControlPropertyType type, object current)
        {
            var e = new ADXRibbonPropertyChangingEventArgs(type, current);
            PropertyChanging?.Invoke(this, e);
            return e.Value;
        }

        /// <summary>Stand-in only: as above, starting from the design-time value (Caption, Glyph, tips; true for enabled/visible).</summary>
        public object StandInGetProperty(ADXRibbonControlPropertyType type) => StandInGetProperty(type, DesignValue(type));

        protected virtual object DesignValue(ADXRibbonControlPropertyType type) =>
            type == ADXRibbonControlPropertyType.ctpLabel ? Caption
            : type == ADXRibbonControlPropertyType.ctpEnabled || type == ADXRibbonControlPropertyType.ctpVisible ? (object)true
            : null;
    }

    /// <summary>The child controls of a tab, group or context menu.</summary>
    public class ADXRibbonControls : CollectionBase
    {
        public ADXRibbonControls(object owner) { Owner = owner; }

        public object Owner { get; }

        public ADXRibbonComponent this[int index] => (ADXRibbonComponent)List[index];

        public int Add(ADXRibbonComponent control)
        {
            control.Collection = this;
            return List.Add(control);
        }
    }

    public class ADXRibbonTab : ADXRibbonComponent
    {
        public ADXRibbonTab(IContainer container) : base(container) { Controls = new ADXRibbonControls(this); }

        public ADXRibbonControls Controls { get; }
        public string InsertAfterIdMso { get; set; }
    }

    public class ADXRibbonGroup : ADXRibbonComponent
    {
        public ADXRibbonGroup(IContainer container) : base(container) { Controls = new ADXRibbonControls(this); }

        public ADXRibbonControls Controls { get; }
        public Color ImageTransparentColor { get; set; }
        public string SuperTip { get; set; }

        protected override object DesignValue(ADXRibbonControlPropertyType type) =>
            type == ADXRibbonControlPropertyType.ctpSuperTip ? SuperTip : base.DesignValue(type);
    }

    public class ADXRibbonButton : ADXRibbonComponent
    {
        public ADXRibbonButton(IContainer container) : base(container) { }

        public string Description { get; set; }
        public object Glyph { get; set; }
        public Color ImageTransparentColor { get; set; }
        public string InsertBeforeIdMso { get; set; }
        public string ScreenTip { get; set; }
        public string SuperTip { get; set; }
        public ADXRibbonXControlSize Size { get; set; }
        public object Tag { get; set; }

        public event ADXRibbonOnAction_EventHandler OnClick;

        /// <summary>Stand-in only: the user clicks the button.</summary>
        public void StandInClick(bool pressed = false) =>
            OnClick?.Invoke(this, new RibbonControlInfo { Id = Id, Tag = Tag }, pressed);

        protected override object DesignValue(ADXRibbonControlPropertyType type)
        {
            switch (type)
            {
                case ADXRibbonControlPropertyType.ctpImage: return Glyph;
                case ADXRibbonControlPropertyType.ctpScreentip: return ScreenTip;
                case ADXRibbonControlPropertyType.ctpSuperTip: return SuperTip;
                default: return base.DesignValue(type);
            }
        }
    }

    public class ADXRibbonSeparator : ADXRibbonComponent
    {
        public ADXRibbonSeparator(IContainer container) : base(container) { }
    }

    public class ADXRibbonMenuSeparator : ADXRibbonComponent
    {
        public ADXRibbonMenuSeparator(IContainer container) : base(container) { }

        public string InsertBeforeIdMso { get; set; }
    }

    public class ADXRibbonContextMenu : ADXRibbonComponent
    {
        public ADXRibbonContextMenu(IContainer container) : base(container) { Controls = new ADXRibbonControls(this); }

        public ADXRibbonControls Controls { get; }
        /// <summary>The Office context menus this menu extends, e.g. "Excel.ContextMenuCell".</summary>
        public StringCollection ContextMenuNames { get; } = new StringCollection();
    }
}
