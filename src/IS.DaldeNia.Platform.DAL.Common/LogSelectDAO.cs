/*
 * Writes one selection-log row per call, stamped with the local current time. It opens and saves
 * its own UnitOfWork, apart from any unit of work the caller holds.
 */
using System;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Platform.DAL.Common
{
    /// <summary>Журнал выборок из реестров</summary>
    public static class LogSelectDAO
    {
        public static void WriteLog(string registerName, string description)
        {
            using (var unitOfWork = new UnitOfWork())
            {
                unitOfWork.DbSet<LogSelect>().Add(new LogSelect { SelectDate = DateTime.Now, RegisterName = registerName, Description = description });
                unitOfWork.SaveChanges();
            }
        }
    }
}
