
/*
 * Distinguishes region-level receipt waybills from inspectorate-level ones.
 */
namespace IS.DaldeNia.Core.Data.Enum
{
    /// <summary>Вид приходной накладной</summary>
    public enum ReceiptInvoiceWayBillType
    {
        Region,
        Inspectorate
    }
}
