namespace RalteRo.LightningRegistration
{
    static class SqlFixExtensions
    {
        /// <summary>
        /// NaN stands for a value the database holds as NULL.
        /// </summary>
        public static double? SqlFix(this double value)
        {
            return double.IsNaN(value) ? (double?)null : value;
        }
    }
}
