/*
 * Reads SurrenderedGrzWriteOffAct records with inspector and inspectorate loaded. Listings cover
 * every act when Current.InspectorateCode is 0 and otherwise only the current inspectorate's acts,
 * newest write-off date first. GetMaxNumberOnInspectorateId works out the next act number for an
 * inspectorate.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.DAL.SpecialDocument
{
    public class SurrenderedGrzWriteOffActDAO : AbstractDAO<SurrenderedGrzWriteOffAct>
    {
        public SurrenderedGrzWriteOffActDAO(UnitOfWorkBase context)  : base(context)
        {
        }

        protected override IQueryable<SurrenderedGrzWriteOffAct> DbSetView
        {
            get
            {
                return DbSet.Include(x => x.Inspector).Include(x => x.Inspector.Inspectorate);
            }
        }

        /// <summary>
        /// Single throws when no act, or more than one, has this id. That and any other exception
        /// in the block are rethrown as a general Exception that keeps the original as its inner
        /// exception.
        /// </summary>
        public override SurrenderedGrzWriteOffAct GetById(long id)
        {
            SurrenderedGrzWriteOffAct item = null;
            try
            {
                item = DbSetView.Single(x => x.Id == id);
                var dal = new SurrenderedGrzDAO(_unitOfWork);
                dal.Get(item.Id);
            }
            catch (System.Exception e)
            {
                throw new System.Exception("Ошибка в методе GetById в SurrenderedGrzWriteOffActDAO", e);
            }
            
            return item;
        }

        public override List<SurrenderedGrzWriteOffAct> GetAll()
        {
            if (Current.InspectorateCode == 0)
            {
                return DbSetView.OrderByDescending(x => x.WriteOffDate).ToList();
            }
            else
            {
                return DbSetView.Where(x => x.Inspector.Inspectorate_Id == Current.Inspectorate_Id)
                    .OrderByDescending(x => x.WriteOffDate)
                    .ToList();
            }
        }

        /// <summary>
        /// Max over the nullable Number yields null when the inspectorate has no acts, which gives
        /// 1. Otherwise it returns the highest number plus one, e.g. acts numbered 3 and 7 give 8.
        /// Queries DbSet directly, since the aggregate needs no eager-loaded data.
        /// </summary>
        public int GetMaxNumberOnInspectorateId(long inspectorate_Id)
        {
            var num = DbSet.Where(x => x.Inspector.Inspectorate_Id == inspectorate_Id).Max(x=>x.Number);
            return (num.HasValue) ? num.Value + 1 : 1;
        }
    }
}
