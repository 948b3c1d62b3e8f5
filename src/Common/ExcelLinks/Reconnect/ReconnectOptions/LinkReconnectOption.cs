namespace IxreLio.Common.ExcelLinks.Reconnect.ReconnectOptions
{
    //Index of the tab in LinkReconnectOptions
    internal enum LinkReconnectOption
    {
        /// <summary>
        /// The values must match the order in which LinkReconnectOptions adds its tabs, because
        /// SelectedIndex is cast to this enum.
        /// </summary>
        ReconnectFile = 0,
        Relocate = 1,
    }
}
