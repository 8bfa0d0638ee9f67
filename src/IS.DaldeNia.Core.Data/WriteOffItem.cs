using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>Строка акта списания: номера от StartNumber до EndNumber одного блока</summary>
    public class WriteOffItem
    {
        public long Id { get; set; }

        public int? StartNumber { get; set; }

        public int? EndNumber { get; set; }

        public virtual SpecialDocumentBlock SpecialDocumentBlock { get; set; }

        public virtual WriteOffAct WriteOffAct { get; set; }
    }
}
