/*
 * Dialog telling the user that the removable drive lacks space for the equipment update. It shows
 * the drive and its capacity and offers Continuar or Cancelar. ExecuteForm fills the labels, then
 * either docks the form borderless inside a parent control and shows it modelessly, or shows it as
 * a modal dialog when there is no parent. After closing, the caller reads Continuar, which only
 * the Continuar button sets, and ClosedByUser, which the closing handler sets.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


namespace NORDARIX.USBDevice
{
    public class FPenDriveFull : Form
    {
        private Control parentControl;
        /// <summary>
        /// True only when ExecuteForm added the form to a parent control; the closing handler
        /// checks it.
        /// </summary>
        private Boolean dockedForm = false;
        private Boolean _altF4Pressed = false;
        /// <summary>
        /// Stays false unless btnOK is clicked, so Cancelar, Alt+F4 or any other close leaves it
        /// false.
        /// </summary>
        private bool continuar;
        private bool closedByUser;
        private GroupBox grdSelecao;
        private Label lblDispositivo;
        private Label lblInfoDispositivo;
        private Button btnCancelar;
        private Button btnOK;
        private Label lblUnidade;
        private Label lblCapacidade;
        private PictureBox pctbStatus;
        private Label label1;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public FPenDriveFull()
        {
            InitializeComponent();
        }

        /// <summary>
        /// In the modal path this call blocks until the dialog closes. In the docked path Show
        /// returns at once, so Continuar is still false right after the call.
        /// </summary>
        public void ExecuteForm(String capacidadeUnidade, String unidade, Control parentControl)
        {
              lblUnidade.Text = String.Format("Unidade: {0}",unidade);
              lblCapacidade.Text = String.Format("Capacidade: {0}",capacidadeUnidade);
            

            
            // A top-level form cannot be added to another control's Controls, so TopLevel must be
            // cleared before the Add below; without a parent it stays a top-level modal dialog.
            this.TopLevel = (parentControl == null);
            this.parentControl = parentControl;
            if (parentControl != null)
            {
                parentControl.Controls.Add(this);
                dockedForm = true;
            }
            // Applied in both paths, so the modal dialog also loses the designer's FixedDialog
            // border.
            this.Dock = DockStyle.Fill;
            this.FormBorderStyle = FormBorderStyle.None;
            this.ShowInTaskbar = false;
            this.KeyPreview = true;

            if (parentControl != null)
            {
                Show();
            }
            else
            {
                // show as modal dialog
                this.ShowDialog();
            }
        }

        public bool ClosedByUser
        {
            get { return closedByUser; }
        }

        public bool Continuar
        {
            get { return continuar; }
            
        }
        /// <summary>
        /// The flag is set before Close so it is already true when the caller reads it after
        /// closing.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            this.continuar = true;
            this.Close();
        }

        private void btnCancelar_Click(object sender, EventArgs e)
        {
            this.Close();
        }

     

    

        /// <summary>
        /// Any close that reaches the else branch sets closedByUser, including the Close calls made
        /// by both buttons, so ClosedByUser is also true after Continuar. The first branch applies
        /// only to a docked form with the Alt+F4 flag set: it cancels a user-initiated close and
        /// clears the flag.
        /// </summary>
        private void FPenDriveFull_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.dockedForm && _altF4Pressed)
            {
                if (e.CloseReason == CloseReason.UserClosing)
                    e.Cancel = true;

                _altF4Pressed = false;
            }
            else
            {
                // form was closed by user
                closedByUser = true;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FPenDriveFull));
            this.grdSelecao = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btnCancelar = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.lblUnidade = new System.Windows.Forms.Label();
            this.lblCapacidade = new System.Windows.Forms.Label();
            this.pctbStatus = new System.Windows.Forms.PictureBox();
            this.lblInfoDispositivo = new System.Windows.Forms.Label();
            this.lblDispositivo = new System.Windows.Forms.Label();
            this.grdSelecao.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pctbStatus)).BeginInit();
            this.SuspendLayout();
            // 
            // grdSelecao
            // 
            this.grdSelecao.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grdSelecao.Controls.Add(this.label1);
            this.grdSelecao.Controls.Add(this.btnCancelar);
            this.grdSelecao.Controls.Add(this.btnOK);
            this.grdSelecao.Controls.Add(this.lblUnidade);
            this.grdSelecao.Controls.Add(this.lblCapacidade);
            this.grdSelecao.Controls.Add(this.pctbStatus);
            this.grdSelecao.Controls.Add(this.lblInfoDispositivo);
            this.grdSelecao.Controls.Add(this.lblDispositivo);
            this.grdSelecao.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.grdSelecao.Location = new System.Drawing.Point(1, 3);
            this.grdSelecao.Name = "grdSelecao";
            this.grdSelecao.Size = new System.Drawing.Size(418, 187);
            this.grdSelecao.TabIndex = 3;
            this.grdSelecao.TabStop = false;
            this.grdSelecao.Text = "Gravando arquivo para dispositivo removível";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(58, 69);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(349, 30);
            this.label1.TabIndex = 9;
            this.label1.Text = "Libere espaço no dispositivo e cliqye em continuar";
            // 
            // btnCancelar
            // 
            this.btnCancelar.Location = new System.Drawing.Point(332, 161);
            this.btnCancelar.Name = "btnCancelar";
            this.btnCancelar.Size = new System.Drawing.Size(75, 23);
            this.btnCancelar.TabIndex = 8;
            this.btnCancelar.Text = "Cancelar";
            this.btnCancelar.UseVisualStyleBackColor = true;
            this.btnCancelar.Click += new System.EventHandler(this.btnCancelar_Click);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(251, 161);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 7;
            this.btnOK.Text = "Continuar";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // lblUnidade
            // 
            this.lblUnidade.AutoSize = true;
            this.lblUnidade.Location = new System.Drawing.Point(70, 113);
            this.lblUnidade.Name = "lblUnidade";
            this.lblUnidade.Size = new System.Drawing.Size(50, 13);
            this.lblUnidade.TabIndex = 6;
            this.lblUnidade.Text = "Unidade:";
            // 
            // lblCapacidade
            // 
            this.lblCapacidade.AutoSize = true;
            this.lblCapacidade.Location = new System.Drawing.Point(70, 134);
            this.lblCapacidade.Name = "lblCapacidade";
            this.lblCapacidade.Size = new System.Drawing.Size(109, 13);
            this.lblCapacidade.TabIndex = 5;
            this.lblCapacidade.Text = "Capacidade: 3,65 GB";
            // 
            // pctbStatus
            // 
            this.pctbStatus.Image = ((System.Drawing.Image)(resources.GetObject("pctbStatus.Image")));
            this.pctbStatus.Location = new System.Drawing.Point(10, 19);
            this.pctbStatus.Name = "pctbStatus";
            this.pctbStatus.Size = new System.Drawing.Size(32, 32);
            this.pctbStatus.TabIndex = 4;
            this.pctbStatus.TabStop = false;
            // 
            // lblInfoDispositivo
            // 
            this.lblInfoDispositivo.Location = new System.Drawing.Point(58, 39);
            this.lblInfoDispositivo.Name = "lblInfoDispositivo";
            this.lblInfoDispositivo.Size = new System.Drawing.Size(349, 30);
            this.lblInfoDispositivo.TabIndex = 3;
            this.lblInfoDispositivo.Text = "O dispositivo removível não possui espaço suficiente para a operação de atualizaç" +
    "ão do Equipamento. ";
            // 
            // lblDispositivo
            // 
            this.lblDispositivo.AutoSize = true;
            this.lblDispositivo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDispositivo.Location = new System.Drawing.Point(48, 19);
            this.lblDispositivo.Name = "lblDispositivo";
            this.lblDispositivo.Size = new System.Drawing.Size(118, 13);
            this.lblDispositivo.TabIndex = 2;
            this.lblDispositivo.Text = "Espaço insuficiente";
            // 
            // FPenDriveFull
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(420, 192);
            this.Controls.Add(this.grdSelecao);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FPenDriveFull";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "FPenDriveFull";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FPenDriveFull_FormClosing);
            this.grdSelecao.ResumeLayout(false);
            this.grdSelecao.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pctbStatus)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
