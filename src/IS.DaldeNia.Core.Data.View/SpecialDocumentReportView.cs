/*
 * Report row for a single form or a run of forms, with its state, waybill and inspectorate
 * details. Number..EndNumber is the run the row covers, and StartNumberBlock..EndNumberBlock are
 * the bounds of the enclosing block. Count is computed as EndNumber - Number + 1, so 1000..1049
 * gives 50, and it is null when either end is null. CountFN is a separately supplied count. Sum,
 * WriteOff and Spoiled start at 0, not null.
 */
using System;

namespace IS.DaldeNia.Core.Data.View
{
    /// <summary>Строка отчёта: бланк или блок бланков (Number..EndNumber) с состоянием</summary>
    public class SpecialDocumentReportView
    {
        public long Subtype_Id { get; set; }

        public string SubType { get; set; }

        public string Serie { get; set; }

        public int? Number { get; set; }

        public int? EndNumber { get; set; }

        public int? StartNumberBlock { get; set; }

        public int? EndNumberBlock { get; set; }

        public long? BlockId { get; set; }

        public decimal? Price { get; set; }

        public decimal? Sum { get; set; } = 0;

        public long? StateTypeId { get; set; }

        public int? StateType { get; set; }

        public DateTime? ChangeDate { get; set; }

        public int? InspectorateCode { get; set; }

        public string InspectorName { get; set; }

        public long? WayBill_Id { get; set; }

        public string WayBillNumber { get; set; }

        public DateTime? WayBillOperationDate { get; set; }

        public int? WriteOff { get; set; } = 0;

        public int? Spoiled { get; set; } = 0;

        /// <summary>Количество бланков, сгруппированное запросом</summary>
        public int? CountFN { get; set; }

        /// <summary>Количество бланков в блоке Number..EndNumber</summary>
        public int? Count => EndNumber - Number + 1;
    }
}
