using Models;

namespace Sincronizador.Services
{
    /// <summary>
    /// The context source the program starts with: the local database named by the
    /// "EntitiesContext" connection string.
    /// </summary>
    public class EntityContext : ContextApp
    {
        public override EntitiesContext GetContext()
        {
            return new EntitiesContext();
        }
    }
}
