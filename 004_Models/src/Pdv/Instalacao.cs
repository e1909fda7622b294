/*
 * Tracks one installation job for an establishment through a set of boolean step flags, and turns
 * those flags into a single status line in Situacao. The two Formatado properties convert the
 * Inclusao and Edicao stamps to and from display text without being stored.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Pdv
{
    [Table("Pdv.Instalacao")]
    public class Instalacao
    {
        [Key]
        public Int64 ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        public Int64 EstabelecimentoID { get; set; }
        public string Mensagem { get; set; }
        public string Link { get; set; }
        public bool BackupFeito { get; set; }
        public string BackupFeitoNome { get; set; }
        public bool RestoreFeito { get; set; }
        public bool ScriptExecutado { get; set; }
        public bool CopiarVersaoPDV { get; set; }
        public bool CopiarVersaoSincronizador { get; set; }
        public bool CopiarVersaoAPI { get; set; }
        public bool CopiarVersaoSQLServer { get; set; }
        public bool BackupParaCompactar { get; set; }
        public bool Compactado { get; set; }

        public Models.dbo.Empresa Empresa { get; set; }
        public virtual Models.dbo.Estabelecimento Estabelecimento { get; set; }

        [NotMapped]
        public string InclusaoFormatado
        {
            get
            {
                // The / and : in a custom format are replaced by the current culture's date and
                // time separators, so the output matches dd/MM/yyyy HH:mm only where that culture
                // uses them. Seconds are dropped: 14:05:59 shows as 14:05.
                return Inclusao.ToString("dd/MM/yyyy HH:mm");
            }

            // The setter reads the text as pt-BR (day first) whatever the current culture, as the
            // getter writes dd/MM/yyyy. Seconds are lost.
            set
            {
                this.Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR"));
            }

        }

        [NotMapped]
        public string EdicaoFormatado
        {
            get
            {
                // Both getter and setter follow the current culture, and the getter keeps only the
                // date. Writing back the text that was read therefore resets Edicao's time of day
                // to midnight.
                return Edicao.ToShortDateString();
            }

            set
            {
                this.Edicao = Convert.ToDateTime(value);
            }

        }
        [NotMapped]
        public string Situacao
        {
            get
            {
                // Every test below runs, and each true flag overwrites the text set by an earlier
                // one, so the last true flag in this order wins. With BackupFeito and
                // ScriptExecutado both true the result is Analisando estruturas. With every flag
                // false it stays Aguardando... CopiarVersaoSQLServer is not consulted.
                string retorno = "Aguardando...";
                if (this.BackupFeito)
                    retorno = "Aplicando configurações";
                if (this.RestoreFeito)
                    retorno = "Consultando informações do estabelecimento";
                if (this.ScriptExecutado)
                    retorno = "Analisando estruturas";
                if (this.BackupParaCompactar)
                    retorno = "Iniciando estrutura para instalação";
                if (this.CopiarVersaoPDV)
                    retorno = "Compactando Informações do aplicativo: iPOS";
                if (this.CopiarVersaoSincronizador)
                    retorno = "Compactando Informações do aplicativo: Torritec Sincronizador";
                if (this.CopiarVersaoAPI)
                    retorno = "Compactando Informações do aplicativo: Torritec API";
                // Compactado is tested last, so once it is set the other flags no longer change
                // the text.
                if (this.Compactado)
                    retorno = "Finalizado com sucesso.";

                return retorno;
            }
        }
    }
}
