/*
 * Loads special documents for saving together with their related data, and pages the documents
 * listed by the vwSpecialDocumentStateNotCorrectState view for one inspectorate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data.Domain.SpecialDocument.Views;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using System.Data.Entity;

namespace IS.DaldeNia.DAL.SpecialDocument
{
    public class SpecialDocumentWebDAO : SpecialDocumentDAO
    {
        public SpecialDocumentWebDAO(UnitOfWorkBase context)
            : base(context)
        {
        }

        /// <summary>
        /// Hides the base GetByIdForSave with new, so callers get this version only through a
        /// SpecialDocumentWebDAO reference. It eagerly loads the block's waybill and each state's
        /// type and inspector.
        /// </summary>
        public new IS.DaldeNia.Platform.Core.Data.SpecialDocument GetByIdForSave(long id)
        {
            try
            {
                // Single requires exactly one match. Zero or several rows, like any other failure
                // here, become an ApplicationException whose message carries the DbSetView type
                // and the original message.
                return DbSet
                    .Include(x => x.SpecialDocumentBlock.ReceiptInvoiceWaybill)
                    .Include(x => x.SpecialDocumentState.Select(y => y.SpecialDocumentStateType))
                    .Include(x => x.SpecialDocumentState.Select(y => y.Inspector))
                    .Single(x => x.Id == id);
            }
            catch (Exception ex)
            {
                throw new ApplicationException(String.Format("Ошибка при получение объекта {0}.{1}", DbSetView.GetType(), ex.Message));
            }
        }

        public List<SpecialDocumentStateHistoryView> GetNotCorrectSpecialDocumentWithPaging(long inspectorate_Id, int page, int start, int limit, string sort, string search, out int count)
        {
            var query = "SELECT * FROM [vwSpecialDocumentStateNotCorrectState] WHERE Inspectorate_Id = {0}";
            if (!string.IsNullOrWhiteSpace(search))
            {
                // Search is appended directly after the inspectorate condition, so it must
                // continue the WHERE clause, for example by starting with AND.
                query += search;
            }

            count = _unitOfWork.ExecuteQuery<int>("SELECT COUNT(*) FROM (" + query + ") t", inspectorate_Id).First();

            return _unitOfWork.ExecuteQuery<SpecialDocumentStateHistoryView>(GetPaging(query, start, limit, sort), inspectorate_Id).ToList(); ;
        }
    }
}
