namespace Infra.Resource
{
    /// <summary>
    /// Values of the byte Status column of the registers: a row in use is Ativo (listings filter
    /// on Todos, the same value), Desativo is switched off, and an excluded/removed row keeps its
    /// data with Excluido (Removido is the same value).
    /// </summary>
    public static class Status
    {
        public const byte Desativo = 0;
        public const byte Ativo = 1;
        public const byte Todos = Ativo;
        public const byte Excluido = 2;
        public const byte Removido = Excluido;
    }
}
