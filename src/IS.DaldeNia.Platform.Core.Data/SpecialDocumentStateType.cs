
namespace IS.DaldeNia.Platform.Core.Data
{
    /// <summary>Тип состояния документа; Level упорядочивает состояния с одной датой</summary>
    public class SpecialDocumentStateType
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public int Level { get; set; }
    }
}
