/*
 * Builds a five-form block at the central store, sends forms 1..4 to inspectorate A by waybill,
 * and lets A and B change states. It then checks the storage-remains, register, history,
 * incorrect-form and status-changing queries of the special-document DAOs. Each check opens a new
 * DAO over Fresh(), and the helpers flatten rows into counts or sorted number lists. Two tests
 * alter data first: one adds a state and raw operation rows, the other changes a region option
 * before spoiling and recovering forms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Common;
using IS.DaldeNia.Platform.Core.Data;
using Xunit;
using Doc = IS.DaldeNia.Platform.Core.Data.SpecialDocument;

namespace IS.DaldeNia.DAL.SpecialDocument.Tests
{
    /// <summary>Forms 1..5 on the central store (day 0); W1 gives 1..4 to A (day 1); A receives 1..3 (state 2), gives out
    /// 1 (4) and posts 2 (8) on day 2; 4 stays. B, never given 5, receives it (day 1) and gives it out (day 2).</summary>
    public class SpecialDocumentViewTests : DbTest
    {
        /// <summary>
        /// E2 is the end of day 2, so ranges ending at E2 include the states set on D2.
        /// </summary>
        private static readonly DateTime D0 = Build.Day, D1 = D0.AddDays(1), D2 = D0.AddDays(2), E2 = D2.EndOfDay();
        private readonly long R, A, Blk;
        private readonly Inspector Ia;
        private readonly Doc[] F;

        public SpecialDocumentViewTests()
        {
            R = Build.Region.Id;
            Ia = Build.Inspector(Build.Inspectorate(1, "A"), "Ia");
            A = Ia.Inspectorate_Id;
            var ib = Build.Inspector(Build.Inspectorate(2, "B"), "Ib");
            // The block with end 6 holds forms 1..5.
            var block = Build.Block(Build.Subtype("S"), "AA", 1, 6);
            Blk = block.Id;
            // The leading null slot lets F be indexed by form number, so F[1] is form 1 and F[5]
            // is form 5.
            F = new Doc[1].Concat(block.SpecialDocument.OrderBy(x => x.Number)).ToArray();
            // Waybill W1 sends forms 1..4 to A's inspector on day 1; form 5 is not on it.
            Build.Waybill(block, 1, 4, Ia, D1, "W1");
            foreach (var i in new[] { 1, 2, 3 })
                Build.State(F[i], 2, D1, Ia);
            Build.State(F[1], 4, D2, Ia);
            Build.State(F[2], 8, D2, Ia);
            // B receives form 5 without any waybill.
            Build.State(F[5], 2, D1, ib);
            Build.State(F[5], 4, D2, ib);
        }

        private static SpecialDocumentDAO Dao() => new SpecialDocumentDAO(Fresh());

        /// <summary>
        /// Prints start residue, receipt, expense and residue, in that order.
        /// </summary>
        private static string Counts(StorageRemainsView r) => $"{r.StartResidue} {r.Receipt} {r.Expense} {r.Residue}";

        private static string Nums(IEnumerable<SpecialDocumentView> rows) => string.Join(",", rows.Select(x => x.Number).OrderBy(x => x));

        /// <summary>
        /// Reads the current state type through a new DAO, so it sees what was saved.
        /// </summary>
        private long StateOf(Doc d) => Dao().GetById(d.Id).CurrentState.SpecialDocumentStateType_Id;

        [Fact]
        public void StorageRemains()
        {
            var dao = Dao();
            // For A over days 1..2: 0 at start, forms 1..3 received, form 1 given out, 2 left;
            // form 2 in state 8 still counts as held.
            Assert.Equal("0 3 1 2", Counts(dao.GetStorageRemainsInspectorate(A, D1, D2).Single()));
            // Starting on day 2, the day-1 receipts move into the start residue: 3 - 1 = 2.
            Assert.Equal("3 0 1 2", Counts(dao.GetStorageRemainsInspectorate(A, D2, D2).Single()));
            // central store 5 in, 4 out; A 3 in, 1 out; B 1 in, 1 out
            Assert.Equal("0 9 6 3", Counts(dao.GetStorageRemainsRegion(D0, E2).Single()));
            // A keeps forms 2 and 3, while B gave out the one form it received.
            Assert.Equal("A2 B0", string.Join(" ", dao.GetStorageRemainsAllInspectorate(D0, D2).Select(x => x.Inspectorate + x.Residue).Order()));

            var web = new StorageRemainsViewWebDAO(Fresh());
            // The web view has one row, the block, with residue 3 as in the region query.
            Assert.Equal(3, web.GetAll().Single().Residue);
            Assert.Equal("S", web.GetById(Blk).Subtype);
        }

        [Fact]
        public void StorageRemainsWithPaging()
        {
            var dao = Dao();
            // With true, only A is returned and n is 1; with false, both inspectorates count (n =
            // 2), and offset 1 with size 1 picks B.
            Assert.Equal("A", dao.GetStorageRemainsAllInspectorateWithPaging(D0, D2, true, 0, 9, "Inspectorate", out var n, null).Single().Inspectorate);
            Assert.Equal(1, n);
            Assert.Equal("B", dao.GetStorageRemainsAllInspectorateWithPaging(D0, D2, false, 1, 1, "Inspectorate", out n, null).Single().Inspectorate);
            Assert.Equal(2, n);
            // Filters are condition fragments that start with AND; A's residue under serie AA is
            // 2.
            Assert.Equal(2, dao.GetStorageRemainsInspectorateWithPaging(A, D1, D2, true, 0, 9, null, out n, " AND Serie = 'AA'").Single().Residue);
            Assert.Equal(3, dao.GetStorageRemainsRegionWithPaging(D0, E2, true, 0, 9, "Id", out n, " AND Subtype = 'S'").Single().Residue);
            Assert.Equal(1, n);
        }

        [Fact]
        public void Register()
        {
            var dao = Dao();
            // Across all inspectorates, forms 1, 2, 3 and 5 have states between D1 and E2; form 4,
            // never received, is absent.
            Assert.Equal("1,2,3,5", Nums(dao.GetSpecialDocumentView(D1, E2, 0)));
            var ofA = dao.GetSpecialDocumentView(A, D0, E2);
            Assert.Equal("1,2,3", Nums(ofA));
            // Each of A's rows carries waybill W1, region waybill number 1 and inspectorate A.
            Assert.All(ofA, x => Assert.Equal(("W1", "1", "A"), (x.Waybill, x.RegionWaybillNumber, x.Inspectorate)));
            Assert.Equal("Выдан", dao.GetSpecialDocumentView(A, D0, E2, F[1].Id).State);
            var f5 = dao.GetSpecialDocumentViewRegion(D0, D1, F[5].Id);
            // Form 5 changed on D1 at B and has no waybill.
            Assert.Equal((D1, "B", (string)null), (f5.ChangeDate.Value, f5.Inspectorate, f5.Waybill));

            var web = new SpecialDocumentViewWebDAO(Fresh());
            // Paging takes an offset, then a size. Offset 1 and size 2 over W1's forms 1..4 sorted
            // by Number give 2 and 3, and n is 4, the count before paging.
            Assert.Equal("2,3", Nums(web.GetSpecialDocumentForRegionViewWithPaging(D0, D2, 1, 2, "Number", " AND Waybill = 'W1'", out var n)));
            Assert.Equal(4, n);
            // Offset 0, size 1 in descending order picks 3 from A's three forms.
            Assert.Equal(3, web.GetSpecialDocumentViewWithPaging(A, D0, D2, 0, 1, "Number DESC", null, out n).Single().Number);
            Assert.Equal(3, n);
        }

        [Fact]
        public void RegisterSearch()
        {
            var dao = Dao();
            // A region-wide search with subtype S, serie AA and the waybill values 1 and W1 finds
            // forms 1..4.
            Assert.Equal("1,2,3,4", Nums(dao.GetSpecialDocumentView(R, 0, D0, E2, "S", "AA", null, null, "1", "W1", null)));
            // Filtering by state name keeps only form 1, the one given out.
            Assert.Equal("1", Nums(dao.GetSpecialDocumentView(R, 0, D0, E2, null, null, null, "Выдан", null, "W1", null)));
            Assert.Equal("3", Nums(dao.GetSpecialDocumentView(A, 1, D0, E2, null, null, "3", null, null, null, null)));
            Assert.Equal("2", Nums(dao.GetSpecialDocumentView(A, 1, D0, E2, null, null, null, null, null, null, F[2].Id)));

            var web = new SpecialDocumentViewWebDAO(Fresh());
            // Number > 1 leaves forms 2..5, so n is 4, and the first page of two gives 2 and 3.
            Assert.Equal("2,3", Nums(web.GetSpecialDocumentViewWithPaging(R, 0, D0, E2, null, "AA", null, null, null, null, null,
                0, 2, "Number", " AND Number > 1", out var n)));
            Assert.Equal(4, n);
            // A's forms 1..3 without 2 leave 1 and 3, so n is 2.
            Assert.Equal("1,3", Nums(web.GetSpecialDocumentViewWithPaging(A, 1, D0, E2, null, null, null, null, null, null, null,
                0, 9, "Number", " AND Number <> 2", out n)));
            Assert.Equal(2, n);
        }

        [Fact]
        public void History()
        {
            var dao = new SpecialDocumentStateDAO(Fresh());
            var history = dao.GetHistory(F[1].Id);
            // Form 1 has three states: on the store at D0, received at D1, and given out at D2.
            Assert.Equal(new DateTime?[] { D0, D1, D2 }, history.Select(x => x.ChangeDate));
            // A's states, newest first, at offset 1 and size 1 give the receipt on D1.
            Assert.Equal(D1, dao.GetHistoryWithPaging(F[1].Id, 1, 1, "ChangeDate DESC", " AND Inspectorate_Id = " + A).Single().ChangeDate);
            // The third history entry is the give-out.
            Assert.Equal("Выдан", dao.GetByIdHistory(F[1].Id, history[2].Id).State);
        }

        [Fact]
        public void NotCorrect()
        {
            var dao = Dao();
            // Form 4 reached A by waybill but was never received, so it is A's only incorrect form
            // and still shows the region's name.
            var f4 = dao.GetNotCorrectSpecialDocument(A).Single();
            Assert.Equal((F[4].Id, Build.Region.Name), (f4.Id, f4.Inspectorate));
            Assert.Equal(4, dao.GetNotCorrectSpecialDocumentById(A, F[4].Id).Number);
            // For the central store, form 5 is incorrect and reports B, which took it without a
            // waybill.
            Assert.Equal("B", dao.GetNotCorrectSpecialDocumentForCentralStore(R).Single().Inspectorate);
            Assert.Equal("Выдан", dao.GetNotCorrectSpecialDocumentForCentralStoreById(R, F[5].Id).State);
            Assert.Equal(F[4].Id, new SpecialDocumentWebDAO(Fresh()).GetNotCorrectSpecialDocumentWithPaging(A, 1, 0, 9, "Number", " AND Serie = 'AA'", out var n).Single().Id);
            Assert.Equal(1, n);
        }

        [Fact]
        public void DebitAndFormsByCar()
        {
            // Giving out form 3 as well makes two forms given out at A on day 2.
            Build.State(F[3], 4, D2, Ia);
            Assert.Equal(new[] { ("S", "Выдан", 2), ("S", "Приход", 1) }, Dao().GetDebit(A, D2, D2).Select(x => (x.Name, x.State, x.Quantity)));
            // A null inspectorate is not handled and throws NotImplementedException.
            Assert.Throws<NotImplementedException>(() => Dao().GetDebit(null, D2, D2));

            // These raw rows add operations 1 and 2 for car 7 on D1 and D2 and operation 3 for car
            // 8, linked to forms 1, 2 and 3.
            Uow.ExecuteQuery<long>("INSERT INTO OperationSet VALUES (1, 7, {0}), (2, 7, {1}), (3, 8, {0}) RETURNING Id", D1, D2);
            Uow.ExecuteQuery<long>("INSERT INTO OperationSpecialDocumentSet VALUES (1, 1, {0}), (2, 2, {1}), (3, 3, {2}) RETURNING Id", F[1].Id, F[2].Id, F[3].Id);
            // At D2, car 7 yields form 2, then form 1; at D1, only operation 1 is returned.
            Assert.Equal(new[] { 2, 1 }, Dao().GetSpecialDocumentAggregatesByCarId(7, D2).Select(x => x.Number));
            Assert.Equal(1, Dao().GetSpecialDocumentAggregatesByCarId(7, D1).Single().Operation_Id);
        }

        [Fact]
        public void SaveNoUsmtStatusThenSpoilRecoverOrRefuse()
        {
            // Form 3, which A received, moves to state 8; form 4, never received, moves to 9.
            Dao().SaveNoUsmtStatus(new[] { F[3], F[4] }.Select(x => new SpecialDocumentView { Id = x.Id }).ToList());
            Assert.Equal((8L, 9L), (StateOf(F[3]), StateOf(F[4])));
            // The new state of form 4 is recorded by the region inspector.
            Assert.Equal(Build.RegionInspector.Id, Dao().GetById(F[4].Id).CurrentState.Inspector.Id);
            foreach (var (usmt, form, posted) in new[] { ("0", F[2], 8), ("1", F[4], 9) })
            {
                // Each pass sets region option 27 and then works on a form in the state that pass
                // expects to return to: 8 for form 2, 9 for form 4.
                Uow.DbSet<RegionOption>().Find(27L).ValueData = usmt;
                Uow.SaveChanges();
                // The first call spoils the form (state 10); the second call restores the state it
                // had before.
                Dao().SpoiledOrRecoverSpecialDocument(form.Id, Ia.Id);
                Assert.Equal(10, StateOf(form));
                Dao().SpoiledOrRecoverSpecialDocument(form.Id, Ia.Id);
                Assert.Equal(posted, StateOf(form));
                // Form 1, already given out, cannot be spoiled; the exception message begins with
                // the target status name.
                var e = Assert.Throws<NotImplementedException>(() => Dao().SpoiledOrRecoverSpecialDocument(F[1].Id, Ia.Id));
                Assert.StartsWith("Перевод в статус 'Испорчено'", e.Message);
            }
        }

        [Fact]
        public void GetByIdForSave()
        {
            // GetByIdForSave loads the block's receipt waybill and the form's full state list.
            var form = new SpecialDocumentWebDAO(Fresh()).GetByIdForSave(F[1].Id);
            Assert.Equal("1", form.SpecialDocumentBlock.ReceiptInvoiceWaybill.Number);
            // Form 1's states, in date order, are types 1, 2 and 4.
            Assert.Equal(new long[] { 1, 2, 4 }, form.SpecialDocumentState.OrderBy(x => x.ChangeDate).Select(x => x.SpecialDocumentStateType_Id));
            // An unknown id raises ApplicationException.
            Assert.Throws<ApplicationException>(() => new SpecialDocumentWebDAO(Fresh()).GetByIdForSave(-1));
        }
    }
}
