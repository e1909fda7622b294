namespace Sincronizador.Views
{
    partial class FormXML
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormXML));
            this.lblTitulo = new System.Windows.Forms.Label();
            this.btnFechar = new System.Windows.Forms.Button();
            this.btnExportar = new System.Windows.Forms.Button();
            this.lblCaminho = new System.Windows.Forms.Label();
            this.btnCaminho = new System.Windows.Forms.PictureBox();
            this.txtCaminho = new System.Windows.Forms.TextBox();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.label1 = new System.Windows.Forms.Label();
            this.rbtArquivos = new System.Windows.Forms.RadioButton();
            this.rbtBancoDados = new System.Windows.Forms.RadioButton();
            this.lblQuantidade = new System.Windows.Forms.Label();
            this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
            ((System.ComponentModel.ISupportInitialize)(this.btnCaminho)).BeginInit();
            this.SuspendLayout();
            // 
            // lblTitulo
            // 
            this.lblTitulo.AutoSize = true;
            this.lblTitulo.Font = new System.Drawing.Font("Microsoft JhengHei UI Light", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitulo.ForeColor = System.Drawing.Color.Black;
            this.lblTitulo.Location = new System.Drawing.Point(12, 9);
            this.lblTitulo.Name = "lblTitulo";
            this.lblTitulo.Size = new System.Drawing.Size(206, 28);
            this.lblTitulo.TabIndex = 52;
            this.lblTitulo.Text = "Exportação Manual";
            // 
            // btnFechar
            // 
            this.btnFechar.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnFechar.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(209)))), ((int)(((byte)(218)))), ((int)(((byte)(222)))));
            this.btnFechar.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnFechar.ForeColor = System.Drawing.Color.Black;
            this.btnFechar.Location = new System.Drawing.Point(550, 265);
            this.btnFechar.Name = "btnFechar";
            this.btnFechar.Size = new System.Drawing.Size(161, 53);
            this.btnFechar.TabIndex = 53;
            this.btnFechar.Text = "Fechar";
            this.btnFechar.UseVisualStyleBackColor = false;
            this.btnFechar.Click += new System.EventHandler(this.btnFechar_Click);
            // 
            // btnExportar
            // 
            this.btnExportar.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnExportar.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(26)))), ((int)(((byte)(179)))), ((int)(((byte)(148)))));
            this.btnExportar.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnExportar.ForeColor = System.Drawing.Color.Black;
            this.btnExportar.Location = new System.Drawing.Point(374, 265);
            this.btnExportar.Name = "btnExportar";
            this.btnExportar.Size = new System.Drawing.Size(161, 53);
            this.btnExportar.TabIndex = 54;
            this.btnExportar.Text = "Exportar";
            this.btnExportar.UseVisualStyleBackColor = false;
            this.btnExportar.Click += new System.EventHandler(this.btnExportar_Click);
            // 
            // lblCaminho
            // 
            this.lblCaminho.AutoSize = true;
            this.lblCaminho.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCaminho.ForeColor = System.Drawing.Color.Black;
            this.lblCaminho.Location = new System.Drawing.Point(23, 150);
            this.lblCaminho.Name = "lblCaminho";
            this.lblCaminho.Size = new System.Drawing.Size(57, 15);
            this.lblCaminho.TabIndex = 176;
            this.lblCaminho.Text = "Caminho";
            // 
            // btnCaminho
            // 
            this.btnCaminho.Image = ((System.Drawing.Image)(resources.GetObject("btnCaminho.Image")));
            this.btnCaminho.Location = new System.Drawing.Point(665, 140);
            this.btnCaminho.Name = "btnCaminho";
            this.btnCaminho.Size = new System.Drawing.Size(36, 30);
            this.btnCaminho.TabIndex = 175;
            this.btnCaminho.TabStop = false;
            this.btnCaminho.MouseClick += new System.Windows.Forms.MouseEventHandler(this.btnCaminho_MouseClick);
            // 
            // txtCaminho
            // 
            this.txtCaminho.Enabled = false;
            this.txtCaminho.Font = new System.Drawing.Font("Arial", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtCaminho.Location = new System.Drawing.Point(103, 140);
            this.txtCaminho.Name = "txtCaminho";
            this.txtCaminho.Size = new System.Drawing.Size(544, 32);
            this.txtCaminho.TabIndex = 174;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = System.Drawing.Color.Black;
            this.label1.Location = new System.Drawing.Point(23, 70);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(31, 15);
            this.label1.TabIndex = 177;
            this.label1.Text = "Tipo";
            // 
            // rbtArquivos
            // 
            this.rbtArquivos.AutoSize = true;
            this.rbtArquivos.Checked = true;
            this.rbtArquivos.Location = new System.Drawing.Point(103, 69);
            this.rbtArquivos.Name = "rbtArquivos";
            this.rbtArquivos.Size = new System.Drawing.Size(66, 17);
            this.rbtArquivos.TabIndex = 178;
            this.rbtArquivos.TabStop = true;
            this.rbtArquivos.Text = "Arquivos";
            this.rbtArquivos.UseVisualStyleBackColor = true;
            this.rbtArquivos.CheckedChanged += new System.EventHandler(this.rbtArquivos_CheckedChanged);
            // 
            // rbtBancoDados
            // 
            this.rbtBancoDados.AutoSize = true;
            this.rbtBancoDados.Location = new System.Drawing.Point(205, 70);
            this.rbtBancoDados.Name = "rbtBancoDados";
            this.rbtBancoDados.Size = new System.Drawing.Size(105, 17);
            this.rbtBancoDados.TabIndex = 179;
            this.rbtBancoDados.Text = "Banco de Dados";
            this.rbtBancoDados.UseVisualStyleBackColor = true;
            this.rbtBancoDados.CheckedChanged += new System.EventHandler(this.rbtBancoDados_CheckedChanged);
            // 
            // lblQuantidade
            // 
            this.lblQuantidade.AutoSize = true;
            this.lblQuantidade.Font = new System.Drawing.Font("Arial", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblQuantidade.ForeColor = System.Drawing.Color.Black;
            this.lblQuantidade.Location = new System.Drawing.Point(300, 189);
            this.lblQuantidade.Name = "lblQuantidade";
            this.lblQuantidade.Size = new System.Drawing.Size(93, 22);
            this.lblQuantidade.TabIndex = 180;
            this.lblQuantidade.Text = "Caminho";
            this.lblQuantidade.Visible = false;
            // 
            // backgroundWorker
            // 
            this.backgroundWorker.WorkerReportsProgress = true;
            this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_DoWork);
            this.backgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker_ProgressChanged);
            this.backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker_RunWorkerCompleted);
            // 
            // FormXML
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(723, 330);
            this.Controls.Add(this.lblQuantidade);
            this.Controls.Add(this.rbtBancoDados);
            this.Controls.Add(this.rbtArquivos);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblCaminho);
            this.Controls.Add(this.btnCaminho);
            this.Controls.Add(this.txtCaminho);
            this.Controls.Add(this.btnFechar);
            this.Controls.Add(this.btnExportar);
            this.Controls.Add(this.lblTitulo);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormXML";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Exportação XML";
            this.Load += new System.EventHandler(this.FormXML_Load);
            ((System.ComponentModel.ISupportInitialize)(this.btnCaminho)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label lblTitulo;
        private System.Windows.Forms.Button btnFechar;
        private System.Windows.Forms.Button btnExportar;
        private System.Windows.Forms.Label lblCaminho;
        private System.Windows.Forms.PictureBox btnCaminho;
        private System.Windows.Forms.TextBox txtCaminho;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.RadioButton rbtArquivos;
        private System.Windows.Forms.RadioButton rbtBancoDados;
        private System.Windows.Forms.Label lblQuantidade;
        private System.ComponentModel.BackgroundWorker backgroundWorker;
    }
}
