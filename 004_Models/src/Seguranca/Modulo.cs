/*
 * Entity Framework maps this class to a system module as shown in the menus. The short constants
 * name each ModuloID value, so code can refer to a module without casting the enum.
 */
namespace Models.Seguranca
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using Enumerador.dbo;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// A module of the system, as listed in the menus; its ID is an Enumerador.dbo.ModuloID,
    /// which the constants below name.
    /// </summary>
    [Table("Seguranca.Modulo")]
    public class Modulo
    {
        /// <summary>
        /// Each constant is the enum value cast to short, so every ModuloID value must fit in a
        /// short. As constants, their values are compiled into any code that uses them, so a change
        /// to the enum only reaches that code once it is rebuilt.
        /// </summary>
        public const short Admin = (short)ModuloID.Administrativo;
        public const short Conciliacao = (short)ModuloID.Conciliacao;
        public const short Financeiro = (short)ModuloID.Financeiro;
        public const short Movimentacao = (short)ModuloID.Movimentacao;
        public const short CRM = (short)ModuloID.CRM;
        public const short Contrato = (short)ModuloID.Contrato;
        public const short Ponto = (short)ModuloID.Ponto;
        public const short Delivery = (short)ModuloID.Delivery;
        public const short Estoque = (short)ModuloID.Estoque;
        public const short RH = (short)ModuloID.RH;
        public const short Fiscal = (short)ModuloID.Fiscal;
        public const short SPED = (short)ModuloID.SPED;
        public const short BI = (short)ModuloID.BI;
        public const short AeB = (short)ModuloID.AeB;
        public const short GerenciadorEstabelecimento = (short)ModuloID.Gerenciador;
        public const short Manufatura = (short)ModuloID.Manufatura;
        public const short CallCenter = (short)ModuloID.CallCenter;
        public const short Smart = (short)ModuloID.Smart;
        public const short Patrimonio = (short)ModuloID.Patrimonio;
        public const short Cervejaria = (short)ModuloID.Cervejaria;
        public const short Evento = (short)ModuloID.Evento;
        public const short API = (short)ModuloID.API;
        public const short Guardiao = (short)ModuloID.Guardiao;

        /// <summary>
        /// With DatabaseGeneratedOption.None the database assigns no key. A new Modulo must have
        /// its ID set to its ModuloID value before saving, or it is inserted with ID 0.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public short ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public string Nome { get; set; }
        public bool Ativo { get; set; }
        public string Codigo { get; set; }
        public string Cor { get; set; }
        public string Icone { get; set; }
        /// <summary>
        /// Ordem is a short that holds the module's position in menus.
        /// </summary>
        public short Ordem { get; set; }
    }
}
