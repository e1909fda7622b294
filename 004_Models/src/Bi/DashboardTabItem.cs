/*
 * Entity mapped to Bi.DashboardTabItem: one item on a DashboardTab, holding size and position,
 * ordering and row-limit settings, colours, pivot and text styling, and an image string. It may
 * point to a DashboardResultado and a DashboardGrafico through nullable keys, and it owns six
 * child collections. LarguraGrafico and AlturaGrafico are derived from the stored size.
 */
using Enumerador.Bi;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Bi
{
    [Table("Bi.DashboardTabItem")]
    public partial class DashboardTabItem
    {
        public DashboardTabItem()
        {
            // All six collections start empty, so a new item can take children before it is saved.
            this.DashboardTabItemCampo = new HashSet<DashboardTabItemCampo>();
            this.DashboardTabItemFiltro = new HashSet<DashboardTabItemFiltro>();
            this.DashboardTabItemPivotColunasLinhas = new HashSet<DashboardTabItemPivotColunasLinhas>();
            this.DashboardTabItemWidget = new HashSet<DashboardTabItemWidget>();
            this.DashboardTabItemModelo = new HashSet<DashboardTabItemModelo>();
            this.DashboardTabItemUsuario = new HashSet<DashboardTabItemUsuario>();
        }
    
        [System.ComponentModel.DataAnnotations.Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long DashboardTabID { get; set; }
        /// <summary>
        /// This key is nullable, so an item can exist with no DashboardResultado; in that case the
        /// DashboardResultado navigation is null.
        /// </summary>
        public long? DashboardResultadoID { get; set; }
        public string Titulo { get; set; }
        public byte Tipo { get; set; }
        public byte Modelo { get; set; }
        /// <summary>
        /// This key is also nullable, unlike DashboardGraficoTipo beside it, which is a plain byte
        /// and holds 0 when nothing sets it.
        /// </summary>
        public long? DashboardGraficoID { get; set; }
        public byte DashboardGraficoTipo { get; set; }
        public int Largura { get; set; }
        public int Altura { get; set; }
        public int LarguraMinimo { get; set; }
        public int AlturaMinimo { get; set; }
        public int Left { get; set; }
        public int Top { get; set; }
        public byte Sequencia { get; set; }
        public bool ColocarSequencia { get; set; }
        public string CampoOrdenacao { get; set; }
        public bool OrdernacaoDecrescente { get; set; }
        public bool LimitarRegistros { get; set; }
        public byte LimitarRegistrosQuantidade { get; set; }
        public byte Linhas { get; set; }
        public byte Colunas { get; set; }
        public bool MostrarPercentual { get; set; }
        public string ColunasLargura { get; set; }
        public string Cor { get; set; }
        public string PivotAgregacao { get; set; }
        public bool Paisagem { get; set; }
        public string TextoFonte { get; set; }
        /// <summary>
        /// The text styling values are nullable, so null stays distinct from false or zero when an
        /// item sets no style.
        /// </summary>
        public Nullable<byte> TextoTamanho { get; set; }
        public Nullable<bool> TextoNegrito { get; set; }
        public Nullable<bool> TextoItalico { get; set; }
        public Nullable<bool> TextoUnderline { get; set; }
        public Nullable<byte> TextoAlinhamento { get; set; }
        public Nullable<bool> TextoHiperLink { get; set; }
        public string TextoHiperLinkUrl { get; set; }
        public string Imagem { get; set; }
        
        public virtual DashboardTab DashboardTab { get; set; }
        public virtual DashboardResultado DashboardResultado { get; set; }
        public virtual DashboardGrafico DashboardGrafico { get; set; }
        public virtual ICollection<DashboardTabItemCampo> DashboardTabItemCampo { get; set; }
        public virtual ICollection<DashboardTabItemFiltro> DashboardTabItemFiltro { get; set; }
        public virtual ICollection<DashboardTabItemPivotColunasLinhas> DashboardTabItemPivotColunasLinhas { get; set; }
        public virtual ICollection<DashboardTabItemWidget> DashboardTabItemWidget { get; set; }
        public virtual ICollection<DashboardTabItemModelo> DashboardTabItemModelo { get; set; }
        public virtual ICollection<DashboardTabItemUsuario> DashboardTabItemUsuario { get; set; }

        /// <summary>
        /// Both derived sizes subtract a fixed 30 from the stored size; for example Largura 400 and
        /// Altura 300 give 370 and 270. A stored size below 30 gives a negative result, because the
        /// getters do not clamp.
        /// </summary>
        [NotMapped]
        public int LarguraGrafico { get { return Largura - 30; } }
        [NotMapped]
        public int AlturaGrafico { get { return Altura - 30; } }

        /// <summary>
        /// This string is not stored and sits beside the numeric DashboardResultadoID. It stays
        /// null after loading unless code sets it.
        /// </summary>
        [NotMapped]
        public string DashboardResultadoGUID { get; set; }
    }
}
