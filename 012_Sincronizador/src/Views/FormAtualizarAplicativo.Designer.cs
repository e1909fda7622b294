namespace Sincronizador.Views
{
    partial class FormAtualizarAplicativo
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
            this.lblVersao = new System.Windows.Forms.Label();
            this.lblVersaoNova = new System.Windows.Forms.Label();
            this.txtVersaoNova = new System.Windows.Forms.TextBox();
            this.lblLink = new System.Windows.Forms.Label();
            this.txtLink = new System.Windows.Forms.TextBox();
            this.btnAtualizar = new System.Windows.Forms.Button();
            this.btnFechar = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblVersao
            // 
            this.lblVersao.Location = new System.Drawing.Point(15, 12);
            this.lblVersao.Name = "lblVersao";
            this.lblVersao.Size = new System.Drawing.Size(450, 36);
            // 
            // lblVersaoNova
            // 
            this.lblVersaoNova.AutoSize = true;
            this.lblVersaoNova.Location = new System.Drawing.Point(15, 58);
            this.lblVersaoNova.Name = "lblVersaoNova";
            this.lblVersaoNova.Text = "Versão nova (ex.: 26-11-2023-1)";
            // 
            // txtVersaoNova
            // 
            this.txtVersaoNova.Location = new System.Drawing.Point(15, 74);
            this.txtVersaoNova.Name = "txtVersaoNova";
            this.txtVersaoNova.Size = new System.Drawing.Size(200, 20);
            this.txtVersaoNova.TabIndex = 0;
            // 
            // lblLink
            // 
            this.lblLink.AutoSize = true;
            this.lblLink.Location = new System.Drawing.Point(15, 103);
            this.lblLink.Name = "lblLink";
            this.lblLink.Text = "Endereço de download";
            // 
            // txtLink
            // 
            this.txtLink.Location = new System.Drawing.Point(15, 119);
            this.txtLink.Name = "txtLink";
            this.txtLink.Size = new System.Drawing.Size(450, 20);
            this.txtLink.TabIndex = 1;
            // 
            // btnAtualizar
            // 
            this.btnAtualizar.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(26)))), ((int)(((byte)(179)))), ((int)(((byte)(148)))));
            this.btnAtualizar.Location = new System.Drawing.Point(219, 155);
            this.btnAtualizar.Name = "btnAtualizar";
            this.btnAtualizar.Size = new System.Drawing.Size(120, 35);
            this.btnAtualizar.TabIndex = 2;
            this.btnAtualizar.Text = "Atualizar";
            this.btnAtualizar.UseVisualStyleBackColor = false;
            this.btnAtualizar.Click += new System.EventHandler(this.btnAtualizar_Click);
            // 
            // btnFechar
            // 
            this.btnFechar.Location = new System.Drawing.Point(345, 155);
            this.btnFechar.Name = "btnFechar";
            this.btnFechar.Size = new System.Drawing.Size(120, 35);
            this.btnFechar.TabIndex = 3;
            this.btnFechar.Text = "Fechar";
            this.btnFechar.UseVisualStyleBackColor = true;
            this.btnFechar.Click += new System.EventHandler(this.btnFechar_Click);
            // 
            // FormAtualizarAplicativo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(480, 205);
            this.Controls.Add(this.lblVersao);
            this.Controls.Add(this.lblVersaoNova);
            this.Controls.Add(this.txtVersaoNova);
            this.Controls.Add(this.lblLink);
            this.Controls.Add(this.txtLink);
            this.Controls.Add(this.btnAtualizar);
            this.Controls.Add(this.btnFechar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormAtualizarAplicativo";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Atualizar Sincronizador";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lblVersao;
        private System.Windows.Forms.Label lblVersaoNova;
        private System.Windows.Forms.TextBox txtVersaoNova;
        private System.Windows.Forms.Label lblLink;
        private System.Windows.Forms.TextBox txtLink;
        private System.Windows.Forms.Button btnAtualizar;
        private System.Windows.Forms.Button btnFechar;
    }
}
