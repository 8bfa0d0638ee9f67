/*
 * Declares lookups for special production requests: the request linked to an inspectorate receipt
 * waybill id, and the next request number as a string.
 */
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Filters;

namespace IS.DaldeNia.DAL.SpecialDocument.Interface
{
    public interface ISpecialProductionRequestDAO
    {
        SpecialProductionRequest GetByInspectorateReceiptWayBillId(long inspectorateReceiptWayBill_Id);
        /// <summary>
        /// Получить следующий номер заявки на производство
        /// </summary>
        string GetNewNumber();
    }
}
