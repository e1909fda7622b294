/*
 * Defines two field-only attributes that annotate enum members with extra text: MascaraAttribute
 * carries one mask string, and TabelaAttribute carries a code, a description and up to four more
 * values. GenericEnum<T> finds these attributes by reflection, either returning a member's
 * attribute or finding a member by one of its values.
 */
using System;

namespace Enumerador.Attributes
{
    /// <summary>
    /// Read by GenericEnum&lt;T&gt;.GetMascara, which matches a value to its member and returns
    /// this mask.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class MascaraAttribute : Attribute
    {
        public string Mascara { get; set; }

        public MascaraAttribute(string mascara)
        {
            this.Mascara = mascara;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TabelaAttribute : Attribute
    {
        public string Codigo { get; set; }
        public string Descricao { get; set; }
        public string Conteudo { get; set; }
        public string Conteudo2 { get; set; }
        public string Auxiliar { get; set; }
        public string Auxiliar2 { get; set; }

        /// <summary>
        /// Leaves every property null; GenericEnum&lt;T&gt;.GetTabelaAttributeByField returns an
        /// instance built this way when nothing matches.
        /// </summary>
        public TabelaAttribute()
        {
        }

        public TabelaAttribute(string codigo, string descricao)
        {
            this.Codigo = codigo;
            this.Descricao = descricao;
        }

        public TabelaAttribute(string codigo, string descricao, string conteudo)
        {
            this.Codigo = codigo;
            this.Descricao = descricao;
            this.Conteudo = conteudo;
        }

        public TabelaAttribute(string codigo, string descricao, string conteudo, string auxiliar)
        {
            this.Codigo = codigo;
            this.Descricao = descricao;
            this.Conteudo = conteudo;
            this.Auxiliar = auxiliar;
        }

        /// <summary>
        /// The fourth argument here is Conteudo2, while in the four-argument overload it is
        /// Auxiliar, so the same position fills a different property depending on the argument
        /// count.
        /// </summary>
        public TabelaAttribute(string codigo, string descricao, string conteudo, string conteudo2, string auxiliar)
        {
            this.Codigo = codigo;
            this.Descricao = descricao;
            this.Conteudo = conteudo;
            this.Conteudo2 = conteudo2;
            this.Auxiliar = auxiliar;
        }

        public TabelaAttribute(string codigo, string descricao, string conteudo, string conteudo2, string auxiliar, string auxiliar2)
        {
            this.Codigo = codigo;
            this.Descricao = descricao;
            this.Conteudo = conteudo;
            this.Conteudo2 = conteudo2;
            this.Auxiliar = auxiliar;
            this.Auxiliar2 = auxiliar2;
        }
    }
}
