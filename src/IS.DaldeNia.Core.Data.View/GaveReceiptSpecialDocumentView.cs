/*
 * Flat report row for one block range issued on a waybill: the waybill's id, number and date; the
 * receiving inspectorate's id, name and code; the inspector's name; and the subtype, series and
 * StartNumber..EndNumber range with its count, price and sum. Count and Sum are stored as given
 * and are not computed here.
 */
using System;

namespace IS.DaldeNia.Core.Data.View
{
    /// <summary>Строка журнала выдачи и получения бланков: блок накладной выдачи в инспекцию</summary>
    public class GaveReceiptSpecialDocumentView
    {
        public DateTime OperationDate { get; set; }

        public long? WayBill_Id { get; set; }

        public string WayBillNumber { get; set; }

        public long? Inspectorate_Id { get; set; }

        public string InspectorateName { get; set; }

        public int? InspectorateCode { get; set; }

        public string InspectorName { get; set; }

        public long? Subtype_Id { get; set; }

        public string SubType { get; set; }

        public string Serie { get; set; }

        public int? StartNumber { get; set; }

        public int? EndNumber { get; set; }

        public int? Count { get; set; }

        public decimal? Price { get; set; }

        public decimal? Sum { get; set; }
    }
}
