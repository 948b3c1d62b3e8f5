/*
 * Distinguishes tracing precedents from dependants; Precedents is 0, Dependants 1.
 */
namespace IxreLio.Excel.Tracing.DependantsPrecendents
{
    internal enum ConnectionType
    {
        Precedents,
        Dependants,
    }
}
