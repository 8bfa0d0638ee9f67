
namespace IS.DaldeNia.Core.Data.Enums
{
    /// <summary>Печатные формы по выданным и списанным бланкам</summary>
    public enum SpecialDocumentPrintReportEnum
    {
        FormForIssuedRestsWriteOff,
        FormForIssuedTransferToTradingOrganization,
        FormForWriteOffIssued23or63,
        FormForWriteOffIssued63
    }
}
