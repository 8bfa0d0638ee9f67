/*
 * Loads special documents, undoes an issue to an inspectorate by dropping the current state, and
 * adds receipt states to chosen documents. Builds SQL text for inspectorate remains and its
 * paging. Helper DAOs are built on the same unit of work, so their changes wait for the next
 * SaveChanges on it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.Common;
using IS.DaldeNia.Platform.Core.Data;
using Document = IS.DaldeNia.Platform.Core.Data.SpecialDocument;

namespace IS.DaldeNia.Platform.DAL.Common
{
    /// <summary>DAO документов спецпродукции</summary>
    public class SpecialDocumentPlatformDAO : AbstractDAO<Document>
    {
        public SpecialDocumentPlatformDAO(UnitOfWorkBase context)
            : base(context)
        {
        }

        public Document GetByIdForSave(long id)
        {
            return GetById(id);
        }

        /// <summary>Отмена выдачи в инспекцию: бланк возвращается в состояние до выдачи</summary>
        public void UndoIssueBeforeState(Document document)
        {
            // Only a current state of type OnInspectorateStorage is removed; any other state, or
            // none, leaves the document as it is. Nothing is saved here; the removal waits for a
            // later SaveChanges.
            var state = document.CurrentState;
            if (state != null && state.SpecialDocumentStateType_Id == (long)SpecialDocumentStateTypeEnum.OnInspectorateStorage)
            {
                new SpecialDocumentStatePlatformDAO(_unitOfWork).DeleteFromLocal(state);
            }
        }

        /// <summary>Без УСМТ: отмеченные бланки получают состояние "Приход" (на центральном складе - "Приход на центральный склад")
        /// у держателя их последнего состояния</summary>
        public void SaveNoUsmtStatus(IEnumerable<long> ids)
        {
            foreach (var id in ids)
            {
                var document = GetById(id);
                // With no current state the inspector is null, so the comparison with 0 is false
                // and EntrySD is chosen. An inspector whose inspectorate has code 0 gives
                // EntrySDCS, and code 5 gives EntrySD.
                var inspector = document.CurrentState?.Inspector;
                document.SpecialDocumentState.Add(new SpecialDocumentState(DateTime.Now,
                    (long)(inspector?.Inspectorate.Code == 0 ? EStateId.EntrySDCS : EStateId.EntrySD), document, null, inspector));
            }

            // One save after the loop writes all new states together, along with any other pending
            // changes in this unit of work.
            _unitOfWork.SaveChanges();
        }

        protected string GetQueryFilterSearch(long InspectorateId, int InspectorateCode, DateTime startDate, DateTime endDate, string name,
            string serie, string number, string state, string regionWaybillNumber, string waybillNumber, long? id)
        {
            return new SpecialDocumentViewWebDAO(_unitOfWork).GetQueryFilterSearch(InspectorateId, InspectorateCode, startDate, endDate, name,
                serie, number, state, regionWaybillNumber, waybillNumber, id);
        }

        /// <summary>Запрос остатков инспекции за период (значения подставлены в текст запроса)</summary>
        public string GetStorageRemainsInspectorateQueryForPaging(long inspectorate_Id, DateTime startDate, DateTime endDate, bool onlyNonzero, string search)
        {
            // onlyNonzero false gives (0 = 0 OR Residue > 0), which keeps every row; true keeps
            // only rows with Residue > 0. search goes straight after the closing parenthesis, so
            // it is either empty or an extra clause such as " AND ...".
            return string.Format(CultureInfo.InvariantCulture,
                "SELECT * FROM fnStorageRemainsInspectorate('{0:yyyy-MM-dd HH:mm:ss}', '{1:yyyy-MM-dd HH:mm:ss}', {2}) WHERE ({3} = 0 OR Residue > 0){4}",
                startDate.StartOfDay(), endDate.EndOfDay(), inspectorate_Id, onlyNonzero ? 1 : 0, search);
        }

        /// <summary>
        /// Expects the text from GetStorageRemainsInspectorateQueryForPaging; the paging itself is
        /// done by the inherited GetPaging.
        /// </summary>
        public string GetStorageRemainsInspectoratePaging(string query, int start, int limit, string sort)
        {
            return GetPaging(query, start, limit, sort);
        }
    }
}
