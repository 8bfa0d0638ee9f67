/*
 * Creates test rows through the test's unit of work and saves after each step, so every returned
 * entity already has its database id. The constructor makes the region's central office and its
 * inspector, which blocks, waybill issues and default states refer to. Blocks come from
 * SpecialDocumentBlockDAO.Add. Issues, acts and items add state rows to documents already loaded
 * in that same unit of work.
 */
using System;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.DAL.SpecialDocument.Tests
{
    /// <summary>Test data: the region's central office (code 0), inspectorates, subtypes, blocks in given states.</summary>
    public class Build
    {
        /// <summary>
        /// Base date: blocks default to it, and issues default to the day after.
        /// </summary>
        public static readonly DateTime Day = new DateTime(2026, 3, 10);
        private readonly UnitOfWork _uow;

        /// <summary>
        /// Region and RegionInspector are created first because Block and Waybill use
        /// RegionInspector.
        /// </summary>
        public Build(UnitOfWork uow)
        {
            _uow = uow;
            Region = Inspectorate(0, "Центральный склад");
            RegionInspector = Inspector(Region);
        }

        public Inspectorate Region { get; }

        public Inspector RegionInspector { get; }

        public Inspectorate Inspectorate(int code, string name = null)
        {
            return Save(new Inspectorate { Code = code, Name = name ?? "Инспекция " + code });
        }

        public Inspector Inspector(Inspectorate inspectorate, string surname = "Иванов")
        {
            return Save(new Inspector { Inspectorate_Id = inspectorate.Id, Inspectorate = inspectorate, Surname = surname });
        }

        /// <summary>
        /// Reuses the first stored document type or saves a new one. An id of 0 leaves the key to
        /// the database, while a given id is stored as is.
        /// </summary>
        public Subtype Subtype(string name, long? id = null, bool allowed = true, SpecialDocumentType type = null)
        {
            type = type ?? _uow.DbSet<SpecialDocumentType>().FirstOrDefault() ?? Save(new SpecialDocumentType { Name = "Свидетельство" });
            return Save(new Subtype { Id = id ?? 0, Name = name, IsAllowedIssue = allowed, SpecialDocumentType = type, SpecialDocumentType_Id = type.Id });
        }

        /// <summary>A block of documents start..end-1 on a region receipt waybill, stored through SpecialDocumentBlockDAO.Add.</summary>
        public SpecialDocumentBlock Block(Subtype subtype, string serie, int start, int end, DateTime? date = null, decimal price = 10, string number = "1")
        {
            // Each block gets its own region receipt waybill, so two blocks share a waybill only
            // if a test reassigns it.
            var waybill = new RegionReceiptInvoiceWaybill { Number = number, OperationDate = date ?? Day, Inspector = RegionInspector };
            var block = new SpecialDocumentBlock { Serie = serie, StartNumber = start, EndNumber = end, Subtype = subtype, Price = price, ReceiptInvoiceWaybill = waybill };
            // The DAO creates the block's documents: with start 1 and end 4 they are numbered 1, 2
            // and 3, each in state 1.
            new SpecialDocumentBlockDAO(_uow).Add(block);
            _uow.SaveChanges();
            return block;
        }

        /// <summary>Gives the document a new state.</summary>
        public SpecialDocumentState State(Platform.Core.Data.SpecialDocument document, long stateType, DateTime date, Inspector inspector)
        {
            // The state is added to the loaded document and saved. That SaveChanges also writes
            // any other pending edits of the same unit of work.
            var state = new SpecialDocumentState(date, stateType, document, null, inspector);
            document.SpecialDocumentState.Add(state);
            _uow.SaveChanges();
            return state;
        }

        /// <summary>
        /// Saving at once fills the generated Id that later rows and assertions need.
        /// </summary>
        public T Save<T>(T entity) where T : class
        {
            _uow.DbSet<T>().Add(entity);
            _uow.SaveChanges();
            return entity;
        }

        /// <summary>Issues documents start..end of the block to the inspector's inspectorate: a waybill, its block row, state 2 on each document.</summary>
        public InspectorateSpecialDocumentBlock IssueToInspectorate(SpecialDocumentBlock block, int start, int end, Inspector inspector, DateTime? date = null)
        {
            // The waybill number is the start number as text, so issuing 2..4 gives waybill number
            // 2.
            var waybill = Waybill(block, start, end, inspector, date ?? Day.AddDays(1), start.ToString());
            // Only documents already loaded in block.SpecialDocument are changed, so the block
            // must come from this Build's unit of work.
            foreach (var document in block.SpecialDocument.Where(x => x.Number >= start && x.Number <= end))
            {
                document.SpecialDocumentState.Add(new SpecialDocumentState(waybill.OperationDate, (long)SpecialDocumentStateTypeEnum.OnInspectorateStorage, document, null, inspector));
            }

            _uow.SaveChanges();
            // Waybill adds exactly one block row, which Single returns.
            return waybill.InspectorateSpecialDocumentBlock.Single();
        }

        /// <summary>A write-off act (type 1 unless given).</summary>
        public WriteOffAct Act(Inspector inspector, int number, DateTime date, long type = 1)
        {
            // The write-off type is read from the reference rows by key; the document date and
            // operation date are the same.
            return Save(new WriteOffAct { Number = number, DocumentDate = date, OperationDate = date, Inspector = inspector, WriteOffType = _uow.DbSet<WriteOffType>().Find(type) });
        }

        /// <summary>An act's item: its documents get the states given (6 unless given) on the act's date.</summary>
        public WriteOffItem Item(WriteOffAct act, SpecialDocumentBlock block, int start, int end, params long[] states)
        {
            var item = new WriteOffItem { WriteOffAct = act, SpecialDocumentBlock = block, StartNumber = start, EndNumber = end };
            act.WriteOffItem.Add(item);
            // Each document in start..end gets one state per given type, in the given order, all
            // dated on the act's operation date.
            foreach (var document in block.SpecialDocument.Where(x => x.Number >= start && x.Number <= end))
                foreach (var type in states.Length == 0 ? new long[] { 6 } : states)
                    document.SpecialDocumentState.Add(new SpecialDocumentState(act.OperationDate, type, document, null, act.Inspector));
            _uow.SaveChanges();
            return item;
        }

        /// <summary>An inspectorate receipt waybill giving documents from..to of the block to the inspector's inspectorate.</summary>
        public InspectorateReceiptInvoiceWaybill Waybill(SpecialDocumentBlock block, int from, int to, Inspector inspector, DateTime date, string number)
        {
            // Only the waybill and its row are saved. Document states are left alone, unlike in
            // IssueToInspectorate.
            var waybill = new InspectorateReceiptInvoiceWaybill { Number = number, OperationDate = date, Inspector = inspector, IssueInspector = RegionInspector };
            waybill.InspectorateSpecialDocumentBlock.Add(new InspectorateSpecialDocumentBlock { StartNumber = from, EndNumber = to, SpecialDocumentBlock = block });
            return Save(waybill);
        }
    }
}
