/*
 * Selects the blocks of one request by SpecialProductionRequest_Id, and carries a list of block
 * objects and a list of block ids next to the inherited inspectorate id filter.
 */
using System.Collections.Generic;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;

namespace IS.DaldeNia.Core.Data.Infrastructure.ParamQuery.SpecialDocument
{
    /// <summary>Блоки заявки: сохранённые, заменённые актуальными, без удалённых</summary>
    public class SpecialProductionRequestBlockQueryParam : BaseQueryParam
    {
        public long SpecialProductionRequest_Id { get; set; }

        public List<SpecialProductionRequestBlock> ActualSpecialProductionRequestBlocks { get; set; }

        public List<long> DeletedSpecialProductionRequestBlocks { get; set; }
    }
}
