/*
 * One dated entry in a form's state history: the state type, the inspector who made the change and
 * an optional description. The full constructor sets the type only through
 * SpecialDocumentStateType_Id and leaves the SpecialDocumentStateType navigation unset.
 */
using System;

namespace IS.DaldeNia.Platform.Core.Data
{
    /// <summary>Состояние документа спецпродукции</summary>
    public class SpecialDocumentState
    {
        /// <summary>
        /// Leaves ChangeDate at DateTime.MinValue and every reference null, to be filled one
        /// property at a time.
        /// </summary>
        public SpecialDocumentState()
        {
        }

        public SpecialDocumentState(DateTime changeDate, long specialDocumentStateType_Id, SpecialDocument specialDocument, string description, Inspector inspector)
        {
            ChangeDate = changeDate;
            SpecialDocumentStateType_Id = specialDocumentStateType_Id;
            SpecialDocument = specialDocument;
            Description = description;
            Inspector = inspector;
        }

        public long Id { get; set; }

        public DateTime ChangeDate { get; set; }

        public string Description { get; set; }

        public long SpecialDocumentStateType_Id { get; set; }

        public virtual SpecialDocumentStateType SpecialDocumentStateType { get; set; }

        public virtual Inspector Inspector { get; set; }

        public virtual SpecialDocument SpecialDocument { get; set; }
    }
}
