/*
 * Builds one movement history for two inspectorates in the constructor and checks each
 * inspectorate report of SpecialDocumentReportDAO against it for the period From..To. Every test
 * reads through a new DAO over Fresh(), so results come from what the constructor saved. Most
 * assertions flatten report rows into strings of serie, first and end number, so expected values
 * can be read against the class summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.View;
using IS.DaldeNia.Platform.Core.Data;
using Xunit;

namespace IS.DaldeNia.DAL.SpecialDocument.Tests
{
    /// <summary>Period 10..20. X holds AA 1..12 since the 2nd (11..12 cost 20), gave AA1 on the 3rd; in the period it
    /// receives BB 1..5 (BB 6..10 go to Y on the 10th), gives AA2, AA3, transfers AA4, declares AA6 unfit, spoils BB1 and writes it
    /// off; it gives AA7 after the period. Y gives BB6, transfers BB7, writes off BB8.</summary>
    public class ReportInspectorateTests : DbTest
    {
        static readonly DateTime From = D(10), To = D(20);
        readonly Inspectorate X, Y;
        readonly Subtype S;

        public ReportInspectorateTests()
        {
            X = Build.Inspectorate(1);
            Y = Build.Inspectorate(2);
            var ix = Build.Inspector(X);
            var iy = Build.Inspector(Y);
            S = Build.Subtype("S");
            // Blocks built with end 11 hold forms 1..10, as the issue ranges and expected runs
            // such as BB1-5 show.
            var a = Build.Block(S, "AA", 1, 11, D(1));
            var b = Build.Block(S, "BB", 1, 11, D(1));
            Build.IssueToInspectorate(a, 1, 10, ix, D(2));
            // A separate AA block priced 20 supplies AA11..12, so they cost more than AA2..10; the
            // start-of-period sum in the block report checks this.
            Build.IssueToInspectorate(Build.Block(S, "AA", 11, 13, D(1), 20), 11, 12, ix, D(2));
            // BB1..5 reach X on the 12th, inside the period, so they are receipts; BB6..10 reach Y
            // on the 10th, the first day.
            Build.IssueToInspectorate(b, 1, 5, ix, D(12));
            Build.IssueToInspectorate(b, 6, 10, iy, D(10));
            // Looks up form n inside the block and records a state of the given type on the given
            // day by the given inspector.
            void St(SpecialDocumentBlock k, int n, long type, int day, Inspector who) =>
                Build.State(k.SpecialDocument.Single(x => x.Number == n), type, D(day), who);
            St(a, 1, 4, 3, ix); St(a, 2, 4, 13, ix); St(a, 3, 4, 13, ix); St(a, 4, 3, 13, ix); St(a, 6, 5, 13, ix); St(a, 7, 4, 25, ix);
            St(b, 1, 5, 13, ix); St(b, 1, 6, 14, ix); St(b, 6, 4, 13, iy); St(b, 7, 3, 13, iy); St(b, 8, 6, 14, iy);
            // One write-off act per inspectorate on the 14th for one BB form, with the act number
            // equal to the form number: act 1 for BB1 by X, act 8 for BB8 by Y.
            foreach (var (n, who) in new[] { (1, ix), (8, iy) })
            {
                Build.Save(new WriteOffAct { Number = n, DocumentDate = D(14), OperationDate = D(14), Inspector = who,
                    WriteOffType = Uow.DbSet<WriteOffType>().Find(2L), WriteOffItem = { new WriteOffItem { StartNumber = n, EndNumber = n, SpecialDocumentBlock = b } } });
            }
        }

        /// <summary>
        /// All days fall in March 2026, so D(25) lies after To.
        /// </summary>
        static DateTime D(int day) => new DateTime(2026, 3, day);

        static SpecialDocumentReportDAO Dao => new SpecialDocumentReportDAO(Fresh());

        /// <summary>
        /// Sorting the text gives an order-free comparison; as text, AA11-12 sorts before AA2-10.
        /// </summary>
        static string R(IEnumerable<SpecialDocumentReportView> blocks) =>
            string.Join(",", blocks.Select(x => x.Serie + x.Number + "-" + x.EndNumber).OrderBy(x => x));

        [Fact]
        public void GaveReceiptJournalListsWaybillBlocks()
        {
            // Only BB1..5 arrive at X inside the period, so there is one waybill row: count 5, sum
            // 50 at 10 per form, dated the 12th.
            var r = Dao.ReportGaveReceiptSpecialDocumentJournal(X.Id, From, To).Single();
            Assert.Equal("BB1-5:5 50 " + D(12), $"{r.Serie}{r.StartNumber}-{r.EndNumber}:{r.Count} {r.Sum} {r.OperationDate}");
        }

        [Fact]
        public void TransferListsTransferredForms()
        {
            // AA4 is X's only transfer in the period; Y's BB7 is excluded by the inspectorate
            // filter.
            Assert.Equal(new[] { "AA4" }, Dao.ReportSpecialDocumentTransfer(X.Id, From, To).Select(x => x.Serie + x.Number));
        }

        [Fact]
        public void TransferRegionTakesAllInspectorates()
        {
            // Without an inspectorate argument, both transfers of the 13th appear.
            Assert.Equal(new[] { "AA4", "BB7" }, Dao.ReportSpecialDocumentTransferRegion(From, To).Select(x => x.Serie + x.Number).OrderBy(x => x));
        }

        [Fact]
        public void WriteOffListsActItems()
        {
            var r = Dao.ReportWriteOffSpecialDocument(X.Id, From, To).Single();
            // X's single act item is BB1, priced 10, from act 1.
            Assert.Equal("BB1-1:1 10 1", $"{r.Serie}{r.StartNumber}-{r.EndNumber}:{r.Count} {r.Sum} {r.ActNumber}");
        }

        [Fact]
        public void WriteOffRegionTakesAllInspectorates()
        {
            // Each inspectorate wrote off one form, so codes 1 and 2 each appear once.
            Assert.Equal(new[] { 1, 2 }, Dao.ReportWriteOffSpecialDocumentRegion(From, To).Select(x => x.InspectorateCode.Value).OrderBy(x => x));
        }

        [Fact]
        public void BlockReportGivesRemainsReceiptsAndGiven()
        {
            var r = Dao.ReportSpecialDocumentBlockByInspectorate(X.Id, From, To).Single();
            // X starts with AA2..12 because AA1 left on the 3rd, before From; the two AA blocks
            // merge into one run.
            Assert.Equal("AA2-12", R(r.RemainsOnStartDay));
            // Nine forms at 10 plus AA11..12 at 20: 90 + 40 = 130.
            Assert.Equal(130m, r.RemainsOnStartDay[0].Sum);
            Assert.Equal("BB1-5", R(r.ReceptSpecialDocumentBlock));
            // BB1's write-off is carried on the receipt row of the BB run.
            Assert.Equal(1, r.ReceptSpecialDocumentBlock[0].WriteOff);
            // AA6, declared unfit, and AA7, given on the 25th, still count as on hand at the end;
            // BB1 has gone.
            Assert.Equal("AA5-12,BB2-5", R(r.RemainsOnEndDay));
            Assert.Equal(1, r.RemainsOnEndDay.Single(x => x.Serie == "AA").Spoiled);
            // With default arguments, the transfer of AA4 merges into the given run AA2-4, and the
            // spoiled BB1 is listed as given.
            Assert.Equal("AA2-4,BB1-1", R(r.GaveSpecialDocumentBlock));
            Assert.Empty(r.SpoiledSpecialDocumentBlock);
            Assert.Equal((1, 1), (r.RemainsOnEndDaySpoiled.Value, r.RemainsOnEndDayWriteOff.Value));

            // With both extra arguments true, runs split at block boundaries, the transfer AA4
            // stands apart from the given AA2-3, and BB1 moves to the spoiled list.
            r = Dao.ReportSpecialDocumentBlockByInspectorate(X.Id, From, To, true, true).Single();
            Assert.Equal("AA11-12,AA2-10", R(r.RemainsOnStartDay));
            Assert.Equal("AA2-3,AA4-4", R(r.GaveSpecialDocumentBlock));
            Assert.Equal("BB1-1", R(r.SpoiledSpecialDocumentBlock));

            // A null inspectorate folds both inspectorates into one row; Y keeps BB9-10 after
            // giving BB6, transferring BB7 and writing off BB8.
            r = Dao.ReportSpecialDocumentBlockByInspectorate(null, From, To).Single();
            Assert.Equal("AA5-12,BB2-5,BB9-10", R(r.RemainsOnEndDay));
            // Y's write-off of BB8 is counted on the receipt row that starts at BB6.
            Assert.Equal(1, r.ReceptSpecialDocumentBlock.Single(x => x.Number == 6).WriteOff);
        }

        [Fact]
        public void ReceiptReportGivesBlocksWithWaybill()
        {
            var r = Dao.ReportReceiptSpecialDocument(X.Id, From, To).Single().ReceptSpecialDocumentBlock.Single();
            // The waybill of the issue on the 12th carries number 1.
            Assert.Equal("BB1-5 1 " + D(12), $"{r.Serie}{r.Number}-{r.EndNumber} {r.WayBillNumber} {r.WayBillOperationDate}");
        }

        [Fact]
        public void MovingOnTypeSumsCountsAndPrices()
        {
            var r = Dao.ReportMovingOnType(X.Id, From, To).Single();
            // Start 11 is AA2..12, receipts 5 are BB1..5, given 4 is AA2..4 plus BB1, and end 12
            // is AA5..12 plus BB2..5.
            Assert.Equal((11, 5, 4, 12), (r.RemainsOnStartDay.Value, r.ReceptSpecialDocumentBlock.Value, r.GaveSpecialDocumentBlock.Value, r.RemainsOnEndDay.Value));
            // Here each price is the count times 10, so the start price is 110, although the block
            // report sums the same AA2..12 to 130.
            Assert.Equal((110m, 50m, 40m, 120m), (r.RemainsOnStartDayPrice.Value, r.ReceptSpecialDocumentBlockPrice.Value, r.GaveSpecialDocumentBlockPrice.Value, r.RemainsOnEndDayPrice.Value));
        }

        [Fact]
        public void MovingBlockCountsPerBlock()
        {
            // CC 1..2, 5..6 held, 3..4, 7..8 received on the first day, 6..7 given: runs on hand (1..5) and given (6..7) span blocks.
            var c = Build.Block(S, "CC", 1, 9, D(1));
            var i = Build.Inspector(X);
            foreach (var n in new[] { 1, 3, 5, 7 })
            {
                // n % 4 == 1 holds for 1 and 5, so CC1..2 and CC5..6 arrive on the 2nd, and CC3..4
                // and CC7..8 arrive on the 10th, which is From.
                Build.IssueToInspectorate(c, n, n + 1, i, D(n % 4 == 1 ? 2 : 10));
            }

            Build.State(c.SpecialDocument.Single(x => x.Number == 6), 4, D(13), i);
            Build.State(c.SpecialDocument.Single(x => x.Number == 7), 4, D(13), i);
            // Start rows keep one run per issue, while end remains merge CC1..5 across issues and
            // the given CC6..7 spans two issues; CC3-4 and CC7-8 show 2 at start, so arrivals on
            // From count as start remains here.
            var r = Dao.ReportMovingBlock(X.Id, From, To).Single().blockList;
            Assert.Equal(new[] { "AA2-12 11 3 8", "BB1-5 5 1 4", "CC1-2 2 0 0", "CC1-5 0 0 5", "CC3-4 2 0 0", "CC5-6 2 0 0", "CC6-7 0 2 0", "CC7-8 2 0 1" },
                r.Select(x => $"{x.Block.Serie}{x.Block.Number}-{x.Block.EndNumber} {x.RemainsOnStartDay} {x.GaveSpecialDocumentBlock} {x.RemainsOnEndDay}").OrderBy(x => x));
        }

        [Fact]
        public void MovingListsStatesOfPeriod()
        {
            // The count of 11 for X matches its five receipts plus six state changes in the
            // period: AA2, AA3, AA4, AA6 and BB1 twice. AA7's change on the 25th falls outside.
            Assert.Equal(11, Dao.ReportMovingSpecialDocument(X.Id, From, To, null).Count);
            // A subtype id that no form has yields nothing.
            Assert.Empty(Dao.ReportMovingSpecialDocument(X.Id, From, To, S.Id + 1));
            // Y's five receipts and three changes bring the total to 19.
            Assert.Equal(19, Dao.ReportMovingSpecialDocument(null, From, To, null).Count);
        }

        [Fact]
        public void MovingGivenListsGivenOut()
        {
            // The transfer of AA4 counts as given out here; the spoiled BB1 and the unfit AA6 do
            // not.
            Assert.Equal(new[] { "AA2", "AA3", "AA4" }, Dao.ReportMovingSpecialDocumentGiven(X.Id, From, To, null).Select(x => x.Serie + x.Number).OrderBy(x => x));
        }

        [Fact]
        public void InventoryGivesBlocksOnHand()
        {
            // The inventory at To matches the block report's end remains.
            Assert.Equal("AA5-12,BB2-5", R(Dao.GetInventory(X.Id, To)));
        }

        [Fact]
        public void AllFullRemainsCountsEveryInspectorate()
        {
            // There is one row per inspectorate, X then Y, each with one subtype entry. Y shows
            // start 0 and receipts 5 even though BB6..10 arrived on From.
            var r = Dao.ReportAllFullRemiansOnInspectorates(From, To).Select(x => x.Subtype.Single()).Select(x => (x.countStartDate, x.countReceipt, x.countGave, x.count));
            Assert.Equal(new (int?, int?, int?, int?)[] { (11, 5, 4, 12), (0, 5, 3, 2) }, r);
        }

        [Fact]
        public void AllRemainsCountsEveryInspectorate()
        {
            // Only end counts at To: 12 for X and 2 for Y.
            Assert.Equal(new int?[] { 12, 2 }, Dao.ReportAllRemiansOnInspectorates(To).Select(x => x.Subtype.Single().count));
        }
    }
}
