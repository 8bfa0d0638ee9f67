namespace IS.DaldeNia.DAL.SpecialDocument
{
    using IS.DaldeNia.Platform.DAL.Common;

    /// <summary>DAO для типов документов спецпродукции</summary>
    public class SpecialDocumentTypeDAO : SpecialDocumentTypePlatformDAO
    {
        #region Constructors and Destructors

        /// <summary>Initializes a new instance of the <see cref="SpecialDocumentTypeDAO"/> class.</summary>
        /// <param name="context">Контекст</param>
        public SpecialDocumentTypeDAO(UnitOfWorkBase context)
            : base(context)
        {
        }

        #endregion
    }
}
