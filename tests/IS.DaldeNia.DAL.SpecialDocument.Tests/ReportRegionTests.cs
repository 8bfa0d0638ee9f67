/*
 * Builds a region history spanning February and March and checks the region-level reports of
 * SpecialDocumentReportDAO for the period From..To. The region inspector holds forms at the store,
 * issues ranges to inspectorates X and Y, and changes states itself. This lets the reports
 * separate the region's own movements from inspectorate ones. Where a write-off type is passed, a
 * write-off act is saved along with the state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.View;
using IS.DaldeNia.Platform.Core.Data;
using Xunit;
using F = IS.DaldeNia.Core.Data.Enums.SpecialDocumentPrintReportEnum;

namespace IS.DaldeNia.DAL.SpecialDocument.Tests
{
    /// <summary>Period 10..20 of March. The region (R) holds AA 1..10 since Feb 23, issued AA1..3 to X on Feb 24 and
    /// wrote off AA10 on Feb 26. In the period it receives BB 1..5 (price 20) on the 12th, issues AA4..5 to X and BB1..2
    /// to Y; on the 13th R transfers AA6, declares AA8 unfit, gives AA9 into production, gives out BB4, and X gives out
    /// AA1, transfers AA4; X writes off AA2 on the 14th, R writes off AA7 on the 15th. R transfers BB5 on the 25th.</summary>
    public class ReportRegionTests : DbTest
    {
        static readonly DateTime From = D(10), To = D(20);
        readonly Inspectorate X;

        public ReportRegionTests()
        {
            X = Build.Inspectorate(1, "X");
            var ix = Build.Inspector(X);
            var iy = Build.Inspector(Build.Inspectorate(2, "Y"));
            var r = Build.RegionInspector;
            var s = Build.Subtype("S");
            // AA1..10 at the default price arrive on Feb 23, before the period.
            var a = Build.Block(s, "AA", 1, 11, D(-5));
            // BB1..5 arrive inside the period on the 12th, at price 20, under waybill number 2.
            var b = Build.Block(s, "BB", 1, 6, D(12), 20, "2");
            Build.IssueToInspectorate(a, 1, 3, ix, D(-4));
            Build.IssueToInspectorate(a, 4, 5, ix, D(12));
            Build.IssueToInspectorate(b, 1, 2, iy, D(12));
            // Records the state, and when act > 0 also saves a one-item write-off act of that type
            // for the same form.
            void St(SpecialDocumentBlock k, int n, long type, int day, Inspector who, long act = 0)
            {
                Build.State(k.SpecialDocument.Single(x => x.Number == n), type, D(day), who);
                if (act > 0)
                    Build.Save(new WriteOffAct { DocumentDate = D(day), OperationDate = D(day), Inspector = who,
                        WriteOffType = Uow.DbSet<WriteOffType>().Find(act), WriteOffItem = { new WriteOffItem { StartNumber = n, EndNumber = n, SpecialDocumentBlock = k } } });
            }
            // AA10's write-off falls on Feb 26, outside the period but inside February for
            // ReportWriteOff.
            St(a, 10, 6, -2, r, 1);
            St(a, 6, 3, 13, r); St(a, 8, 5, 13, r); St(a, 9, 7, 13, r); St(b, 4, 4, 13, r); St(a, 1, 4, 13, ix); St(a, 4, 3, 13, ix);
            // BB5's transfer on the 25th lies after To, so BB5 still counts as remaining.
            St(a, 2, 6, 14, ix, 1); St(a, 7, 6, 15, r, 2); St(b, 5, 3, 25, r);
        }

        /// <summary>
        /// Counts from March 1, so day 0 and below land in February: D(-5) is Feb 23 and D(-2) is
        /// Feb 26.
        /// </summary>
        static DateTime D(int day) => new DateTime(2026, 3, 1).AddDays(day - 1);

        static SpecialDocumentReportDAO Dao => new SpecialDocumentReportDAO(Fresh());

        static string R(IEnumerable<SpecialDocumentReportView> blocks) =>
            string.Join(",", blocks.Select(x => x.Serie + x.Number + "-" + x.EndNumber).OrderBy(x => x));

        [Fact]
        public void GaveReceiptJournalRegionListsRegionAndInspectorateWaybills()
        {
            var r = Dao.ReportGaveReceiptSpecialDocumentJournalRegion(From, To);
            // The first list holds the region's receipt waybills, the second its issues to
            // inspectorates.
            var g = r[0].Single();
            // Count 5 at 20 gives the sum 100, while the run prints the block's end, 6.
            Assert.Equal("BB1-6:5 100 2 " + D(12), $"{g.Serie}{g.StartNumber}-{g.EndNumber}:{g.Count} {g.Sum} {g.WayBillNumber} {g.OperationDate}");
            Assert.Equal(new[] { "AA4-5", "BB1-2" }, r[1].Select(x => $"{x.Serie}{x.StartNumber}-{x.EndNumber}").OrderBy(x => x));
        }

        [Fact]
        public void ReceiptRegionGroupsReceivedBlocks()
        {
            var r = Dao.ReportReceiptSpecialDocumentRegion(From, To).Single().ReceptSpecialDocumentBlock.Single();
            Assert.Equal("BB1-6:5 20 Иванов " + D(12), $"{r.Serie}{r.StartNumberBlock}-{r.EndNumberBlock}:{r.CountFN} {r.Price} {r.InspectorName} {r.WayBillOperationDate}");
        }

        [Fact]
        public void BlockByRegionGivesRemainsReceiptsAndGiven()
        {
            var r = Dao.ReportSpecialDocumentBlockByRegion(From, To).Single();
            // Start remains are AA4..9, because AA1..3 went to X and AA10 was written off in
            // February.
            Assert.Equal("AA4-9", R(r.RemainsOnStartDay));
            Assert.Equal("BB:5", string.Join(",", r.ReceptSpecialDocumentBlock.Select(x => x.Serie + ":" + x.CountFN)));
            // Everything that left the region counts as given: the issues AA4-5 and BB1-2, and
            // AA6..9 and BB4 through transfer, write-off, unfit, production or give-out.
            Assert.Equal("AA4-9,BB1-2,BB4-4", R(r.GaveSpecialDocumentBlock));
            // BB3 and BB5 remain, since BB5's transfer comes after To.
            Assert.Equal("BB3-3,BB5-5", R(r.RemainsOnEndDay));
        }

        [Fact]
        public void MovingOnTypeRegionSumsCountsAndPrices()
        {
            var r = Dao.ReportMovingOnTypeRegion(From, To).Single();
            // The receipt counts EndNumberBlock - StartNumberBlock + 1, and a block stores its documents Start..End-1.
            Assert.Equal((6, 6, 9, 2), (r.RemainsOnStartDay.Value, r.ReceptSpecialDocumentBlock.Value, r.GaveSpecialDocumentBlock.Value, r.RemainsOnEndDay.Value));
            // Start 6 x 10 = 60, receipts 5 x 20 = 100, given 6 x 10 + 3 x 20 = 120, and end 2 x
            // 20 = 40.
            Assert.Equal((60m, 100m, 120m, 40m), (r.RemainsOnStartDayPrice.Value, r.ReceptSpecialDocumentBlockPrice.Value, r.GaveSpecialDocumentBlockPrice.Value, r.RemainsOnEndDayPrice.Value));
        }

        [Fact]
        public void RemainsOnBlockRegionCountsStatesOfThePeriodPerBlock()
        {
            var r = Dao.ReportRemiansOnBlockRegion(From, To).Single().blockList;
            // BB1-2 stay at Y, BB3 and BB5 stay in the region, and BB5's transfer on the 25th is
            // not counted.
            Assert.Equal(new[] { "AA1-11 0 2 3 0 2", "BB1-6 2 0 2 1 0" }, r.Select(x =>
                $"{x.Serie}{x.StartNamberBlock}-{x.EndNumberBlock} {x.RemainsInRegion} {x.GaveToTrandingOrganization} {x.RemainsInAllInspectorates} {x.GaveInAllInspectorates} {x.WriteOff}").OrderBy(x => x));
        }

        [Fact]
        public void RemainsOnTypeRegionSumsBlocks()
        {
            var x = Dao.ReportRemiansOnTypeRegion(From, To).Single();
            // Each field adds the two block rows: 0+2, 2+0, 3+2, 0+1 and 2+0.
            Assert.Equal(("S", 2, 2, 5, 1, 2), (x.Subtype, x.RemainsInRegion.Value, x.GaveToTrandingOrganization.Value, x.RemainsInAllInspectorates.Value, x.GaveInAllInspectorates.Value, x.WriteOff.Value));
        }

        [Fact]
        public void WriteOffListsActItemsOfTheMonth()
        {
            // Takes a Russian month name and a year; each entry shows the inspectorate, the
            // one-form run, the price per form and the reason.
            string W(string month) => string.Join(",", Dao.ReportWriteOff(month, 2026).Select(x => $"{x.InspectorateName} {x.Serie}{x.StartNumber}-{x.EndNumber} {x.PriceOfOne} {x.Reason}"));
            // March holds X's act for AA2 and the region's act for AA7, which is listed under the
            // region's own name.
            Assert.Equal("X AA2-2 10 Утрата,Центральный склад AA7-7 10 Порча", W("Март"));
            // February holds only AA10, written off on Feb 26.
            Assert.Equal("Центральный склад AA10-10 10 Утрата", W("Февраль"));
            // An English month name is rejected with ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => W("March"));
        }

        [Fact]
        public void IssuedWriteOffActByFormAndInspectorate()
        {
            string W(long? insp, F form) => string.Join(",", Dao.ReportIssuedWriteOffAct(insp, From, To, form).Select(x => x.Serie + x.Number).OrderBy(x => x));
            // The inspectorate argument selects all rows (null), the region's own rows (0) or one
            // inspectorate (X.Id); results are compared in that order.
            Assert.Equal(new[] { "AA2,AA7", "AA7", "AA2" }, new long?[] { null, 0, X.Id }.Select(i => W(i, F.FormForIssuedRestsWriteOff)));
            Assert.Equal(new[] { "AA4,AA6", "AA6", "AA4" }, new long?[] { null, 0, X.Id }.Select(i => W(i, F.FormForIssuedTransferToTradingOrganization)));
            // This form takes every state by which a form left, including AA9 given into
            // production, but not the region's issues to inspectorates.
            Assert.Equal(new[] { "AA1,AA2,AA4,AA6,AA7,AA8,AA9,BB4", "AA6,AA7,AA8,AA9,BB4", "AA1,AA2,AA4" }, new long?[] { null, 0, X.Id }.Select(i => W(i, F.FormForWriteOffIssued63)));
            // Same as the previous form, without AA9.
            Assert.Equal(new[] { "AA1,AA2,AA4,AA6,AA7,AA8,BB4", "AA6,AA7,AA8,BB4", "AA1,AA2,AA4" }, new long?[] { null, 0, X.Id }.Select(i => W(i, F.FormForWriteOffIssued23or63)));
            Assert.Equal(new[] { "AA7 Порча", "AA8 Признан непригодным", "AA9 Выдан в производство" },
                Dao.ReportIssuedWriteOffAct(0, From, To, F.FormForWriteOffIssued63).Where(x => x.Serie == "AA" && x.Number > 6).Select(x => x.Serie + x.Number + " " + x.Reason).OrderBy(x => x));
            Assert.Equal("AA2 Утрата", Dao.ReportIssuedWriteOffAct(X.Id, From, To, F.FormForIssuedRestsWriteOff).Select(x => x.Serie + x.Number + " " + x.Reason).Single());
        }
    }
}
