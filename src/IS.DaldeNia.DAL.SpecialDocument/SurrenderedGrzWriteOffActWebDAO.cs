/*
 * Adds a paged, filtered and sorted listing of SurrenderedGrzWriteOffAct records to
 * SurrenderedGrzWriteOffActDAO. Rows are loaded from DbSetView. The dynamic search and order
 * helpers then run in memory, and one page is returned together with the total match count.
 */
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using IS.DaldeNia.Platform.Core.Data.Filters;

namespace IS.DaldeNia.DAL.SpecialDocument
{
    public class SurrenderedGrzWriteOffActWebDAO : SurrenderedGrzWriteOffActDAO
    {
        public SurrenderedGrzWriteOffActWebDAO(UnitOfWorkBase context)
            : base(context)
        {
        }

        public List<SurrenderedGrzWriteOffAct> GetAllWithPaging(long Inspectorate_Id, int start, int limit, string sortBy, string defaultSortBy, out int count, IDictionary<string, SearchItem> searchBy, IDictionary<string, string> searchByType, int selectTop = 1000000)
        {
            // When Current.InspectorateCode is nonzero, only acts whose inspector belongs to
            // Inspectorate_Id are loaded; otherwise every act is loaded.
            var acts =
                (Current.InspectorateCode != 0
                     ? DbSetView.Where(x => x.Inspector.Inspectorate_Id == Inspectorate_Id).ToList()
                     : DbSetView.ToList())
                .WhereDynamic(searchBy, searchByType)
                .OrderDynamic(sortBy, defaultSortBy);

            count = acts.ToList().Count;

            if (count == 0)
                return new List<SurrenderedGrzWriteOffAct>();

           
            // start is a row offset, not a page number: start 20 with limit 10 returns matches 21
            // to 30.
            var result = acts.Skip(start).Take(limit).ToList();

            return result;
        }
    }


}
