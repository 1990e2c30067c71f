namespace TaldeLia
{
    partial class DashBoard
    {
        // Dispose(bool) is in DashBoard.UrgentCallsAndAudio.cs; the fields are declared in DashBoard.cs.

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.panel2 = new System.Windows.Forms.Panel();
            this.Dailer = new System.Windows.Forms.Panel();
            this.userdp = new System.Windows.Forms.Button();
            this.userName = new System.Windows.Forms.Label();
            this.userStatus = new System.Windows.Forms.Label();
            this.loginext = new MaterialSkin.Controls.MaterialLabel();
            this.label1 = new System.Windows.Forms.Label();
            this.panel19 = new System.Windows.Forms.Panel();
            this.lableContactName = new System.Windows.Forms.Label();
            this.labelContact = new System.Windows.Forms.Label();
            this.duration = new System.Windows.Forms.Label();
            this.panel16 = new System.Windows.Forms.Panel();
            this.paneldailerTextbox = new System.Windows.Forms.Panel();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.dropDownbtn = new MaterialSkin.Controls.MaterialButton();
            this.buttonBackspace = new MaterialSkin.Controls.MaterialButton();
            this.paneldailerNumbers = new System.Windows.Forms.Panel();
            this.panel10 = new System.Windows.Forms.Panel();
            this.panel12 = new System.Windows.Forms.Panel();
            this.panel13 = new System.Windows.Forms.Panel();
            this.btndail1 = new MaterialSkin.Controls.MaterialButton();
            this.btndail4 = new MaterialSkin.Controls.MaterialButton();
            this.btndail7 = new MaterialSkin.Controls.MaterialButton();
            this.btndailStar = new MaterialSkin.Controls.MaterialButton();
            this.btndailR = new MaterialSkin.Controls.MaterialButton();
            this.btndail2 = new MaterialSkin.Controls.MaterialButton();
            this.btndail5 = new MaterialSkin.Controls.MaterialButton();
            this.btndail8 = new MaterialSkin.Controls.MaterialButton();
            this.btndailZero = new MaterialSkin.Controls.MaterialButton();
            this.btndailPlus = new MaterialSkin.Controls.MaterialButton();
            this.btndail3 = new MaterialSkin.Controls.MaterialButton();
            this.btndail6 = new MaterialSkin.Controls.MaterialButton();
            this.btndail9 = new MaterialSkin.Controls.MaterialButton();
            this.btndailHash = new MaterialSkin.Controls.MaterialButton();
            this.btndailC = new MaterialSkin.Controls.MaterialButton();
            this.paneldailerCallbuttons = new System.Windows.Forms.Panel();
            this.pictureBoxSpeaker = new System.Windows.Forms.PictureBox();
            this.trackBar1Speaker = new System.Windows.Forms.TrackBar();
            this.pictureBoxMic = new System.Windows.Forms.PictureBox();
            this.trackBarMicrophone = new System.Windows.Forms.TrackBar();
            this.btn3Mike = new System.Windows.Forms.Button();
            this.pictureBoxRinger = new System.Windows.Forms.PictureBox();
            this.trackBarRinger = new System.Windows.Forms.TrackBar();
            this.panel1 = new System.Windows.Forms.Panel();
            this.Contactsall = new System.Windows.Forms.Button();
            this.btnDSS = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.userActivity = new System.Windows.Forms.Button();
            this.buttonDisconnect = new System.Windows.Forms.Button();
            this.btn3 = new MaterialSkin.Controls.MaterialButton();
            this.contactspanal = new System.Windows.Forms.Panel();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.btnCross = new System.Windows.Forms.Button();
            this.panel8 = new System.Windows.Forms.Panel();
            this.dsspanal = new System.Windows.Forms.Panel();
            this.userActivityPanel = new System.Windows.Forms.Panel();
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.webView21 = new Microsoft.Web.WebView2.WinForms.WebView2();
            this.panel2.SuspendLayout();
            this.Dailer.SuspendLayout();
            this.panel19.SuspendLayout();
            this.paneldailerTextbox.SuspendLayout();
            this.paneldailerNumbers.SuspendLayout();
            this.panel10.SuspendLayout();
            this.panel12.SuspendLayout();
            this.panel13.SuspendLayout();
            this.panel1.SuspendLayout();
            this.contactspanal.SuspendLayout();
            this.userActivityPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxSpeaker)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar1Speaker)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxMic)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarMicrophone)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxRinger)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarRinger)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.webView21)).BeginInit();
            this.SuspendLayout();
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.WhiteSmoke;
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(screenWidth, screenHeight);
            this.panel2.Controls.Add(this.Dailer);
            // The dial pad keeps to the right edge; the code lays everything else out beside it.
            // 
            // Dailer
            // 
            this.Dailer.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.Dailer.BackColor = System.Drawing.Color.Gainsboro;
            this.Dailer.Location = new System.Drawing.Point(screenWidth - 385, 0);
            this.Dailer.Name = "Dailer";
            this.Dailer.Size = new System.Drawing.Size(380, screenHeight - 100);
            this.Dailer.Paint += new System.Windows.Forms.PaintEventHandler(this.Dailer_Paint);
            this.Dailer.Controls.Add(this.userdp);
            this.Dailer.Controls.Add(this.userName);
            this.Dailer.Controls.Add(this.userStatus);
            this.Dailer.Controls.Add(this.loginext);
            this.Dailer.Controls.Add(this.btn3Mike);
            this.Dailer.Controls.Add(this.label1);
            this.Dailer.Controls.Add(this.panel19);
            this.Dailer.Controls.Add(this.paneldailerTextbox);
            this.Dailer.Controls.Add(this.paneldailerNumbers);
            this.Dailer.Controls.Add(this.paneldailerCallbuttons);
            this.Dailer.Controls.Add(this.panel16);
            this.Dailer.Controls.Add(this.pictureBoxSpeaker);
            this.Dailer.Controls.Add(this.trackBar1Speaker);
            this.Dailer.Controls.Add(this.pictureBoxMic);
            this.Dailer.Controls.Add(this.trackBarMicrophone);
            this.Dailer.Controls.Add(this.pictureBoxRinger);
            this.Dailer.Controls.Add(this.trackBarRinger);
            this.Dailer.Controls.Add(this.panel1);
            this.Dailer.Controls.Add(this.contactspanal);
            this.Dailer.Controls.Add(this.dsspanal);
            this.Dailer.Controls.Add(this.userActivityPanel);
            // 
            // userdp
            // 
            this.userdp.BackColor = System.Drawing.Color.SteelBlue;
            this.userdp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.userdp.Font = new System.Drawing.Font("Segoe UI", 11F, System.Drawing.FontStyle.Bold);
            this.userdp.ForeColor = System.Drawing.Color.White;
            this.userdp.Location = new System.Drawing.Point(10, 10);
            this.userdp.Name = "userdp";
            this.userdp.Size = new System.Drawing.Size(46, 46);
            this.userdp.TabIndex = 0;
            this.userdp.UseVisualStyleBackColor = false;
            this.userdp.Click += new System.EventHandler(this.userdp_Click);
            // 
            // userName
            // 
            this.userName.AutoSize = true;
            this.userName.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.userName.Location = new System.Drawing.Point(64, 12);
            this.userName.Name = "userName";
            // 
            // userStatus
            // 
            this.userStatus.AutoSize = true;
            this.userStatus.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.userStatus.Location = new System.Drawing.Point(64, 36);
            this.userStatus.Name = "userStatus";
            // 
            // loginext
            // 
            this.loginext.AutoSize = true;
            this.loginext.Location = new System.Drawing.Point(250, 36);
            this.loginext.Name = "loginext";
            this.loginext.Click += new System.EventHandler(this.loginext_Click);
            // 
            // btn3Mike
            // 
            this.btn3Mike.BackColor = System.Drawing.Color.Green;
            this.btn3Mike.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn3Mike.Image = global::TaldeLia.Properties.Resources.icons8_mike_30__1_;
            this.btn3Mike.Location = new System.Drawing.Point(320, 12);
            this.btn3Mike.Name = "btn3Mike";
            this.btn3Mike.Size = new System.Drawing.Size(36, 36);
            this.btn3Mike.UseVisualStyleBackColor = false;
            this.btn3Mike.Click += new System.EventHandler(this.btn3Mike_Click);
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Segoe UI", 11F, System.Drawing.FontStyle.Bold);
            this.label1.Location = new System.Drawing.Point(10, 62);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(340, 22);
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // Call strip: TelephonyApplication.MakeCall moves lableContactName to (65, 11) or (20, 11).
            // 
            // panel19
            // 
            this.panel19.Location = new System.Drawing.Point(0, 88);
            this.panel19.Name = "panel19";
            this.panel19.Size = new System.Drawing.Size(360, 60);
            this.panel19.Controls.Add(this.lableContactName);
            this.panel19.Controls.Add(this.labelContact);
            this.panel19.Controls.Add(this.duration);
            // 
            // lableContactName
            // 
            this.lableContactName.AutoSize = true;
            this.lableContactName.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.lableContactName.Location = new System.Drawing.Point(65, 11);
            this.lableContactName.Name = "lableContactName";
            // 
            // labelContact
            // 
            this.labelContact.AutoSize = true;
            this.labelContact.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.labelContact.ForeColor = System.Drawing.Color.SteelBlue;
            this.labelContact.Location = new System.Drawing.Point(65, 35);
            this.labelContact.Name = "labelContact";
            // 
            // duration
            // 
            this.duration.AutoSize = true;
            this.duration.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.duration.Location = new System.Drawing.Point(250, 35);
            this.duration.Name = "duration";
            // Video surface (335x205), shown only during a video call; DashBoard_Load adds it to Dailer.
            // 
            // panel16
            // 
            this.panel16.BackColor = System.Drawing.Color.Black;
            this.panel16.Location = new System.Drawing.Point(12, 150);
            this.panel16.Name = "panel16";
            this.panel16.Size = new System.Drawing.Size(335, 205);
            this.panel16.Visible = false;
            // 
            // paneldailerTextbox
            // 
            this.paneldailerTextbox.Location = new System.Drawing.Point(60, 360);
            this.paneldailerTextbox.Name = "paneldailerTextbox";
            this.paneldailerTextbox.Size = new System.Drawing.Size(250, 44);
            this.paneldailerTextbox.Controls.Add(this.textBox1);
            this.paneldailerTextbox.Controls.Add(this.dropDownbtn);
            this.paneldailerTextbox.Controls.Add(this.buttonBackspace);
            // 
            // textBox1
            // 
            this.textBox1.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Bold);
            this.textBox1.Location = new System.Drawing.Point(0, 6);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(176, 32);
            this.textBox1.TabIndex = 1;
            this.textBox1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox1_KeyPress);
            this.textBox1.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
            // 
            // dropDownbtn
            // 
            this.dropDownbtn.BackColor = System.Drawing.Color.FromArgb(55, 71, 79);
            this.dropDownbtn.Depth = 0;
            this.dropDownbtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.dropDownbtn.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.dropDownbtn.ForeColor = System.Drawing.Color.White;
            this.dropDownbtn.HighEmphasis = true;
            this.dropDownbtn.Location = new System.Drawing.Point(178, 4);
            this.dropDownbtn.MouseState = MaterialSkin.MouseState.HOVER;
            this.dropDownbtn.Name = "dropDownbtn";
            this.dropDownbtn.Size = new System.Drawing.Size(32, 36);
            this.dropDownbtn.Text = "\u25BC";
            this.dropDownbtn.Type = MaterialSkin.Controls.MaterialButton.MaterialButtonType.Contained;
            this.dropDownbtn.UseVisualStyleBackColor = false;
            this.dropDownbtn.Click += new System.EventHandler(this.dropDownbtn_Click);
            // 
            // buttonBackspace
            // 
            this.buttonBackspace.BackColor = System.Drawing.Color.FromArgb(55, 71, 79);
            this.buttonBackspace.Depth = 0;
            this.buttonBackspace.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonBackspace.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            this.buttonBackspace.ForeColor = System.Drawing.Color.White;
            this.buttonBackspace.HighEmphasis = true;
            this.buttonBackspace.Location = new System.Drawing.Point(212, 4);
            this.buttonBackspace.MouseState = MaterialSkin.MouseState.HOVER;
            this.buttonBackspace.Name = "buttonBackspace";
            this.buttonBackspace.Size = new System.Drawing.Size(36, 36);
            this.buttonBackspace.Text = "\u232B";
            this.buttonBackspace.Type = MaterialSkin.Controls.MaterialButton.MaterialButtonType.Contained;
            this.buttonBackspace.UseVisualStyleBackColor = false;
            this.buttonBackspace.Click += new System.EventHandler(this.buttonBackspace_Click);
            // Number panel: three columns of five keys.
            // 
            // paneldailerNumbers
            // 
            this.paneldailerNumbers.Location = new System.Drawing.Point(45, 410);
            this.paneldailerNumbers.Name = "paneldailerNumbers";
            this.paneldailerNumbers.Size = new System.Drawing.Size(270, 255);
            this.paneldailerNumbers.Controls.Add(this.panel10);
            this.paneldailerNumbers.Controls.Add(this.panel12);
            this.paneldailerNumbers.Controls.Add(this.panel13);
            // 
            // panel10
            // 
            this.panel10.Location = new System.Drawing.Point(0, 0);
            this.panel10.Name = "panel10";
            this.panel10.Size = new System.Drawing.Size(90, 255);
            this.panel10.Paint += new System.Windows.Forms.PaintEventHandler(this.panel10_Paint);
            this.panel10.Controls.Add(this.btndail1);
            this.panel10.Controls.Add(this.btndail4);
            this.panel10.Controls.Add(this.btndail7);
            this.panel10.Controls.Add(this.btndailStar);
            this.panel10.Controls.Add(this.btndailR);
            // 
            // btndail1
            // 
            this.btndail1.BackColor = System.Drawing.Color.FromArgb(55, 71, 79);
            this.btndail1.Depth = 0;
            this.btndail1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btndail1.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Bold);
            this.btndail1.ForeColor = System.Drawing.Color.White;
            this.btndail1.HighEmphasis = true;
            this.btndail1.Location = new System.Drawing.Point(5, 5);
            this.btndail1.MouseState = MaterialSkin.MouseState.HOVER;
            this.btndail1.Name = "btndail1";
            this.btndail1.Size = new System.Drawing.Size(80, 45);
            this.btndail1.Text = "1";
            this.btndail1.Type = MaterialSkin.Controls.MaterialButton.MaterialButtonType.Contained;
            this.btndail1.UseVisualStyleBackColor = false;
            this.btndail1.Click += new System.EventHandler(this.btndail1_Click);
            // 
            // btndail4
            // 
            this.btndail4.BackColor = System.Drawing.Color.FromArgb(55, 71, 79);
            this.btndail4.Depth = 0;
            this.btndail4.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btndail4.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Bold);
            this.btndail4.ForeColor = System.Drawing.Color.White;
            this.btndail4.HighEmphasis = true;
            this.btndail4.Location = new System.Drawing.Point(5, 55);
            this.btndail4.MouseState = MaterialSkin.MouseState.HOVER;
            this.btndail4.Name = "btndail4";
            this.btndail4.Size = new System.Drawing.Size(80, 45);
            this.btndail4.Text = "4";
            this.btndail4.Type = MaterialSkin.Controls.MaterialButton.MaterialButtonType.Contained;
            this.btndail4.UseVisualStyleBackColor = false;
            this.btndail4.Click += new System.EventHandler(this.btndail4_Click);
            // 
            // btndail7
            // 
            this.btndail7.BackColor = System.Drawing.Color.FromArgb(55, 71, 79);
            this.btndail7.Depth = 0;
            this.btndail7.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btndail7.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Bold);
            this.btndail7.ForeColor = System.Drawing.Color.White;
            this.btndail7.HighEmphasis = true;
            this.btndail7.Location = new System.Drawing.Point(5, 105);
            this.btndail7.MouseState = MaterialSkin.MouseState.HOVER;
            this.btndail7.Name = "btndail7";
            this.btndail7.Size = new System.Drawing.Size(80, 45);
            this.btndail7.Text = "7";
            this.btndail7.Type = MaterialSkin.Controls.MaterialButton.MaterialButtonType.Contained;
            this.btndail7.UseVisualStyleBackColor = false;
            this.btndail7.Click += new System.EventHandler(this.btndail7_Click);
            // 
            // btndailStar
            // 
            this.btndailStar.BackColor = System.Drawing.Color.FromArgb(55, 71, 79);
            this.btndailStar.Depth = 0;
            this.btndailStar.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btndailStar.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Bold);
            this.btndailStar.ForeColor = System.Drawing.Color.White;
            this.btndailStar.HighEmphasis = true;
            this.btndailStar.Location = new System.Drawing.Point(5, 155);
            this.btndailStar.MouseState = MaterialSkin.MouseState.HOVER;
            this.btndailStar.Name = "btndailStar";
            this.btndailStar.Size = new System.Drawing.Size(80, 45);
            this.btndailStar.Text = "*";
            this.btndailStar.Type = MaterialSkin.Controls.MaterialButton.MaterialButtonType.Contained;
            this.btndailStar.UseVisualStyleBackColor = false;
            this.btndailStar.Click += new System.EventHandler(this.btndailStar_Click);
            // 
            // btndailR
            // 
            this.btndailR.BackColor = System.Drawing.Color.FromArgb(55, 71, 79);
            this.btndailR.Depth = 0;
            this.btndailR.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btndailR.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Bold);
            this.btndailR.ForeColor = System.Drawing.Color.White;
            this.btndailR.HighEmphasis = true;
            this.btndailR.Location = new System.Drawing.Point(5, 205);
            this.btndailR.MouseState = MaterialSkin.MouseState.HOVER;
            this.btndailR.Name = "btndailR";
            this.btndailR.Size = new System.Drawing.Size(80, 45);
            this.btndailR.Text = "R";
            this.btndailR.Type = MaterialSkin.Controls.MaterialButton.MaterialButtonType.Contained;
            this.btndailR.UseVisualStyleBackColor = false;
            this.btndailR.Click += new System.EventHandler(this.btndailR_Click);
            // 
            // panel12
            // 
            this.panel12.Location = new System.Drawing.Point(90, 0);
            this.panel12.Name = "panel12";
            this.panel12.Size = new System.Drawing.Size(90, 255);
            this.panel12.Controls.Add(this.btndail2);
            this.panel12.Controls.Add(this.btndail5);
            this.panel12.Controls.Add(this.btndail8);
            this.panel12.Controls.Add(this.btndailZero);
            this.panel12.Controls.Add(this.btndailPlus);
            // 
            // btndail2
            // 
            this.btndail2.BackColor = System.Drawing.Color.FromArgb(55, 71, 79);
            this.btndail2.Depth = 0;
            this.btndail2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btndail2.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Bold);
            this.btndail2.ForeColor = System.Drawing.Color.White;
            this.btndail2.HighEmphasis = true;
            this.btndail2.Location = new System.Drawing.Point(5, 5);
            this.btndail2.MouseState = MaterialSkin.MouseState.HOVER;
            this.btndail2.Name = "btndail2";
            this.btndail2.Size = new System.Drawing.Size(80, 45);
            this.btndail2.Text = "2";
            this.btndail2.Type = MaterialSkin.Controls.MaterialButton.MaterialButtonType.Contained;
            this.btndail2.UseVisualStyleBackColor = false;
            this.btndail2.Click += new System.EventHandler(this.btndail2_Click);
            // 
            // btndail5
            // 
            this.btndail5.BackColor = System.Drawing.Color.FromArgb(55, 71, 79);
            this.btndail5.Depth = 0;
            this.btndail5.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btndail5.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Bold);
            this.btndail5.ForeColor = System.Drawing.Color.White;
            this.btndail5.HighEmphasis = true;
            this.btndail5.Location = new System.Drawing.Point(5, 55);
            this.btndail5.MouseState = MaterialSkin.MouseState.HOVER;
            this.btndail5.Name = "btndail5";
            this.btndail5.Size = new System.Drawing.Size(80, 45);
            this.btndail5.Text = "5";
            this.btndail5.Type = MaterialSkin.Controls.MaterialButton.MaterialButtonType.Contained;
            this.btndail5.UseVisualStyleBackColor = false;
            this.btndail5.Click += new System.EventHandler(this.btndail5_Click);
            // 
            // btndail8
            // 
            this.btndail8.BackColor = System.Drawing.Color.FromArgb(55, 71, 79);
            this.btndail8.Depth = 0;
            this.btndail8.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btndail8.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Bold);
            this.btndail8.ForeColor = System.Drawing.Color.White;
            this.btndail8.HighEmphasis = true;
            this.btndail8.Location = new System.Drawing.Point(5, 105);
            this.btndail8.MouseState = MaterialSkin.MouseState.HOVER;
            this.btndail8.Name = "btndail8";
            this.btndail8.Size = new System.Drawing.Size(80, 45);
            this.btndail8.Text = "8";
            this.btndail8.Type = MaterialSkin.Controls.MaterialButton.MaterialButtonType.Contained;
            this.btndail8.UseVisualStyleBackColor = false;
            this.btndail8.Click += new System.EventHandler(this.btndail8_Click);
            // 
            // btndailZero
            // 
            this.btndailZero.BackColor = System.Drawing.Color.FromArgb(55, 71, 79);
            this.btndailZero.Depth = 0;
            this.btndailZero.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btndailZero.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Bold);
            this.btndailZero.ForeColor = System.Drawing.Color.White;
            this.btndailZero.HighEmphasis = true;
            this.btndailZero.Location = new System.Drawing.Point(5, 155);
            this.btndailZero.MouseState = MaterialSkin.MouseState.HOVER;
            this.btndailZero.Name = "btndailZero";
            this.btndailZero.Size = new System.Drawing.Size(80, 45);
            this.btndailZero.Text = "0";
            this.btndailZero.Type = MaterialSkin.Controls.MaterialButton.MaterialButtonType.Contained;
            this.btndailZero.UseVisualStyleBackColor = false;
            this.btndailZero.Click += new System.EventHandler(this.btndailZero_Click);
            // 
            // btndailPlus
            // 
            this.btndailPlus.BackColor = System.Drawing.Color.FromArgb(55, 71, 79);
            this.btndailPlus.Depth = 0;
            this.btndailPlus.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btndailPlus.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Bold);
            this.btndailPlus.ForeColor = System.Drawing.Color.White;
            this.btndailPlus.HighEmphasis = true;
            this.btndailPlus.Location = new System.Drawing.Point(5, 205);
            this.btndailPlus.MouseState = MaterialSkin.MouseState.HOVER;
            this.btndailPlus.Name = "btndailPlus";
            this.btndailPlus.Size = new System.Drawing.Size(80, 45);
            this.btndailPlus.Text = "+";
            this.btndailPlus.Type = MaterialSkin.Controls.MaterialButton.MaterialButtonType.Contained;
            this.btndailPlus.UseVisualStyleBackColor = false;
            this.btndailPlus.Click += new System.EventHandler(this.btndailPlus_Click);
            // 
            // panel13
            // 
            this.panel13.Location = new System.Drawing.Point(180, 0);
            this.panel13.Name = "panel13";
            this.panel13.Size = new System.Drawing.Size(90, 255);
            this.panel13.Controls.Add(this.btndail3);
            this.panel13.Controls.Add(this.btndail6);
            this.panel13.Controls.Add(this.btndail9);
            this.panel13.Controls.Add(this.btndailHash);
            this.panel13.Controls.Add(this.btndailC);
            // 
            // btndail3
            // 
            this.btndail3.BackColor = System.Drawing.Color.FromArgb(55, 71, 79);
            this.btndail3.Depth = 0;
            this.btndail3.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btndail3.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Bold);
            this.btndail3.ForeColor = System.Drawing.Color.White;
            this.btndail3.HighEmphasis = true;
            this.btndail3.Location = new System.Drawing.Point(5, 5);
            this.btndail3.MouseState = MaterialSkin.MouseState.HOVER;
            this.btndail3.Name = "btndail3";
            this.btndail3.Size = new System.Drawing.Size(80, 45);
            this.btndail3.Text = "3";
            this.btndail3.Type = MaterialSkin.Controls.MaterialButton.MaterialButtonType.Contained;
            this.btndail3.UseVisualStyleBackColor = false;
            this.btndail3.Click += new System.EventHandler(this.btndail3_Click);
            // 
            // btndail6
            // 
            this.btndail6.BackColor = System.Drawing.Color.FromArgb(55, 71, 79);
            this.btndail6.Depth = 0;
            this.btndail6.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btndail6.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Bold);
            this.btndail6.ForeColor = System.Drawing.Color.White;
            this.btndail6.HighEmphasis = true;
            this.btndail6.Location = new System.Drawing.Point(5, 55);
            this.btndail6.MouseState = MaterialSkin.MouseState.HOVER;
            this.btndail6.Name = "btndail6";
            this.btndail6.Size = new System.Drawing.Size(80, 45);
            this.btndail6.Text = "6";
            this.btndail6.Type = MaterialSkin.Controls.MaterialButton.MaterialButtonType.Contained;
            this.btndail6.UseVisualStyleBackColor = false;
            this.btndail6.Click += new System.EventHandler(this.btndail6_Click);
            // 
            // btndail9
            // 
            this.btndail9.BackColor = System.Drawing.Color.FromArgb(55, 71, 79);
            this.btndail9.Depth = 0;
            this.btndail9.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btndail9.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Bold);
            this.btndail9.ForeColor = System.Drawing.Color.White;
            this.btndail9.HighEmphasis = true;
            this.btndail9.Location = new System.Drawing.Point(5, 105);
            this.btndail9.MouseState = MaterialSkin.MouseState.HOVER;
            this.btndail9.Name = "btndail9";
            this.btndail9.Size = new System.Drawing.Size(80, 45);
            this.btndail9.Text = "9";
            this.btndail9.Type = MaterialSkin.Controls.MaterialButton.MaterialButtonType.Contained;
            this.btndail9.UseVisualStyleBackColor = false;
            this.btndail9.Click += new System.EventHandler(this.btndail9_Click);
            // 
            // btndailHash
            // 
            this.btndailHash.BackColor = System.Drawing.Color.FromArgb(55, 71, 79);
            this.btndailHash.Depth = 0;
            this.btndailHash.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btndailHash.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Bold);
            this.btndailHash.ForeColor = System.Drawing.Color.White;
            this.btndailHash.HighEmphasis = true;
            this.btndailHash.Location = new System.Drawing.Point(5, 155);
            this.btndailHash.MouseState = MaterialSkin.MouseState.HOVER;
            this.btndailHash.Name = "btndailHash";
            this.btndailHash.Size = new System.Drawing.Size(80, 45);
            this.btndailHash.Text = "#";
            this.btndailHash.Type = MaterialSkin.Controls.MaterialButton.MaterialButtonType.Contained;
            this.btndailHash.UseVisualStyleBackColor = false;
            this.btndailHash.Click += new System.EventHandler(this.btndailHash_Click);
            // 
            // btndailC
            // 
            this.btndailC.BackColor = System.Drawing.Color.FromArgb(55, 71, 79);
            this.btndailC.Depth = 0;
            this.btndailC.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btndailC.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Bold);
            this.btndailC.ForeColor = System.Drawing.Color.White;
            this.btndailC.HighEmphasis = true;
            this.btndailC.Location = new System.Drawing.Point(5, 205);
            this.btndailC.MouseState = MaterialSkin.MouseState.HOVER;
            this.btndailC.Name = "btndailC";
            this.btndailC.Size = new System.Drawing.Size(80, 45);
            this.btndailC.Text = "C";
            this.btndailC.Type = MaterialSkin.Controls.MaterialButton.MaterialButtonType.Contained;
            this.btndailC.UseVisualStyleBackColor = false;
            this.btndailC.Click += new System.EventHandler(this.btndailC_Click);
            // Call buttons: customeBtn() adds them at x 10 to 308, each 44x36.
            // 
            // paneldailerCallbuttons
            // 
            this.paneldailerCallbuttons.Location = new System.Drawing.Point(4, 670);
            this.paneldailerCallbuttons.Name = "paneldailerCallbuttons";
            this.paneldailerCallbuttons.Size = new System.Drawing.Size(352, 36);
            // Volume sliders, 0-100. showDailer moves them down by panel16.Height when video calls are on;
            // otherwise it moves the pad panels up by that height to meet them.
            // 
            // pictureBoxSpeaker
            // 
            this.pictureBoxSpeaker.Image = global::TaldeLia.Properties.Resources.icons8_speaker_30__2_2;
            this.pictureBoxSpeaker.Location = new System.Drawing.Point(14, 512);
            this.pictureBoxSpeaker.Name = "pictureBoxSpeaker";
            this.pictureBoxSpeaker.Size = new System.Drawing.Size(30, 30);
            this.pictureBoxSpeaker.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBoxSpeaker.TabStop = false;
            // 
            // trackBar1Speaker
            // 
            this.trackBar1Speaker.Location = new System.Drawing.Point(50, 508);
            this.trackBar1Speaker.Maximum = 100;
            this.trackBar1Speaker.Name = "trackBar1Speaker";
            this.trackBar1Speaker.Size = new System.Drawing.Size(260, 45);
            this.trackBar1Speaker.TickFrequency = 10;
            this.trackBar1Speaker.Value = 50;
            this.trackBar1Speaker.Scroll += new System.EventHandler(this.trackBar1Speaker_Scroll);
            // 
            // pictureBoxMic
            // 
            this.pictureBoxMic.Image = global::TaldeLia.Properties.Resources.icons8_mike_30__1_1;
            this.pictureBoxMic.Location = new System.Drawing.Point(14, 557);
            this.pictureBoxMic.Name = "pictureBoxMic";
            this.pictureBoxMic.Size = new System.Drawing.Size(30, 30);
            this.pictureBoxMic.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBoxMic.TabStop = false;
            // 
            // trackBarMicrophone
            // 
            this.trackBarMicrophone.Location = new System.Drawing.Point(50, 553);
            this.trackBarMicrophone.Maximum = 100;
            this.trackBarMicrophone.Name = "trackBarMicrophone";
            this.trackBarMicrophone.Size = new System.Drawing.Size(260, 45);
            this.trackBarMicrophone.TickFrequency = 10;
            this.trackBarMicrophone.Value = 50;
            this.trackBarMicrophone.Scroll += new System.EventHandler(this.trackBarMicrophone_Scroll);
            // 
            // pictureBoxRinger
            // 
            this.pictureBoxRinger.Image = global::TaldeLia.Properties.Resources.icons8_speaker_30__5_;
            this.pictureBoxRinger.Location = new System.Drawing.Point(14, 602);
            this.pictureBoxRinger.Name = "pictureBoxRinger";
            this.pictureBoxRinger.Size = new System.Drawing.Size(30, 30);
            this.pictureBoxRinger.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBoxRinger.TabStop = false;
            // 
            // trackBarRinger
            // 
            this.trackBarRinger.Location = new System.Drawing.Point(50, 598);
            this.trackBarRinger.Maximum = 100;
            this.trackBarRinger.Name = "trackBarRinger";
            this.trackBarRinger.Size = new System.Drawing.Size(260, 45);
            this.trackBarRinger.TickFrequency = 10;
            this.trackBarRinger.Value = 50;
            this.trackBarRinger.Scroll += new System.EventHandler(this.trackBarRinger_Scroll);
            // Older contacts, DSS and activity tools, below the sliders.
            // 
            // panel1
            // 
            this.panel1.Location = new System.Drawing.Point(0, 860);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(360, 36);
            this.panel1.Paint += new System.Windows.Forms.PaintEventHandler(this.panel1_Paint);
            this.panel1.Controls.Add(this.Contactsall);
            this.panel1.Controls.Add(this.btnDSS);
            this.panel1.Controls.Add(this.button2);
            this.panel1.Controls.Add(this.userActivity);
            this.panel1.Controls.Add(this.buttonDisconnect);
            this.panel1.Controls.Add(this.btn3);
            // 
            // Contactsall
            // 
            this.Contactsall.BackColor = System.Drawing.Color.LightSkyBlue;
            this.Contactsall.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.Contactsall.Font = new System.Drawing.Font("Segoe UI", 8F, System.Drawing.FontStyle.Bold);
            this.Contactsall.Location = new System.Drawing.Point(4, 4);
            this.Contactsall.Name = "Contactsall";
            this.Contactsall.Size = new System.Drawing.Size(66, 28);
            this.Contactsall.Text = "Contacts";
            this.Contactsall.UseVisualStyleBackColor = false;
            this.Contactsall.Click += new System.EventHandler(this.Contactsall_Click);
            // 
            // btnDSS
            // 
            this.btnDSS.BackColor = System.Drawing.Color.LightSkyBlue;
            this.btnDSS.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnDSS.Font = new System.Drawing.Font("Segoe UI", 8F, System.Drawing.FontStyle.Bold);
            this.btnDSS.Location = new System.Drawing.Point(72, 4);
            this.btnDSS.Name = "btnDSS";
            this.btnDSS.Size = new System.Drawing.Size(44, 28);
            this.btnDSS.Text = "DSS";
            this.btnDSS.UseVisualStyleBackColor = false;
            this.btnDSS.Click += new System.EventHandler(this.btnDSS_Click);
            // 
            // button2
            // 
            this.button2.BackColor = System.Drawing.Color.LightSkyBlue;
            this.button2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button2.Font = new System.Drawing.Font("Segoe UI", 8F, System.Drawing.FontStyle.Bold);
            this.button2.Location = new System.Drawing.Point(118, 4);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(56, 28);
            this.button2.Text = "Resync";
            this.button2.UseVisualStyleBackColor = false;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // userActivity
            // 
            this.userActivity.BackColor = System.Drawing.Color.LightSkyBlue;
            this.userActivity.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.userActivity.Font = new System.Drawing.Font("Segoe UI", 8F, System.Drawing.FontStyle.Bold);
            this.userActivity.Location = new System.Drawing.Point(176, 4);
            this.userActivity.Name = "userActivity";
            this.userActivity.Size = new System.Drawing.Size(60, 28);
            this.userActivity.Text = "Activity";
            this.userActivity.UseVisualStyleBackColor = false;
            this.userActivity.Click += new System.EventHandler(this.userActivity_Click);
            // 
            // buttonDisconnect
            // 
            this.buttonDisconnect.BackColor = System.Drawing.Color.LightSkyBlue;
            this.buttonDisconnect.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonDisconnect.Font = new System.Drawing.Font("Segoe UI", 8F, System.Drawing.FontStyle.Bold);
            this.buttonDisconnect.Location = new System.Drawing.Point(238, 4);
            this.buttonDisconnect.Name = "buttonDisconnect";
            this.buttonDisconnect.Size = new System.Drawing.Size(90, 28);
            this.buttonDisconnect.Text = "Hang up all";
            this.buttonDisconnect.UseVisualStyleBackColor = false;
            this.buttonDisconnect.Click += new System.EventHandler(this.disconnect_Click_1);
            // 
            // btn3
            // 
            this.btn3.Name = "btn3";
            this.btn3.Location = new System.Drawing.Point(330, 4);
            this.btn3.Size = new System.Drawing.Size(26, 28);
            this.btn3.Visible = false;
            this.btn3.Click += new System.EventHandler(this.btn3_Click);
            // 
            // contactspanal
            // 
            this.contactspanal.BackColor = System.Drawing.Color.White;
            this.contactspanal.Location = new System.Drawing.Point(0, 900);
            this.contactspanal.Name = "contactspanal";
            this.contactspanal.Size = new System.Drawing.Size(360, 250);
            this.contactspanal.Visible = false;
            this.contactspanal.Paint += new System.Windows.Forms.PaintEventHandler(this.contactspanal_Paint_1);
            this.contactspanal.Controls.Add(this.panel8);
            this.contactspanal.Controls.Add(this.textBox2);
            this.contactspanal.Controls.Add(this.btnCross);
            // 
            // textBox2
            // 
            this.textBox2.Location = new System.Drawing.Point(2, 2);
            this.textBox2.Name = "textBox2";
            this.textBox2.Size = new System.Drawing.Size(320, 24);
            this.textBox2.TextChanged += new System.EventHandler(this.textBox2_TextChanged);
            // 
            // btnCross
            // 
            this.btnCross.Location = new System.Drawing.Point(326, 2);
            this.btnCross.Name = "btnCross";
            this.btnCross.Size = new System.Drawing.Size(30, 24);
            this.btnCross.Text = "X";
            this.btnCross.Click += new System.EventHandler(this.btnCross_Click);
            // 
            // panel8
            // 
            this.panel8.Location = new System.Drawing.Point(0, 30);
            this.panel8.Name = "panel8";
            this.panel8.Size = new System.Drawing.Size(360, 220);
            this.panel8.Paint += new System.Windows.Forms.PaintEventHandler(this.panel8_Paint);
            this.panel8.Controls.Add(this.contactgrid);
            // 
            // dsspanal
            // 
            this.dsspanal.Location = new System.Drawing.Point(0, 900);
            this.dsspanal.Name = "dsspanal";
            this.dsspanal.Size = new System.Drawing.Size(360, 250);
            this.dsspanal.Visible = false;
            // 
            // userActivityPanel
            // 
            this.userActivityPanel.Location = new System.Drawing.Point(0, 900);
            this.userActivityPanel.Name = "userActivityPanel";
            this.userActivityPanel.Size = new System.Drawing.Size(360, 250);
            this.userActivityPanel.Controls.Add(this.listBox1);
            // 
            // listBox1
            // 
            this.listBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBox1.Name = "listBox1";
            // Parented by the constructor (beside the dial pad) or the conference page.
            // 
            // webView21
            // 
            this.webView21.Location = new System.Drawing.Point(0, 0);
            this.webView21.Name = "webView21";
            this.webView21.Size = new System.Drawing.Size(800, 600);
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.Name = "contextMenuStrip";
            // 
            // DashBoard
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(screenWidth, screenHeight);
            this.Controls.Add(this.panel2);
            this.Name = "DashBoard";
            this.Text = "DashBoard";
            this.Load += new System.EventHandler(this.DashBoard_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxSpeaker)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar1Speaker)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxMic)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarMicrophone)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxRinger)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarRinger)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.webView21)).EndInit();
            this.panel2.ResumeLayout(false);
            this.Dailer.ResumeLayout(false);
            this.panel19.ResumeLayout(false);
            this.paneldailerTextbox.ResumeLayout(false);
            this.paneldailerNumbers.ResumeLayout(false);
            this.panel10.ResumeLayout(false);
            this.panel12.ResumeLayout(false);
            this.panel13.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.contactspanal.ResumeLayout(false);
            this.userActivityPanel.ResumeLayout(false);
            this.Dailer.PerformLayout();
            this.panel19.PerformLayout();
            this.paneldailerTextbox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
