/*
 * Declares the query contract for inspectorate receipt invoice waybills. Each member takes waybill
 * ids and returns a busy flag, a list of special documents, a region waybill id or a last-in-block
 * flag.
 */
using System.Collections.Generic;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Filters;

namespace IS.DaldeNia.DAL.SpecialDocument.Interface
{
    public interface IInspectorateReceiptInvoiceWayBillDAO
    {
        bool GetBusy(long wayBillId);
        List<IS.DaldeNia.Platform.Core.Data.SpecialDocument> GetBusyList(long wayBillId);
        long GetRegionWayBillId(long inspectorateWayBill_Id);
        bool IsLastInspectorateReceiptInvoiceWayBill(long id, long? inspSpecialDocumentBlock_Id);
    }
}
