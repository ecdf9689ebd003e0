#pragma warning disable 1591

namespace PrinoRa.WSNFeAutorizacao4SVAN
{
    /// <summary>
    /// The same NF-e 4.00 service, operation and messages as
    /// WSNfeAutorizacao4.NFeAutorizacao4;
    /// only the end point, which the caller sets, differs.
    /// </summary>
    public class NFeAutorizacao4 : PrinoRa.WSNfeAutorizacao4.NFeAutorizacao4
    {
    }
}
#pragma warning restore 1591
