namespace Models.Gerencia
{
    /// <summary>
    /// The modules a company's current licence has active today, one flag per module
    /// (LicencaRepository.GetModulosAtivos); all false when there is no licence.
    /// </summary>
    public class ModulosAtivos
    {
        public bool Administrativo { get; set; }
        public bool AeB { get; set; }
        public bool API { get; set; }
        public bool BI { get; set; }
        public bool CallCenter { get; set; }
        public bool Cervejaria { get; set; }
        public bool Conciliacao { get; set; }
        public bool Contrato { get; set; }
        public bool CRM { get; set; }
        public bool Delivery { get; set; }
        public bool Estoque { get; set; }
        public bool Evento { get; set; }
        public bool Financeiro { get; set; }
        public bool Fiscal { get; set; }
        public bool Gerenciador { get; set; }
        public bool Guardiao { get; set; }
        public bool Manufatura { get; set; }
        public bool Movimentacao { get; set; }
        public bool Patrimonio { get; set; }
        public bool Ponto { get; set; }
        public bool RH { get; set; }
        public bool SPED { get; set; }
        public bool Smart { get; set; }
    }
}
