/*
 * Declares inspectorate special document block lookups: a block by id, and a receipt invoice
 * waybill found by a start-to-end number range, a special document block id and a block id.
 */
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Filters;

namespace IS.DaldeNia.DAL.SpecialDocument
{
    public interface IInspectorateSpecialDocumentBlockDAO
    {
        InspectorateSpecialDocumentBlock GetById(long id);
        
        InspectorateReceiptInvoiceWaybill GetOtherReceiptInvoiceWaybill(int startNumber, int endNumber, long specialDocumentBlockId, long blockId);
    }
}
