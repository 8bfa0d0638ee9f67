
namespace IS.DaldeNia.Core.Data
{
    /// <summary>Скан документа, привязанный к объекту</summary>
    public class Photocopy
    {
        public long Id { get; set; }

        public long Object_Id { get; set; }

        public string ObjectType { get; set; }
    }
}
