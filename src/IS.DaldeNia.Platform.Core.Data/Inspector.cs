
/*
 * Inspector record: a name in three parts and the inspectorate it belongs to, held both as a key
 * and as a navigation.
 */
namespace IS.DaldeNia.Platform.Core.Data
{
    /// <summary>Инспектор</summary>
    public class Inspector
    {
        public long Id { get; set; }

        public string Surname { get; set; }

        public string Firstname { get; set; }

        public string Middlename { get; set; }

        public long Inspectorate_Id { get; set; }

        public virtual Inspectorate Inspectorate { get; set; }
    }
}
