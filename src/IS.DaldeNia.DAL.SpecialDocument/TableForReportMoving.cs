/*
 * Holds the row shapes for special document movement and write-off reports: per-subtype counts of
 * remains, receipts and issues, per-block details, and write-off lines. The only logic is
 * RemiansOnBlockRegionItem.Count, which works out a block's size from its number range. Several
 * types are structs whose list properties hold references, so copies of such a struct share the
 * same lists. Changing any other property on a copy, such as an element read out of a List, leaves
 * the stored value unchanged.
 */
using System;
using System.Collections.Generic;
using IS.DaldeNia.Core.Data.Entity;
using IS.DaldeNia.Core.Data.TVP;
using IS.DaldeNia.Core.Data.View;
using IS.DaldeNia.DAL.Common.EF.Context;
using IS.DaldeNia.DAL.Common.Enums;
using IS.DaldeNia.DAL.Common.Manager;

namespace IS.DaldeNia.DAL.SpecialDocument
{
	public struct AllRemians
	{
		public  string Subtype {get;set;}
		public  int? count {get;set;}
		public  int? countStartDate {get;set;}
		public  int? countReceipt {get;set;}
		public  int? countGave {get;set;}
	}
	
	/// <summary>
	/// Groups per-subtype remains under one named entry. Here Subtype is a list of AllRemians, not
	/// a single name as it is in AllRemians.
	/// </summary>
	public struct AllRemiansWithAllInspectorate
	{
		public  string Name {get;set;}
		public List<AllRemians> Subtype	{get;set;}
	}



	
	/// <summary>
	/// One report row per document subtype. The four lists split the view records by movement
	/// category, and the nullable fields below carry spoiled and written-off totals and waybill
	/// details when they are present.
	/// </summary>
	public struct TableForReportMoving
	{
		public long SubtypeId	{get;set;}
		public List<SpecialDocumentReportView> RemainsOnStartDay	{get;set;}
		public List<SpecialDocumentReportView> ReceptSpecialDocumentBlock	{get;set;}
		public List<SpecialDocumentReportView> GaveSpecialDocumentBlock	{get;set;}
		public List<SpecialDocumentReportView> RemainsOnEndDay	{get;set;}
		public List<SpecialDocumentReportView> SpoiledSpecialDocumentBlock	{get;set;}
		public string SubtypeName	{get;set;}
		public string ItemAnaliticCode {get;set;}
		
		public bool IsAdd { get; set; }
		
		
		public int? RemainsOnEndDaySpoiled {get;set;}
		public int? RemainsOnEndDayWriteOff {get;set;}
		public DateTime? WayBillOperationDate {get;set;}
		public string WayBillNumber {get;set;}
		public long? WayBill_Id {get;set;}
		public long? InspectorateId {get;set;}
	}
	
	
	
	public struct MovingOnType
	{
		public int? RemainsOnStartDay { get; set; }
		public int? ReceptSpecialDocumentBlock { get; set; }
		public int? GaveSpecialDocumentBlock { get; set; }
		public int? RemainsOnEndDay { get; set; }
		public string SubtypeName { get; set; }
		
		public decimal? RemainsOnStartDayPrice { get; set; }
		public decimal? RemainsOnEndDayPrice { get; set; }
		public decimal? GaveSpecialDocumentBlockPrice { get; set; }
		public decimal? ReceptSpecialDocumentBlockPrice { get; set; }
	}
	
	
	/// <summary>
	/// A class rather than a struct, so an item read from MovingOnBlock.blockList can be changed in
	/// place without writing it back to the list.
	/// </summary>
	public class MovingOnBlockItem
	{
		public SpecialDocumentReportView Block { get; set; }
		
		public int? RemainsOnStartDay { get; set; }
		public int? GaveSpecialDocumentBlock { get; set; }
		public int? RemainsOnEndDay { get; set; }
	}
	
	public struct MovingOnBlock
	{
		public string Subtype { get; set; }
		public List<MovingOnBlockItem> blockList { get; set;}
	}

	
	
	public class RemiansOnBlockRegionItem
	{
		public string Subtype {get;set;}
		public string Serie {get;set;}
		public int? StartNamberBlock {get;set;}
		public int? EndNumberBlock {get;set;}
		/// <summary>
		/// Counts the range including both ends: start 101 and end 150 give 150 - 101 + 1 = 50. It
		/// is null when either bound is null, so callers that add counts together must handle null.
		/// </summary>
		public int? Count 
		{
			get
			{
				if (EndNumberBlock != null && StartNamberBlock != null)
				{
					return (int)(EndNumberBlock - StartNamberBlock + 1);
				}
				
				return null;
			}
		}
		public long? BlockId {get;set;}
		public int? RemainsInRegion { get; set; }
		public int? GaveToTrandingOrganization { get; set; }
		public int? RemainsInAllInspectorates { get; set; }
		public int? GaveInAllInspectorates { get; set; }
		public int? WriteOff { get; set; }
	}
	

	public struct RemiansOnBlockRegion
	{
		public string Subtype {get;set;}
		public List<RemiansOnBlockRegionItem> blockList {get;set;}
	}
	
	public class WriteOffLine
	{
		public string InspectorateName {get;set;}
		public string SubtypeName {get;set;}
		public string Serie {get;set;}
		public int? StartNumber {get;set;}
		public int? EndNumber {get;set;}
		public decimal? PriceOfOne {get;set;}
		public string Reason {get;set;}

	}
	
	/// <summary>
	/// Unlike WriteOffLine, the numeric fields here are non-nullable, so numbers that are never set
	/// read as zero, while ChangeDate and the strings default to null.
	/// </summary>
	public class IssuedWriteOff
	{
		public int StartNumberBlock {get;set;}
		public int EndNumberBlock {get;set;}
		public decimal Price {get;set;}
		public string SubType {get;set;}
		public string Serie {get;set;}
		public int Number {get;set;}
		public string Numbers {get;set;}
		public string Reason {get;set;}
		public int Counter {get;set;}
		public string Resize {get;set;}
		public long StateTypeId {get;set;}
		public long BlockId {get;set;}
		public DateTime? ChangeDate {get;set;}
		public string InspectorSurname {get;set;}
		public string InspectorFirstname {get;set;}
		public string InspectorMiddlename {get;set;}
		public int InspectorateCode {get;set;}
		public decimal Amount {get;set;}
	}
}
