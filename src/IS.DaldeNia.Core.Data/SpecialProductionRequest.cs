/*
 * Request for forms: a number, the inspector, the requested blocks, the status history and,
 * optionally, an inspectorate receipt waybill tied to it. The constructor starts both collections
 * empty, so statuses and blocks can be added to a new request without null checks.
 */
using System;
using System.Collections.Generic;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>Заявка инспекции на спецпродукцию</summary>
    public class SpecialProductionRequest
    {
        public SpecialProductionRequest()
        {
            SpecialProductionRequestStatus = new HashSet<SpecialProductionRequestStatus>();
            SpecialProductionRequestBlocks = new HashSet<SpecialProductionRequestBlock>();
        }

        public long Id { get; set; }

        public string Number { get; set; }

        public virtual Inspector Inspector { get; set; }

        public virtual InspectorateReceiptInvoiceWaybill InspectorateReceiptInvoiceWaybill { get; set; }

        public virtual ICollection<SpecialProductionRequestStatus> SpecialProductionRequestStatus { get; set; }

        public virtual ICollection<SpecialProductionRequestBlock> SpecialProductionRequestBlocks { get; set; }
    }
}
