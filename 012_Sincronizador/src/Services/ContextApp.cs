using Models;

namespace Sincronizador.Services
{
    /// <summary>
    /// Gives Principal its database contexts. Each call returns a new EntitiesContext, since
    /// callers dispose the one they get.
    /// </summary>
    public abstract class ContextApp
    {
        public abstract EntitiesContext GetContext();
    }
}
