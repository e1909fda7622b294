/*
 * Representante entity with contact channels, an optional link to a Pessoa, a set of Cadastrar
 * boolean flags, and a collection of RepresentanteBaseDados rows that tie it to BaseDados entries.
 * It has no computed or unmapped properties; every scalar field is a column.
 */
using Models.dbo;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Gerencia
{
    [Table("Gerencia.Representante")]
    public class Representante
    {
        /// <summary>
        /// Starts the link collection empty, so rows can be added to a new instance directly.
        /// </summary>
        public Representante()
        {
            this.RepresentanteBaseDados = new HashSet<RepresentanteBaseDados>();
        }

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public string Nome { get; set; }
        public long? PessoaID { get; set; }
        public string Senha { get; set; }
        public string TelefoneSuporte { get; set; }
        /// <summary>
        /// Each WhatSap flag belongs to the phone field just before it.
        /// </summary>
        public bool TelefoneSuporteWhatSap { get; set; }
        public string TelefoneComercial { get; set; }
        public bool TelefoneComercialWhatSap { get; set; }
        public string ChatFacebook { get; set; }
        public string ChatJivo { get; set; }
        public string Site { get; set; }
        public string Facebook { get; set; }
        public string Instagram { get; set; }
        // Cadastros
        public bool CadastrarEmpresa { get; set; }
        public bool CadastrarEmpresaAtivar { get; set; }
        public bool CadastrarModulo { get; set; }
        public bool CadastrarNCM { get; set; }
        public bool CadastrarCFOP { get; set; }
        public bool CadastrarIBPT { get; set; }
        public bool CadastrarNBS { get; set; }
        public bool CadastrarCEST { get; set; }
        public bool CadastrarCEP { get; set; }
        public bool CadastrarMunicipio { get; set; }
        // Relacionamento
        public virtual ICollection<RepresentanteBaseDados> RepresentanteBaseDados { get; set; }
        public virtual Pessoa Pessoa { get; set; }
    }
}
