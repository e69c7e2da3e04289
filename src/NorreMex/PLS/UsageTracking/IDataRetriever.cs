namespace NorreMex.PLS.UsageTracking
{
    /// <summary>
    /// Provides generic access to retrieving data for UsageTracking.
    /// </summary>
    public interface IDataRetriever
    {
        /// <summary>
        /// Returns the value at xpath in the named document, or null when it cannot be read.
        /// </summary>
        object GetValue(string document, string xpath);
    }
}
