/*
 * Reads the blocks of a special-production request, each with its Subtype loaded. The list query
 * merges stored blocks with unsaved changes carried in SpecialProductionRequestBlockQueryParam.
 * Edited and new blocks replace or join the stored ones, and deleted ids drop out. Errors in both
 * methods are rethrown wrapped with a message about fetching request-block data.
 */
namespace IS.DaldeNia.DAL.SpecialDocument
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;

    using IS.DaldeNia.Core.Data;
    using IS.DaldeNia.Core.Data.Infrastructure.ParamQuery.SpecialDocument;
    using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
    using IS.DaldeNia.Platform.DAL.Common;

    public class SpecialProductionRequestBlockDAO :
        AbstractDAO<SpecialProductionRequestBlock>
    {
        protected string errorMessage
        {
            get
            {
                return "Ошибка получения данных по заявке на блок спецпродукции:";
            }
        }

        /// <summary>
        ///   Конструктор
        /// </summary>
        /// <param name="context">Контекст</param>
        public SpecialProductionRequestBlockDAO(UnitOfWorkBase context)
            : base(context)
        {
        }

        /// <summary>Шаблон выборки для получения списка</summary>
        protected override IQueryable<SpecialProductionRequestBlock> DbSetView
        {
            get
            {
                return base.DbSetView.Include(x => x.Subtype);
            }
        }

        /// <summary>
        /// The work is done in memory rather than as one database query: stored rows are fetched
        /// first, then merged with the parameter's lists. Example: stored ids 1, 2 and 3, actual
        /// blocks with ids 2 and 0, and deleted id 3. listIds is {2}, so filtering leaves 1 and 3.
        /// Adding the actual blocks gives 1, 3, 2, 0, and removing 3 gives 1, 2, 0.
        /// </summary>
        protected override IQueryable<SpecialProductionRequestBlock> GetAllQueryMain(BaseQueryParam param)
        {
            try
            {
                // Any other parameter type is rejected, and that error is also wrapped by the
                // catch below.
                if (!(param is SpecialProductionRequestBlockQueryParam))
                {
                    throw new Exception("Параметры не являются SpecialProductionRequestBlockQueryParam.");
                }

                SpecialProductionRequestBlockQueryParam parameters = (SpecialProductionRequestBlockQueryParam)param;


                List<SpecialProductionRequestBlock> listBlocks = this.DbSetView
                    .Where(x => x.SpecialProductionRequest_Id == parameters.SpecialProductionRequest_Id)
                    .ToList();

                if (parameters.ActualSpecialProductionRequestBlocks != null && parameters.ActualSpecialProductionRequestBlocks.Count > 0)
                {
                    // Only ids above zero can match stored rows. Blocks with id zero or less count
                    // as new and are added without replacing anything.
                    List<long> listIds = parameters.ActualSpecialProductionRequestBlocks
                        .Where(x => x.Id > 0)
                        .Select(x => x.Id)
                        .ToList();

                    listBlocks = listBlocks.Where(x => !listIds.Contains(x.Id)).ToList();
                    listBlocks.AddRange(parameters.ActualSpecialProductionRequestBlocks);
                }

                if (parameters.DeletedSpecialProductionRequestBlocks != null && parameters.DeletedSpecialProductionRequestBlocks.Count > 0)
                {
                    listBlocks = listBlocks.Where(x => !parameters.DeletedSpecialProductionRequestBlocks.Contains(x.Id)).ToList();
                }

                // The result wraps an in-memory list, so any further query composed on it runs
                // over that list, not in the database.
                return listBlocks.AsQueryable();
            }
            catch (Exception e)
            {
                throw new Exception(this.errorMessage, e);
            }
        }


        public List<SpecialProductionRequestBlock> GetByRequest(SpecialProductionRequest request)
        {
            try
            {
                return this.DbSetView
                    .Where(x => x.SpecialProductionRequest_Id == request.Id)
                    .ToList();
            }
            catch (Exception e)
            {
                throw new Exception(this.errorMessage, e);
            }
        }
    }
}
