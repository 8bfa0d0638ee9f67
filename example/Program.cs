// Receives a block of forms at the region's central storage and lists the blocks on that storage.
// Run: stubs/postgres.sh dotnet run --project example
using System;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;

// Declared outside both using blocks so the saved subtype id can pass from the first unit of work
// to the second.
long subtypeId;
using (var unitOfWork = new UnitOfWork())
{
    var region = new Inspectorate { Name = "Центральный склад", Code = 0 };
    var storekeeper = new Inspector { Surname = "Петров", Inspectorate = region };
    var subtype = new Subtype { Name = "Свидетельство о регистрации", IsAllowedIssue = true, SpecialDocumentType = new SpecialDocumentType { Name = "Свидетельство" } };
    // The region and the document type are not added on their own; Add brings them in through
    // storekeeper.Inspectorate and subtype.SpecialDocumentType.
    unitOfWork.DbSet<Inspector>().Add(storekeeper);
    unitOfWork.DbSet<Subtype>().Add(subtype);
    unitOfWork.SaveChanges();
    // Read after SaveChanges, once the store has assigned the key.
    subtypeId = subtype.Id;

    // Sign-in at the region's central office.
    Current.Inspectorate_Id = region.Id;
    Current.InspectorateCode = 0;
    Current.IsMain = true;

    // The waybill is not added separately; it is reachable only through the block's
    // ReceiptInvoiceWaybill.
    var waybill = new RegionReceiptInvoiceWaybill { Number = "15", OperationDate = DateTime.Today, Inspector = storekeeper };
    new SpecialDocumentBlockDAO(unitOfWork).Add(new SpecialDocumentBlock
    {
        Serie = "77АБ", StartNumber = 1000, EndNumber = 1100, Price = 12.5m, Subtype = subtype, ReceiptInvoiceWaybill = waybill
    });
    unitOfWork.SaveChanges();
}

using (var unitOfWork = new UnitOfWork())
{
    foreach (var block in new SpecialDocumentBlockDAO(unitOfWork).GetRegionBlock(subtypeId))
    {
        // The navigations are read inside the using, while the unit of work is still open; Count
        // is the number of SpecialDocument rows of the block.
        Console.WriteLine("{0} серия {1} №{2}-{3}: {4} бланков на складе, накладная {5}",
            block.Subtype.Name, block.Serie, block.StartNumber, block.EndNumber, block.SpecialDocument.Count, block.ReceiptInvoiceWaybill.Number);
    }
}
