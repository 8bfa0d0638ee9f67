/*
 * Report row for one write-off act line: the act's id, number, document and operation dates and
 * reason; the subtype, series and StartNumber..EndNumber range with its count, price and sum; and
 * the inspectorate and inspector. Count and Sum are plain stored values, so whoever fills the row
 * sets them to match the range.
 */
using System;

namespace IS.DaldeNia.Core.Data.View
{
    /// <summary>Строка отчёта о списании бланков: строка акта списания</summary>
    public class WriteOffSpecialDocumentView
    {
        public DateTime OperationDate { get; set; }

        public DateTime? DocumentDate { get; set; }

        public long? WriteOffAct_Id { get; set; }

        public int? ActNumber { get; set; }

        public string Reason { get; set; }

        public long? Subtype_Id { get; set; }

        public string SubType { get; set; }

        public string Serie { get; set; }

        public int? StartNumber { get; set; }

        public int? EndNumber { get; set; }

        public int? Count { get; set; }

        public decimal? Price { get; set; }

        public decimal? Sum { get; set; }

        public long? Inspectorate_Id { get; set; }

        public string InspectorateName { get; set; }

        public int? InspectorateCode { get; set; }

        public string InspectorName { get; set; }
    }
}
