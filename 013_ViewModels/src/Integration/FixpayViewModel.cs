/*
 * Status strings kept as compile-time constants, so they can serve as switch labels.
 */
namespace ViewModels.Integration
{
    public static class FixpayViewModel
    {
        public const string ATIVA = "ATIVA";
        public const string CONCLUIDA = "CONCLUIDA";
        public const string EXPIRADO = "EXPIRADO";
    }
}
