// Stands in for the SQLite.CodeFirst package (creating SQLite tables from the EF6 model).
using System.Data.Entity.Core.Metadata.Edm;

namespace SQLite.CodeFirst
{
    /// <summary>
    /// Turns an Entity Framework store model into the SQL that creates it.
    /// </summary>
    public interface ISqlGenerator
    {
        string Generate(EdmModel storeModel);
    }
}
