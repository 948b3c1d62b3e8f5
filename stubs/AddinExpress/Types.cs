// Stand-in for Add-in Express (AddinExpress.MSO): enums, delegates, event arguments and the ribbon control interface.
using System;
using System.Windows.Forms;

namespace AddinExpress.MSO
{
    /// <summary>
    /// Only the three hosts played here are named; Add-in Express also names Outlook and other
    /// Office hosts.
    /// </summary>
    [Flags]
    public enum ADXOfficeHostApp { ohaExcel = 1, ohaWord = 2, ohaPowerPoint = 4 }

    [Flags]
    public enum ADXRibbons { wbWorkbook = 1, wdDocument = 2, ppPresentation = 4 }

    public enum ADXRibbonControlPropertyType { ctpLabel, ctpImage, ctpEnabled, ctpVisible, ctpScreentip, ctpSuperTip }

    public enum ADXRibbonXControlSize { ddsRegular, ddsLarge }

    /// <summary>The control Office passes to a ribbon callback.</summary>
    public interface IRibbonControl
    {
        string Id { get; }
        object Tag { get; }
    }

    public delegate void ADXEvents_EventHandler(object sender, EventArgs e);
    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);
    public delegate void ADXRibbonPropertyChanging_EventHandler(object sender, ADXRibbonPropertyChangingEventArgs e);
    public delegate void ADXHostActiveObject_EventHandler(object sender, object hostObj);
    public delegate void ADXTaskPaneAfterCreate_EventHandler(object sender, ADXTaskPane.ADXCustomTaskPaneInstance instance, object control);
    /// <summary>Key press in the host while ADXAddinModule.HandleShortcuts is set (module event OnKeyDown).</summary>
    public delegate void ADXKeyDown_EventHandler(object sender, ADXKeyDownEventArgs e);

    /// <summary>Asks the add-in for a property of a ribbon control; the add-in sets Value.</summary>
    public class ADXRibbonPropertyChangingEventArgs : EventArgs
    {
        public ADXRibbonPropertyChangingEventArgs(ADXRibbonControlPropertyType propertyType, object value)
        {
            PropertyType = propertyType;
            Value = value;
        }

        public ADXRibbonControlPropertyType PropertyType { get; }
        public object Value { get; set; }
    }

    /// <summary>A key press: KeyData is the key code with its modifiers; set Handled to keep it from the host.</summary>
    public class ADXKeyDownEventArgs : EventArgs
    {
        public ADXKeyDownEventArgs(Keys keyData) { KeyData = keyData; }

        public Keys KeyData { get; }
        public Keys KeyCode => KeyData & Keys.KeyCode;
        public bool Control => (KeyData & Keys.Control) != 0;
        public bool Shift => (KeyData & Keys.Shift) != 0;
        public bool Alt => (KeyData & Keys.Alt) != 0;
        public bool Handled { get; set; }
    }

    internal class RibbonControlInfo : IRibbonControl
    {
        public string Id { get; set; }
        public object Tag { get; set; }
    }
}
