/*
 * Write-off act for surrendered plates, holding its number, write-off date, inspector and the
 * plates it covers. That set is the inverse of SurrenderedGrz.WriteOffAct, and the constructor
 * starts it empty.
 */
using System;
using System.Collections.Generic;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>Акт списания сданных ГРЗ</summary>
    public class SurrenderedGrzWriteOffAct
    {
        public SurrenderedGrzWriteOffAct()
        {
            SurrenderedGrz = new HashSet<SurrenderedGrz>();
        }

        public long Id { get; set; }

        public int? Number { get; set; }

        public DateTime? WriteOffDate { get; set; }

        public virtual Inspector Inspector { get; set; }

        public virtual ICollection<SurrenderedGrz> SurrenderedGrz { get; set; }
    }
}
