/*
 * Declares status lookups for special production requests. They return one status by its id, all
 * statuses of a request, or the latest status of a request, where the request is given by its id.
 */
using System.Collections.Generic;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Filters;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.DAL.SpecialDocument.Interface
{
    public interface ISpecialProductionRequestStatusDAO
    {
        SpecialProductionRequestStatus GetById(long Id);

        List<SpecialProductionRequestStatus> GetBySpecialProductionRequest(long specialProductionRequest_Id);
        /// <summary>
        /// Возвращает последний статус по заявке
        /// </summary>
        /// <param name="Id">Id заявки</param>
        SpecialProductionRequestStatus GetLastStatusByRequestId(long Id);
    }
}
