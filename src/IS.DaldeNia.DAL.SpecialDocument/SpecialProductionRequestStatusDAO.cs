/*
 * Reads the status records of special-production requests and holds a plain DAO for status types.
 * A request's statuses can be fetched through the DbSetView template with wrapped errors. They can
 * also be read from DbSet ordered by ChangeDate, which is how the latest status is found.
 */
namespace IS.DaldeNia.DAL.SpecialDocument
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using IS.DaldeNia.Core.Data;
    using IS.DaldeNia.DAL.Common;
    using IS.DaldeNia.DAL.SpecialDocument.Interface;
    using IS.DaldeNia.Platform.DAL.Common;

    public class SpecialProductionRequestStatusDAO :  AbstractDAO
        <SpecialProductionRequestStatus>, ISpecialProductionRequestStatusDAO
    {
        public SpecialProductionRequestStatusDAO(UnitOfWork unitOfWork)
            : base(unitOfWork)
        {
        }

        public List<SpecialProductionRequestStatus> GetBySpecialProductionRequest(long specialProductionRequest_Id)
        {
            try
            {
                // Unlike GetStatusByRequestId, this result is not ordered by ChangeDate.
                return this.DbSetView.Where(x => x.SpecialProductionRequest_Id == specialProductionRequest_Id)
                    .ToList();
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка получения коллекции статусов по заявке:", e);
            }
        }

        public List<SpecialProductionRequestStatus> GetStatusByRequestId(long requestId)
        {
            return this.DbSet.Where(x => x.SpecialProductionRequest_Id == requestId).OrderBy(x => x.ChangeDate)
                .ToList();
        }

        /// <summary>
        /// Takes the last entry of the ChangeDate ordering, so it throws InvalidOperationException
        /// when the request has no statuses.
        /// </summary>
        public SpecialProductionRequestStatus GetLastStatusByRequestId(long requestId)
        {
            return this.GetStatusByRequestId(requestId).Last();
        }
    }

    /// <summary>
    /// Declares only a constructor, so its behaviour is that of AbstractDAO for
    /// SpecialProductionRequestStatusType.
    /// </summary>
    public class SpecialProductionRequestStatusTypeDAO : AbstractDAO
       <SpecialProductionRequestStatusType>
    {
        public SpecialProductionRequestStatusTypeDAO(UnitOfWork unitOfWork)
            : base(unitOfWork)
        {
        }
    }
}
