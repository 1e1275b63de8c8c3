/*
 * Shows a dialog listing the removable drives found by PenDriveMngrDataFind, with the selected
 * drive's capacity and free space, and reports the user's confirm or cancel through the
 * OnAcaoExecutada delegate. ExecuteForm sizes the form to a host control, and Shown places it over
 * that control in screen coordinates and hooks the host window's Move so it follows. Load and
 * device arrival or removal messages in WndProc rebuild the list through ConfiguraForm. A
 * one-second timer re-runs ConfigureLabel so the free-space figure and the OK button stay current.
 * OK is enabled only when a listed drive is selected and reports free space above zero.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Security.Permissions;
using System.Windows.Forms;

namespace NORDARIX.USBDevice
{
    public class FPenDriveList : Form
    {
        #region Constantes

        /// <summary>
        /// Specifies a device type that is a logical volume.
        /// </summary>
        private const int DBT_DEVTYP_VOLUME = 0x00000002;

        /// <summary>
        /// Not currently used.
        /// </summary>
        private const int DBT_DEVTYP_DEVICEINTERFACE = 0x00000005;

        /// <summary>
        /// File system handle. See DBT_DEVTYP_HANDLE.
        /// </summary>
        private const int DBT_DEVTYP_HANDLE = 0x00000006;

        private const int BROADCAST_QUERY_DENY = 0x424D5144;
        /// <summary>
        /// WM_DEVICECHANGE carries its event type in wParam. The three codes below are the arrival,
        /// query-remove and remove-complete events that WndProc reacts to.
        /// </summary>
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        /// <summary>
        /// Written in decimal; it equals 0x8001, sitting between the arrival and remove-complete
        /// codes.
        /// </summary>
        private const int DBT_DEVICEQUERYREMOVE = 32769;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;

        #endregion

        #region Atributos

        private IContainer components;
        private ComboBox cmdPenDrive;
        private GroupBox grdSelecao;
        private Button btnCancelar;
        private Button btnOK;
        private Label lblEspaco;
        private Label lblCapacidade;
        private PictureBox pctbStatus;
        private Label lblInfoDispositivo;
        private Label lblDispositivo;
        private ImageList imgList;
        /// <summary>
        /// Drive collection shared by ConfiguraForm, ConfigureLabel and the combo box. Combo
        /// indices match indices into this object because the combo is refilled from it in order.
        /// </summary>
        private PenDriveMngrDataFind controlFlashDriver = null;
        private Timer tmrEspaco;
        /// <summary>
        /// Callback that receives Atualizar or Cancelar. It is started with BeginInvoke, so the
        /// button handlers close the form without waiting for it.
        /// </summary>
        private OnAcaoExecutada onAcaoExecutada = null;
        /// <summary>
        /// Host control the form is laid over. Its parent converts its location to screen
        /// coordinates, and its grandparent's Move event is hooked while the form is open.
        /// </summary>
        private Control parentControl = null;
        #endregion

        #region Propriedades

        internal OnAcaoExecutada OnAcaoExecutada
        {
            get { return onAcaoExecutada; }
            set { onAcaoExecutada = value; }
        }

        #endregion

        #region Construtor

        public FPenDriveList()
        {
            InitializeComponent();
        }

        #endregion

        #region Código gerado pelo designer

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FPenDriveList));
            this.cmdPenDrive = new System.Windows.Forms.ComboBox();
            this.grdSelecao = new System.Windows.Forms.GroupBox();
            this.btnCancelar = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.lblEspaco = new System.Windows.Forms.Label();
            this.lblCapacidade = new System.Windows.Forms.Label();
            this.pctbStatus = new System.Windows.Forms.PictureBox();
            this.lblInfoDispositivo = new System.Windows.Forms.Label();
            this.lblDispositivo = new System.Windows.Forms.Label();
            this.imgList = new System.Windows.Forms.ImageList(this.components);
            this.tmrEspaco = new System.Windows.Forms.Timer(this.components);
            this.grdSelecao.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pctbStatus)).BeginInit();
            this.SuspendLayout();
            // 
            // cmdPenDrive
            // 
            this.cmdPenDrive.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmdPenDrive.FormattingEnabled = true;
            this.cmdPenDrive.Location = new System.Drawing.Point(63, 74);
            this.cmdPenDrive.Name = "cmdPenDrive";
            this.cmdPenDrive.Size = new System.Drawing.Size(322, 21);
            this.cmdPenDrive.TabIndex = 1;
            this.cmdPenDrive.SelectedIndexChanged += new System.EventHandler(this.cmdPenDrive_SelectedIndexChanged);
            // 
            // grdSelecao
            // 
            this.grdSelecao.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.grdSelecao.Controls.Add(this.btnCancelar);
            this.grdSelecao.Controls.Add(this.btnOK);
            this.grdSelecao.Controls.Add(this.lblEspaco);
            this.grdSelecao.Controls.Add(this.lblCapacidade);
            this.grdSelecao.Controls.Add(this.pctbStatus);
            this.grdSelecao.Controls.Add(this.lblInfoDispositivo);
            this.grdSelecao.Controls.Add(this.lblDispositivo);
            this.grdSelecao.Controls.Add(this.cmdPenDrive);
            this.grdSelecao.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.grdSelecao.Location = new System.Drawing.Point(2, 2);
            this.grdSelecao.Name = "grdSelecao";
            this.grdSelecao.Size = new System.Drawing.Size(418, 187);
            this.grdSelecao.TabIndex = 2;
            this.grdSelecao.TabStop = false;
            this.grdSelecao.Text = "Seleção do dispositivo removível ";
            // 
            // btnCancelar
            // 
            this.btnCancelar.DialogResult = System.Windows.Forms.DialogResult.Cancel;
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
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(251, 161);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 7;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // lblEspaco
            // 
            this.lblEspaco.AutoSize = true;
            this.lblEspaco.Location = new System.Drawing.Point(60, 134);
            this.lblEspaco.Name = "lblEspaco";
            this.lblEspaco.Size = new System.Drawing.Size(155, 13);
            this.lblEspaco.TabIndex = 6;
            this.lblEspaco.Text = "Espaço Disponível: 462,00 MB";
            // 
            // lblCapacidade
            // 
            this.lblCapacidade.AutoSize = true;
            this.lblCapacidade.Location = new System.Drawing.Point(60, 109);
            this.lblCapacidade.Name = "lblCapacidade";
            this.lblCapacidade.Size = new System.Drawing.Size(109, 13);
            this.lblCapacidade.TabIndex = 5;
            this.lblCapacidade.Text = "Capacidade: 3,65 GB";
            // 
            // pctbStatus
            // 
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
            this.lblInfoDispositivo.Text = "Selecione um dos dispositivos listados abaixo e clique no botão OK para prosseguir";
            // 
            // lblDispositivo
            // 
            this.lblDispositivo.AutoSize = true;
            this.lblDispositivo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDispositivo.Location = new System.Drawing.Point(48, 19);
            this.lblDispositivo.Name = "lblDispositivo";
            this.lblDispositivo.Size = new System.Drawing.Size(206, 13);
            this.lblDispositivo.TabIndex = 2;
            this.lblDispositivo.Text = "2 dispositivo removível encontrado";
            // 
            // imgList
            // 
            this.imgList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgList.ImageStream")));
            this.imgList.TransparentColor = System.Drawing.Color.Black;
            this.imgList.Images.SetKeyName(0, "Drive USB Connected.BMP");
            this.imgList.Images.SetKeyName(1, "Drive USB Disconnected.BMP");
            // 
            // tmrEspaco
            // 
            this.tmrEspaco.Interval = 1000;
            this.tmrEspaco.Tick += new System.EventHandler(this.tmrEspaco_Tick);
            // 
            // FPenDriveList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(422, 194);
            this.Controls.Add(this.grdSelecao);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FPenDriveList";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Listar PenDrive";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FPenDriveList_FormClosing);
            this.Load += new System.EventHandler(this.FPenDriveList_Load);
            this.Shown += new System.EventHandler(this.FPenDriveList_Shown);
            this.Move += new System.EventHandler(this.FPenDriveList_Move);
            this.grdSelecao.ResumeLayout(false);
            this.grdSelecao.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pctbStatus)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        #region Método Públicos

        /// <summary>
        /// Falls back to a new PenDriveMngrDataFind when none is passed. When a host control is
        /// given, the form takes the host's size first. In both branches the form is shown modally
        /// and returns the DialogResult set by the OK or Cancel button.
        /// </summary>
        public DialogResult ExecuteForm(PenDriveMngrDataFind controlFlashDriverParam, Control parentControl)
        {
            controlFlashDriver = controlFlashDriverParam;

            if (controlFlashDriverParam == null)
            {
                controlFlashDriver = new PenDriveMngrDataFind();
            }

            this.parentControl = parentControl;
            // Marks the form as shown through this method; FormClosing checks this flag together
            // with _altF4Pressed.
            dockedForm = true;
            this.Dock = DockStyle.Fill;
            this.FormBorderStyle = FormBorderStyle.None;
            this.ShowInTaskbar = false;
            this.KeyPreview = true;

            if (parentControl != null)
            {
                this.Width = parentControl.Width;
                this.Height = parentControl.Height;

                return ShowDialog();
            }
            return ShowDialog();
        }

        #endregion

        #region Atributos que escutam eventos

        /// <summary>
        /// Overrides Form.WndProc.
        /// </summary>
        /// <param name="m">Windows message.</param>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref Message m)
        {
            /// base.WndProc comes first, because a DBT_DEVICEQUERYREMOVE should'nt be > 'aborted' twice...
            base.WndProc(ref m);

            /// Only WM_DEVICECHANGE messages are used.
            if (m.Msg == WM_DEVICECHANGE)
            {
                IntPtr info = m.WParam;
                // For WM_DEVICECHANGE, wParam holds the event code, not a pointer.
                int wparam = info.ToInt32();
                // Any of the three drive events rebuilds the whole list rather than adding or
                // removing a single entry. All other device-change codes are ignored.
                switch (wparam)
                {
                    case DBT_DEVICEARRIVAL:
                    case DBT_DEVICEQUERYREMOVE:
                    case DBT_DEVICEREMOVECOMPLETE:
                        ConfiguraForm();
                        return;
                    default:
                        return;
                }
            }
        }

        #endregion

        #region Métodos Privados

        private void ConfiguraForm()
        {
            // The timer is stopped during the rebuild so a tick cannot run ConfigureLabel against
            // a half-filled list. The previous state is restored in finally, so a timer that was
            // off stays off.
            bool state = tmrEspaco.Enabled;
            tmrEspaco.Enabled = false;
            try
            {
                controlFlashDriver.Clear();

                // Clearing the items drops any earlier selection, so after a device event the user
                // has to pick again unless only one drive remains.
                cmdPenDrive.Items.Clear();
                cmdPenDrive.Text = "";

                controlFlashDriver.ListarUnidades();
                for (int contador = 0; contador < controlFlashDriver.TotalUnidades; contador++)
                {
                    cmdPenDrive.Items.Add(controlFlashDriver[contador].VolumeLabel + " " + controlFlashDriver[contador].NomeUnidade);
                }

                // A single drive is selected automatically, and setting SelectedIndex raises
                // SelectedIndexChanged, which records the index and enables the timer. With two or
                // more drives, ConfigureLabel receives -1 until the user chooses one.
                if (cmdPenDrive.Items.Count == 1)
                {
                    cmdPenDrive.SelectedIndex = 0;
                }

                this.ConfigureLabel(cmdPenDrive.SelectedIndex);
            }
            finally
            {
                tmrEspaco.Enabled = state;
            }
        }


        /// <summary>
        /// Picks the texts first by drive count, then by whether a drive is selected and has free
        /// space. Example: with two drives and none selected, the header reads "2 dispositivos
        /// removíveis foram encontrados!", the image is cleared and the size labels are hidden.
        /// Selecting one that reports 0 bytes free shows the insufficient-space text and disables
        /// OK.
        /// </summary>
        private void ConfigureLabel(int indiceSelecao)
        {
            switch (controlFlashDriver.TotalUnidades)
            {
                case 0:
                    pctbStatus.Image = imgList.Images[1];
                    lblDispositivo.Text = "Nenhum dispositivo removível foi encontrado!";
                    lblInfoDispositivo.Text = "Insira um dispositivo para prosseguir com a atualização";
                    lblCapacidade.Visible = false;
                    lblEspaco.Visible = false;
                    break;
                case 1:
                    if (cmdPenDrive.SelectedIndex != -1)
                    {
                        if (controlFlashDriver[indiceSelecao].GetFreeFlashDriveSpace <= 0)
                        {
                            pctbStatus.Image = imgList.Images[1];
                            lblDispositivo.Text = "Espaço insuficiente no dispositivo!";
                            lblInfoDispositivo.Text = "Libere espaço ou utilize outro dispositivo para prosseguir.\nClique no botão cancelar para interromper a operação.";
                        }
                        else
                        {
                            pctbStatus.Image = imgList.Images[0];
                            lblDispositivo.Text = "Dispositivo removível encontrado!";
                            lblInfoDispositivo.Text = " Clique no botão OK para prosseguir.";
                        }
                        lblCapacidade.Visible = true;
                        lblEspaco.Visible = true;
                        lblCapacidade.Text = string.Format("Capacidade: {0}", controlFlashDriver[indiceSelecao].GetTotalFlashDriveSizeAsString);
                        lblEspaco.Text = string.Format("Espaço Disponível: {0}", controlFlashDriver[indiceSelecao].GetFreeFlashDriveSpaceAsString);
                    }
                    else
                    {
                        lblCapacidade.Visible = false;
                        lblEspaco.Visible = false;
                    }
                    break;
                default:
                    if (cmdPenDrive.SelectedIndex != -1)
                    {
                        if (controlFlashDriver[indiceSelecao].GetFreeFlashDriveSpace <= 0)
                        {
                            pctbStatus.Image = imgList.Images[1];
                            lblDispositivo.Text = "Espaço insuficiente no dispositivo!";
                            lblInfoDispositivo.Text = "Libere espaço ou utilize outro dispositivo para prosseguir.\nClique no botão cancelar para interromper a operação.";
                        }
                        else
                        {
                            pctbStatus.Image = imgList.Images[0];
                            lblDispositivo.Text = string.Format("{0} dispositivos removíveis foram encontrados!", controlFlashDriver.TotalUnidades);
                            lblInfoDispositivo.Text = " Selecione um dos dispositivos listados abaixo e clique no botão OK para prosseguir.";
                            
                        }
                        lblCapacidade.Visible = true;
                        lblEspaco.Visible = true;

                        lblCapacidade.Text = string.Format("Capacidade: {0}", controlFlashDriver[indiceSelecao].GetTotalFlashDriveSizeAsString);
                        lblEspaco.Text = string.Format("Espaço Disponível: {0}", controlFlashDriver[indiceSelecao].GetFreeFlashDriveSpaceAsString);
                    }
                    else
                    {
                        pctbStatus.Image = null;
                        lblDispositivo.Text = string.Format("{0} dispositivos removíveis foram encontrados!", controlFlashDriver.TotalUnidades);
                        lblInfoDispositivo.Text = " Selecione um dos dispositivos listados abaixo e clique no botão OK para prosseguir.";
                        lblCapacidade.Visible = false;
                        lblEspaco.Visible = false;
                    }
                    break;
            }
            // The && operators stop before the indexer when nothing is selected or the list is
            // empty, so controlFlashDriver is never read at index -1.
            btnOK.Enabled = cmdPenDrive.SelectedIndex != -1 && cmdPenDrive.Items.Count > 0 && controlFlashDriver[indiceSelecao].GetFreeFlashDriveSpace > 0;
        }

        #endregion

        #region Eventos

        /// <summary>
        /// Covers a form shown without ExecuteForm, which would otherwise leave controlFlashDriver
        /// null. The first population happens before the timer starts.
        /// </summary>
        private void FPenDriveList_Load(object sender, EventArgs e)
        {
            if (controlFlashDriver == null)
            {
                controlFlashDriver = new PenDriveMngrDataFind();
            }

            ConfiguraForm();
            tmrEspaco.Enabled = true;
        }

        /// <summary>
        /// Stores the selection in the drive collection and refreshes the labels straight away. It
        /// then restarts the timer, which ConfiguraForm may have left off.
        /// </summary>
        private void cmdPenDrive_SelectedIndexChanged(object sender, EventArgs e)
        {
            controlFlashDriver.IndiceSelecionado = cmdPenDrive.SelectedIndex;
            ConfigureLabel(cmdPenDrive.SelectedIndex);
            tmrEspaco.Enabled = true;
        }

        /// <summary>
        /// The host control is sent to the back and the timer stopped before Close, so no tick runs
        /// on a closing form. The button's DialogResult makes ShowDialog return Cancel.
        /// </summary>
        private void btnCancelar_Click(object sender, EventArgs e)
        {
            if (onAcaoExecutada != null)
            {
                onAcaoExecutada.BeginInvoke(TipoAcaoExecutar.Cancelar, null, null);
            }

            if (parentControl != null)
            {
                parentControl.SendToBack();
            }

            this.tmrEspaco.Enabled = false;
            this.Close();

        }
        private bool _altF4Pressed = false;
        private bool dockedForm = false;

        private delegate void ExibirForm(Control parentControl);

        private void FPenDriveList_FormClosing(object sender, FormClosingEventArgs e)
        {
            // When the form came from ExecuteForm and _altF4Pressed is set, a user-initiated close
            // is refused once. The flag is then reset, so the next attempt goes through.
            if (dockedForm && this._altF4Pressed)
            {
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                }
                this._altF4Pressed = false;
            }
            // The host's Move hook that Shown added goes when the form closes.
            if (!e.Cancel && parentControl != null && parentControl.Parent != null && parentControl.Parent.Parent != null)
            {
                // Skipped when the close was cancelled above, so the form keeps following the host
                // while it stays open.
                parentControl.Parent.Parent.Move -= FPenDriveList_Move;
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (onAcaoExecutada != null)
            {
                // Mirrors Cancel, but sends Atualizar; the button's DialogResult makes ShowDialog
                // return OK.
                onAcaoExecutada.BeginInvoke(TipoAcaoExecutar.Atualizar, null, null);
            }

            if (parentControl != null)
            {
                parentControl.SendToBack();
            }
            
            this.tmrEspaco.Enabled = false;
            this.Close();
            
        }

        private void tmrEspaco_Tick(object sender, EventArgs e)
        {
            // Runs every second and re-reads the selected drive's sizes. Space freed or used while
            // the dialog is open updates the labels and the OK state.
            ConfigureLabel(cmdPenDrive.SelectedIndex);
        }

        /// <summary>
        /// Places the form over parentControl in screen coordinates. It needs a parent for
        /// PointToScreen. The grandparent's Move is hooked so the form follows when the host window
        /// moves; the hook is added on every Shown and removed when the form closes.
        /// </summary>
        private void FPenDriveList_Shown(object sender, EventArgs e)
        {
            if (parentControl == null || parentControl.Parent == null)
            {
                return;
            }
            // Convert the control's location to screen coordinates.
            Point pnt = parentControl.Parent.PointToScreen(parentControl.Location);
            // Set the Location property of this form (as a dialog box)
            // to the converted location of the control.
            this.Location = pnt;
            // Shown runs each time the form is displayed, so each display adds one hook, which
            // FormClosing removes.
            if (parentControl.Parent.Parent != null)
            {
                parentControl.Parent.Parent.Move += FPenDriveList_Move;
            }
        }

        /// <summary>
        /// Handles both the form's own Move and the host grandparent's Move. In either case the
        /// form is put back over the host control, so dragging the dialog away from the host does
        /// not keep it there.
        /// </summary>
        private void FPenDriveList_Move(object sender, EventArgs e)
        {
            if (parentControl == null || parentControl.Parent == null)
            {
                return;
            }
            // Convert the control's location to screen coordinates.
            Point pnt = parentControl.Parent.PointToScreen(parentControl.Location);
            // Set the Location property of this form (as a dialog box)
            // to the converted location of the control.
            this.Location = pnt;
            // Repaints immediately after being repositioned while the host window moves.
            this.Refresh();
        }


        #endregion
    }
}
