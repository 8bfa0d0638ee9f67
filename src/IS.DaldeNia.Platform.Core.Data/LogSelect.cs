/*
 * Log record of a register selection: when it was made, the register's name and a free-text
 * description.
 */
using System;

namespace IS.DaldeNia.Platform.Core.Data
{
    /// <summary>Запись журнала выборок из реестров</summary>
    public class LogSelect
    {
        public long Id { get; set; }

        public DateTime SelectDate { get; set; }

        public string RegisterName { get; set; }

        public string Description { get; set; }
    }
}
