/*
 * Queries and maintains SurrenderedGrz records through the shared unit of work, with every read
 * going through DbSetView so related entities come loaded. GetAll and both GetNotWriteOff
 * overloads return every record when Current.InspectorateCode is 0 and otherwise only the current
 * inspectorate's records, newest surrender first. A record counts as not written off while
 * WriteOffAct_Id is null. AddWithCheck relies on the duplicate check, which reuses GetAll.
 * RetrieveDocumentsByOperation deletes or detaches an operation's records and commits them in one
 * save.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Infrastructure.ParamQuery.SpecialDocument;
using IS.DaldeNia.DAL.SpecialDocument.Interface;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.DAL.SpecialDocument
{
    public class SurrenderedGrzDAO : AbstractDAO<SurrenderedGrz>, ISurrenderedGrzDAO
    {
        public SurrenderedGrzDAO(UnitOfWorkBase context)
            : base(context)
        {
        }

        /// <summary>
        /// Base query for every read in this class; the Include calls eager-load the inspector, its
        /// inspectorate, the write-off act, document type and subtype on each returned record.
        /// </summary>
        protected override IQueryable<SurrenderedGrz> DbSetView
        {
            get
            {
                return DbSet
                    .Include(x => x.Inspector)
                    .Include(x => x.Inspector.Inspectorate)
                    .Include(x => x.WriteOffAct)
                    .Include(x => x.SpecialDocumentType)
                    .Include(x => x.Subtype);
            }
        }

        /// <summary>
        /// Both branches sort by SurrenderDate descending, so the most recently surrendered record
        /// comes first.
        /// </summary>
        public override List<SurrenderedGrz> GetAll()
        {
            if (Current.InspectorateCode == 0)
            {
                return DbSetView.OrderByDescending(x => x.SurrenderDate).ToList();
            }
            else
            {
                return DbSetView.Where(x => x.Inspector.Inspectorate_Id == Current.Inspectorate_Id).OrderByDescending(x => x.SurrenderDate).ToList();
            }
        }

        /// <summary>
        /// Adds the entity only when no other visible record shares its Serie and Number; on a
        /// duplicate the passed instance is returned unchanged and nothing is added.
        /// </summary>
        public SurrenderedGrz AddWithCheck(SurrenderedGrz entity)
        {
            if(ContainsSameSerieNumber(entity))
            {
                return entity;
            }
            else
            {
                return Add(entity);
            }
        }

        /// <summary>
        /// Same inspectorate scoping and ordering as GetAll, limited to records with no write-off
        /// act yet.
        /// </summary>
        public List<SurrenderedGrz> GetNotWriteOff()
        {
            if (Current.InspectorateCode == 0)
            {
                return DbSetView.Where(x => x.WriteOffAct_Id == null).OrderByDescending(x => x.SurrenderDate).ToList();
            }
            else
            {
                return DbSetView.Where(x =>
                    x.Inspector.Inspectorate_Id == Current.Inspectorate_Id &&
                    x.WriteOffAct_Id == null).OrderByDescending(x => x.SurrenderDate).ToList();
            }
        }

        /// <summary>
        /// The date bound is inclusive, so a record surrendered exactly at date is returned.
        /// </summary>
        public List<SurrenderedGrz> GetNotWriteOff(System.DateTime date)
        {
            if (Current.InspectorateCode == 0)
            {
                return DbSetView.Where(x => x.WriteOffAct_Id == null && x.SurrenderDate <= date).OrderByDescending(x => x.SurrenderDate).ToList();
            }
            else
            {
                return DbSetView.Where(x =>
                    x.Inspector.Inspectorate_Id == Current.Inspectorate_Id &&
                    x.WriteOffAct_Id == null &&
                    x.SurrenderDate <= date).OrderByDescending(x => x.SurrenderDate).ToList();
            }
        }

        public List<SurrenderedGrz> GetByWriteOffAct(long writeOffAct_Id)
        {
            return DbSetView.Where(x => x.WriteOffAct_Id != null && x.WriteOffAct_Id.Value == writeOffAct_Id).ToList();
        }

        /// <summary>
        /// Filters the GetAll result in memory, so only records within the current inspectorate
        /// scope are compared. Records without a Number never match, and the Id comparison keeps a
        /// saved entity from matching itself. Example: an existing record with Serie "A", Number 5
        /// and Id 3 makes a new entity with Serie "A", Number 5 and Id 0 return true.
        /// </summary>
        public bool ContainsSameSerieNumber(SurrenderedGrz newGrz)
        {
            return GetAll().FirstOrDefault(x => x.Serie == newGrz.Serie && x.Number.HasValue && x.Number.Value == newGrz.Number && x.Id != newGrz.Id) != null;
        }

        public SurrenderedGrz GetBySerieNumber(string serie, int number)
        {
            return DbSetView.SingleOrDefault(x => x.Serie == serie && x.Number.Value == number);
        }

        public List<SurrenderedGrz> GetStockedByOperation(long operationId)
        {
            return DbSetView.Where(x => x.Operation_Id == operationId).ToList();
        }

        /// <summary>
        /// Each linked record without a write-off act is deleted, while written-off ones are kept
        /// and returned. They are also unlinked from the operation when isWrittenOffProhibited is
        /// false. SaveChanges runs once after the loop, committing deletes and unlinks together. It
        /// still runs when nothing is linked, and an empty list is returned.
        /// </summary>
        public List<SurrenderedGrz> RetrieveDocumentsByOperation(long operationId, bool isWrittenOffProhibited = true)
        {
            var list = new List<SurrenderedGrz>();
            foreach (var entity in GetStockedByOperation(operationId))
            {
                if (!entity.WriteOffAct_Id.HasValue)
                    this.Delete(entity);
                else
                {
                    if (!isWrittenOffProhibited)
                        entity.Operation_Id = null;
                    list.Add(entity);
                }
            }
            _unitOfWork.SaveChanges();
            return list;
        }

        public List<SurrenderedGrz> Get(long id)
        {
            return DbSetView.Where(x => x.WriteOffAct_Id == id).ToList();
        }

        /// <summary>
        /// An inspectorate_Id on param narrows results by the inspector's inspectorate. A
        /// SurrenderedGrzQueryParam with IsAdd true adds a further limit to records not written off
        /// and surrendered on or before WriteOffDate. When IsAdd is false or null, no further
        /// filter is added.
        /// </summary>
        protected override IQueryable<SurrenderedGrz> GetAllQueryMain(Platform.Core.Data.Infrastructure.ParamQuery.BaseQueryParam param)
        {
            IQueryable<SurrenderedGrz> resQuery = DbSetView;

            if (param.inspectorate_Id != null)
            {
                resQuery = resQuery.Where(x => x.Inspector.Inspectorate_Id == param.inspectorate_Id);
            }

            if (param is SurrenderedGrzQueryParam)
            {
                var surrenderedGrzQueryParam = (SurrenderedGrzQueryParam)param;

                if (surrenderedGrzQueryParam.IsAdd.HasValue)
                {
                    if (surrenderedGrzQueryParam.IsAdd.Value)
                    {
                        resQuery = resQuery.Where(x =>
                            (x.WriteOffAct_Id == null) && (x.SurrenderDate <= surrenderedGrzQueryParam.WriteOffDate));
                    }
                }
            }

            return resQuery;
        }
    }
}
