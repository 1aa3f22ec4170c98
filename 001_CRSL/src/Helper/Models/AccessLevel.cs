/*
 * Four access levels; None is 0, so an unset AccessLevel reads as None.
 */
namespace Helper.Models
{
    public enum AccessLevel
    {
        None = 0,
        QA = 1,
        WPC = 2,
        ATL = 3
    }
}
