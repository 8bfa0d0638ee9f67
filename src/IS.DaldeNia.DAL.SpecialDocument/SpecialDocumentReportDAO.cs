/*
 * Builds the special-document reports, per inspectorate and for the whole region, from SQL table
 * functions run through the shared unit of work. Most methods widen the dates to whole days and
 * fetch snapshots: the balance before the period, the balance at its end, the receipts and the
 * issued documents. They then group the rows by allowed subtype and collapse consecutive numbers
 * into runs with GetBlockFromListSpecialDocument. Summary methods reuse the table methods
 * (ReportMovingOnType, ReportMovingOnTypeRegion, ReportRemiansOnTypeRegion) and total their counts
 * and prices. Run building writes WriteOff and Spoiled flags onto the queried rows themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Platform.Common;
using IS.DaldeNia.Core.Data.View;
using IS.DaldeNia.Core.Data.Enums;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.DAL.SpecialDocument
{
	/// <summary>
	/// Every query goes through the _unitOfWork inherited from AbstractDAO, and the class declares
	/// no fields of its own, so nothing carries over between report calls.
	/// </summary>
	public class SpecialDocumentReportDAO : AbstractDAO
	{
		/// <summary>
		/// Hands the unit of work to the base class; all methods below read from it as _unitOfWork.
		/// </summary>
		public SpecialDocumentReportDAO(UnitOfWork unitOfWork)
			: base(unitOfWork)
		{
		}

		/// <summary>
		/// Collapses document rows into runs of consecutive numbers in two passes: first one row
		/// per key (subtype, serie, number, inspectorate, plus price when isGroupedByPrice), then
		/// merging of neighbouring numbers. With isUnited false a run must also keep one
		/// StateTypeId. It returns new run objects, but it sets flags on the input rows.
		/// </summary>
		private List<SpecialDocumentReportView> GetBlockFromListSpecialDocument(List<SpecialDocumentReportView> list, bool isUnited = true,  Boolean isGroupedByPrice = false)
		{
			// Holds one row per distinct key, in sorted order. The capacity of 1000 only presizes
			// the list.
			List<SpecialDocumentReportView> blocks = new List<SpecialDocumentReportView>(1000);
			// Each OrderBy is a stable full sort, so the last key wins: the list ends up ordered
			// by InspectorateCode, then Number, then Serie, then Subtype_Id. Ascending numbers
			// within an inspectorate let the second pass grow a run one number at a time, and the
			// caller's own ordering has no effect on it.
			list = list.OrderBy(x => x.Subtype_Id).OrderBy(x => x.Serie).OrderBy(x => x.Number).OrderBy(x => x.InspectorateCode).ToList();
			List<SpecialDocumentReportView> result = new List<SpecialDocumentReportView>();

			foreach (var sd in list)
			{
				// Takes the first row with the same key, so several rows for one document collapse
				// to that first row. A later duplicate finds the same object, which is already in
				// blocks.
				var subtype = list.Where(
					x =>
                    x.Subtype_Id == sd.Subtype_Id && x.Serie == sd.Serie && x.Number == sd.Number
                    && x.InspectorateCode == sd.InspectorateCode && (isGroupedByPrice ? x.Price == sd.Price : true)).First();

				// A key is only added when it is absent, so blocks never holds it twice and
				// SingleOrDefault sees zero or one match. Null means the key is new.
				if (blocks.Where(x => x.Subtype_Id == sd.Subtype_Id && x.Serie == sd.Serie && x.Number == sd.Number && x.InspectorateCode == sd.InspectorateCode
                    && (isGroupedByPrice ? x.Price == sd.Price : true)).SingleOrDefault() == null)
                {
                    // These flags are written onto the caller's row object. Rows passed in
                    // therefore come back with WriteOff or Spoiled set to 1, and a second call on
                    // the same rows sets the same values again.
                    if (subtype.StateTypeId == 6 || subtype.StateTypeId == 1)
                        subtype.WriteOff = 1;

                    if (subtype.StateTypeId == 5)
						subtype.Spoiled = 1;

					blocks.Add(subtype);
				}
			}
			
			// Each deduplicated document either extends a run or starts one. With one subtype,
			// serie and inspectorate, numbers 101, 102, 103 and 105 give 101–103 (102 finds a run
			// ending at 101, and 103 one ending at 102) and 105–105 (no run ends at 104).
			foreach (var sd in blocks)
			{
				SpecialDocumentReportView block = new SpecialDocumentReportView();

				// With isUnited, neighbouring numbers join whatever their state. Without it they
				// must share StateTypeId as well, so 101 in state 4 and 102 in state 6 give two
				// runs.
				if (isUnited)
				{
				    block =
                        result.SingleOrDefault(
				            x =>
				                (x.Subtype_Id == sd.Subtype_Id) && (x.Serie == sd.Serie) &&
				                ((isGroupedByPrice) ? x.Price == sd.Price : true) &&
				                x.EndNumber == (sd.Number - 1) &&
				                x.InspectorateCode == sd.InspectorateCode);
				}
				else 
				{
                    block =
                        result.SingleOrDefault(
                        x =>
                            x.Subtype_Id == sd.Subtype_Id && x.Serie == sd.Serie &&
                            ((isGroupedByPrice) ? x.Price == sd.Price : true) && x.EndNumber == (sd.Number - 1) &&
                            x.InspectorateCode == sd.InspectorateCode && x.StateTypeId == sd.StateTypeId);
				}

				if (block != null)
				{
                    // Moving EndNumber to this number lets Number + 1 match the EndNumber ==
                    // Number - 1 test on the next document.
                    block.EndNumber = sd.Number;
                    // WriteOff and Spoiled on a run count its documents in state 6 or 1 and in
                    // state 5. The run's own StateTypeId stays that of its first document.
                    if (sd.StateTypeId == 6 || sd.StateTypeId == 1)
						block.WriteOff++;	

					if (sd.StateTypeId == 5)
						block.Spoiled++;

                    // Sum adds every document's Price while Price keeps the first one. Without
                    // price grouping, three documents priced 10, 10 and 12 end with Sum 32 and
                    // Price 10.
                    block.Sum = block.Sum + sd.Price;
                }
				else
				{
					// A new run starts and ends at this number. Block, waybill and inspector
					// fields come from this first document and are not updated when later numbers
					// extend the run.
					SpecialDocumentReportView bl = new SpecialDocumentReportView
					{
                        Subtype_Id = sd.Subtype_Id,
                        SubType = sd.SubType,
                        Number = sd.Number,
                        Serie = sd.Serie,
                        EndNumber = sd.Number,
                        Price = sd.Price,
                        StateType = sd.StateType,
                        StateTypeId = sd.StateTypeId,
                        InspectorateCode = sd.InspectorateCode,
                        BlockId = sd.BlockId,
                        StartNumberBlock = sd.StartNumberBlock,
                        WayBill_Id = sd.WayBill_Id,
                        WayBillNumber = sd.WayBillNumber,
                        WayBillOperationDate = sd.WayBillOperationDate,
					    InspectorName = sd.InspectorName
					};
					// Sum gets the first document's price here; later documents add theirs in the
					// branch above.
					bl.Sum += sd.Price;

					if (sd.StateTypeId == 6 || sd.StateTypeId == 1)
						bl.WriteOff = 1;

					if (sd.StateTypeId == 5)
						bl.Spoiled = 1;
					result.Add(bl);
				}
			}

			// The runs are new instances, so callers that change them (GetBlock, GetInventory)
			// leave the queried lists unchanged.
			return result;
		}

		/// <summary>
		/// Receipt journal for one inspectorate, with rows in operation order.
		/// </summary>
		public List<GaveReceiptSpecialDocumentView> ReportGaveReceiptSpecialDocumentJournal(long inspectorate_Id, DateTime startDate, DateTime endDate)
		{

			// Whole-day bounds: startDate's time becomes 00:00:00 and endDate's 23:59:59, so
			// passing the same day twice covers that day. The arguments fill {0}, {1} and {2} as
			// start, end and inspectorate; the fourth function argument is fixed at null.
			List<GaveReceiptSpecialDocumentView> result = _unitOfWork.ExecuteQuery<GaveReceiptSpecialDocumentView>("SELECT * FROM dbo.fnReportSpecialDocumentReceiptInspectorate({0}, {1}, {2}, null) ORDER BY OperationDate ASC ",
                new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0), new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59), inspectorate_Id).ToList();

            return result;
		}

		/// <summary>
		/// Transfer report for one inspectorate over whole days; the fourth function argument is
		/// fixed at 0.
		/// </summary>
		public List<TransferSpecialDocumentView> ReportSpecialDocumentTransfer(long inspectorate_Id, DateTime startDate, DateTime endDate)
		{
		    List<TransferSpecialDocumentView> result =
		        _unitOfWork.ExecuteQuery<TransferSpecialDocumentView>("SELECT * FROM dbo.fnReportSpecialDocumentTransfer({0}, {1}, {2}, 0) ORDER BY OperationDate ASC ", new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0), new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59), inspectorate_Id).
		            ToList();

		    return result;
		}

        /// <summary>
        /// Same function and bounds as ReportSpecialDocumentTransfer, with null passed where the
        /// inspectorate id goes.
        /// </summary>
        public List<TransferSpecialDocumentView> ReportSpecialDocumentTransferRegion(DateTime startDate, DateTime endDate)
        {
            List<TransferSpecialDocumentView> result =
                _unitOfWork.ExecuteQuery<TransferSpecialDocumentView>("SELECT * FROM dbo.fnReportSpecialDocumentTransfer({0}, {1}, {2}, 0) ORDER BY OperationDate ASC ",
                new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0), new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59), null).ToList();

            return result;
        }

        /// <summary>
        /// Write-off report for one inspectorate, with the same whole-day widening and
        /// operation-date order.
        /// </summary>
        public List<WriteOffSpecialDocumentView> ReportWriteOffSpecialDocument(long inspectorate_Id, DateTime startDate,
                                                                               DateTime endDate)
        {
            List<WriteOffSpecialDocumentView> result =
                _unitOfWork.ExecuteQuery<WriteOffSpecialDocumentView>(
                    "SELECT * FROM dbo.fnReportWriteOffSpecialDocument({0}, {1}, {2}) ORDER BY OperationDate ASC ",
                    new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0),
                    new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59), inspectorate_Id).ToList();

            return result;
        }

        /// <summary>
        /// Same query as ReportWriteOffSpecialDocument, with null in the inspectorate position.
        /// </summary>
        public List<WriteOffSpecialDocumentView> ReportWriteOffSpecialDocumentRegion(DateTime startDate, DateTime endDate)
        {
            List<WriteOffSpecialDocumentView> result =
                _unitOfWork.ExecuteQuery<WriteOffSpecialDocumentView>(
                    "SELECT * FROM dbo.fnReportWriteOffSpecialDocument({0}, {1}, {2}) ORDER BY OperationDate ASC ",
                    new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0),
                    new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59), null).ToList();

            return result;
        }

        /// <summary>
        /// Movement table with one row per allowed subtype. Each row holds runs for the opening
        /// balance, receipts, issued documents and the closing balance, plus two plain counts.
        /// isSeparated splits issued runs by state; isGroupedByPrice keeps different prices in
        /// separate runs.
        /// </summary>
        public List<TableForReportMoving> ReportSpecialDocumentBlockByInspectorate(long? inspectorate_Id, DateTime startDate, DateTime endDate, Boolean isSeparated = false, Boolean isGroupedByPrice = false)
		{
		    List<TableForReportMoving> tableForReport = new List<TableForReportMoving>();
		    // The opening balance is the state at the end of the day before startDate, counted
		    // from DateHelper.TaltatorBeginDate. Changes made on startDate itself therefore fall
		    // into the period, not the opening balance.
		    var date = startDate.AddDays(-1);
		    List<SpecialDocumentReportView> onStartDay =
		        _unitOfWork.ExecuteQuery<SpecialDocumentReportView>(
		                "SELECT * FROM dbo.fnReportSpecialDocumentBlockByInspectorate ({0}, {1},{2},0) ORDER BY SubType,Serie,Number",
		                inspectorate_Id,
		                DateHelper.TaltatorBeginDate,
		                new DateTime(date.Year, date.Month, date.Day, 23, 59, 59))
		            .ToList();

		    // The closing balance uses the same lower bound through 23:59:59 of endDate, so this
		    // and onStartDay bracket the period.
		    List<SpecialDocumentReportView> onEndDay =
		        _unitOfWork.ExecuteQuery<SpecialDocumentReportView>(
		                "SELECT * FROM dbo.fnReportSpecialDocumentBlockByInspectorate ({0}, {1},{2},0) ORDER BY SubType,Serie,Number",
		                inspectorate_Id,
		                DateHelper.TaltatorBeginDate,
		                new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59))
		            .ToList();

		    // Subtypes are loaded once in name order; only those with IsAllowedIssue get a row, in
		    // that order.
		    var subtypes = _unitOfWork.DbSet<Subtype>().OrderBy(x => x.Name).ToList();
		    // Same function with the last argument set to 1 and the period's own bounds; this
		    // feeds the receipt runs.
		    List<SpecialDocumentReportView> receptAndWriteOff =
		        _unitOfWork.ExecuteQuery<SpecialDocumentReportView>(
		                "SELECT * FROM dbo.fnReportSpecialDocumentBlockByInspectorate ({0}, {1},{2},1) ORDER BY SubType,Serie,Number",
		                inspectorate_Id,
		                new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0),
		                new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59))
		            .ToList();

		    List<SpecialDocumentReportView> onEndDayAll =
		        _unitOfWork.ExecuteQuery<SpecialDocumentReportView>(
		                "SELECT * FROM dbo.fnReportSpecialDocumentBlockByInspectorate ({0}, {1},{2},0) ORDER BY SubType,Serie,Number",
		                inspectorate_Id, new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0),
		                new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59))
		            .ToList();

		    // Issued documents for the period come from the separate ForGave function.
		    List<SpecialDocumentReportView> gaveOnPeriod =
		        _unitOfWork.ExecuteQuery<SpecialDocumentReportView>(
		                "SELECT * FROM dbo.fnReportSpecialDocumentBlockByInspectorateForGave ({0}, {1},{2}) ORDER BY SubType,Serie,Number",
		                inspectorate_Id,
		                new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0),
		                new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59))
		            .ToList();

		    foreach (Subtype subtype in subtypes.Where(x => x.IsAllowedIssue))
		    {
                TableForReportMoving row = new TableForReportMoving();

                // Copies the argument, so InspectorateId is null when the report was asked for
                // with null.
                row.InspectorateId = inspectorate_Id;
                row.ItemAnaliticCode = subtype.ItemAnaliticCode;
                row.SubtypeName = subtype.Name;
                // Each snapshot is filtered to one subtype first, so runs never span subtypes. The
                // run order comes from the re-sort inside GetBlockFromListSpecialDocument, not
                // from this OrderBy chain.
                row.RemainsOnStartDay = GetBlockFromListSpecialDocument(onStartDay.Where(x => x.Subtype_Id == subtype.Id).OrderBy(x => x.SubType).OrderBy(x => x.Serie).OrderBy(x => x.Number).ToList(), true, isGroupedByPrice);
                row.ReceptSpecialDocumentBlock = GetBlockFromListSpecialDocument(receptAndWriteOff.Where(x => x.Subtype_Id == subtype.Id).OrderBy(x => x.SubType).OrderBy(x => x.Serie).OrderBy(x => x.Number).ToList(), true, isGroupedByPrice);
                row.RemainsOnEndDay = GetBlockFromListSpecialDocument(onEndDay.Where(x => x.Subtype_Id == subtype.Id).OrderBy(x => x.SubType).OrderBy(x => x.Serie).OrderBy(x => x.Number).ToList(), true, isGroupedByPrice);
                row.SubtypeId = subtype.Id;
                // A plain count, not runs: closing-balance rows of this subtype with StateType 4
                // and a ChangeDate on or after the start of startDate. It tests StateType, while
                // the run filters below test StateTypeId.
                row.RemainsOnEndDaySpoiled = onEndDay.Where(x => x.Subtype_Id == subtype.Id
                    && x.ChangeDate >= new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0)
                    && x.StateType == 4).Count();
                // Counts issued-in-period rows of this subtype with StateType 5 and stores the
                // count as RemainsOnEndDayWriteOff.
                row.RemainsOnEndDayWriteOff = gaveOnPeriod.Where(x => x.Subtype_Id == subtype.Id
                    && x.StateType == 5).Count();

                if (isSeparated)
			    {
			        // With isUnited false a run breaks where the state changes, so each run has
			        // one StateTypeId and can be filtered: states 4, 3 and 7 go to the issued
			        // list, state 6 to the spoiled list. The same input is run-built twice, and
			        // the second call only repeats the flag writes.
			        row.GaveSpecialDocumentBlock = GetBlockFromListSpecialDocument(gaveOnPeriod.Where(x => x.Subtype_Id == subtype.Id).OrderBy(x => x.SubType).OrderBy(x => x.Serie).OrderBy(x => x.Number).ToList(), false, isGroupedByPrice).Where(x => x.StateTypeId == 4 || x.StateTypeId == 3 || x.StateTypeId == 7).ToList();
			        row.SpoiledSpecialDocumentBlock = GetBlockFromListSpecialDocument(gaveOnPeriod.Where(x => x.Subtype_Id == subtype.Id).OrderBy(x => x.SubType).OrderBy(x => x.Serie).OrderBy(x => x.Number).ToList(), false, isGroupedByPrice).Where(x => x.StateTypeId == 6).ToList();
                }
				else
                {
                    // Issued runs here mix states. The spoiled list is set to an empty list, not
                    // null, so totals over it stay zero.
                    row.GaveSpecialDocumentBlock = GetBlockFromListSpecialDocument(gaveOnPeriod.Where(x => x.Subtype_Id == subtype.Id).OrderBy(x => x.SubType).OrderBy(x => x.Serie).OrderBy(x => x.Number).ToList(), true, isGroupedByPrice);
                    row.SpoiledSpecialDocumentBlock = new List<SpecialDocumentReportView>();
                }
				
                tableForReport.Add(row);
			}
            return tableForReport;
		}

        /// <summary>
        /// Receipt-only table per allowed subtype. Runs are built without price grouping and then
        /// ordered by waybill date.
        /// </summary>
        public List<TableForReportMoving> ReportReceiptSpecialDocument(long? inspectorate_Id, DateTime startDate, DateTime endDate)
        {
            List<TableForReportMoving> tableForReport = new List<TableForReportMoving>();
            var subtypes = _unitOfWork.DbSet<Subtype>().OrderBy(x => x.Name).ToList();
            List<SpecialDocumentReportView> receptAndWriteOff = _unitOfWork.ExecuteQuery<SpecialDocumentReportView>("SELECT * FROM dbo.fnReportSpecialDocumentBlockByInspectorate ({0}, {1},{2},1) ORDER BY SubType,Serie,Number",
                inspectorate_Id, new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0), new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59)).ToList();

            foreach (Subtype subtype in subtypes.Where(x => x.IsAllowedIssue))
            {
                TableForReportMoving row = new TableForReportMoving();

                row.ItemAnaliticCode = subtype.ItemAnaliticCode;
                row.SubtypeName = subtype.Name;

                row.ReceptSpecialDocumentBlock = GetBlockFromListSpecialDocument(receptAndWriteOff.Where(x => x.Subtype_Id == subtype.Id).OrderBy(x => x.SubType).OrderBy(x => x.Serie).OrderBy(x => x.Number).ToList(), true, false); ;
                row.SubtypeId = subtype.Id;

                // The comparison reads WayBillOperationDate.Value, so a run with a null waybill
                // date makes the sort throw InvalidOperationException. List.Sort is not stable, so
                // runs with equal dates may come out in any order.
                row.ReceptSpecialDocumentBlock.Sort((item1, item2) => item1.WayBillOperationDate.Value.CompareTo(item2.WayBillOperationDate.Value));

                 tableForReport.Add(row);
            }

            return tableForReport;
        }

        /// <summary>
        /// Region receipt table. Rows arrive already grouped by SQL and are not run-built.
        /// </summary>
        public List<TableForReportMoving> ReportReceiptSpecialDocumentRegion(DateTime startDate, DateTime endDate)
        {
            List<TableForReportMoving> tableForReport = new List<TableForReportMoving>();
            
            var subtypes = _unitOfWork.DbSet<Subtype>().OrderBy(x => x.Name).ToList();
            // SQL groups by serie, subtype, block bounds, block, price, inspector and waybill
            // date, and CountFN is each group's document count. One block received on two waybill
            // dates therefore gives two rows.
            List<SpecialDocumentReportView> receptAndWriteOff = _unitOfWork.ExecuteQuery<SpecialDocumentReportView>("Select   Subtype_Id,Subtype,Serie,StartNumberBlock,EndNumberBlock,Count(SubType_id) as CountFN,BlockId,Price,InspectorName,WayBillOperationDate  from [fnReportSpecialDocumentBlockByRegion2]({0}, {1},1) Group by Serie,Subtype_Id,Subtype,StartNumberBlock,EndNumberBlock,BlockId,Price,InspectorName,WayBillOperationDate ",
                        new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0), new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59)).ToList();

            foreach (Subtype subtype in subtypes.Where(x => x.IsAllowedIssue))
            {
                TableForReportMoving row = new TableForReportMoving();

                row.ItemAnaliticCode = subtype.ItemAnaliticCode;
                row.SubtypeName = subtype.Name;

                // The grouped rows are used as returned, apart from the subtype filter; the date
                // sort below decides their final order.
                row.ReceptSpecialDocumentBlock = receptAndWriteOff.Where(x => x.Subtype_Id == subtype.Id).OrderBy(x => x.SubType).OrderBy(x => x.Serie).OrderBy(x => x.Number).ToList();
                row.SubtypeId = subtype.Id;

                // Same null rule as the per-inspectorate version: a row without
                // WayBillOperationDate makes the sort throw.
                row.ReceptSpecialDocumentBlock.Sort((item1, item2) => item1.WayBillOperationDate.Value.CompareTo(item2.WayBillOperationDate.Value));

                tableForReport.Add(row);
            }

            return tableForReport;
        }

        /// <summary>
        /// Quantity and money totals per allowed subtype, taken from
        /// ReportSpecialDocumentBlockByInspectorate.
        /// </summary>
        public List<MovingOnType> ReportMovingOnType(long inspectorate_Id, DateTime startDate, DateTime endDate)
		{
			List<MovingOnType> listExpand = new List<MovingOnType>();
			// Uses that method's defaults: issued runs are united and no price grouping applies.
			List<TableForReportMoving> tableForReport = ReportSpecialDocumentBlockByInspectorate(inspectorate_Id, startDate, endDate);

			foreach (Subtype subtype in _unitOfWork.DbSet<Subtype>().Where(x => x.IsAllowedIssue).OrderBy(x => x.Name).ToList())
			{
				MovingOnType itemMoving = new MovingOnType();

				itemMoving.SubtypeName = subtype.Name;

				// The table has one row per allowed subtype, so the Where picks that row and the
				// outer Sum just unwraps it. The inner Sum adds Count over the runs.
				itemMoving.RemainsOnStartDay = tableForReport.Where(x => x.SubtypeId == subtype.Id).Sum(x => x.RemainsOnStartDay.Sum(r => r.Count));

                itemMoving.ReceptSpecialDocumentBlock = tableForReport.Where(x => x.SubtypeId == subtype.Id).Sum(x => x.ReceptSpecialDocumentBlock.Sum(r => r.Count));            

				itemMoving.GaveSpecialDocumentBlock = tableForReport.Where(x => x.SubtypeId == subtype.Id).Sum(x => x.GaveSpecialDocumentBlock.Sum(r => r.Count));
				itemMoving.RemainsOnEndDay = tableForReport.Where(x => x.SubtypeId == subtype.Id).Sum(x => x.RemainsOnEndDay.Sum(r => r.Count));

                // Money totals are Price times Count per run. Without price grouping, Price is the
                // price of the run's first document.
                itemMoving.RemainsOnStartDayPrice = tableForReport.Where(x => x.SubtypeId == subtype.Id).Sum(x => x.RemainsOnStartDay.Sum(r => r.Price * r.Count));

                itemMoving.RemainsOnEndDayPrice = tableForReport.Where(x => x.SubtypeId == subtype.Id).Sum(x => x.RemainsOnEndDay.Sum(r => r.Price * r.Count));

                itemMoving.GaveSpecialDocumentBlockPrice = tableForReport.Where(x => x.SubtypeId == subtype.Id).Sum(x => x.GaveSpecialDocumentBlock.Sum(r => r.Price * r.Count));

                itemMoving.ReceptSpecialDocumentBlockPrice = tableForReport.Where(x => x.SubtypeId == subtype.Id).Sum(x => x.ReceptSpecialDocumentBlock.Sum(r => r.Price * r.Count));

                listExpand.Add(itemMoving);
			}

			return listExpand;
		}

        /// <summary>
        /// Document movement list, passed straight through from SQL. Null inspectorate or subtype
        /// ids are forwarded to the function as they are.
        /// </summary>
        public List<SpecialDocumentView> ReportMovingSpecialDocument(long? inspectorate_Id, DateTime startDate, DateTime endDate, long? subtype_Id)
        {
            // DateHelper.StartOfDay and EndOfDay give the day bounds; rows come back in ChangeDate
            // order.
            return
                _unitOfWork.ExecuteQuery<SpecialDocumentView>(
                    "SELECT * FROM dbo.[fnReportSpecialDocumentMoving]({0},{1},{2},{3}) ORDER BY ChangeDate",
                    inspectorate_Id, DateHelper.StartOfDay(startDate), DateHelper.EndOfDay(endDate), subtype_Id).ToList();
        }

        /// <summary>
        /// Same shape as ReportMovingSpecialDocument against the issued-documents function.
        /// </summary>
        public List<SpecialDocumentView> ReportMovingSpecialDocumentGiven(long? inspectorate_Id, DateTime startDate, DateTime endDate, long? subtype_Id)
        {
            return
                 _unitOfWork.ExecuteQuery<SpecialDocumentView>(
                    "SELECT * FROM dbo.[fnReportSpecialDocumentGiven]({0},{1},{2},{3}) ORDER BY ChangeDate",
                    inspectorate_Id, DateHelper.StartOfDay(startDate), DateHelper.EndOfDay(endDate), subtype_Id).ToList();
        }

        /// <summary>
        /// Block-level movement per allowed subtype: four snapshots fetched once, then merged per
        /// subtype by GetBlock.
        /// </summary>
        public List<MovingOnBlock> ReportMovingBlock(long inspectorate_Id, DateTime startDate, DateTime endDate)
		{
			List<MovingOnBlock> listExpand = new List<MovingOnBlock>();

			// The opening balance ends at DateHelper.EndOfDay of the day before startDate; the
			// other three queries begin at 00:00:00 of startDate.
			List<SpecialDocumentReportView> onStartDay = _unitOfWork.ExecuteQuery<SpecialDocumentReportView>("SELECT * FROM dbo.fnReportSpecialDocumentBlockByInspectorate ({0}, {1},{2},0) ORDER BY SubType,Serie,Number",
                inspectorate_Id, DateHelper.TaltatorBeginDate, DateHelper.EndOfDay(startDate.AddDays(-1))).ToList();
			List<SpecialDocumentReportView> onEndDay = _unitOfWork.ExecuteQuery<SpecialDocumentReportView>("SELECT * FROM dbo.fnReportSpecialDocumentBlockByInspectorate ({0}, {1},{2},0) ORDER BY SubType,Serie,Number",
                inspectorate_Id, DateHelper.TaltatorBeginDate, new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59)).ToList();
			List<SpecialDocumentReportView> gaveOnPeriod = _unitOfWork.ExecuteQuery<SpecialDocumentReportView>("SELECT * FROM dbo.fnReportSpecialDocumentBlockByInspectorateForGave ({0}, {1},{2}) ORDER BY SubType,Serie,Number",
                inspectorate_Id, new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0), new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59)).ToList();
			List<SpecialDocumentReportView> receptAndWriteOff = _unitOfWork.ExecuteQuery<SpecialDocumentReportView>("SELECT * FROM dbo.fnReportSpecialDocumentBlockByInspectorate ({0}, {1},{2},1) ORDER BY SubType,Serie,Number",
                inspectorate_Id, new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0), new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59)).ToList();

            // All subtypes are loaded in name order, and the IsAllowedIssue filter runs in memory
            // afterwards.
            foreach (Subtype subtype in _unitOfWork.DbSet<Subtype>().OrderBy(x => x.Name).ToList().Where(x => x.IsAllowedIssue))
			{
				MovingOnBlock itemMoving = new MovingOnBlock();

				itemMoving.Subtype = subtype.Name;

				// Arguments are passed as start, end, issued, receipt to match GetBlock's
				// parameter order, although GetBlock handles receipts second.
				itemMoving.blockList = GetBlock(
					onStartDay.Where(x => x.Subtype_Id == subtype.Id).ToList(), 
					onEndDay.Where(x => x.Subtype_Id == subtype.Id).ToList(), 
					gaveOnPeriod.Where(x => x.Subtype_Id == subtype.Id).ToList(), 
					receptAndWriteOff.Where(x => x.Subtype_Id == subtype.Id).ToList());

				listExpand.Add(itemMoving);
			}

			return listExpand;
		}

		/// <summary>
		/// Merges four run lists into MovingOnBlockItem entries. An entry's range is that of the
		/// run that created it, and later runs lying wholly inside that range add to one of its
		/// counters.
		/// </summary>
		private List<MovingOnBlockItem> GetBlock(List<SpecialDocumentReportView> listOnStartDay, List<SpecialDocumentReportView> listOnEndDay, List<SpecialDocumentReportView> listGave, List<SpecialDocumentReportView> listReceipt)
		{
			List<MovingOnBlockItem> result = new List<MovingOnBlockItem>();

			// Opening-balance runs seed the result, each with only RemainsOnStartDay set.
			foreach (SpecialDocumentReportView item in GetBlockFromListSpecialDocument(listOnStartDay, true, false))
			{
				MovingOnBlockItem res = new MovingOnBlockItem();

				res.Block = item;
				// Block is the run object itself, so this writes to the run. The fallback to
				// Number applies only when EndNumber is null.
				res.Block.EndNumber = item.EndNumber ?? item.Number;
				res.GaveSpecialDocumentBlock = 0;
				res.RemainsOnEndDay = 0;
				res.RemainsOnStartDay = res.Block.Count;

				result.Add(res);
			}

			foreach (SpecialDocumentReportView item in GetBlockFromListSpecialDocument(listReceipt, true, false))
			{
                // Finds the entry of the same Serie and SubType whose range fully contains this
                // run. SingleOrDefault gives null when none matches, and IndexOf(null) then
                // returns -1 because no entry is null; two matching entries make SingleOrDefault
                // throw. For example, entry 101–150 contains 120–130 but not 140–160, which
                // becomes its own entry.
                int block = result.IndexOf(result.SingleOrDefault(
                    x =>
                        x.Block.Serie == item.Serie
                        && x.Block.SubType == item.SubType
                        && (x.Block.Number <= item.Number && x.Block.EndNumber >= item.EndNumber)));

                if (block != -1)
				{
					MovingOnBlockItem blockItem = result.ElementAt(block);

					// A receipt run inside a known range adds its Count to that entry's
					// RemainsOnStartDay.
					blockItem.RemainsOnStartDay = blockItem.RemainsOnStartDay + item.Count;
				}
				else
				{
                    // A receipt run with no containing entry starts one with its Count in
                    // RemainsOnStartDay; later closing and issued runs can then fall inside its
                    // range.
                    MovingOnBlockItem res = new MovingOnBlockItem();

                    res.Block = item;
                    res.Block.EndNumber = item.EndNumber ?? item.Number;
                    res.GaveSpecialDocumentBlock = 0;
                    res.RemainsOnEndDay = 0;
                    res.RemainsOnStartDay = res.Block.Count;

                    result.Add(res);
				}
			}

			// Closing-balance runs add to RemainsOnEndDay of the containing entry, or start an
			// entry holding only that value.
			foreach (SpecialDocumentReportView item in GetBlockFromListSpecialDocument(listOnEndDay, true, false))
			{
                int block = result.IndexOf(result.SingleOrDefault(
                    x =>
                        x.Block.Serie == item.Serie
                        && x.Block.SubType == item.SubType
                        && (x.Block.Number <= item.Number && x.Block.EndNumber >= item.EndNumber)));

                if (block != -1)
				{
					MovingOnBlockItem blockItem = result.ElementAt(block);

					blockItem.RemainsOnEndDay = blockItem.RemainsOnEndDay + item.Count;
				}
				else
				{
                    MovingOnBlockItem res = new MovingOnBlockItem();

                    res.Block = item;
                    res.Block.EndNumber = item.EndNumber ?? item.Number;
                    res.GaveSpecialDocumentBlock = 0;
                    res.RemainsOnEndDay = res.Block.Count;
                    res.RemainsOnStartDay = 0;

					result.Add(res);
				}
			}

			// Issued runs add to GaveSpecialDocumentBlock in the same way. An entry's range never
			// grows, so containment is always checked against the run that first created it.
			foreach (SpecialDocumentReportView item in GetBlockFromListSpecialDocument(listGave, true, false))
			{

                int block = result.IndexOf(result.SingleOrDefault(
                    x =>
                        x.Block.Serie == item.Serie
                        && x.Block.SubType == item.SubType
                        && (x.Block.Number <= item.Number && x.Block.EndNumber >= item.EndNumber)));

                if (block != -1)
				{
					MovingOnBlockItem blockItem = result.ElementAt(block);

					blockItem.GaveSpecialDocumentBlock = blockItem.GaveSpecialDocumentBlock + item.Count;
				}
				else
				{
                    MovingOnBlockItem res = new MovingOnBlockItem();

                    res.Block = item;
                    res.Block.EndNumber = item.EndNumber ?? item.Number;
                    res.GaveSpecialDocumentBlock = res.Block.Count;
                    res.RemainsOnEndDay = 0;
                    res.RemainsOnStartDay = 0;

					result.Add(res);
				}
			}

			return result;
		}

		/// <summary>
		/// Inventory at endDate: the balance runs of every allowed subtype, relabelled with the
		/// printable subtype name.
		/// </summary>
		public List<SpecialDocumentReportView> GetInventory(long inspectorate_Id, DateTime endDate)
		{
			List<SpecialDocumentReportView> result = new List<SpecialDocumentReportView>();


            // The upper bound is 23:59:00 of endDate, not 23:59:59, so changes stamped in that
            // day's last minute are left out.
            List<SpecialDocumentReportView> receptAndWriteOff = _unitOfWork.ExecuteQuery<SpecialDocumentReportView>("SELECT * FROM dbo.fnReportSpecialDocumentBlockByInspectorate ({0}, {1},{2},0) ORDER BY SubType,Serie,Number",
                inspectorate_Id, DateHelper.TaltatorBeginDate, new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 0)).ToList();

            // Subtypes are not ordered here; the final sort sets the order.
            foreach (Subtype subtype in _unitOfWork.DbSet<Subtype>().Where(x => x.IsAllowedIssue == true).ToList())
			{
                List<SpecialDocumentReportView> subtypeResult = GetBlockFromListSpecialDocument(receptAndWriteOff.Where(x => x.Subtype_Id == subtype.Id).ToList(), true, false);

				foreach (SpecialDocumentReportView item in subtypeResult)
				{
					// Overwrites SubType on the run objects only, not on the queried rows.
					item.SubType = subtype.NameForPrintFull;
				}

				result.AddRange(subtypeResult);
			}

            // Chained stable sorts put the last key first: the result is ordered by SubType, then
            // Serie, then Number.
            return result.OrderBy(x => x.Number).OrderBy(x => x.Serie).OrderBy(x => x.SubType).ToList();
		}

        /// <summary>
        /// Counts for every inspectorate whose Code is not 0. Each one costs four queries (opening,
        /// closing, receipts, issued), and only the summed run Count per subtype is kept.
        /// </summary>
        public List<AllRemiansWithAllInspectorate> ReportAllFullRemiansOnInspectorates(DateTime startDate, DateTime endDate)
        {
            // s1 is startDate at midnight; the opening balance ends at EndOfDay of the day before.
            DateTime s1 = new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0);

            List<AllRemiansWithAllInspectorate> result = new List<AllRemiansWithAllInspectorate>();

            List<Subtype> subs = _unitOfWork.DbSet<Subtype>().Where(x => x.IsAllowedIssue).OrderBy(x => x.Name).ToList();

            foreach (Inspectorate insp in _unitOfWork.DbSet<Inspectorate>().Where(x => x.Code != 0).ToList())
            {
                List<SpecialDocumentReportView> onStartDay =
                    _unitOfWork.ExecuteQuery<SpecialDocumentReportView>(
                            "SELECT * FROM dbo.fnReportSpecialDocumentBlockByInspectorate ({0}, {1},{2},0) ORDER BY SubType,Serie,Number",
                            insp.Id, DateHelper.TaltatorBeginDate,
                            DateHelper.EndOfDay(s1.AddDays(-1)))
                        .ToList();

                List<SpecialDocumentReportView> onEndDay =
                    _unitOfWork.ExecuteQuery<SpecialDocumentReportView>(
                            "SELECT * FROM dbo.fnReportSpecialDocumentBlockByInspectorate ({0}, {1},{2},0) ORDER BY SubType,Serie,Number",
                            insp.Id, DateHelper.TaltatorBeginDate,
                            new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59))
                        .ToList();

                List<SpecialDocumentReportView> receptAndWriteOff =
                    _unitOfWork.ExecuteQuery<SpecialDocumentReportView>(
                            "SELECT * FROM dbo.fnReportSpecialDocumentBlockByInspectorate ({0}, {1},{2},1) ORDER BY SubType,Serie,Number",
                            insp.Id,
                            new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0),
                            new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59))
                        .ToList();

                List<SpecialDocumentReportView> gaveOnPeriod =
                    _unitOfWork.ExecuteQuery<SpecialDocumentReportView>(
                            "SELECT * FROM dbo.fnReportSpecialDocumentBlockByInspectorateForGave ({0}, {1},{2}) ORDER BY SubType,Serie,Number",
                            insp.Id,
                            new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0),
                            new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59))
                        .ToList();

                AllRemiansWithAllInspectorate inspe = new AllRemiansWithAllInspectorate();

                inspe.Name = insp.Name;
                inspe.Subtype = new List<AllRemians>();

                foreach (Subtype subtype in subs)
                {
                    AllRemians sub = new AllRemians();
                    sub.Subtype = subtype.Name;

                    // Uses the defaults: united runs, no price grouping.
                    sub.count = GetBlockFromListSpecialDocument(
                        onEndDay.Where(x => x.Subtype_Id == subtype.Id).ToList()).Sum(x => x.Count);

                    sub.countStartDate = GetBlockFromListSpecialDocument(
                        onStartDay.Where(x => x.Subtype_Id == subtype.Id).OrderBy(x => x.SubType).OrderBy(
                            x => x.Serie).OrderBy(x => x.Number)
                            .ToList()).Sum(
                                x => x.Count);

                    sub.countReceipt = GetBlockFromListSpecialDocument(
                        receptAndWriteOff.Where(x => x.Subtype_Id == subtype.Id).OrderBy(x => x.SubType).OrderBy(
                            x => x.Serie).OrderBy(x => x.Number)
                            .ToList()).Sum(
                                x => x.Count);

                    sub.countGave = GetBlockFromListSpecialDocument(gaveOnPeriod.Where(x => x.Subtype_Id == subtype.Id).OrderBy(x => x.SubType).OrderBy(x => x.Serie).OrderBy(x => x.Number).ToList()).Sum(x => x.Count);

                    inspe.Subtype.Add(sub);
                }

                result.Add(inspe);
            }

            return result;
        }

        /// <summary>
        /// Closing balance only, with one query per inspectorate whose Code is not 0, through
        /// 23:59:00 of endDate.
        /// </summary>
        public List<AllRemiansWithAllInspectorate> ReportAllRemiansOnInspectorates(DateTime endDate)
        {
            List<AllRemiansWithAllInspectorate> result = new List<AllRemiansWithAllInspectorate>();

            List<Subtype> subs = _unitOfWork.DbSet<Subtype>().Where(x => x.IsAllowedIssue).OrderBy(x => x.Name).ToList();

            foreach (Inspectorate insp in _unitOfWork.DbSet<Inspectorate>().Where(x => x.Code != 0).ToList())
            {
                List<SpecialDocumentReportView> receptAndWriteOff =
                    _unitOfWork.ExecuteQuery<SpecialDocumentReportView>(
                            "SELECT * FROM dbo.fnReportSpecialDocumentBlockByInspectorate ({0}, {1},{2},0) ORDER BY SubType,Serie,Number",
                            insp.Id, DateHelper.TaltatorBeginDate,
                            new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 0))
                        .ToList();

                AllRemiansWithAllInspectorate inspe = new AllRemiansWithAllInspectorate();

                inspe.Name = insp.Name;
                inspe.Subtype = new List<AllRemians>();

                foreach (Subtype subtype in subs)
                {
                    AllRemians sub = new AllRemians();
                    sub.Subtype = subtype.Name;

                    // Summed Count of this subtype's united runs for the inspectorate.
                    sub.count = GetBlockFromListSpecialDocument(
                        receptAndWriteOff.Where(x => x.Subtype_Id == subtype.Id).ToList()).Sum(x => x.Count);

                    inspe.Subtype.Add(sub);
                }

                result.Add(inspe);
            }

            return result;
        }

		/// <summary>
		/// Maps each row to one view spanning its whole block: Number and EndNumber come from
		/// StartNumberBlock and EndNumberBlock, and Sum from the row's Price. Rows are not merged,
		/// so two rows of one block give two views.
		/// </summary>
		private List<SpecialDocumentReportView> GetChildBlockCountFromListSpecialDocument(List<SpecialDocumentReportView> list)
		{
			List<SpecialDocumentReportView> blocks = new List<SpecialDocumentReportView>();

			foreach (var sd in list)
			{
                SpecialDocumentReportView bl = new SpecialDocumentReportView
                {
                    SubType = sd.SubType,
                    Number = sd.StartNumberBlock,
                    Serie = sd.Serie,
                    EndNumberBlock = sd.EndNumberBlock,
                    StartNumberBlock = sd.StartNumberBlock,
                    EndNumber = sd.EndNumberBlock,
                    Price = sd.Price,
                };
                bl.Sum += sd.Price;

			    blocks.Add(bl);
			}
			return blocks;
		}

        /// <summary>
        /// Returns exactly two lists in fixed order: index 0 from the region receipt function,
        /// index 1 from the inspectorate receipt function with null inspectorate and 0. Callers
        /// read them by position.
        /// </summary>
        public List<List<GaveReceiptSpecialDocumentView>> ReportGaveReceiptSpecialDocumentJournalRegion(DateTime startDate, DateTime endDate)
        {

            List<GaveReceiptSpecialDocumentView> resultSpoiled = _unitOfWork.ExecuteQuery<GaveReceiptSpecialDocumentView>("SELECT * FROM dbo.fnReportSpecialDocumentReceiptRegion({0}, {1}) ORDER BY OperationDate ASC ",
                new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0), new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59)).ToList();

            List<GaveReceiptSpecialDocumentView> resultGave = _unitOfWork.ExecuteQuery<GaveReceiptSpecialDocumentView>("SELECT * FROM dbo.fnReportSpecialDocumentReceiptInspectorate({0}, {1}, null, 0) ORDER BY OperationDate ASC ",
                new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0), new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59)).ToList();


            return new List<List<GaveReceiptSpecialDocumentView>>{resultSpoiled, resultGave};
        }

        /// <summary>
        /// Region movement table per allowed subtype, built from the region functions with explicit
        /// column lists. Receipts stay as grouped rows; the other three snapshots are run-built.
        /// </summary>
        public List<TableForReportMoving> ReportSpecialDocumentBlockByRegion(DateTime startDate, DateTime endDate)
		{
			List<TableForReportMoving> tableForReport = new List<TableForReportMoving>();

			var subtypes = _unitOfWork.DbSet<Subtype>().OrderBy(x => x.Name).Where(x => x.IsAllowedIssue).ToList();
			var statetypes = _unitOfWork.DbSet<SpecialDocumentStateType>().ToList();


			var dateYest = startDate.AddDays(-1);
			// Opening balance from DateHelper.TaltatorBeginDate through the end of the day before
			// startDate.
			List<SpecialDocumentReportView> onStartDay = _unitOfWork.ExecuteQuery<SpecialDocumentReportView>("Select   Subtype_Id,Subtype,Serie,StartNumberBlock,SubType_id,EndNumberBlock,BlockId,Price,number from [fnReportSpecialDocumentBlockByRegion2]({0}, {1},0)",
                DateHelper.TaltatorBeginDate, new DateTime(dateYest.Year, dateYest.Month, dateYest.Day, 23, 59, 59)).ToList();

			List<SpecialDocumentReportView> onEndDay = _unitOfWork.ExecuteQuery<SpecialDocumentReportView>("Select   Subtype_Id,Subtype,Serie,StartNumberBlock,EndNumberBlock,SubType_id,BlockId,Price,number   from [fnReportSpecialDocumentBlockByRegion2]({0}, {1},0)",
                DateHelper.TaltatorBeginDate, new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59)).ToList();

			// Receipts are grouped per block, with CountFN as the document count of each group.
			List<SpecialDocumentReportView> receptAndWriteOff = _unitOfWork.ExecuteQuery<SpecialDocumentReportView>("Select   Subtype_Id,Subtype,Serie,StartNumberBlock,EndNumberBlock,Count(SubType_id) as CountFN,BlockId,Price  from [fnReportSpecialDocumentBlockByRegion2]({0}, {1},1) Group by Serie,Subtype_Id,Subtype,StartNumberBlock,EndNumberBlock,BlockId,Price ",
                new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0), new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59)).ToList();

			// Issued documents in the period; this selects StateType but no StateTypeId.
			List<SpecialDocumentReportView> gaveOnPeriod = _unitOfWork.ExecuteQuery<SpecialDocumentReportView>("Select   Subtype_Id,SubType,Serie,StartNumberBlock,EndNumberBlock,Number,StateType,Price  from [fnReportSpecialDocumentBlockByRegionForGave]({0}, {1}) ",
                new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0), new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59)).ToList();

			foreach (Subtype subtype in subtypes)
			{
				TableForReportMoving row = new TableForReportMoving();

				row.SubtypeName = subtype.Name;
				row.ItemAnaliticCode = subtype.ItemAnaliticCode;

				// AsParallel().Where without AsOrdered may return rows in any order. The three
				// run-built lists are re-sorted inside GetBlockFromListSpecialDocument, while
				// ReceptSpecialDocumentBlock keeps whatever order the parallel filter produced.
				row.RemainsOnStartDay = GetBlockFromListSpecialDocument(onStartDay.AsParallel().Where(x => x.Subtype_Id == subtype.Id).ToList(), true, false);
				row.ReceptSpecialDocumentBlock = (receptAndWriteOff.AsParallel().Where(x => x.Subtype_Id == subtype.Id).ToList());
				row.GaveSpecialDocumentBlock = GetBlockFromListSpecialDocument(gaveOnPeriod.AsParallel().Where(x => x.Subtype_Id == subtype.Id).ToList(), true, false);
				row.RemainsOnEndDay = GetBlockFromListSpecialDocument(onEndDay.AsParallel().Where(x => x.Subtype_Id == subtype.Id).ToList(), true, false);
				row.SubtypeId = subtype.Id;
				tableForReport.Add(row);
			}

			return tableForReport;
		}

		public List<MovingOnType> ReportMovingOnTypeRegion(DateTime startDate, DateTime endDate)
		{
			List<MovingOnType> listExpand = new List<MovingOnType>(100);
			var subtypes = _unitOfWork.DbSet<Subtype>().OrderBy(x => x.Name).Where(x => x.IsAllowedIssue).ToList();
			// The region table is built after the subtypes are loaded, with the same filter and
			// order, so each subtype matches one table row.
			List<TableForReportMoving> tableForReport = ReportSpecialDocumentBlockByRegion(startDate, endDate);

			foreach (Subtype subtype in subtypes)
			{
				// Quantities and money are counted differently. Receipt quantity is the block span
				// EndNumberBlock − StartNumberBlock + 1 (block 1–50 counts 50), while receipt
				// money is Price * CountFN. Issued quantity is EndNumber − Number + 1 per run
				// (101–110 counts 10), while issued money uses Price * Count.
				MovingOnType itemMoving = new MovingOnType();
				itemMoving.SubtypeName = subtype.Name;

				//остаток на начало дня
				itemMoving.RemainsOnStartDay = tableForReport.Where(x => x.SubtypeId == subtype.Id).Sum(x => x.RemainsOnStartDay.Sum(r => r.Count));
				//приход за день
                itemMoving.ReceptSpecialDocumentBlock = tableForReport.Where(x => x.SubtypeId == subtype.Id).Sum(x => x.ReceptSpecialDocumentBlock.Sum(r => (r.EndNumberBlock - r.StartNumberBlock) + 1));
				//выдано инспекциям
                itemMoving.GaveSpecialDocumentBlock = tableForReport.Where(x => x.SubtypeId == subtype.Id).Sum(x => x.GaveSpecialDocumentBlock.Sum(r => r.EndNumber - r.Number + 1));
				//остаток на конец дня
				itemMoving.RemainsOnEndDay = tableForReport.Where(x => x.SubtypeId == subtype.Id).Sum(x => x.RemainsOnEndDay.Sum(r => r.Count));
				
				//остаток на начало дня
				itemMoving.RemainsOnStartDayPrice = tableForReport.Where(x => x.SubtypeId == subtype.Id).Sum(x => x.RemainsOnStartDay.Sum(r => r.Price * r.Count));
				//остаток на конец дня
				itemMoving.RemainsOnEndDayPrice = tableForReport.Where(x => x.SubtypeId == subtype.Id).Sum(x => x.RemainsOnEndDay.Sum(r => r.Price * r.Count));
				//выдано инспекциям
                itemMoving.GaveSpecialDocumentBlockPrice = tableForReport.Where(x => x.SubtypeId == subtype.Id).Sum(x => x.GaveSpecialDocumentBlock.Sum(r => r.Price * r.Count));
				//приход за день
                itemMoving.ReceptSpecialDocumentBlockPrice = tableForReport.Where(x => x.SubtypeId == subtype.Id).Sum(x => x.ReceptSpecialDocumentBlock.Sum(r => r.Price * r.CountFN));
				listExpand.Add(itemMoving);
			}

			return listExpand;
		}

		/// <summary>
		/// Per-block state totals for the region, grouped by allowed subtype.
		/// </summary>
		public List<RemiansOnBlockRegion> ReportRemiansOnBlockRegion(DateTime startDate, DateTime endDate)
		{
			List<RemiansOnBlockRegion> listRegion = new List<RemiansOnBlockRegion>();
			var subtypes = _unitOfWork.DbSet<Subtype>().OrderBy(x => x.Name).Where(x => x.IsAllowedIssue).ToList();

			// Rows are grouped by block and StateId, so each row is one block/state pair whose
			// countFN is its document count. The upper bound is 23:59:00 of endDate.
			List<SpecialDocumentReportView> receptAndWriteOff = _unitOfWork.ExecuteQuery<SpecialDocumentReportView>(
			@"SELECT " +
			@" StartNumberBlock, EndNumberBlock," +					
			@" Subtype_Id,Name,Serie, BlockId," +
			@" StateId as StateTypeId,Count(StateId) as countFN" +
			@" FROM [fnReportSpecialDocumentBlockByRegion] (
                                                                              {0},{1}) group by  StartNumberBlock, EndNumberBlock, Subtype_Id,Name,Serie, BlockId,  StateId
                                                                             ",
                new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0), new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 0)).ToList();

			foreach (Subtype subtype in subtypes)
			{
				RemiansOnBlockRegion sd = new RemiansOnBlockRegion();

				sd.Subtype = subtype.Name;
				sd.blockList = new List<RemiansOnBlockRegionItem>();

				// Starts from this subtype's state-1 rows.
				List<SpecialDocumentReportView> all = receptAndWriteOff.Where(x => x.Subtype_Id == subtype.Id && x.StateTypeId == 1).ToList();

				// Blocks with no state-1 row get a placeholder state-1 row with CountFN 0, so
				// blocks whose documents are all in other states still appear.
				foreach (var item in receptAndWriteOff.Where(x => x.Subtype_Id == subtype.Id && x.StateTypeId != 1))
				{
                    // Once a placeholder exists for a BlockId, further rows of that block find it
                    // and are skipped.
                    if (all.SingleOrDefault(x => x.BlockId == item.BlockId) == null)
					{
						all.Add(new SpecialDocumentReportView
						{
							StartNumberBlock = item.StartNumberBlock,
							EndNumberBlock = item.EndNumberBlock,
							Subtype_Id = item.Subtype_Id,
							Serie = item.Serie,
							BlockId = item.BlockId,
							StateTypeId = 1,
							CountFN = 0,
						});
					}
				}

				// The query has no subtype argument and runs inside the loop with the same dates,
				// so each pass gets the same rows; matching by BlockId below keeps this subtype's
				// blocks.
				List<SpecialDocumentReportView> gaveOnPeriod = _unitOfWork.ExecuteQuery<SpecialDocumentReportView>(
			   "SELECT " +
               " StartNumberBlock, EndNumberBlock,"+
			   "Count(StateTypeId) as countFN," +
			   "Subtype_Id,Serie, BlockId, " +
			   "StateTypeId " +
			   "FROM [fnReportSpecialDocumentBlockByRegionForGave] ("+
			   "{0},{1}) group by  StartNumberBlock, EndNumberBlock, Subtype_Id,Serie, BlockId,  StateTypeId", new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0),
			   new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 0)).ToList();

				foreach (var item in all)
				{
					// Looks up an entry already made for this BlockId in the current subtype's
					// list.
					RemiansOnBlockRegionItem block = sd.blockList.SingleOrDefault(x => x.BlockId == item.BlockId);

                    if (block == null)
					{
						block = new RemiansOnBlockRegionItem();
						block.Serie = item.Serie;
						block.StartNamberBlock = item.StartNumberBlock;
						block.EndNumberBlock = item.EndNumberBlock;
						block.BlockId = item.BlockId;
						block.RemainsInRegion = 0;
						block.WriteOff = 0;
						block.GaveInAllInspectorates = 0;
						block.GaveToTrandingOrganization = 0;
                        block.RemainsInAllInspectorates = 0;
					}

					IEnumerable<SpecialDocumentReportView> resListGave = gaveOnPeriod.Where(x => x.BlockId == item.BlockId);

					// Every entry in all has StateTypeId 1, so RemainsInRegion takes its CountFN,
					// which is 0 for placeholders.
					if (item.StateTypeId == 1)
                        block.RemainsInRegion = item.CountFN;
					else
					if (item.StateTypeId == 6)
                        block.WriteOff = block.WriteOff + item.CountFN;
					else
					if (item.StateTypeId == 4)
                        block.GaveInAllInspectorates = block.GaveInAllInspectorates + item.CountFN;
					else
					if (item.StateTypeId == 3)
                        block.GaveToTrandingOrganization = block.GaveToTrandingOrganization + item.CountFN;

					// Totals from other states for this block: issued rows in states 2 or 5 add to
					// RemainsInAllInspectorates and state 4 to GaveInAllInspectorates; region rows
					// in states 3 and 6 add to GaveToTrandingOrganization and WriteOff. A block
					// with 40 rows counted in state 1, 5 in state 6 and 10 issued in state 2 gives
					// 40, WriteOff 5 and RemainsInAllInspectorates 10.
					block.RemainsInAllInspectorates = block.RemainsInAllInspectorates + resListGave.Where(x => (x.StateTypeId == 2 || x.StateTypeId == 5)).Sum(x => x.CountFN);
                    block.GaveToTrandingOrganization = block.GaveToTrandingOrganization + receptAndWriteOff.Where(x => x.StateTypeId == 3 && x.BlockId == item.BlockId).Sum(x => x.CountFN);
                    block.GaveInAllInspectorates = block.GaveInAllInspectorates + resListGave.Where(x => x.StateTypeId == 4).Sum(x => x.CountFN);
                    block.WriteOff = block.WriteOff + receptAndWriteOff.Where(x => x.StateTypeId == 6 && x.BlockId == item.BlockId).Sum(x => x.CountFN);

					sd.blockList.Add(block);
				}

				listRegion.Add(sd);
			}
			return listRegion;
		}

		/// <summary>
		/// Sums the per-block figures of ReportRemiansOnBlockRegion into one item per subtype. Only
		/// Subtype and the five totals are set.
		/// </summary>
		public List<RemiansOnBlockRegionItem> ReportRemiansOnTypeRegion(DateTime startDate, DateTime endDate)
		{
			List<RemiansOnBlockRegionItem> listRegionType = new List<RemiansOnBlockRegionItem>();
			List<RemiansOnBlockRegion> listRegion = ReportRemiansOnBlockRegion(startDate, endDate);

			foreach (var item in listRegion)
			{
				RemiansOnBlockRegionItem itm = new RemiansOnBlockRegionItem();
				itm.Subtype = item.Subtype;
				
				itm.RemainsInRegion = item.blockList.Sum(x => x.RemainsInRegion);
				itm.RemainsInAllInspectorates = item.blockList.Sum(x => x.RemainsInAllInspectorates);
				itm.GaveToTrandingOrganization = item.blockList.Sum(x => x.GaveToTrandingOrganization);
				itm.GaveInAllInspectorates = item.blockList.Sum(x => x.GaveInAllInspectorates);
				itm.WriteOff = item.blockList.Sum(x => x.WriteOff);

				listRegionType.Add(itm);
			}

			return listRegionType;
		}

		public List<WriteOffLine> ReportWriteOff(string month, int year)
		{
			// mon stays 0 for any name not listed, and the DateTime constructor below then throws
			// ArgumentOutOfRangeException. Only these twelve Russian month names, matched exactly
			// and case-sensitively, are accepted.
			Int32 mon = 0;

			if (month == "Январь")
			{
				mon = 1;
			}
			else if (month == "Февраль")
			{
				mon = 2;
			}
			else if (month == "Март")
			{
				mon = 3;
			}
			else if (month == "Апрель")
			{
				mon = 4;
			}
			else if (month == "Май")
			{
				mon = 5;
			}
			else if (month == "Июнь")
			{
				mon = 6;
			}
			else if (month == "Июль")
			{
				mon = 7;
			}
			else if (month == "Август")
			{
				mon = 8;
			}
			else if (month == "Сентябрь")
			{
				mon = 9;
			}
			else if (month == "Октябрь")
			{
				mon = 10;
			}
			else if (month == "Ноябрь")
			{
				mon = 11;
			}
			else if (month == "Декабрь")
			{
				mon = 12;
			}

			// The range covers the whole month to the millisecond. For "Февраль" in a leap year,
			// DaysInMonth returns 29, so it ends on day 29 at 23:59:59.999.
			DateTime start = new DateTime(year, mon, 1, 0, 0, 0, 0);
			DateTime end = new DateTime(year, mon, DateTime.DaysInMonth(year, mon), 23, 59, 59, 999);


			// Joins each write-off item to its act, the act's type, the act's inspector and that
			// inspector's inspectorate, and the item's block and subtype. BETWEEN includes both
			// ends of the act's DocumentDate range; rows are ordered by inspectorate name.
			return _unitOfWork.ExecuteQuery<WriteOffLine>(
			@"Select inspectorate.Name as InspectorateName, subt.Name as SubtypeName, sdb.Serie as Serie, woi.StartNumber, woi.EndNumber, sdb.Price as PriceOfOne, wot.Name as Reason 
                    From WriteOffItemSet woi
                    JOIN WriteOffActSet woa ON woi.WriteOffAct_Id=woa.Id
                    JOIN WriteOffTypeSet wot ON wot.Id = woa.WriteOffType_Id
                    JOIN InspectorSet inspec ON inspec.Id = woa.Inspector_Id
                    JOIN InspectorateSet inspectorate ON inspectorate.Id = inspec.Inspectorate_Id
                    JOIN SpecialDocumentBlockSet sdb on woi.SpecialDocumentBlock_Id = sdb.Id
                    JOIN SubtypeSet subt ON subt.Id = sdb.Subtype_Id
                    WHERE woa.DocumentDate BETWEEN {0} AND {1} ORDER BY InspectorateName ASC ", start, end).ToList();
		}

        /// <summary>
        /// Assembles the SQL from fragments picked by reportType and runs it for one inspectorate,
        /// for the region, or for every inspectorate plus the region.
        /// </summary>
        public List<IssuedWriteOff> ReportIssuedWriteOffAct(long? inspectorate_Id, DateTime startDate, DateTime endDate, SpecialDocumentPrintReportEnum reportType)
        {
            List<IssuedWriteOff> list = new List<IssuedWriteOff>();


            // subCond is the per-inspectorate query, with {0} the inspectorate and {1}, {2} the
            // dates; unionStr is the region query, with {0}, {1} the dates. Report types not
            // listed below leave all three strings empty.
            string subCond = string.Empty;
            string unionStr = string.Empty;
            string distinct = string.Empty;

            switch (reportType)
            {
                // State-5 rows joined to a write-off item for the same block whose act's
                // OperationDate equals the row's ChangeDate; DISTINCT drops identical result rows.
                case SpecialDocumentPrintReportEnum.FormForIssuedRestsWriteOff:
                    {
                        distinct = "DISTINCT";
                        subCond = @" r.*, wot.Name AS Reason FROM dbo.fnReportSpecialDocumentBlockByInspectorateForGave({0}, {1}, {2}) r INNER JOIN dbo.WriteOffItemSet woi ON r.BlockId = woi.SpecialDocumentBlock_Id INNER JOIN dbo.WriteOffActSet woa ON woi.WriteOffAct_Id = woa.Id AND (r.ChangeDate = woa.OperationDate) INNER JOIN dbo.WriteOffTypeSet wot ON woa.WriteOffType_Id = wot.Id WHERE StateType = 5";
                        unionStr = @" r.*, wot.Name AS Reason FROM dbo.fnReportSpecialDocumentBlockByRegionForGave({0}, {1}) r INNER JOIN dbo.WriteOffItemSet woi ON r.BlockId = woi.SpecialDocumentBlock_Id INNER JOIN dbo.WriteOffActSet woa ON woi.WriteOffAct_Id = woa.Id AND (r.ChangeDate = woa.OperationDate) INNER JOIN dbo.WriteOffTypeSet wot ON woa.WriteOffType_Id = wot.Id WHERE StateType = 5";
                        break;
                    }
                // A plain StateType 3 filter with no joins and no DISTINCT.
                case SpecialDocumentPrintReportEnum.FormForIssuedTransferToTradingOrganization:
                    {
                        subCond = @" * FROM dbo.fnReportSpecialDocumentBlockByInspectorateForGave({0}, {1}, {2}) WHERE StateType = 3";
                        unionStr = @" * FROM dbo.fnReportSpecialDocumentBlockByRegionForGave({0}, {1}) WHERE StateType = 3";
                        break;
                    }
                // Both write-off forms share one query; the two differ only in the state filter
                // applied after loading.
                case SpecialDocumentPrintReportEnum.FormForWriteOffIssued23or63:
                case SpecialDocumentPrintReportEnum.FormForWriteOffIssued63:
                    {
                        distinct = "DISTINCT";
                        // The LEFT JOINs keep rows with no write-off match. A match needs an item
                        // covering this number and an act by the same inspector whose
                        // OperationDate equals ChangeDate. Reason is the write-off type name for
                        // state 5, falling back to the literal 'СПИСАН' when none matches, and the
                        // state type name otherwise; only this variant adds the inspector's names.
                        subCond = @"
                                r.*,
	                            CASE
                                    WHEN r.StateType = 5
                                        THEN ISNULL(wot.Name,'СПИСАН')
		                                ELSE sdst.Name
                                END AS Reason,
                                InspectorSet.Surname InspectorSurname,
                                InspectorSet.Firstname InspectorFirstname,
                                InspectorSet.Middlename InspectorMiddlename
                            FROM
                                dbo.fnReportSpecialDocumentBlockByInspectorateForGave63({0}, {1}, {2}) r
                            LEFT JOIN dbo.WriteOffItemSet woi
                                ON r.BlockId = woi.SpecialDocumentBlock_Id
                                    AND(r.Number BETWEEN woi.startNUmber AND woi.endNumber)
                                    AND EXISTS(
                                        SELECT
                                            *
                                        FROM
                                            WriteOffActSet
                                        WHERE
                                            Id = woi.WriteOffAct_Id
                                            AND Inspector_Id = r.Inspector_Id
                                            AND r.ChangeDate = OperationDate
                                    )
                            LEFT JOIN dbo.WriteOffActSet woa
                                ON woi.WriteOffAct_Id = woa.Id
                            LEFT JOIN dbo.WriteOffTypeSet wot
                                ON woa.WriteOffType_Id = wot.Id
                            LEFT JOIN dbo.SpecialDocumentStateTypeSet sdst
                                ON r.StateTypeId = sdst.Id
                            left join dbo.InspectorSet
                                on InspectorSet.Id = r.Inspector_Id
                            WHERE
                                StateType IN(3, 4, 5)";
                        // Region variant with the same Reason rule, no inspector columns and no
                        // StateType filter in SQL.
                        unionStr = @" r.*, CASE WHEN r.StateType = 5 THEN ISNULL(wot.Name,'СПИСАН') ELSE sdst.Name END AS Reason FROM dbo.fnReportSpecialDocumentBlockByRegionForGave63({0}, {1}) r LEFT JOIN dbo.WriteOffItemSet woi ON r.BlockId = woi.SpecialDocumentBlock_Id AND (r.Number BETWEEN woi.startNUmber AND woi.endNumber) AND EXISTS (SELECT * FROM WriteOffActSet WHERE Id = woi.WriteOffAct_Id AND Inspector_Id = r.Inspector_Id AND r.ChangeDate = OperationDate) LEFT JOIN dbo.WriteOffActSet woa ON woi.WriteOffAct_Id = woa.Id LEFT JOIN dbo.WriteOffTypeSet wot ON woa.WriteOffType_Id = wot.Id LEFT JOIN dbo.SpecialDocumentStateTypeSet sdst ON r.StateTypeId = sdst.Id";
                        break;
                    }
            }

            // Null means every inspectorate whose Code is not 0, each queried separately, with one
            // region query appended. Dates are passed unchanged here, not widened to whole days.
            if (!inspectorate_Id.HasValue)
            {
                List<Inspectorate> inspectorates = new InspectorateDAO(_unitOfWork).GetAll().Where(x => x.Code != 0).ToList();

                foreach (int r in inspectorates.Select(x => x.Id).ToArray())
                {
                    list.AddRange(
                        _unitOfWork.ExecuteQuery<IssuedWriteOff>(
                            "SELECT " + distinct + subCond, r, startDate, endDate).ToList());
                }

                list.AddRange(_unitOfWork.ExecuteQuery<IssuedWriteOff>("SELECT " + distinct + unionStr, startDate,
                    endDate));
            }
            else if (inspectorate_Id == 0)
            {
                // An id of 0 selects the region query alone.
                list.AddRange(_unitOfWork.ExecuteQuery<IssuedWriteOff>("SELECT " + distinct + unionStr, startDate,
                    endDate).ToList());
            }
            else
            {
                // Any other id runs the per-inspectorate query for that inspectorate only.
                list.AddRange(_unitOfWork.ExecuteQuery<IssuedWriteOff>("SELECT " + distinct + subCond,
                    inspectorate_Id, startDate, endDate).ToList());
            }

            // For FormForWriteOffIssued23or63, only rows with StateTypeId 3, 4, 5 or 6 are kept.
            // FormForWriteOffIssued63 keeps everything the SQL returned.
            if (reportType == SpecialDocumentPrintReportEnum.FormForWriteOffIssued23or63)
            {
                List<long> stateTypeIds = new List<long>() { 3, 4, 5, 6 };
                list = list.Where(x => stateTypeIds.Contains(x.StateTypeId)).ToList();
            }

            return list;
        }

    }
}
