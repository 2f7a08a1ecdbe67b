namespace NationalInstruments.TDM.DataFinder.SharedObjects.PreProcessor
{
    /// <summary>
    /// Uses long as the backing type, so stored values are 64-bit.
    /// </summary>
    public enum ExportBinaryStrategy : long
    {

        /// <summary>
        /// Exports binary data automatically.
        /// </summary>
        AutoBinary = 0,

        /// <summary>
        /// Exports binary data as float64.
        /// </summary>
        Float64 = 1,

        /// <summary>
        /// Exports binary data with an optimized data type.
        /// </summary>
        OptimizedDatatype = 2
    }
}
