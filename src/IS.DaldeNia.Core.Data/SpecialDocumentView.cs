/*
 * Registry row for one form: subtype name, series, number both raw and formatted as text, a state
 * name with its change date, region and inspectorate waybill numbers, the holding inspectorate and
 * inspector, and ids linking back to the subtype and block.
 */
using System;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>Строка реестра бланков</summary>
    public class SpecialDocumentView
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public string Serie { get; set; }

        public int? Number { get; set; }

        public string NumberFormatted { get; set; }

        public string State { get; set; }

        public DateTime? ChangeDate { get; set; }

        public string RegionWaybillNumber { get; set; }

        public string Waybill { get; set; }

        public long? Inspectorate_Id { get; set; }

        public string Inspectorate { get; set; }

        public string Inspector { get; set; }

        public long? Subtype_Id { get; set; }

        public long? SpecialDocumentBlock_Id { get; set; }
    }
}
