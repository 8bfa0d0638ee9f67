/*
 * Reads and writes blocks of special documents: numbered ranges with a series and a subtype, each
 * owning one document per number. Most lookups keep a block only if at least one of its documents
 * has a qualifying latest state. The latest state is the one with the newest ChangeDate, with ties
 * broken by the highest state-type Level. The state must also have been set by an inspector of the
 * relevant inspectorate. Results then pass through RemoveSubBlocks or RemoveInspectorateSubBlocks
 * to drop ranges nested inside others. Inspectorate-side lookups return new SpecialDocumentBlock
 * objects that carry the inspectorate record's own number range.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using System;

namespace IS.DaldeNia.DAL.SpecialDocument
{
    /// <summary>
    /// DAO для работы с блоками
    /// </summary>

    public class SpecialDocumentBlockDAO : SpecialDocumentBlockPlatformDAO
    {
        public SpecialDocumentBlockDAO(UnitOfWorkBase context) : base(context) { }

        #region Шаблонные методы

        /// <summary>
        /// Eager-loads the subtype with its type, the documents with each state's inspector and
        /// state type, and the waybill. Because of this, GetOtherIssueReceiptInvoiceWaybill can
        /// return block.ReceiptInvoiceWaybill already populated.
        /// </summary>
        protected override IQueryable<Platform.Core.Data.SpecialDocumentBlock> DbSetView => DbSet
                .Include(x => x.Subtype.SpecialDocumentType)
                .Include(x => x.SpecialDocument)
                .Include(x => x.SpecialDocument.Select(y => y.SpecialDocumentState.Select(t => t.Inspector)))
                .Include(x => x.SpecialDocument.Select(y => y.SpecialDocumentState.Select(t => t.SpecialDocumentStateType)))
                .Include(x => x.ReceiptInvoiceWaybill);

        /// <summary>
        /// Получение БД по его ID.
        /// </summary>
        /// <param name="id">Идентификатор.</param>
        /// <returns>БД.</returns>
        public override Platform.Core.Data.SpecialDocumentBlock GetById(long id)
        {
            // Single throws when no block has this id, so callers must pass an existing id.
            var result = DbSet
                .Include(x => x.Subtype.SpecialDocumentType)
                .Include(x => x.SpecialDocument)
                .Include(x => x.ReceiptInvoiceWaybill)
                .Single(x => x.Id == id);

            // Получаем значения справочников, так как DbSet.FirstOrDefault() вытаскивает только экземпляр класса. Lazy loading для него не работает или не умеет работать для справочников, которые являются целочисленными полями в базе.
            _unitOfWork.DbSet<SpecialDocumentStateType>().ToList();
            
            // Загружаем документы блока.
            _unitOfWork.DbSet<Platform.Core.Data.SpecialDocument>()
                .Where(x => x.SpecialDocumentBlock.Id == result.Id)
                .Load();

            // These Load calls return nothing themselves. The loaded documents and states, with
            // their inspectors, reach result through the context's relationship fix-up of tracked
            // entities, so no lazy queries are needed later.
            _unitOfWork.DbSet<SpecialDocumentState>()
                .Where(x => x.SpecialDocument.SpecialDocumentBlock.Id == result.Id)
                .Include(x => x.Inspector)
                .Load();

            return result;
        }

        #endregion

        /// <summary>
        /// Projects only the flag column, so the block itself is not materialised; Single throws
        /// for an unknown id.
        /// </summary>
        public bool GetIsCreatedInspectorate(long id)
        {
            var result = DbSet
                .Where(x => x.Id == id).Select(x => x.IsCreatedInInspectorate).Single();
            return result;
        }


        /// <summary>
        /// Получает блоки, имеющие определённый тип.
        /// </summary>
        /// <param name="subtype">Тип.</param>
        public List<Platform.Core.Data.SpecialDocumentBlock> Get(Subtype subtype)
        {
            // если вдруг не задан тип, то ничего не отдаём
            if (subtype == null)
            {
                // An empty list rather than null lets callers iterate without a null check.
                return new List<Platform.Core.Data.SpecialDocumentBlock>();
            }

            // Matches on the subtype's Id only and includes nothing, so navigation properties of
            // the returned blocks are not eager-loaded.
            var result = DbSet.Where(x => x.Subtype.Id == subtype.Id).ToList();
            return result;
        }

        /// <summary>
        /// Добавляет блок вместе с документами для номеров от начального до конечного.
        /// </summary>
        /// <param name="entity">Блок.</param>
        public void Add(Platform.Core.Data.SpecialDocumentBlock entity)
        {
            // Конечный номер не вставляется: цикл идёт по строгому сравнению.
            for (var i = entity.StartNumber.Value; i < entity.EndNumber.Value; i++)
            {
                // Each document gets number i and the block's Id. With StartNumber 100 and
                // EndNumber 105 the loop creates documents 100 to 104. StartNumber.Value and
                // EndNumber.Value throw if either bound is null, and entity.SpecialDocument must
                // already be a collection.
                var specialDocument = new Platform.Core.Data.SpecialDocument(i, string.Empty, entity.Id, true, entity);
                var stateType = _unitOfWork.DbSet<SpecialDocumentStateType>().Where(x => x.Name == "На складе").FirstOrDefault();
                entity.SpecialDocument.Add(specialDocument);
            }


            // The base add runs after the documents are attached, so the block is added together
            // with all of them.
            base.Add(entity);

        }


        /// <summary>
        /// Получение излишне выданных накладных для других блоков.
        /// </summary>
        /// <param name="serie">Серия</param>
        /// <param name="startNumber">Старый старт.</param>
        /// <param name="endNumber">Старый конец.</param>
        /// <param name="typeId">Старый тип.</param>
        /// <param name="blockId">Блок.</param>
        public RegionReceiptInvoiceWaybill GetOtherIssueReceiptInvoiceWaybill(string serie, int startNumber, int endNumber, long typeId, long blockId)
        {
            // Finds another block of the same series and subtype whose range overlaps ours,
            // excluding our own block. With our range 10–20, a block 5–12 matches on the start
            // test, 15–30 matches on the end test, and 12–18 matches as lying inside. The first
            // match wins.
            var block = DbSetView.FirstOrDefault(x =>
                    x.Serie == serie &&

                        // начало попадает в промежуток другого блока
                        ((x.StartNumber <= startNumber && x.EndNumber >= startNumber) ||

                            // конец попадает в промежуток другого блока
                            (x.StartNumber <= endNumber && x.EndNumber >= endNumber) ||

                            // другой блок целиком внутри нашего
                            (x.StartNumber >= startNumber && x.EndNumber <= endNumber)) &&
                    x.Subtype.Id == typeId && x.Id != blockId);

            // No overlapping block means no waybill to report.
            if (block == null)
            {
                return null;
            }

            if (blockId != block.Id)
            {
                return block.ReceiptInvoiceWaybill;
            }

            return null;
        }

        /// <summary>
        /// Returns blocks of the subtype that have a document whose latest state is OnStorage and
        /// was set in the current user's inspectorate. When editBlockId is given, that block is
        /// included whatever its documents' states.
        /// </summary>
        public List<Platform.Core.Data.SpecialDocumentBlock> GetRegionBlock(long subtypeId, long? editBlockId = null)
        {
            if (editBlockId == null)
            {
                // The z.Id comparison keeps only the state that is the latest one of that
                // document, so an older OnStorage state does not qualify.
                var list = DbSet.Where(x => x.Subtype.Id == subtypeId).Where(
                               x => x.SpecialDocument.Any(y =>
                                   y.SpecialDocumentState.Any(z =>
                                       z.SpecialDocumentStateType_Id == (long)SpecialDocumentStateTypeEnum.OnStorage
                                           && z.Id == y.SpecialDocumentState.OrderByDescending(u => u.ChangeDate)
                                                                            .ThenByDescending(a => a.SpecialDocumentStateType.Level)
                                                                            .FirstOrDefault().Id
                                           && z.Inspector.Inspectorate_Id == Current.Inspectorate_Id))).ToList();

                // Nested ranges are removed after the list is materialised, because the filter
                // runs in memory.
                return RemoveSubBlocks(list);
            }
            else
            {
                var list = DbSet.Where(x => x.Subtype.Id == subtypeId).Where(
                               x => x.Id == editBlockId ||
                                    x.SpecialDocument.Any(y =>
                                        y.SpecialDocumentState.Any(z =>
                                            z.SpecialDocumentStateType_Id == (long)SpecialDocumentStateTypeEnum.OnStorage
                                                && z.Id == y.SpecialDocumentState.OrderByDescending(u => u.ChangeDate)
                                                .ThenByDescending(a => a.SpecialDocumentStateType.Level)
                                                .FirstOrDefault().Id
                                                && z.Inspector.Inspectorate_Id == Current.Inspectorate_Id))).ToList();

                return RemoveSubBlocks(list);
            }
        }

        /// <summary>
        /// Метод принимает на вход, лист сведений для списания и удаляет из него перекрестые блоки.
        /// В данном случаи для одного типа и одной инспекции, определив старый номерок(старший),
        /// мы проверяем, нет ли с ним в таблице других блоков с такой же серией и вхождением в диапазон, если есть, то сравнивается порядковый номерок.
        /// Если он равен или выше больше старого, то такой диапазон не подходит, а если ниже, то обновляем старый на новый(если он еще меньше, то еще меняем).
        /// </summary>
        /// <param name="list">Лист с документами для списания</param>
        /// <returns>Отфильтрованный по вхождению № документа</returns>
        public List<InspectorateSpecialDocumentBlock> RemoveInspectorateSubBlocks(List<InspectorateSpecialDocumentBlock> list)
        {
            // Keeps x unless some record y with the same series and the same Subtype object covers
            // x's range and has a smaller Id. For example, Id 1 with range 1–100 removes Id 2 with
            // range 10–20. With identical ranges, the larger Id is dropped. A record never removes
            // itself because x.Id > x.Id is false. The ranges compared are the inspectorate
            // record's, and the check is quadratic in list size.
            return list = list.Where(x => { return !list.Exists(y => { if (x.SpecialDocumentBlock.Serie == y.SpecialDocumentBlock.Serie && x.SpecialDocumentBlock.Subtype == y.SpecialDocumentBlock.Subtype && y.StartNumber <=  x.StartNumber && y.EndNumber >=  x.EndNumber) { return x.Id > y.Id; } return false; }); }).ToList();

        }

        public  List<Platform.Core.Data.SpecialDocumentBlock> RemoveSubBlocks(List<Platform.Core.Data.SpecialDocumentBlock> list)
        {
            // Same rule as RemoveInspectorateSubBlocks, but applied to the blocks' own StartNumber
            // and EndNumber.
            return list = list.Where(x => { return !list.Exists(y => { if (x.Serie == y.Serie && x.Subtype == y.Subtype && y.StartNumber <= x.StartNumber && y.EndNumber >= x.EndNumber) { return x.Id > y.Id; } return false; }); }).ToList();
           
        }

        /// <summary>
        /// Selects inspectorate block records that are either the given block_Id or satisfy three
        /// conditions. They belong to the subtype, their waybill's inspector is in the given
        /// inspectorate, and some document's latest state is OnInspectorateStorage or
        /// DeclareByUnfitness, set in that inspectorate. FirstOrDefault(...) != null acts as an
        /// existence test. The block and its subtype are included because callers read them after
        /// materialising.
        /// </summary>
        private IQueryable<InspectorateSpecialDocumentBlock> GetQueryRegionBlockForWriteOff(long subtypeId, long Inspectorate_Id, long? block_Id = null)
        {
            var result = _unitOfWork.DbSet<InspectorateSpecialDocumentBlock>().Where(x =>
                (block_Id != null && x.SpecialDocumentBlock.Id == block_Id) ||
                (x.SpecialDocumentBlock.Subtype_Id == subtypeId && x.InspectorateReceiptInvoiceWaybill.Inspector.Inspectorate_Id == Inspectorate_Id
                      && x.SpecialDocumentBlock.SpecialDocument.Any(y => y.SpecialDocumentState.FirstOrDefault(z => (z.SpecialDocumentStateType_Id == (long)SpecialDocumentStateTypeEnum.OnInspectorateStorage
                      || z.SpecialDocumentStateType_Id == (long)SpecialDocumentStateTypeEnum.DeclareByUnfitness) && z.Id == y.SpecialDocumentState.OrderByDescending(u => u.ChangeDate).ThenByDescending(a => a.SpecialDocumentStateType.Level)
                      .FirstOrDefault().Id && z.Inspector.Inspectorate_Id == Inspectorate_Id) != null))).Include(x => x.SpecialDocumentBlock).Include(x => x.SpecialDocumentBlock.Subtype);

            return result;
        }

        /// <summary>
        /// Получает блоки,  для списания.
        /// </summary>
        

        public List<Platform.Core.Data.SpecialDocumentBlock> GetRegionBlockForWriteOff( long subtypeId, long Inspectorate_Id, long? block_Id = null)
        {
            var resultBlock = new List<SpecialDocumentBlock>();

            // The query is materialised before sub-block removal, since that filter is plain
            // in-memory code.
            var itemsBlock = GetQueryRegionBlockForWriteOff(subtypeId, Inspectorate_Id, block_Id).ToList();

            itemsBlock = RemoveInspectorateSubBlocks(itemsBlock);

            foreach (var item in itemsBlock)
            {
                // The new objects are not tracked by the context. Their range is the inspectorate
                // record's part, not the whole block, while Id is the parent block's, so two
                // records of one block give entries with the same Id.
                resultBlock.Add(new SpecialDocumentBlock()
                {
                    Serie = item.SpecialDocumentBlock.Serie,
                    StartNumber = item.StartNumber,
                    EndNumber = item.EndNumber,
                    Id = item.SpecialDocumentBlock.Id,
                    Subtype = item.SpecialDocumentBlock.Subtype,
                    Subtype_Id = item.SpecialDocumentBlock.Subtype_Id
                });
            }
            return resultBlock;
        }

        /// <summary>
        /// Получает блоки,  для списания.
        /// </summary>

        public List<Platform.Core.Data.SpecialDocumentBlock> GetRegionBlockForWriteOff(long subtypeId, long? block_Id = null)
        {
            // The region-side variant reads only blocks not created in an inspectorate. It accepts
            // a latest state of OnStorage or DeclareByUnfitness set in the current user's
            // inspectorate, and block_Id again forces one block in.
            var result = DbSet.Where(x =>
                (block_Id != null && x.Id == block_Id) ||
                (x.Subtype.Id == subtypeId && x.IsCreatedInInspectorate == false
                      && x.SpecialDocument.Any(y => y.SpecialDocumentState.Any(z => (z.SpecialDocumentStateType_Id == (long)SpecialDocumentStateTypeEnum.OnStorage
                      || z.SpecialDocumentStateType_Id == (long)SpecialDocumentStateTypeEnum.DeclareByUnfitness) && z.Id == y.SpecialDocumentState.OrderByDescending(u => u.ChangeDate).ThenByDescending(a => a.SpecialDocumentStateType.Level)
                      .FirstOrDefault().Id && z.Inspector.Inspectorate_Id == Current.Inspectorate_Id)))).ToList();
            return RemoveSubBlocks(result);
        }

        /// <summary>
        /// Получает блоки, для отдачи сотрудникам торгующих организаций.
        /// </summary>
        /// <param name="subtypeId">Тип.</param>
        /// <param name="inspectorate_Id">Инспекция.</param>
        /// <param name="inspector_Id">Инспектор.</param>
        public List<Platform.Core.Data.SpecialDocumentBlock> GetBlockForGaveTradingOrganization(long subtypeId, long inspectorate_Id, long? inspector_Id = null)
        {
            // Passes null series and range, so the range-match branch of the other overload never
            // applies.
            return GetBlockForGaveTradingOrganization( subtypeId, null, null, null, inspectorate_Id, inspector_Id);
        }

        public List<Platform.Core.Data.SpecialDocumentBlock> GetBlockForGaveTradingOrganization(long subtypeId,int? startNumber, int? endNumber, string serie, long inspectorate_Id, long? inspector_Id = null)
        {
            // For the main user the query runs on region blocks whose waybill inspector is in the
            // inspectorate. Here the latest state is chosen by Level alone, and it must be
            // OnStorage.
            if (Current.IsMain)
            {
                return DbSet.Where(x =>
                      x.Subtype.Id == subtypeId && x.ReceiptInvoiceWaybill.Inspector.Inspectorate_Id == inspectorate_Id &&
                      x.SpecialDocument.Any(y =>
                      y.SpecialDocumentState.Any(z =>
                      z.SpecialDocumentStateType_Id == (long)SpecialDocumentStateTypeEnum.OnStorage &&
                      z.Id == y.SpecialDocumentState.OrderByDescending(a => a.SpecialDocumentStateType.Level).FirstOrDefault().Id))).Include(x => x.SpecialDocument.Select(y => y.SpecialDocumentState.Select(t => t.SpecialDocumentStateType))).ToList();
            }

            // A null inspector_Id accepts any inspector of the inspectorate. Only documents whose
            // numbers fall inside the inspectorate record's range are checked.
            var result = new List<SpecialDocumentBlock>();

            // Оставляем только узнаваемые по ТИПУ подходящие блоки
            var blocks = _unitOfWork.DbSet<InspectorateSpecialDocumentBlock>().Include(x => x.SpecialDocumentBlock
            .SpecialDocument.Select(y => y.SpecialDocumentState.Select(t => t.SpecialDocumentStateType)))
            .Where(x =>
                  x.SpecialDocumentBlock.Subtype_Id == subtypeId
                  && x.InspectorateReceiptInvoiceWaybill.Inspector.Inspectorate_Id == inspectorate_Id
                  && (inspector_Id == null || x.InspectorateReceiptInvoiceWaybill.Inspector.Id == inspector_Id)
                  && x.SpecialDocumentBlock.SpecialDocument.Any(y => (y.Number >= x.StartNumber && y.Number <= x.EndNumber ) && (y.SpecialDocumentState.FirstOrDefault(z => (z.SpecialDocumentStateType_Id == (long)SpecialDocumentStateTypeEnum.OnInspectorateStorage
                  || z.SpecialDocumentStateType_Id == (long)SpecialDocumentStateTypeEnum.DeclareByUnfitness || (serie != null && startNumber != null && endNumber != null && x.SpecialDocumentBlock.Serie == serie && x.SpecialDocumentBlock.StartNumber <= startNumber && x.SpecialDocumentBlock.EndNumber >= endNumber))
                  && z.Id == y.SpecialDocumentState.OrderByDescending(u => u.ChangeDate).ThenByDescending(a => a.SpecialDocumentStateType.Level)
                  .FirstOrDefault().Id && z.Inspector.Inspectorate_Id == inspectorate_Id) != null))).ToList();
            // Удаляем пересекающиеся блоки
            blocks = RemoveInspectorateSubBlocks(blocks);

            // Формируем результат
            foreach (var item in blocks)
            {
                // Unlike the write-off results, these carry Price but leave Subtype_Id unset.
                result.Add(new SpecialDocumentBlock()
                {
                    Price = item.SpecialDocumentBlock.Price,
                    Serie = item.SpecialDocumentBlock.Serie,
                    StartNumber = item.StartNumber,
                    EndNumber = item.EndNumber,
                    Subtype = item.SpecialDocumentBlock.Subtype,
                    Id = item.SpecialDocumentBlock.Id
                });
            }
            return result;
        }

        /// <summary>
        /// Returns false when oldBlock is null. It also returns false when both blocks share an Id
        /// and oldBlock holds document numberDocument belonging to newBlock; otherwise it returns
        /// true. With both Ids 5 and document 12 present the result is false, and with newBlock Id
        /// 6 it is true. oldBlock's documents and their blocks must be loaded.
        /// </summary>
        public bool IsThisBlock(SpecialDocumentBlock oldBlock, SpecialDocumentBlock newBlock, int numberDocument)
        {
            var result = false;
            if (oldBlock != null)
            {
                result = true;
                if (oldBlock.Id == newBlock.Id && oldBlock.SpecialDocument.FirstOrDefault(x => x.Number == numberDocument && x.SpecialDocumentBlock.Id == newBlock.Id) != null)
                {
                    result = false;
                }
            }
            return result;
        }     
      
    }
}
