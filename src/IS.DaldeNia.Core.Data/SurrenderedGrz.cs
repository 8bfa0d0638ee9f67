/*
 * One surrendered registration plate: series, number, surrender date, the inspector, document type
 * and subtype, and the operation it came from. WriteOffAct_Id and WriteOffAct are null while the
 * plate belongs to no write-off act.
 */
using System;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>Сданный регистрационный знак</summary>
    public class SurrenderedGrz
    {
        public long Id { get; set; }

        public string Serie { get; set; }

        public int? Number { get; set; }

        public DateTime? SurrenderDate { get; set; }

        public long? Operation_Id { get; set; }

        public long? WriteOffAct_Id { get; set; }

        public virtual SurrenderedGrzWriteOffAct WriteOffAct { get; set; }

        public virtual Inspector Inspector { get; set; }

        public virtual SpecialDocumentType SpecialDocumentType { get; set; }

        public virtual Subtype Subtype { get; set; }
    }
}
