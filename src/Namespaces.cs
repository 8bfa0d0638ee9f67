// Namespaces that the files import and that hold nothing of this library.
namespace IS.DaldeNia.Core.Data.Domain.SpecialDocument.Filters { }
namespace IS.DaldeNia.Core.Data.Entity { }
namespace IS.DaldeNia.Core.Data.TVP { }
namespace IS.DaldeNia.DAL.Common.EF.Context { }
namespace IS.DaldeNia.DAL.Common.Enums { }
namespace IS.DaldeNia.DAL.Common.Manager { }
namespace IS.DaldeNia.DAL.Common.InspectorateReceiptInvoiceWayBill { }
namespace IS.DaldeNia.Platform.DAL.Common.SpecialDocument { }
namespace IS.DaldeNia.Platform.Core.Data.Exceptions { }
namespace IS.DaldeNia.Platform.Core.Data.Filters { }
namespace IS.DaldeNia.Platform.Core.Extentions.Sql { }
namespace IS.DaldeNia.Platform.Core.Utils { }
namespace IS.DaldeNia.Platform.Core.Utils.Sort { }
namespace IS.DaldeNia.DAL.Common { }
