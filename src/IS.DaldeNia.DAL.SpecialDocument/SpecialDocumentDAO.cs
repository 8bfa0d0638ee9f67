/*
 * Reads special-document stock remains and document views through SQL table-valued functions and
 * views, and edits the state history of special documents. Every query runs through the inherited
 * _unitOfWork, with positional arguments filling the {0}, {1}... placeholders. Each paged method
 * builds one SQL text and runs it twice: once wrapped in SELECT COUNT(*) to fill count, and once
 * through the base paging helper. The all-inspectorate variants loop over each inspectorate whose
 * Code is not 0 and merge the results. ChangeStateToLast rolls back states for a numbered range of
 * documents in a block, and SpoiledOrRecoverSpecialDocument toggles the spoiled state; both branch
 * on region option 27, read in a separate unit of work.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

using IS.DaldeNia.Core.Data.Domain.SpecialDocument.Views;

using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Platform.Common;

using System.Data.Entity;

namespace IS.DaldeNia.DAL.SpecialDocument
{
    /// <summary>
    /// Declares no fields of its own. It relies on the base class for _unitOfWork, GetById,
    /// SaveNoUsmtStatus and the SQL-building helpers GetStorageRemainsInspectoratePaging,
    /// GetStorageRemainsInspectorateQueryForPaging and GetQueryFilterSearch.
    /// </summary>
    public class SpecialDocumentDAO : SpecialDocumentPlatformDAO
    {
        /// <summary>
        /// The given unit of work goes to the base class and is used by every method here as
        /// _unitOfWork.
        /// </summary>
        public SpecialDocumentDAO(UnitOfWorkBase context) : base(context)
        {
        }
        /// <summary>
        /// Получить список бланков из таблицы StorageRemains объединением по всем инспекциям
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public List<StorageRemainsView> GetStorageRemainsRegion(DateTime startDate, DateTime endDate)
        {
            // The region-wide function takes only the date range, and the dates are passed as
            // given; GetStorageRemainsInspectorate normalizes its dates first.
            return _unitOfWork.ExecuteQuery<StorageRemainsView>(@"Select * From fnStorageRemainsRegion({0},{1})", startDate, endDate).ToList();
        }

        /// <summary>
        /// Получить список бланков из таблицы StorageRemains объединением по всем инспекциям
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="onlyNonzero"></param>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="sort"></param>
        /// <param name="count"></param>
        /// <param name="search"></param>
        /// <returns></returns>
        public List<StorageRemainsView> GetStorageRemainsRegionWithPaging(DateTime startDate, DateTime endDate, bool onlyNonzero, int start,
                                                                          int limit, string sort, out int count, string search)
        {
            // Placeholder {2} is bound to onlyNonzero. When it is false the first OR branch is
            // true and every row passes; when it is true, only rows with Residue > 0 remain.
            var query = @"Select * From fnStorageRemainsRegion({0},{1}) WHERE ({2} = 0 OR Residue > 0)";

            // search is appended verbatim after the closing parenthesis of the WHERE clause, so it
            // must start with its own connector such as AND. A null, empty or whitespace search
            // adds nothing.
            if (!string.IsNullOrWhiteSpace(search))
                query = query + search;

            // The filtered text is wrapped as derived table t, so count is the total number of
            // matching rows, not the page size. For example, 250 matches give count 250 whatever
            // start and limit are. All three arguments are passed because the wrapped text still
            // contains {0} to {2}.
            count = _unitOfWork.ExecuteQuery<int>(string.Concat(@"SELECT COUNT(*) FROM (", query, ") t"),
                                              startDate, endDate, onlyNonzero).First();
            // The base helper wraps the raw query with start, limit and sort. The same three
            // positional arguments must follow, since the placeholders survive inside the wrapped
            // text.
            return _unitOfWork.ExecuteQuery<StorageRemainsView>(GetStorageRemainsInspectoratePaging(query, start, limit, sort),
                                                                startDate, endDate, onlyNonzero).ToList();
        }

        /// <summary>
        /// Получить количество бланков из таблицы StorageRemains объединением по всем инспекциям
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="onlyNonzero"></param>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="sort"></param>
        /// <param name="count"></param>
        /// <param name="search"></param>
        /// <returns></returns>
        public List<StorageRemainsView> GetStorageRemainsAllInspectorateWithPaging(DateTime startDate, DateTime endDate, bool onlyNonzero, int start, int limit,
                                                                                   string sort, out int count, string search)
        {
            // An empty string means no part has been added yet, so the first part gets no leading
            // UNION.
            var full_query = "";
            // Only inspectorates whose Code is not 0 are included, and they are loaded with ToList
            // before any SQL is built. If none qualify, full_query stays empty.
            foreach (var e in _unitOfWork.DbSet<Inspectorate>().Where(x => x.Code != 0).ToList())
            {
                if (full_query != "")
                {
                    // UNION rather than UNION ALL, so identical rows coming from different
                    // inspectorate parts collapse into one.
                    full_query += " UNION ";
                }
                // Each part is built by the base helper from that inspectorate's Id, the dates,
                // onlyNonzero and search.
                full_query += GetStorageRemainsInspectorateQueryForPaging(e.Id, startDate, endDate, onlyNonzero, search);
            }
            // The count and page queries run with no positional arguments, so the combined text is
            // executed exactly as built.
            count = _unitOfWork.ExecuteQuery<int>(string.Concat(@"SELECT COUNT(*) FROM (", full_query, ") t")).First();
            return _unitOfWork.ExecuteQuery<StorageRemainsView>(GetStorageRemainsInspectoratePaging(full_query, start, limit, sort)).ToList();
        }

        /// <summary>
        /// Получить список бланков из таблицы StorageRemains по конкретной инспекции
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="onlyNonzero"></param>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="sort"></param>
        /// <param name="count"></param>
        /// <param name="search"></param>
        /// <returns></returns>
        public List<StorageRemainsView> GetStorageRemainsInspectorateWithPaging(long inspectorate_Id, DateTime startDate, DateTime endDate, bool onlyNonzero, 
                int start, int limit, string sort, out int count, string search)
        {
            // One inspectorate's SQL, built by the same helper the all-inspectorate method unions.
            var query = GetStorageRemainsInspectorateQueryForPaging(inspectorate_Id, startDate, endDate, onlyNonzero, search);

            // As in the other paged methods, count is the total before paging and the list holds
            // only the requested page.
            count = _unitOfWork.ExecuteQuery<int>(string.Concat(@"SELECT COUNT(*) FROM (", query, ") t")).First();
            return _unitOfWork.ExecuteQuery<StorageRemainsView>(GetStorageRemainsInspectoratePaging(query, start, limit, sort)).ToList();
        }

        /// <summary>
        /// Получить список бланков из таблицы StorageRemains по конкретной инспекции
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public List<StorageRemainsView> GetStorageRemainsInspectorate(long inspectorate_Id, DateTime startDate, DateTime endDate)
        {
            // The range is normalized with StartOfDay and EndOfDay before the query, so the passed
            // times are replaced rather than used as given.
            startDate = startDate.StartOfDay();
            endDate = endDate.EndOfDay();
            // Single throws when no inspectorate, or more than one, has this Id, so an unknown id
            // fails here before the query runs.
            var user_ins = _unitOfWork.DbSet<Inspectorate>().Single(x => x.Id == inspectorate_Id);

            // Code is nullable, and .Value throws InvalidOperationException when it has no value.
            var code = user_ins.Code.Value;

            // Argument order is start date, end date, inspectorate id, matching placeholders {0},
            // {1}, {2}.
            return _unitOfWork.ExecuteQuery<StorageRemainsView>(@"Select * From fnStorageRemainsInspectorate({0},{1},{2})", startDate, endDate, inspectorate_Id).ToList();
        }

        /// <summary>
        /// Объединение остатков спецбланков по всем инспекциям
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public List<StorageRemainsView> GetStorageRemainsAllInspectorate(DateTime startDate, DateTime endDate)
        {
            // Calls GetStorageRemainsInspectorate once per inspectorate whose Code is not 0, so
            // each call repeats that method's Single lookup and date normalization. Results are
            // concatenated in loop order, and rows are not deduplicated as the UNION path does.
            var specialDocumentViews = new List<StorageRemainsView>();
            var inspectorateRemains = new List<StorageRemainsView>();

            foreach (var e in _unitOfWork.DbSet<Inspectorate>().Where(x => x.Code != 0).ToList())
            {
                inspectorateRemains.Clear();
                inspectorateRemains = GetStorageRemainsInspectorate(e.Id, startDate, endDate);
                specialDocumentViews.AddRange(inspectorateRemains);
            }
            return specialDocumentViews;
        }

        /// <summary>
        /// Фильтр бланков для формы складского учета
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public List<SpecialDocumentView> GetSpecialDocumentView(DateTime startDate, DateTime endDate, long inspectorate_Id)
        {
            var specialDocumentViews = new List<SpecialDocumentView>();

            // Uses the region-wide function, which takes only the two dates.
            specialDocumentViews.AddRange(_unitOfWork.ExecuteQuery<SpecialDocumentView>(@"Select * From fnSpecialDocumentForRegion({0},{1})",
                                                                                        startDate, endDate).ToList());

            return specialDocumentViews;
        }

        /// <summary>
        /// Фильтр бланков для формы складского учета
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public List<SpecialDocumentView> GetSpecialDocumentView(long InspectorateId, DateTime startDate, DateTime endDate)
        {
            // Argument order is the two dates, then InspectorateId, as {0}, {1}, {2}.
            return _unitOfWork.ExecuteQuery<SpecialDocumentView>(@"Select * From fnSpecialDocument({0},{1},{2})", startDate, endDate, InspectorateId).ToList();
        }

        /// <summary>
        /// Code 0 selects the region-wide search function with two placeholders; any other code
        /// selects the per-inspectorate one with three. For example, code 0 gives "Select * From
        /// fnSpecialDocumentSearchForRegion({0},{1})" followed by the filter text.
        /// </summary>
        public List<SpecialDocumentView> GetSpecialDocumentView(long InspectorateId, int InspectorateCode, DateTime startDate, DateTime endDate, string name,
                                                                string serie, string number, string state, string regionWaybillNumber,
                                                                string waybillNumber, long? id)
        {
            var fnName = InspectorateCode == 0 ? "fnSpecialDocumentSearchForRegion" : "fnSpecialDocumentSearch";
            var addParam = InspectorateCode == 0 ? "({0},{1})" : "({0},{1},{2})";
            var queryBegin = string.Concat(@"Select * From ", fnName, addParam);

            // The filter text from the base helper is appended directly after the function call
            // and receives every filter value, including the optional id.
            var queryFilter = GetQueryFilterSearch(InspectorateId, InspectorateCode, startDate, endDate, name, serie, number, state, regionWaybillNumber, waybillNumber,
                                                   id);

            // With a non-zero code the third argument InspectorateId fills {2}. The region path
            // below passes only the dates, matching its two placeholders.
            if (InspectorateCode != 0)
                return _unitOfWork.ExecuteQuery<SpecialDocumentView>(string.Concat(queryBegin, queryFilter), startDate, endDate, InspectorateId).ToList();

            return _unitOfWork.ExecuteQuery<SpecialDocumentView>(string.Concat(queryBegin, queryFilter), startDate, endDate).ToList();
        }

        /// <summary>
        /// Single throws when the Id matches no row or more than one; the per-inspectorate overload
        /// below returns null for no row.
        /// </summary>
        public SpecialDocumentView GetSpecialDocumentViewRegion(DateTime startDate, DateTime endDate, long Id)
        {
            return _unitOfWork.ExecuteQuery<SpecialDocumentView>(@"Select * From fnSpecialDocumentForRegion({0},{1}) WHERE ID={2}",
                                                                 startDate, endDate, Id).Single();
        }

        /// <summary>
        /// SingleOrDefault returns null when no row has this ID and throws if more than one does.
        /// </summary>
        public SpecialDocumentView GetSpecialDocumentView(long InspectorateId, DateTime startDate, DateTime endDate, long Id)
        {
            return
                _unitOfWork.ExecuteQuery<SpecialDocumentView>(@"Select * From fnSpecialDocument({0},{1},{2}) WHERE ID={3}", startDate, endDate,
                                                              InspectorateId, Id).SingleOrDefault();
        }

        /// <summary>
        /// Undoes state changes for every document of the block whose Number lies in
        /// startNumber..endNumber inclusive. With isEdit, each document is reloaded by id, Delete
        /// is used, and changes are saved at the end unless withoutSave is set. Without isEdit,
        /// DeleteFromLocal is used and nothing is saved here. For write-off type 3 with option 27
        /// equal to "1", return states are removed instead, or the document is skipped, or the
        /// operation is refused.
        /// </summary>
        public void ChangeStateToLast(int startNumber, int endNumber, long specialDocumentBlockId, WriteOffItem WriteOffItem, bool isEdit, 
            bool wasCheckForLastWriteOffAct, bool withoutSave = false)
        {
            // The last-act check runs only when the caller has not already done it and the item is
            // stored (Id not 0). A non-last act aborts before any state is touched.
            if (!wasCheckForLastWriteOffAct && WriteOffItem.Id != 0)
            {
                bool isLastWriteOffAct =
                    new WriteOffActDAO(_unitOfWork).IsLastWriteOffAct(WriteOffItem.WriteOffAct.Id, WriteOffItem.Id);
                // Refusals in this method are raised as NotImplementedException carrying the user
                // message.
                if (!isLastWriteOffAct)
                    throw new NotImplementedException(
                        "Нельзя удалить блок спецпродукции. Акт списания является не последним для данного блока спецпродукции, либо после списания были другие операции.");
            }

            // Loads the documents in range with each state's type and inspector included. For
            // example, startNumber 10 and endNumber 12 give documents 10, 11 and 12 of that block.
            // The loaded Level and Inspector values are what the ordering and inspectorate checks
            // below read.
            var documents =
                _unitOfWork.DbSet<Platform.Core.Data.SpecialDocument>().Where(
                    x =>
                    x.Number >= startNumber && x.Number <= endNumber &&
                    x.SpecialDocumentBlock.Id == specialDocumentBlockId).Include(x => x.SpecialDocumentState.Select(y => y.SpecialDocumentStateType)).Include(
                    x => x.SpecialDocumentState.Select(y => y.Inspector)).ToList();
            // Tracking is switched off for the loop and switched back on in finally, so a refusal
            // thrown mid-loop still restores it.
            _unitOfWork.TrackerEnabled(false);
            try
            {
                foreach (var document in documents)
                {
                    bool UsmtUsed;
                    // The option is read per document in a fresh UnitOfWork that is disposed at
                    // once. Only a ValueData of exactly "1" enables the return-state branches.
                    using (UnitOfWork unitOfWork = new UnitOfWork(false))
                    {
                        UsmtUsed = new RegionOptionDAO(unitOfWork).Get(27)
                                                                  .ValueData == "1";
                    }

                    SpecialDocumentState currentSpecDocState = null;
                    // True only for a non-null, stored item whose act has write-off type id 3.
                    // Together with UsmtUsed it selects the return-state handling.
                    var isWriteOffAct = WriteOffItem != null && WriteOffItem.Id != 0 && WriteOffItem.WriteOffAct.WriteOffType.Id == 3;

                    if (isEdit)
                    {
                        // Reloaded by id through a DAO on the same unit of work. The edit path
                        // then deletes with Delete rather than DeleteFromLocal.
                        var specialDocument = new SpecialDocumentDAO(_unitOfWork).GetById(document.Id);
                        if (isWriteOffAct && UsmtUsed)
                        {
                            // When the latest state by change date is EntrySD and the first
                            // ReturnToCSReturned state was recorded by an inspector of the current
                            // inspectorate, all return states are deleted and the document is
                            // finished.
                            if (specialDocument.CurrentStateByChangedate.SpecialDocumentStateType_Id == (long)EStateId.EntrySD)
                            {
                                if (specialDocument.ReturnStates.Where(x => x.SpecialDocumentStateType_Id == (long)EStateId.ReturnToCSReturned).FirstOrDefault().Inspector.Inspectorate_Id
                                                          == Current.Inspectorate_Id)
                                {
                                    foreach (var specDocState in specialDocument.ReturnStates)
                                    {
                                        new SpecialDocumentStatePlatformDAO(_unitOfWork).Delete(specDocState);
                                        specialDocument.SpecialDocumentState.Remove(specDocState);
                                    }
                                    continue;
                                }
                            }
                            // Away from region level (InspectorateCode not 0), any latest state
                            // other than EntrySD means the document was issued, so the removal is
                            // refused. At region level this check is skipped.
                            if (specialDocument.CurrentStateByChangedate.SpecialDocumentStateType_Id != (long)EStateId.EntrySD
                                && Current.InspectorateCode != 0)
                                throw new NotImplementedException(
                                    string.Format("Бланк с номером {0} выдан. Операцию списания удалить нельзя.", specialDocument.SerieNumber));

                            // The removal is also refused when the latest state's inspector
                            // belongs to a different inspectorate.
                            if (specialDocument.CurrentStateByChangedate.Inspector.Inspectorate_Id
                                                          != Current.Inspectorate_Id)
                                throw new NotImplementedException(
                                    string.Format("Бланк с номером {0} был вовзращен на центральный склад другой инспекцией. Операцию списания удалить нельзя.",
                                                  specialDocument.SerieNumber));

                            // A document passing both checks is left unchanged.
                            continue;
                        }

                        // Picks the latest state by newest ChangeDate, with ties broken by the
                        // higher state type Level. For example, two states sharing a ChangeDate
                        // with Levels 1 and 2 give the Level 2 one. Single then finds that state
                        // in the collection by its Id.
                        currentSpecDocState = specialDocument.SpecialDocumentState.Single(x => x.Id == specialDocument.SpecialDocumentState.OrderByDescending(u => u.ChangeDate).ThenByDescending(a => a.SpecialDocumentStateType.Level).FirstOrDefault().Id);

                        // Deleting the state and also removing it from the navigation collection
                        // keeps the in-memory document consistent with the deletion.
                        new SpecialDocumentStatePlatformDAO(_unitOfWork).Delete(currentSpecDocState);
                        specialDocument.SpecialDocumentState.Remove(currentSpecDocState);
                        continue;
                    }

                    // Without isEdit, documents whose states came back with the Include are
                    // handled from memory. An empty state collection goes to the else branch,
                    // which queries the state DAO by document id.
                    if (document.SpecialDocumentState.Count > 0)
                    {
                        if (isWriteOffAct && UsmtUsed)
                        {
                            // This branch reads CurrentStateByChangedate, while the ordinary path
                            // below removes CurrentState.
                            SpecialDocumentState state = document.CurrentStateByChangedate;

                            if (state.SpecialDocumentStateType_Id == (long)EStateId.EntrySD)
                            {
                                if (document.ReturnStates.Where(x => x.SpecialDocumentStateType_Id == (long)EStateId.ReturnToCSReturned).FirstOrDefault().Inspector.Inspectorate_Id ==
                                    Current.Inspectorate_Id)
                                {
                                    foreach (var specDocState in document.ReturnStates)
                                    {
                                        // DeleteFromLocal is used on every non-edit path, where
                                        // the edit path uses Delete.
                                        new SpecialDocumentStatePlatformDAO(_unitOfWork).DeleteFromLocal(specDocState);
                                        document.SpecialDocumentState.Remove(specDocState);
                                    }
                                    continue;
                                }
                            }
                            if (state.SpecialDocumentStateType_Id != (long)EStateId.EntrySD
                                && Current.InspectorateCode != 0)
                                throw new NotImplementedException(
                                    string.Format("Бланк с номером {0} выдан. Операцию списания удалить нельзя.", document.SerieNumber));

                            if (state.Inspector.Inspectorate_Id !=
                                Current.Inspectorate_Id)
                                throw new NotImplementedException(
                                    string.Format("Бланк с номером {0} был вовзращен на центральный склад другой инспекцией. Операцию списания удалить нельзя.",
                                                  document.SerieNumber));

                            continue;
                        }

                        // In the ordinary case CurrentState is removed; nothing is saved in this
                        // path, because the save below requires isEdit.
                        currentSpecDocState = document.CurrentState;

                        new SpecialDocumentStatePlatformDAO(_unitOfWork).DeleteFromLocal(currentSpecDocState);
                        document.SpecialDocumentState.Remove(currentSpecDocState);
                    }
                    else
                    {
                        if (isWriteOffAct && UsmtUsed)
                        {
                            // Applies the same EntrySD and inspectorate rule through DAO lookups.
                            // A document that does not match here falls through unchanged, with no
                            // refusal.
                            if (new SpecialDocumentStatePlatformDAO(_unitOfWork).GetActiveStateByChangedate(document.Id).SpecialDocumentStateType_Id ==
                                (long)EStateId.EntrySD)
                            {
                                if (new SpecialDocumentStatePlatformDAO(_unitOfWork).GetReturnStates(document.Id).Where(x => x.SpecialDocumentStateType_Id == (long)EStateId.ReturnToCSReturned).FirstOrDefault().Inspector.Inspectorate_Id == Current.Inspectorate_Id)
                                {
                                    // GetReturnStates is queried again to supply the states to
                                    // delete.
                                    foreach (var specDocState in new SpecialDocumentStatePlatformDAO(_unitOfWork).GetReturnStates(document.Id))
                                    {
                                        new SpecialDocumentStatePlatformDAO(_unitOfWork).DeleteFromLocal(specDocState);
                                        document.SpecialDocumentState.Remove(specDocState);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The active state is fetched from the DAO and removed, both via
                            // DeleteFromLocal and from the document's collection.
                            currentSpecDocState = new SpecialDocumentStatePlatformDAO(_unitOfWork).GetActiveState(document.Id);
                            new SpecialDocumentStatePlatformDAO(_unitOfWork).DeleteFromLocal(currentSpecDocState);
                            document.SpecialDocumentState.Remove(currentSpecDocState);
                        }
                    }
                }
            }
            finally
            {
                _unitOfWork.TrackerEnabled(true);
            }
            // Saves only for edits, and only when withoutSave is false; non-edit changes are not
            // saved by this method.
            if (isEdit && !withoutSave)
                _unitOfWork.SaveChanges();
        }

        #region спецблоки с некороектным статусом

        /// <summary>
        /// Rows of vwSpecialDocumentStateNotCorrectState for one inspectorate, ordered by Subtype,
        /// then Serie, then Number.
        /// </summary>
        public List<SpecialDocumentStateHistoryView> GetNotCorrectSpecialDocument(long inspectorate_Id)
        {
            return _unitOfWork.ExecuteQuery<SpecialDocumentStateHistoryView>(
                "SELECT * FROM [vwSpecialDocumentStateNotCorrectState] WHERE Inspectorate_Id = {0} ORDER BY Subtype,Serie,Number",
                inspectorate_Id).ToList();
        }


        /// <summary>
        /// SingleOrDefault gives null when the inspectorate has no row with this Id.
        /// </summary>
        public SpecialDocumentStateHistoryView GetNotCorrectSpecialDocumentById(long inspectorate_Id, long Id)
        {
            return _unitOfWork.ExecuteQuery<SpecialDocumentStateHistoryView>(
                "SELECT * FROM [vwSpecialDocumentStateNotCorrectState] WHERE Inspectorate_Id = {0} AND Id={1} ",
                inspectorate_Id, Id).SingleOrDefault();
        }


        /// <summary>
        /// Same shape as the query above, but over the central-store view.
        /// </summary>
        public List<SpecialDocumentStateHistoryView> GetNotCorrectSpecialDocumentForCentralStore(long inspectorate_Id)
        {
            return _unitOfWork.ExecuteQuery<SpecialDocumentStateHistoryView>(
                "SELECT * FROM [vwSpecialDocumentStateNotCorrectStateForCentralStore] WHERE Inspectorate_Id = {0} ORDER BY Subtype,Serie,Number",
                inspectorate_Id).ToList();
        }


        /// <summary>
        /// Null when absent, as in GetNotCorrectSpecialDocumentById.
        /// </summary>
        public SpecialDocumentStateHistoryView GetNotCorrectSpecialDocumentForCentralStoreById(long inspectorate_Id, long Id)
        {
            return _unitOfWork.ExecuteQuery<SpecialDocumentStateHistoryView>(
                "SELECT * FROM [vwSpecialDocumentStateNotCorrectStateForCentralStore] WHERE Inspectorate_Id = {0} AND Id={1} ",
                inspectorate_Id, Id).SingleOrDefault();
        }

        #endregion

        /// <summary>
        /// Анализ расхода бланков
        /// </summary>
        /// <param name="inspectorate_id">ID области</param>
        /// <param name="startDate">Дата начала периода</param>
        /// <param name="endDate">Дата окончания периода</param>
        /// <returns></returns>
        public List<SpecDocView> GetDebit(long? inspectorate_id, DateTime startDate, DateTime endDate)
        {
            List<SpecDocView> collection;
            // endDate is moved one day later before the query; its time of day is kept.
            endDate = endDate.AddDays(1);

            if (inspectorate_id != null)
            {
                // Groups the inspectorate's documents by name and State and counts each group.
                // Results are ordered by name, then by count descending; for example, three
                // documents of one name in state A and one in state B list A with 3 before B with
                // 1.
                collection =
                    _unitOfWork.ExecuteQuery<SpecDocView>(
                        @"SELECT name, [State], count(*) AS Quantity FROM fnSpecialDocument({0},{1},{2}) " +
                        "GROUP BY name, [State] ORDER BY name, Quantity DESC",
                        startDate, endDate, inspectorate_id).ToList();
            }
            else
            {
                throw new NotImplementedException();
            }
            return collection;
        }

        public List<SpecialDocumentAggregateView> GetSpecialDocumentAggregatesByCarId(long car_Id, DateTime OnDate)
        {
            // OnDate binds to {0} and car_Id to {1}; rows come back with the newest OperationDate
            // first.
            return _unitOfWork.ExecuteQuery<SpecialDocumentAggregateView>("Select * From fnSpecialDocumentByCar({0},{1}) order by OperationDate DESC", OnDate,
                                                                          car_Id).ToList();
        }

        #region Сохранение статуса

        public void SaveNoUsmtStatus(List<SpecialDocumentView> selectedSpecDoc)
        {
            // Select is deferred, so the base overload receives a lazy sequence of the selected
            // Ids.
            var selectedIds = selectedSpecDoc.Select(e => e.Id);
            base.SaveNoUsmtStatus(selectedIds);
        }
        #endregion

        #region Оприходование или восстановление спецблока (расход/возврат)

        /// <summary>
        /// If the latest state is SpoiledSD, it is removed through DeleteAndCommit. If it is
        /// EntrySD or EntrySDCS, a new SpoiledSD state stamped with DateTime.Now and the given
        /// inspector is added. Any other state is refused. With option 27 on, the latest state is
        /// CurrentStateByChangedate; otherwise it is found by ChangeDate then Level.
        /// </summary>
        public void SpoiledOrRecoverSpecialDocument(long specialDocumentId, long inspector_Id)
        {
            Platform.Core.Data.SpecialDocument document = GetById(specialDocumentId);
            bool UsmtUsed;
            // Option 27 is read here through PlatformRegionOptionDAO in its own UnitOfWork,
            // disposed before any state is changed.
            using (UnitOfWork unitOfWork = new UnitOfWork(false))
            {
                UsmtUsed = new PlatformRegionOptionDAO(unitOfWork).Get(27)
                                                          .ValueData == "1";
            }

            if (UsmtUsed)
            {
                if (document.CurrentStateByChangedate.SpecialDocumentStateType_Id == (long)EStateId.SpoiledSD)
                {
                    new SpecialDocumentStatePlatformDAO(_unitOfWork).DeleteAndCommit(document.CurrentStateByChangedate.Id);
                }
                else
                    if (document.CurrentStateByChangedate.SpecialDocumentStateType_Id == (long)EStateId.EntrySD ||
                        document.CurrentStateByChangedate.SpecialDocumentStateType_Id == (long)EStateId.EntrySDCS)
                    {
                        // The added state is attached to the document's collection and persisted
                        // by the SaveChanges at the end.
                        document
                           .SpecialDocumentState
                           .Add(new SpecialDocumentState(DateTime.Now,
                                                         (long)EStateId.SpoiledSD,
                                                         null,
                                                         null,
                                                         new InspectorDAO(_unitOfWork).GetById(inspector_Id)));
                    }
                    else
                    {
                        throw new NotImplementedException("Перевод в статус 'Испорчено' возможно только из статусов 'Приход' и 'Приход на центральный склад'.");
                    }
            }
            else
            {
                // Uses the same newest-ChangeDate-then-highest-Level rule as the edit path of
                // ChangeStateToLast, evaluated anew in each condition.
                if (document.SpecialDocumentState.Single(x => x.Id == document.SpecialDocumentState.OrderByDescending(u => u.ChangeDate).ThenByDescending(a => a.SpecialDocumentStateType.Level).FirstOrDefault().Id).SpecialDocumentStateType_Id == (long)EStateId.SpoiledSD)
                {
                    new SpecialDocumentStatePlatformDAO(_unitOfWork).DeleteAndCommit(document.SpecialDocumentState.Single(x => x.Id == document.SpecialDocumentState.OrderByDescending(u => u.ChangeDate).ThenByDescending(a => a.SpecialDocumentStateType.Level).FirstOrDefault().Id).Id);
                }
                else
                    if (document.SpecialDocumentState.Single(x => x.Id == document.SpecialDocumentState.OrderByDescending(u => u.ChangeDate).ThenByDescending(a => a.SpecialDocumentStateType.Level).FirstOrDefault().Id).SpecialDocumentStateType_Id == (long)EStateId.EntrySDCS ||
                        document.SpecialDocumentState.Single(x => x.Id == document.SpecialDocumentState.OrderByDescending(u => u.ChangeDate).ThenByDescending(a => a.SpecialDocumentStateType.Level).FirstOrDefault().Id).SpecialDocumentStateType_Id == (long)EStateId.EntrySD)
                    {
                        document
                           .SpecialDocumentState
                           .Add(new SpecialDocumentState(DateTime.Now,
                                                         (long)EStateId.SpoiledSD,
                                                         null,
                                                         null,
                                                         new InspectorDAO(_unitOfWork).GetById(inspector_Id)));
                    }
                    else
                    {
                        throw new NotImplementedException("Перевод в статус 'Испорчено' возможно только из статусов 'Приход' и 'Приход на центральный склад'.");
                    }
            }
            // Persists the newly added SpoiledSD state; it also runs after the DeleteAndCommit
            // branch.
            _unitOfWork.SaveChanges();
        }

        #endregion
    }
}
