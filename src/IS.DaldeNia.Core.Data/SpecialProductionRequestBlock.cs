/*
 * One line of a production request naming the subtype asked for, holding the request both as a
 * foreign key and as a navigation.
 */
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>Блок в заявке на спецпродукцию</summary>
    public class SpecialProductionRequestBlock
    {
        public long Id { get; set; }

        public long SpecialProductionRequest_Id { get; set; }

        public virtual SpecialProductionRequest SpecialProductionRequest { get; set; }

        public virtual Subtype Subtype { get; set; }
    }
}
