/*
 * Validation outcome levels: Ok is zero, and Warn and Reject are negative.
 */
namespace RalteRo.CardReader
{
    public enum InconsistencyValidation
    {
        Ok,
        Warn = -1,
        Reject = -2
    }
}
