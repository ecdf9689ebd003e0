#pragma warning disable 1591

namespace PrinoRa.WSNFeRetAutorizacao4SVAN
{
    /// <summary>
    /// The same NF-e 4.00 service, operation and messages as
    /// WSNfeRetAutorizacao4.NFeRetAutorizacao4;
    /// only the end point, which the caller sets, differs.
    /// </summary>
    public class NFeRetAutorizacao4 : PrinoRa.WSNfeRetAutorizacao4.NFeRetAutorizacao4
    {
    }
}
#pragma warning restore 1591
