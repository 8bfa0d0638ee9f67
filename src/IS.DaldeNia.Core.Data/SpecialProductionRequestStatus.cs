/*
 * One dated status entry in a request's history: the status type, the inspector who set it, and
 * the request by both SpecialProductionRequest_Id and navigation. ChangeDate is not nullable.
 */
using System;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>Статус заявки на спецпродукцию</summary>
    public class SpecialProductionRequestStatus
    {
        public long Id { get; set; }

        public DateTime ChangeDate { get; set; }

        public long SpecialProductionRequest_Id { get; set; }

        public virtual SpecialProductionRequest SpecialProductionRequest { get; set; }

        public virtual SpecialProductionRequestStatusType SpecialProductionRequestStatusType { get; set; }

        public virtual Inspector Inspector { get; set; }
    }
}
