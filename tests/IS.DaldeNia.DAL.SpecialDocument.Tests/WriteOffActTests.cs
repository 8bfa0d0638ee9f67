/*
 * Tests write-off acts and their items. It covers reads and paging, and how deleting an act or an
 * item puts the covered documents back into their previous states. It also covers the refusals
 * when a document has a later state or another inspectorate owns the act. Block() builds a block
 * of series AA, and States reads back its documents' current state type ids ordered by number.
 * Usmt updates a region option, then creates an inspector and signs in as that inspector's
 * inspectorate; the type-3 act tests call it first.
 */
using System;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using Xunit;
using Doc = IS.DaldeNia.Platform.Core.Data.SpecialDocument;

namespace IS.DaldeNia.DAL.SpecialDocument.Tests
{
    /// <summary>Write-off acts and items; deleting them returns the documents to their states before.</summary>
    public class WriteOffActTests : DbTest
    {
        /// <summary>
        /// Two days after Build.Day; acts and their items are dated then.
        /// </summary>
        private static readonly DateTime Day2 = Build.Day.AddDays(2);

        // current state type of the block's documents
        private static long[] States(SpecialDocumentBlock block) => Fresh().DbSet<Doc>().Where(x => x.SpecialDocumentBlock_Id == block.Id)
            .OrderBy(x => x.Number).ToList().Select(x => x.CurrentStateByChangedate.SpecialDocumentStateType_Id).ToArray();

        /// <summary>
        /// Each call creates a new subtype "A" and a new block.
        /// </summary>
        private SpecialDocumentBlock Block() => Build.Block(Build.Subtype("A"), "AA", 1, 4);

        private Inspector Usmt()
        {
            // The option is set before the inspector is created and before Current is switched to
            // it.
            Uow.ExecuteQuery<int>("UPDATE RegionOptionSet SET ValueData = '1' WHERE Id = 27 RETURNING 1");
            var inspector = Build.Inspector(Build.Inspectorate(5));
            Current.Inspectorate_Id = inspector.Inspectorate_Id;
            Current.InspectorateCode = 5;
            return inspector;
        }

        [Fact]
        public void ActReadsAndPaging()
        {
            // With no acts the maximum document number is 0; later it is 9, counting acts of every
            // inspectorate.
            Assert.Equal(0, new WriteOffActDAO(Fresh()).GetMaxDocumentNumber());
            var block = Block();
            var act = Build.Act(Build.RegionInspector, 7, Day2);
            Build.Item(act, block, 1, 1);
            Build.Item(act, block, 2, 3);
            Build.Act(Build.RegionInspector, 8, Day2);
            Build.Act(Build.Inspector(Build.Inspectorate(5)), 9, Day2);

            var dao = new WriteOffActWebDAO(Fresh());
            // The region's GetAll returns only acts 7 and 8; act 9 belongs to inspectorate 5.
            Assert.Equal(new int?[] { 7, 8 }, dao.GetAll(Build.Region.Id).Select(x => x.Number).OrderBy(x => x));
            Assert.Equal(2, dao.GetById(act.Id).WriteOffItem.Count);
            // The export read loads each item's block together with its subtype.
            Assert.Equal("A", dao.GetByIdForExport(act.Id).WriteOffItem.First().SpecialDocumentBlock.Subtype.Name);
            Assert.Equal(9, dao.GetMaxDocumentNumber());
            // Sorted Number DESC the region's acts are 8, 7; the second argument 1 leaves 7, while
            // count reports 2.
            Assert.Equal(7, dao.GetAllWithPaging(Build.Region.Id, 1, 5, "Number DESC", "Id", out var count, null, null).Single().Number);
            Assert.Equal(2, count);
        }

        [Fact]
        public void ActDeleteAndCommit()
        {
            var block = Block();
            var act = Build.Act(Build.RegionInspector, 1, Day2);
            Build.Item(act, block, 1, 1);
            Build.Item(act, block, 3, 3);
            // Only the photocopy typed "WriteOffActDocument" is removed with the act; the "Other"
            // one stays.
            Build.Save(new Photocopy { Object_Id = act.Id, ObjectType = "WriteOffActDocument" });
            Build.Save(new Photocopy { Object_Id = act.Id, ObjectType = "Other" });
            // Items over documents 1 and 3 put them in state 6 while document 2 stays at 1; after
            // deletion all read 1 and no act or item is left.
            Assert.Equal(new long[] { 6, 1, 6 }, States(block));

            new WriteOffActDAO(Fresh()).DeleteAndCommit(act.Id);

            Assert.Equal(new long[] { 1, 1, 1 }, States(block));
            Assert.Empty(Fresh().DbSet<WriteOffAct>());
            Assert.Empty(Fresh().DbSet<WriteOffItem>());
            Assert.Equal("Other", Fresh().DbSet<Photocopy>().Single().ObjectType);
        }

        [Fact]
        public void IsLastWriteOffActAndRefusals()
        {
            var block = Block();
            var act = Build.Act(Build.RegionInspector, 1, Day2);
            var first = Build.Item(act, block, 1, 1);
            var second = Build.Item(act, block, 2, 2);
            // Document 2 gets state 4 on a date after the act, so the act is no longer its latest.
            Build.State(block.SpecialDocument.Single(x => x.Number == 2), 4, Day2.AddDays(1), Build.RegionInspector);

            var dao = new WriteOffActDAO(Fresh());
            // Without an item the check fails because of document 2; limited to the first item it
            // holds, and limited to the second it fails.
            Assert.False(dao.IsLastWriteOffAct(act.Id));
            Assert.True(dao.IsLastWriteOffAct(act.Id, first.Id));
            Assert.False(dao.IsLastWriteOffAct(act.Id, second.Id));
            // Both deletions are refused, the act's with ApplicationException and the item's with
            // NotImplementedException, and states and items stay as they were.
            var e = Assert.Throws<ApplicationException>(() => dao.DeleteAndCommit(act.Id));
            Assert.Contains(": Запрещено удалять акт", e.Message);
            var e2 = Assert.Throws<NotImplementedException>(() => new WriteOffItemDAO(Fresh()).DeleteAndCommit(second));
            Assert.StartsWith("Нельзя удалить блок", e2.Message);
            Assert.Equal(new long[] { 6, 4, 1 }, States(block));
            Assert.Equal(2, Fresh().DbSet<WriteOffItem>().Count());
        }

        [Fact]
        public void ItemDeleteWithoutSave()
        {
            var block = Block();
            var act = Build.Act(Build.RegionInspector, 1, Day2);
            var first = Build.Item(act, block, 1, 1);
            var second = Build.Item(act, block, 2, 3);

            var uow = Fresh();
            // Both deletes share one unit of work, and neither is seen by a fresh one until
            // uow.SaveChanges; then all three states read 1 and the items are gone.
            new WriteOffItemDAO(uow).Delete(first, isEdit: false, wasCheckLastWriteOffAct: true);
            new WriteOffItemDAO(uow).Delete(second, isEdit: true, wasCheckLastWriteOffAct: false, withoutSave: true);
            Assert.Equal(new long[] { 6, 6, 6 }, States(block));
            uow.SaveChanges();
            Assert.Equal(new long[] { 1, 1, 1 }, States(block));
            Assert.Empty(Fresh().DbSet<WriteOffItem>());
        }

        [Fact]
        public void IsThisBlock()
        {
            // Objects in memory only: block 1 holds document 7, and item 2 covers block 1.
            var block = new SpecialDocumentBlock { Id = 1 };
            block.SpecialDocument.Add(new Doc { Number = 7, SpecialDocumentBlock = block });
            var item = new WriteOffItem { Id = 2, SpecialDocumentBlock = block };
            var dao = new WriteOffItemDAO(Uow);
            // A null first item gives false, as does the same item with number 7, which is in its
            // block; number 8 gives true, and so does a different item without a block.
            Assert.False(dao.IsThisBlock(null, item, 7));
            Assert.False(dao.IsThisBlock(item, item, 7));
            Assert.True(dao.IsThisBlock(item, item, 8));
            Assert.True(dao.IsThisBlock(item, new WriteOffItem { Id = 6 }, 7));
        }

        [Fact]
        public void UsmtReturnActDelete()
        {
            var block = Block();
            var inspector = Usmt();
            // Every document first gets state 2 a day after Build.Day, so the act's items change
            // documents already in state 2.
            foreach (var d in block.SpecialDocument)
                Build.State(d, 2, Build.Day.AddDays(1), inspector);
            // A type-3 act whose items take the extra arguments 11 and 8, leaving documents 1 and
            // 2 in state 8.
            var act = Build.Act(inspector, 1, Day2, type: 3);
            Build.Item(act, block, 1, 1, 11, 8);
            var second = Build.Item(act, block, 2, 2, 11, 8);
            Assert.Equal(new long[] { 8, 8, 2 }, States(block));

            // Deleting the item returns document 2 to 2, its prior state, not to 1; deleting the
            // act does the same for document 1.
            new WriteOffItemDAO(Fresh()).DeleteAndCommit(second);
            Assert.Equal(new long[] { 8, 2, 2 }, States(block));
            new WriteOffActDAO(Fresh()).DeleteAndCommit(act.Id);
            Assert.Equal(new long[] { 2, 2, 2 }, States(block));
        }

        [Fact]
        public void UsmtReturnActDeleteRefusals()
        {
            var block = Block();
            var inspector = Usmt();
            // The extra 4 leaves document 1 in state 4 after the first act, and deleting that item
            // is refused with a message naming AA 1.
            var item = Build.Item(Build.Act(inspector, 1, Day2, type: 3), block, 1, 1, 11, 8, 4);
            var act = Build.Act(inspector, 2, Day2, type: 3);
            Build.Item(act, block, 2, 2, 11, 8);

            var e = Assert.Throws<NotImplementedException>(() => new WriteOffItemDAO(Fresh()).DeleteAndCommit(item));
            Assert.StartsWith("Бланк с номером AA 1 выдан.", e.Message);
            // Signed in as another inspectorate (6), deleting the second act is refused, and
            // states 4, 8, 1 and both items stay.
            Current.Inspectorate_Id = Build.Inspectorate(6).Id;
            var e2 = Assert.Throws<ApplicationException>(() => new WriteOffActDAO(Fresh()).DeleteAndCommit(act.Id));
            Assert.Contains("другой инспекцией", e2.Message);
            Assert.Equal(new long[] { 4, 8, 1 }, States(block));
            Assert.Equal(2, Fresh().DbSet<WriteOffItem>().Count());
        }

        [Fact]
        public void ViewGetAndDeleteAndCommit()
        {
            var act = Build.Act(Build.RegionInspector, 2, Day2);
            // Act 1 is dated nine days after Day2, and act 3 belongs to inspectorate 5.
            Build.Act(Build.RegionInspector, 1, Day2.AddDays(9));
            Build.Act(Build.Inspector(Build.Inspectorate(5)), 3, Day2);

            var dao = new WriteOffActViewDAO(Fresh());
            // The region with a Day2–Day2 range returns only act 2, while nulls return all three
            // sorted by number. Each Get writes a LogSelect row describing its filter, which reads
            // "Все" with empty dates when nothing is set.
            Assert.Equal(new int?[] { 2 }, dao.Get(Build.Region, Day2, Day2).Select(x => x.Number));
            Assert.Equal(new int?[] { 1, 2, 3 }, dao.Get(null, null, null).Select(x => x.Number));
            Assert.Equal(new[] { "Инспекция: " + Build.Region.Id + ", c 12.03.2026 по 12.03.2026", "Инспекция: Все, c  по " },
                Fresh().DbSet<LogSelect>().OrderBy(x => x.Id).Select(x => x.Description));

            // Deleting through the view DAO leaves acts 1 and 3.
            dao.DeleteAndCommit(act.Id);
            Assert.Equal(new int?[] { 1, 3 }, new WriteOffActViewDAO(Fresh()).Get(null, null, null).Select(x => x.Number));
        }
    }
}
