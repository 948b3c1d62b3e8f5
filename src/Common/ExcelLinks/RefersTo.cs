namespace IxreLio.Common.ExcelLinks
{
    /// <summary>
    /// Where an exported name or chart points to in its workbook; the default value is empty
    /// </summary>
    public struct RefersTo
    {
        /// <summary>
        /// False by default, so default(RefersTo) reports IsEmpty until IsEmpty is set to false.
        /// </summary>
        private bool _isSet;

        public string Sheet { get; set; }
        public string Address { get; set; }
        public string ChartName { get; set; }
        public string TopLeftText { get; set; }
        public bool IsEmpty
        {
            get { return !_isSet; }
            set { _isSet = !value; }
        }
    }
}
