/*
 * Register row for one write-off act: its id, owning inspectorate, optional number and operation
 * date.
 */
using System;

namespace IS.DaldeNia.Core.Data.Domain.SpecialDocument.Views
{
    /// <summary>Строка реестра актов списания</summary>
    public class WriteOffActView
    {
        public long Id { get; set; }

        public long Inspectorate_Id { get; set; }

        public int? Number { get; set; }

        public DateTime OperationDate { get; set; }
    }
}
