namespace Repository.Sped
{
    /// <summary>
    /// Codes of the tax bookkeeping (EFD) that the fiscal document rules compare against the
    /// stored numbers: the taxes (numbered as the tax records), the calculation regime, the
    /// issue purpose, the operation model and who issued the document.
    /// </summary>
    public static class EFD
    {
        public enum Tributo
        {
            ICMS = 1,
            IPI = 2,
            PIS = 3,
            COFINS = 4
        }

        public static class Cadastro
        {
            /// <summary>
            /// Compared with Estabelecimento.Regime, numbered as Enumerador.Fiscal.Regime
            /// (Tributação Normal 1, Simples Nacional 2); the column never holds Presumido.
            /// </summary>
            public enum RegimeCalculo
            {
                Real = 1,
                Simples = 2,
                Presumido = 3
            }
        }

        public enum Finalidade
        {
            Normal = 1,
            Complementar = 2,
            Ajuste = 3,
            Devolucao = 4
        }

        public enum Modelo
        {
            Externo = 0
        }

        public static class ModeloDocumento
        {
            public enum Emissao
            {
                Propria = 0,
                Terceiros = 1
            }
        }
    }
}
