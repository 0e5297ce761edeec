namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML
{
    /// <summary>
    /// Kind of a periodic report. Nothing asks for a periodic report yet, so no kind is named.
    /// </summary>
    public enum ReportKind
    {
    }
}
