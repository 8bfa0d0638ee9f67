/*
 * Data access for write-off items, whose reads load the owning act's write-off type and the
 * block's subtype. Deleting an item first calls SpecialDocumentDAO.ChangeStateToLast with the
 * item's number range and block, then removes the item. It saves only when isEdit is set and
 * withoutSave is not.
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
using IS.DaldeNia.Core.Data.Domain.SpecialDocument.Filters;

namespace IS.DaldeNia.DAL.SpecialDocument
{
    public class WriteOffItemDAO : AbstractDAO<WriteOffItem>
    {
        public WriteOffItemDAO(UnitOfWorkBase context)
            : base(context)
        {
        }

        protected override System.Linq.IQueryable<WriteOffItem> DbSetView
        {
            get
            {
                return DbSet.Include(x => x.WriteOffAct.WriteOffType).Include(x => x.SpecialDocumentBlock.Subtype);
            }
        }

        /// <summary>
        /// Returns false when oldBlock is null, or when it has newBlock's id and its block holds a
        /// document numbered numberDocument in newBlock's block; otherwise returns true. oldBlock's
        /// block and document collection must be reachable.
        /// </summary>
        public bool IsThisBlock(WriteOffItem oldBlock, WriteOffItem newBlock, int numberDocument)
        {
            if (oldBlock != null)
            {
                if (oldBlock.Id == newBlock.Id &&
                    (oldBlock.SpecialDocumentBlock.SpecialDocument.FirstOrDefault(x => x.Number == numberDocument && x.SpecialDocumentBlock.Id == newBlock.SpecialDocumentBlock.Id) != null))
                {
                    return false;
                }
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// This path passes isEdit true and wasCheckLastWriteOffAct false, so the item is removed
        /// and saved at once.
        /// </summary>
        public override void DeleteAndCommit(WriteOffItem entity)
        {            
           Delete(entity, true, false);
        }

        public void Delete(WriteOffItem entity, bool isEdit, bool wasCheckLastWriteOffAct, bool withoutSave = false)
        {
            WriteOffItem item;
            // An item with a nonzero id is reloaded with its block from the database; an unsaved
            // item is used as passed in.
            if (entity.Id != 0)
            {
                item = _unitOfWork.DbSet<WriteOffItem>().Include(x => x.SpecialDocumentBlock).Single(x => x.Id == entity.Id);
            }
            else
            {
                item = entity;
            }

            // StartNumber and EndNumber must have values, because .Value throws on null.
            new SpecialDocumentDAO(_unitOfWork).ChangeStateToLast(item.StartNumber.Value, item.EndNumber.Value,item.SpecialDocumentBlock.Id, item, isEdit, wasCheckLastWriteOffAct, withoutSave);
            _unitOfWork.DbSet<WriteOffItem>().Remove(item);

            if(isEdit && !withoutSave)
                _unitOfWork.SaveChanges();
        }
    }
}
