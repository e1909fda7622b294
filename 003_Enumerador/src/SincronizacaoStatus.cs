namespace Enumerador
{
    /// <summary>
    /// Sync state of a record kept in a byte column (Caixa.SincronizacaoStatus): byte constants, so
    /// they compare with and assign to the column directly. A new record starts at 0.
    /// </summary>
    public static class SincronizacaoStatus
    {
        public const byte NaoSincronizado = 0;
        public const byte Sincronizado = 1;
    }
}
