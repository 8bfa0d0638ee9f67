/*
 * Tests blocks and region receipt waybills on the region's storage, through
 * SpecialDocumentBlockDAO, its web variant and the region waybill DAOs. By and Type build the
 * filter-value and field-type dictionaries that the paged web methods take. Waybill saves a region
 * receipt waybill for an inspector on the day after Build.Day, shifted by some hours. Reads use
 * Fresh units of work, except where a test checks entities it has just edited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using IS.DaldeNia.Platform.DAL.Common;
using Xunit;

namespace IS.DaldeNia.DAL.SpecialDocument.Tests
{
    /// <summary>Blocks and region receipt waybills on the region's storage.</summary>
    public class RegionStorageTests : DbTest
    {
        /// <summary>
        /// Sorted ids so results compare regardless of order.
        /// </summary>
        private static long[] Ids<T>(IEnumerable<T> rows, Func<T, long> id) => rows.Select(id).OrderBy(x => x).ToArray();

        private static long[] Ids(IEnumerable<SpecialDocumentBlock> blocks) => Ids(blocks, x => x.Id);

        /// <summary>
        /// One filter value keyed by field name, as the paged web methods take it.
        /// </summary>
        private static Dictionary<string, SearchItem> By(string name, string value) => new() { [name] = new SearchItem { Value = value } };

        /// <summary>
        /// The field's type for that filter, such as "string", "number" or "date".
        /// </summary>
        private static Dictionary<string, string> Type(string name, string type) => new() { [name] = type };

        /// <summary>
        /// The number defaults to "2". Hours shift the operation time within that day or past it.
        /// </summary>
        private RegionReceiptInvoiceWaybill Waybill(Inspector inspector, string number = "2", int hours = 0) =>
            Build.Save(new RegionReceiptInvoiceWaybill { Number = number, OperationDate = Build.Day.AddDays(1).AddHours(hours), Inspector = inspector });

        [Fact]
        public void AddAndGetById()
        {
            // Block 1..4 holds documents 1, 2 and 3.
            var id = Build.Block(Build.Subtype("A"), "AA", 1, 4).Id;

            var block = new SpecialDocumentBlockDAO(Fresh()).GetById(id);
            Assert.Equal("A", block.Subtype.Name);
            Assert.Equal(new[] { 1, 2, 3 }, block.SpecialDocument.Select(x => x.Number).OrderBy(x => x));
            // Each document has exactly one state, type 1, set by the region inspector.
            Assert.All(block.SpecialDocument, d => Assert.Equal((1L, Build.RegionInspector.Id), (d.SpecialDocumentState.Single().SpecialDocumentStateType.Id, d.SpecialDocumentState.Single().Inspector.Id)));
        }

        [Fact]
        public void GetIsCreatedInspectorateGetAndIsThisBlock()
        {
            var s = Build.Subtype("A");
            var a = Build.Block(s, "AA", 1, 3);
            var b = Build.Block(Build.Subtype("B"), "BB", 1, 2);
            // The flag is saved by the SaveChanges on the next line.
            b.IsCreatedInInspectorate = true;
            Uow.SaveChanges();

            var dao = new SpecialDocumentBlockDAO(Uow);
            Assert.Equal((false, true), (dao.GetIsCreatedInspectorate(a.Id), dao.GetIsCreatedInspectorate(b.Id)));
            // Get(null) returns nothing; Get(s) returns only blocks of subtype s.
            Assert.Empty(dao.Get(null));
            Assert.Equal(new[] { a.Id }, Ids(dao.Get(s)));
            // IsThisBlock gives false with a null first block and true with two different blocks.
            // With a (1..3) passed twice, number 2 gives false and number 3 gives true.
            Assert.Equal((false, true, false, true), (dao.IsThisBlock(null, a, 1), dao.IsThisBlock(a, b, 1), dao.IsThisBlock(a, a, 2), dao.IsThisBlock(a, a, 3)));
        }

        [Fact]
        public void GetOtherIssueReceiptInvoiceWaybill()
        {
            var s = Build.Subtype("A");
            var a = Build.Block(s, "AA", 1, 10, number: "W1");
            var b = Build.Block(s, "AA", 20, 30, number: "W2");

            var dao = new SpecialDocumentBlockDAO(Fresh());
            // Looks for another block of series AA and subtype s whose range meets start..end,
            // leaving out the given block, and returns its waybill number or null.
            string Other(int start, int end, long block) => dao.GetOtherIssueReceiptInvoiceWaybill("AA", start, end, s.Id, block)?.Number;
            // With a on 1..10 (W1) and b on 20..30 (W2): 5..12 without b meets a. 15..22, 15..35
            // and 5..22 without a meet b. 2..3 meets only the excluded a, and 12..15 meets neither
            // block.
            Assert.Equal(new[] { "W1", "W2", "W2", null, null, "W2" }, new[] { Other(5, 12, b.Id), Other(15, 22, a.Id), Other(15, 35, a.Id), Other(2, 3, a.Id), Other(12, 15, a.Id), Other(5, 22, a.Id) });
        }

        [Fact]
        public void GetRegionBlock()
        {
            var s = Build.Subtype("A");
            var a = Build.Block(s, "AA", 1, 5);
            // Same series and subtype, with range 2..4 lying inside a's 1..5.
            Build.Block(s, "AA", 2, 4);
            var b = Build.Block(s, "AA", 3, 8);
            var c = Build.Block(s, "BB", 1, 3);
            Build.IssueToInspectorate(c, 1, 2, Build.Inspector(Build.Inspectorate(1)));

            var dao = new SpecialDocumentBlockDAO(Fresh());
            // Only a and b come back. The 2..4 block is not listed, and c, partly issued, appears
            // only when its id is passed as the second argument.
            Assert.Equal(new[] { a.Id, b.Id }, Ids(dao.GetRegionBlock(s.Id)));
            Assert.Equal(new[] { a.Id, b.Id, c.Id }, Ids(dao.GetRegionBlock(s.Id, c.Id)));
            // An inspectorate id with no blocks gives an empty list, so the result follows
            // Current.Inspectorate_Id.
            Current.Inspectorate_Id = 999;
            Assert.Empty(dao.GetRegionBlock(s.Id));
        }

        [Fact]
        public void GetRegionBlockForWriteOff()
        {
            var s = Build.Subtype("A");
            var a = Build.Block(s, "AA", 1, 2);
            // Block a has a single document, which gets state 5 at the region.
            Build.State(a.SpecialDocument.Single(), 5, Build.Day.AddDays(1), Build.RegionInspector);
            var b = Build.Block(s, "BB", 1, 3);
            Build.IssueToInspectorate(b, 1, 2, Build.Inspector(Build.Inspectorate(1)));
            // Block CC is marked as created in an inspectorate and is saved by the SaveChanges
            // below.
            Build.Block(s, "CC", 1, 3).IsCreatedInInspectorate = true;
            Uow.SaveChanges();

            var dao = new SpecialDocumentBlockDAO(Fresh());
            // Only a is offered. b, whose documents were all issued, is added when passed as
            // block_Id, and CC is not listed in either call.
            Assert.Equal(new[] { a.Id }, Ids(dao.GetRegionBlockForWriteOff(s.Id, block_Id: null)));
            Assert.Equal(new[] { a.Id, b.Id }, Ids(dao.GetRegionBlockForWriteOff(s.Id, block_Id: b.Id)));
        }

        [Fact]
        public void GetBlockForGaveTradingOrganization()
        {
            var s = Build.Subtype("A");
            var a = Build.Block(s, "AA", 1, 3);
            var i = Build.Inspectorate(1);
            var p = Build.Inspector(i);
            // Block c holds documents 1..9 at price 7. Documents 1..4 and 9 go to inspector p and
            // 5..8 go to inspector Q of the same inspectorate; document 9 then gets state 3.
            var c = Build.Block(s, "CC", 1, 10, price: 7);
            Build.IssueToInspectorate(c, 1, 4, p);
            Build.IssueToInspectorate(c, 5, 8, Build.Inspector(i, "Q"));
            Build.IssueToInspectorate(c, 9, 9, p);
            Build.State(c.SpecialDocument.Single(x => x.Number == 9), 3, Build.Day.AddDays(2), p);
            var dao = new SpecialDocumentBlockDAO(Fresh());
            // Signed in as main, the region's own block a is returned for the region's
            // inspectorate.
            Assert.Equal(new[] { a.Id }, Ids(dao.GetBlockForGaveTradingOrganization(s.Id, Build.Region.Id)));
            Current.IsMain = false;
            var all = dao.GetBlockForGaveTradingOrganization(s.Id, i.Id);
            // For inspectorate i, each issued range becomes a row with c's id, price and series
            // and the range's start: 1 and 5, but not 9, whose document has state 3.
            Assert.Equal(new long[] { 1, 5 }, Ids(all, x => x.StartNumber.Value));
            Assert.All(all, x => Assert.Equal((c.Id, 7m, "CC"), (x.Id, x.Price.Value, x.Serie)));
            // Asking for p's ranges gives only the one ending at 4.
            Assert.Equal(new int?[] { 4 }, dao.GetBlockForGaveTradingOrganization(s.Id, i.Id, p.Id).Select(x => x.EndNumber));
            // The overload with numbers 9..9 and series CC returns rows starting at 1, 5 and 9.
            Assert.Equal(new long[] { 1, 5, 9 }, Ids(dao.GetBlockForGaveTradingOrganization(s.Id, 9, 9, "CC", i.Id), x => x.StartNumber.Value));
        }

        [Fact]
        public void GetAllByRegionReceipInvoiceId()
        {
            var s = Build.Subtype("A");
            var a = Build.Block(s, "AA", 1, 3, price: 12.50m);
            var b = Build.Block(s, "AB", 5, 7);
            var c = Build.Block(s, "BB", 8, 9, price: 12.50m);
            // Puts b and c on a's waybill, saved at the next SaveChanges; AC stays on its own
            // waybill.
            b.ReceiptInvoiceWaybill = c.ReceiptInvoiceWaybill = a.ReceiptInvoiceWaybill;
            Build.Block(s, "AC", 1, 3);
            Uow.SaveChanges();

            var dao = new SpecialDocumentBlockWebDAO(Fresh());
            var id = a.ReceiptInvoiceWaybill.Id;
            // Filter "a" on Serie matches AA and AB of that waybill (count 2). Sorted descending
            // they are AB, AA, and page index 1 of size 1 gives AA.
            var page = dao.GetAllByRegionReceipInvoiceId(id, 1, 1, "Serie DESC", "Id", out var count, By("Serie", "a"), Type("Serie", "string"));
            Assert.Equal((2, "AA"), (count, page.Single().Serie));
            // Price 12.5 matches a and c. They come back as c (start 8) before a (start 1), which
            // is StartNumber descending order.
            page = dao.GetAllByRegionReceipInvoiceId(id, 0, 5, "No ASC", "StartNumber DESC", out count, By("Price", "12.5"), Type("Price", "number"));
            Assert.Equal(new[] { c.Id, a.Id }, page.Select(x => x.Id));
        }

        [Fact]
        public void WaybillGetByIds()
        {
            var block = Build.Block(Build.Subtype("A"), "AA", 1, 3, number: "W1");
            var w = block.ReceiptInvoiceWaybill;
            w.Supplier = new Supplier { Name = "S" };
            Uow.SaveChanges();

            var dao = new RegionReceiptInvoiceWaybillWebDAO(Fresh());
            // GetById loads the waybill's block with its two documents (block 1..3).
            Assert.Equal(2, dao.GetById(w.Id).SpecialDocumentBlock.Single().SpecialDocument.Count);
            Assert.Equal(w.Id, dao.GetByIdOnSpecBlock(block.Id).Id);
            // GetByIdForGet loads the supplier and the blocks' subtypes.
            var read = new RegionReceiptInvoiceWaybillWebDAO(Fresh()).GetByIdForGet(w.Id);
            Assert.Equal(("W1", "S", "A"), (read.Number, read.Supplier.Name, read.SpecialDocumentBlock.Single().Subtype.Name));
        }

        [Fact]
        public void WaybillGetAllAndDeleteAndCommit()
        {
            var used = Build.Block(Build.Subtype("A"), "AA", 1, 2).ReceiptInvoiceWaybill.Id;
            var other = Waybill(Build.Inspector(Build.Inspectorate(1))).Id;

            var dao = new RegionReceiptInvoiceWaybillDAO(Fresh());
            // GetAllRegion returns used and leaves out other, whose inspector belongs to
            // inspectorate 1.
            Assert.Equal(new[] { used }, Ids(dao.GetAllRegion(), x => x.Id));
            // A region waybill without blocks is deleted. One with a block throws
            // ApplicationException, and GetAll then still lists used and other.
            dao.DeleteAndCommit(Waybill(Build.RegionInspector).Id);
            Assert.Throws<ApplicationException>(() => new RegionReceiptInvoiceWaybillDAO(Fresh()).DeleteAndCommit(used));
            Assert.Equal(new[] { used, other }, Ids(new RegionReceiptInvoiceWaybillDAO(Fresh()).GetAll(), x => x.Id));
        }

        [Fact]
        public void WaybillGetChildWayBill()
        {
            var s = Build.Subtype("A");
            var x = Build.Inspector(Build.Inspectorate(1));
            var moved = Build.Block(s, "AA", 1, 3);
            // Document 2 of moved is issued. unfit's only document is issued and then set to state
            // 5.
            Build.IssueToInspectorate(moved, 2, 2, x);
            var unfit = Build.Block(s, "BB", 1, 2);
            Build.IssueToInspectorate(unfit, 1, 1, x);
            Build.State(unfit.SpecialDocument.Single(), 5, Build.Day.AddDays(2), x);

            var dao = new RegionReceiptInvoiceWaybillDAO(Fresh());
            // GetChildWayBill is true for moved's waybill and false for unfit's.
            Assert.True(dao.GetChildWayBill(moved.ReceiptInvoiceWaybill.Id));
            Assert.False(dao.GetChildWayBill(unfit.ReceiptInvoiceWaybill.Id));
        }

        [Fact]
        public void WaybillGetAllRegionWithPaging()
        {
            // W1 falls a full day later (24 hours); W2 and W3 fall on the day after Build.Day; W4
            // belongs to inspectorate 1.
            Waybill(Build.RegionInspector, "W1", 24);
            Waybill(Build.RegionInspector, "W2");
            Waybill(Build.RegionInspector, "W3", 15);
            Waybill(Build.Inspector(Build.Inspectorate(1)), "W4");

            // The date filter keeps W2 and W3 (count 2). Sorted by Number descending, page 0 of
            // size 1 gives W3.
            var page = new RegionReceiptInvoiceWaybillWebDAO(Fresh()).GetAllRegionWithPaging(0, 1, "Number DESC", "Id", out var count,
                By("OperationDate", "2026-03-11"), Type("OperationDate", "date"));
            Assert.Equal((2, "W3"), (count, page.Single().Number));
        }
    }
}
