namespace Infra.Resource
{
    /// <summary>
    /// Values of the byte Status column of the registers, as Enumerador.Geral.StatusCadastro numbers
    /// them and the raw SQL filters them (Status = 0 is a row in use): Ativo is Normal, and an
    /// excluded row keeps its data with Excluido (Removido is the same value).
    /// </summary>
    public static class Status
    {
        public const byte Ativo = 0;
        public const byte Excluido = 1;
        public const byte Removido = Excluido;
    }
}
