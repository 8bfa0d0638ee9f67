/*
 * Data access for write-off acts. Its reads eagerly load the write-off type, the inspector, and
 * the items with their blocks' subtypes. Deletion runs inside a read-committed transaction scope.
 * It refuses unless IsLastWriteOffAct passes, then removes each item through WriteOffItemDAO and
 * deletes the act and its linked photocopy. All of this is persisted by a single SaveChanges
 * before the scope commits. GetMaxDocumentNumber returns the highest act number, or zero when
 * there is none.
 */
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using IS.DaldeNia.Platform.Core.Data.Filters;

namespace IS.DaldeNia.DAL.SpecialDocument
{
    public partial class WriteOffActDAO : AbstractDAO<WriteOffAct>
    {
        public WriteOffActDAO (UnitOfWorkBase context):
			base(context)
        {
        }

        /// <summary>
        /// Every query in this class starts here, so each loaded act carries its WriteOffType.
        /// </summary>
        protected override System.Linq.IQueryable<WriteOffAct> DbSetView
        {
            get
            {
                return DbSet.Include(x => x.WriteOffType);
            }
        }

        /// <summary>
        /// Filters by the inspector's inspectorate and also loads the Inspector navigation.
        /// </summary>
        public List<WriteOffAct> GetAll(long InspectorateId)
        {
            return DbSetView.Where(x => x.Inspector.Inspectorate_Id == InspectorateId).Include(x =>x.Inspector).ToList();
        }

        /// <summary>
        /// Single throws when no act, or more than one, has the id. Any failure is rethrown as an
        /// ApplicationException built from the view type and the original message, without the
        /// inner exception.
        /// </summary>
        public override WriteOffAct GetById(long id)
        {
            try
            {
                return DbSetView.Include(x => x.WriteOffItem.Select(y => y.SpecialDocumentBlock.Subtype)).Include(x => x.Inspector).Single(x => x.Id == id);
            }
            catch (Exception ex)
            {
                throw new ApplicationException(string.Format("Ошибка при получение объекта {0}.{1}", DbSetView.GetType(), ex.Message));
            }
        }

        /// <summary>
        /// Loads the same graph as GetById but is not virtual, so a subclass overriding GetById
        /// does not change what this returns.
        /// </summary>
        public WriteOffAct GetByIdForExport(long id)
        {
            try
            {
                return DbSetView.Include(x => x.WriteOffItem.Select(y => y.SpecialDocumentBlock.Subtype)).Include(x => x.Inspector).Single(x => x.Id == id);
            }
            catch (Exception ex)
            {
                throw new ApplicationException(string.Format("Ошибка при получение объекта {0}.{1}", DbSetView.GetType(), ex.Message));
            }
        }

        public override void DeleteAndCommit(long id)
        {
            try
            {
                using (var transaction = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required,
           new System.Transactions.TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted }))
                {
                    // This call happens inside the transaction scope, so the act and its items are
                    // read under read-committed isolation.
                    var act = GetById(id);

                    if(!IsLastWriteOffAct(id))
                        throw new NotImplementedException("Запрещено удалять акт списания с типом \"Возврат\", т.к. это не последний акт списания или после списания были другие операции.");

                    var itemDAO = new WriteOffItemDAO(_unitOfWork);

                    // The count is captured before the loop, and element 0 is taken on each pass.
                    // This relies on each Delete dropping that item from act.WriteOffItem. isEdit
                    // false keeps Delete from saving per item, and wasCheckLastWriteOffAct true
                    // tells it the last-act check has already run.
                    for (int i = 0, count = act.WriteOffItem.Count; i < count; i++)
                        itemDAO.Delete(act.WriteOffItem.ElementAt(0), isEdit: false, wasCheckLastWriteOffAct: true);

                    Delete(id);

                    // Only the first photocopy with object type WriteOffActDocument for this act
                    // id is removed.
                    if (_unitOfWork.DbSet<Photocopy>().Any(x => x.Object_Id == id && x.ObjectType == "WriteOffActDocument"))
                        _unitOfWork.DbSet<Photocopy>().Remove(_unitOfWork.DbSet<Photocopy>().First(x => x.Object_Id == id && x.ObjectType == "WriteOffActDocument"));

                    // Persists the pending item, act and photocopy removals. If the scope is left
                    // without reaching Complete, everything rolls back.
                    _unitOfWork.SaveChanges();

                    transaction.Complete();
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the refusal above, surfaces as this
                // ApplicationException with the original exception as its inner exception.
                throw new ApplicationException("Невозможно удалить запись. Вероятно, запись используется другими таблицами: " + ex.Message, ex);
            }
        }

        public int GetMaxDocumentNumber()
        {
            // Loads every act into memory to take the maximum. With no acts, or only null numbers,
            // Max over int? yields null, and the method returns 0.
            int? number = DbSet.ToList().Max(x => x.Number);
            if (number != null)
            {
                return (int)number;
            }
            return 0;
        }
    }
}
