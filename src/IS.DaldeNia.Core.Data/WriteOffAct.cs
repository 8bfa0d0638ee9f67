/*
 * Write-off act for forms, holding its number, document and operation dates, inspector, write-off
 * type and lines. Each WriteOffItem line covers a number range of one block. The constructor
 * starts the lines empty.
 */
using System;
using System.Collections.Generic;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>Акт списания</summary>
    public class WriteOffAct
    {
        public WriteOffAct()
        {
            WriteOffItem = new HashSet<WriteOffItem>();
        }

        public long Id { get; set; }

        public int? Number { get; set; }

        public DateTime DocumentDate { get; set; }

        public DateTime OperationDate { get; set; }

        public virtual Inspector Inspector { get; set; }

        public virtual WriteOffType WriteOffType { get; set; }

        public virtual ICollection<WriteOffItem> WriteOffItem { get; set; }
    }
}
