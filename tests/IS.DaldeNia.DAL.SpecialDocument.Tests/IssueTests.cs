/*
 * Tests issuing documents from the region to inspectorates, and the DAOs over inspectorate receipt
 * waybills and their block rows. Each test starts from one block Blk, documents 1..5 of series AA,
 * and two inspectorates A and B with one inspector each. Issues dated D1 put documents in state 2,
 * and a later state on D2 marks a document as used after its issue. Results are read through Fresh
 * units of work, and States() shows each document's current state type in number order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data.Enum;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using Xunit;
using SD = IS.DaldeNia.Platform.Core.Data.SpecialDocument;

namespace IS.DaldeNia.DAL.SpecialDocument.Tests
{
    /// <summary>Issue to inspectorates: waybills and their block rows.</summary>
    public class IssueTests : DbTest
    {
        /// <summary>
        /// D1 is the issue day; D2 is a later day for states that follow an issue.
        /// </summary>
        private static readonly DateTime D1 = Build.Day.AddDays(1), D2 = Build.Day.AddDays(2);
        private readonly Inspectorate A, B;
        private readonly Inspector Ia, Ib;
        private readonly Subtype Sub;
        private readonly SpecialDocumentBlock Blk;

        public IssueTests()
        {
            A = Build.Inspectorate(1);
            B = Build.Inspectorate(2);
            Ia = Build.Inspector(A);
            Ib = Build.Inspector(B);
            Sub = Build.Subtype("S");
            // End 6 is exclusive, so Blk holds documents 1..5.
            Blk = Build.Block(Sub, "AA", 1, 6);
        }

        private SD Doc(int n) => Blk.SpecialDocument.Single(x => x.Number == n);

        /// <summary>
        /// Reads from a fresh unit of work so the states come from the database, for example 2, 4,
        /// 2, 1, 1 after TwoRanges and deleting row b.
        /// </summary>
        private long[] States() => Fresh().DbSet<SD>().Where(x => x.SpecialDocumentBlock_Id == Blk.Id).OrderBy(x => x.Number).ToList()
            .Select(x => x.CurrentState.SpecialDocumentStateType_Id).ToArray();

        /// <summary>The id of a new waybill of documents s..e of b.</summary>
        private long W(SpecialDocumentBlock b, int s, int e, Inspector i) => Build.IssueToInspectorate(b, s, e, i, D1).InspectorateReceiptInvoiceWaybill.Id;

        /// <summary>
        /// Sorted ids, so assertions do not depend on the order a DAO returns rows.
        /// </summary>
        private static long[] Ids(IEnumerable<InspectorateReceiptInvoiceWaybill> l) => l.Select(x => x.Id).OrderBy(x => x).ToArray();

        /// <summary>One waybill to A: documents 1..3 (a), 4..5 (b); document 2 given out later.</summary>
        private SpecialDocumentState TwoRanges(out InspectorateSpecialDocumentBlock a, out InspectorateSpecialDocumentBlock b)
        {
            // Issues 1..3 and 4..5 as two waybills, then moves b onto a's waybill. The move is
            // written by the SaveChanges inside Build.State, which puts document 2 into state 4 on
            // D2.
            a = Build.IssueToInspectorate(Blk, 1, 3, Ia, D1);
            b = Build.IssueToInspectorate(Blk, 4, 5, Ia, D1);
            b.InspectorateReceiptInvoiceWaybill = a.InspectorateReceiptInvoiceWaybill;
            return Build.State(Doc(2), 4, D2, Ia);
        }

        [Fact]
        public void IsLastAndBlockDelete()
        {
            TwoRanges(out var a, out var b);
            var w = a.InspectorateReceiptInvoiceWaybill.Id;
            var dao = new InspectorateReceiptInvoiceWayBillDAO(Fresh());
            // Document 2 of row a has a later latest state (4), so the whole waybill and row a are
            // not last. Row b (4..5, still in state 2) is last.
            Assert.False(dao.IsLastInspectorateReceiptInvoiceWayBill(w));
            Assert.False(dao.IsLastInspectorateReceiptInvoiceWayBill(w, a.Id));
            Assert.True(dao.IsLastInspectorateReceiptInvoiceWayBill(w, b.Id));

            var uow = Fresh();
            var blocks = new InspectorateSpecialDocumentBlockDAO(uow);
            // Delete refuses row a with a NotImplementedException. The block's waybill stays
            // editable, as the saved Number change shows.
            Assert.StartsWith("Нельзя удалить блок", Assert.Throws<NotImplementedException>(() => blocks.Delete(a.Id)).Message);
            blocks.GetById(a.Id).InspectorateReceiptInvoiceWaybill.Number = "N";
            uow.SaveChanges();
            Assert.Equal("N", Fresh().DbSet<InspectorateReceiptInvoiceWaybill>().Find(w).Number);
            // Deleting row b puts documents 4 and 5 back to state 1 and removes only that row: 2,
            // 4, 2, 1, 1.
            blocks.DeleteAndCommit(b.Id);
            Assert.Equal(new long[] { 2, 4, 2, 1, 1 }, States());
            Assert.Equal(new[] { a.Id }, Fresh().DbSet<InspectorateSpecialDocumentBlock>().Select(x => x.Id));
        }

        [Fact]
        public void DeleteRefusedUnlessLastElseUndoesTheIssue()
        {
            var gave = TwoRanges(out var a, out _);
            var w = a.InspectorateReceiptInvoiceWaybill.Id;
            var dao = new InspectorateReceiptInvoiceWayBillDAO(Fresh());
            // Delete refuses the waybill while document 2 has state 4 after the issue.
            Assert.StartsWith("Нельзя удалить накладную", Assert.Throws<NotImplementedException>(() => dao.Delete(w)).Message);

            // Removing that state makes the waybill last again. DeleteAndCommit then returns all
            // five documents to state 1 and removes its rows and the waybill itself.
            Uow.DbSet<SpecialDocumentState>().Remove(gave);
            Uow.SaveChanges();
            new InspectorateReceiptInvoiceWayBillDAO(Fresh()).DeleteAndCommit(w);
            Assert.Equal(new long[] { 1, 1, 1, 1, 1 }, States());
            Assert.Empty(Fresh().DbSet<InspectorateSpecialDocumentBlock>());
            Assert.Null(Fresh().DbSet<InspectorateReceiptInvoiceWaybill>().Find(w));
        }

        [Fact]
        public void DeleteBlockFromLocalUndoesOnlyUncheckedCentralIssues()
        {
            var a = Build.IssueToInspectorate(Blk, 1, 3, Ia, D1);
            var b = Build.IssueToInspectorate(Blk, 4, 5, Ia, D1);
            var u = Fresh();
            var dao = new InspectorateSpecialDocumentBlockDAO(u);
            // Row a is called with (true, false), so documents 1..3 go back to state 1. Row b is
            // called with (true, true), which keeps 4 and 5 in state 2. The third call gets a new
            // empty row with (false, false). All three rows are gone after saving.
            dao.DeleteBlockFromLocal(dao.GetById(a.Id), true, false);
            dao.DeleteBlockFromLocal(dao.GetById(b.Id), true, true);
            dao.DeleteBlockFromLocal(dao.Add(new InspectorateSpecialDocumentBlock()), false, false);
            u.SaveChanges();
            Assert.Equal(new long[] { 1, 1, 1, 2, 2 }, States());
            Assert.Empty(Fresh().DbSet<InspectorateSpecialDocumentBlock>());
        }

        [Fact]
        public void ListsForRegionAndCentralControl()
        {
            var own = Build.Block(Sub, "BB", 1, 3);
            own.IsCreatedInInspectorate = true;
            var w1 = W(Blk, 1, 2, Ia);
            var w2 = W(Blk, 3, 5, Ib);
            var w3 = W(own, 1, 2, Ia);
            var dao = new InspectorateReceiptInvoiceWayBillWebDAO(Fresh());
            // Waybill numbers are start numbers: w1 and w3 are "1" and w2 is "3". GetAll(A.Id)
            // keeps A's waybills. The region lists leave out w3, whose block is marked
            // IsCreatedInInspectorate, and the central-control list keeps only w3.
            Assert.Equal(new[] { w1, w2, w3 }, Ids(dao.GetAll()));
            Assert.Equal(new[] { w1, w3 }, Ids(dao.GetAll(A.Id)));
            Assert.Equal(new[] { w1, w2 }, Ids(dao.GetAllForRegion()));
            Assert.Equal(new[] { w3 }, Ids(dao.GetAllWitoutCentralControl(A.Id)));
            // Page 0 of size 1, sorted by Number descending over w1 ("1") and w2 ("3"), gives w2;
            // the count is the full total, 2.
            Assert.Equal(new[] { w2 }, Ids(dao.GetAllGetAllForRegionWithPaging(0, 1, "Number DESC", "Id", out var n, null, null)));
            Assert.Equal(2, n);
            Assert.Equal(new[] { w3 }, Ids(dao.GetAllWitoutCentralControlWithPaging(A.Id, 5, 10, null, "Id", out n, null, null)));
            Assert.Equal(1, n);

            // Signed in as B and not main, the region lists narrow to B's waybill w2.
            Current.IsMain = false;
            Current.Inspectorate_Id = B.Id;
            Assert.Equal(new[] { w2 }, Ids(dao.GetAllForRegion()));
            Assert.Equal(new[] { w2 }, Ids(dao.GetAllGetAllForRegionWithPaging(0, 10, null, "Id", out n, null, null)));
        }

        [Fact]
        public void ReadsById()
        {
            var w = W(Blk, 2, 4, Ia);
            var dao = new InspectorateReceiptInvoiceWayBillDAO(Fresh());
            // GetByIdForShow loads both inspectors and the blocks' subtypes. GetById loads the
            // issuing inspector's inspectorate and throws ApplicationException for an unknown id.
            var show = dao.GetByIdForShow(w);
            Assert.Equal((Ia.Id, Build.RegionInspector.Id, "S"),
                (show.Inspector.Id, show.IssueInspector.Id, show.InspectorateSpecialDocumentBlock.Single().SpecialDocumentBlock.Subtype.Name));
            Assert.Equal(Build.Region.Id, dao.GetById(w).IssueInspector.Inspectorate.Id);
            Assert.Throws<ApplicationException>(() => dao.GetById(99));
            Assert.Equal(Blk.ReceiptInvoiceWaybill.Id, dao.GetRegionWayBillId(w));
            // Issuing from 2 makes the waybill number "2".
            Assert.Equal("2", dao.GetByIdWithoutItems(w).Number);
            Assert.Empty(dao.Get(ReceiptInvoiceWayBillType.Inspectorate, A.Id));
        }

        [Fact]
        public void BusyOnlyForLaterStatesInTheRangesAndGaveState()
        {
            var w1 = W(Blk, 1, 3, Ia);
            var w2 = W(Blk, 4, 4, Ia);
            Build.State(Doc(2), 4, D2, Ia);
            var dao = new InspectorateReceiptInvoiceWayBillDAO(Fresh());
            // Document 2 of w1 (1..3) has state 4 after the issue, so w1 is busy and lists
            // document 2. w2 (document 4 only) is not busy.
            Assert.True(dao.GetBusy(w1));
            Assert.False(dao.GetBusy(w2));
            Assert.Equal(new[] { 2 }, dao.GetBusyList(w1).Select(x => x.Number));
            Assert.Empty(dao.GetBusyList(w2));

            var states = new SpecialDocumentStateDAO(Fresh());
            // GetGaveState returns document 2's state 4 row, whose inspector belongs to A. It
            // returns null for document 1, which has no such state.
            Assert.Equal(A.Id, states.GetGaveState(Doc(2).Id).Inspector.Inspectorate.Id);
            Assert.Null(states.GetGaveState(Doc(1).Id));
        }

        [Fact]
        public void OtherWaybillsOfOverlappingRangesAndBlockLists()
        {
            var a = Build.IssueToInspectorate(Blk, 2, 3, Ia, D1);
            var w = a.InspectorateReceiptInvoiceWaybill.Id;
            var dao = new InspectorateSpecialDocumentBlockDAO(Fresh());
            // Row a covers 2..3 of Blk. Ranges 1..2 and 3..5 overlap it, so its waybill w is found
            // when no row is excluded (0).
            Assert.Equal(w, dao.GetOtherReceiptInvoiceWaybill(1, 2, Blk.Id, 0).Id);
            Assert.Equal(w, dao.GetOtherReceiptInvoiceWaybill(3, 5, Blk.Id, 0).Id);
            Assert.Equal(w, dao.GetOtherIssueReceiptInvoiceWaybill(1, 5, Blk.Id, 0).Id);
            // Excluding a's own row leaves nothing for 1..3, and 4..5 overlaps no row yet.
            Assert.Null(dao.GetOtherReceiptInvoiceWaybill(1, 3, Blk.Id, a.Id));
            Assert.Null(dao.GetOtherIssueReceiptInvoiceWaybill(4, 5, Blk.Id, 0));
            var wb = Build.IssueToInspectorate(Blk, 4, 5, Ia, D2).InspectorateReceiptInvoiceWaybill.Id;
            // After 4..5 is issued on wb, range 3..4 with a excluded finds wb through both
            // methods.
            Assert.Equal((wb, wb), (dao.GetOtherReceiptInvoiceWaybill(3, 4, Blk.Id, a.Id)?.Id, dao.GetOtherIssueReceiptInvoiceWaybill(3, 4, Blk.Id, a.Id)?.Id));
            Assert.Equal(new[] { a.Id }, dao.GetListByInspectorateReceiptInvoiceId(w).Select(x => x.Id));
            Assert.Equal(new[] { Blk.Id }, dao.GetListSpecDockBlockByInspectorateReceiptInvoiceId(w).Select(x => x.Id));
        }

        [Fact]
        public void BlocksForWriteOffLeaveOutSubRangesAndOtherStates()
        {
            // Rows a (1..4) and 2..3 go to A; row c (5) goes to B.
            var a = Build.IssueToInspectorate(Blk, 1, 4, Ia, D1);
            Build.IssueToInspectorate(Blk, 2, 3, Ia, D1);
            var c = Build.IssueToInspectorate(Blk, 5, 5, Ib, D1);
            var web = new SpecialDocumentBlockWebDAO(Fresh());
            var r = web.GetRegionBlockForWriteOff(Sub.Id, A.Id, null).Single();
            // For A the region list gives one entry carrying Blk's id with range 1-4; the 2..3 row
            // inside a adds no second entry.
            Assert.Equal((Blk.Id, "1-4"), (r.Id, r.StartNumber + "-" + r.EndNumber));
            Assert.Equal(new[] { a.Id }, web.GetInspectorateBlockForWriteOff(Sub.Id, A.Id).Select(x => x.Id));
            // Subtype 0 with a block id gives A's row a and B's row c.
            Assert.Equal(new[] { a.Id, c.Id }, web.GetInspectorateBlockForWriteOff(0, A.Id, Blk.Id).Select(x => x.Id).OrderBy(x => x));

            // After document 5, B's only issued document, gets state 4, the region write-off list
            // for B is empty.
            Build.State(Doc(5), 4, D2, Ib);
            Assert.Empty(new SpecialDocumentBlockDAO(Fresh()).GetRegionBlockForWriteOff(Sub.Id, B.Id, null));
        }
    }
}
