/*
 * Drives a USB HID evaluation board from a Windows Forms window: it locates the board by vendor
 * and product ID, opens separate read and write handles, and controls it with small output reports
 * whose first two bytes pick a command. Load runs Startup, then FindTheHid, and only when the
 * board is found puts the controls into their starting state (PWM mode, light sensor powered
 * down). In PWM mode the slider sets a 0–255 duty value; with the sensor selected, timer1 polls a
 * sensor voltage and derives that duty itself. In ADIM mode the enable button and the DIM button,
 * repeated by timer2 while held, step a counter through 32 levels. The shared deviceDetected flag
 * gates most sends, and WndProc routes device-change messages so that removing the board ends the
 * application.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;


namespace CAT3649EVAL
    {
    /// <summary>
    /// Main window and sole owner of the board's handles; every UI event handler turns into one or
    /// more 9-byte reports sent through deviceWrite.
    /// </summary>
    public class FrmMain : Form
        {
        /*=====================================================*/
           private System.ComponentModel.IContainer components;
           private System.Windows.Forms.GroupBox pwmBox;
           private System.Windows.Forms.TrackBar intensSlider;
           private System.Windows.Forms.GroupBox adimBox;
           private System.Windows.Forms.PictureBox redLED;
           private System.Windows.Forms.Label stepBox;
           private System.Windows.Forms.Label label1;
           private System.Windows.Forms.PictureBox grayLED;
           private System.Windows.Forms.Button dimButton;
           private System.Windows.Forms.Button enButton;
           private System.Windows.Forms.GroupBox groupBox2;
           private System.Windows.Forms.RadioButton adimCheck;
           private System.Windows.Forms.RadioButton pwmCheck;
           private System.Windows.Forms.GroupBox alsBox;
           private System.Windows.Forms.CheckBox alsCheck;
           private System.Windows.Forms.GroupBox gainBox;
           private System.Windows.Forms.RadioButton pdownCheck;
           private System.Windows.Forms.RadioButton lowCheck;
           private System.Windows.Forms.RadioButton mCheck;
           public System.Windows.Forms.Label vcBox;
           private System.Windows.Forms.Label label2;
           private System.Windows.Forms.GroupBox groupBox10;
           private System.Windows.Forms.Label ledBox;
           /// <summary>
           /// Its Maximum is switched between 100 (PWM percent) and 32 (ADIM steps) by the mode
           /// handlers, so any value written to it must respect whichever mode is active.
           /// </summary>
           public System.Windows.Forms.ProgressBar progressBar1;
           private System.Windows.Forms.PictureBox pictureBox1;
           private System.Windows.Forms.GroupBox groupBox6;
           private System.Windows.Forms.Label listBox;
           private System.Windows.Forms.Button exitButton;
           /// <summary>
           /// Sensor polling timer (150 ms, set in InitializeComponent); started by the Medium and
           /// Low gain handlers and stopped by power-down, the slider and exit.
           /// </summary>
           public System.Windows.Forms.Timer timer1;
           /// <summary>
           /// Auto-repeat timer for the DIM button (250 ms); it runs only between MouseDown and
           /// MouseUp while ADIM is enabled.
           /// </summary>
           public System.Windows.Forms.Timer timer2;
           /// <summary>
           /// Waveform display for PWM mode; it shares its location and size with adim1, and the
           /// mode handlers show one and hide the other.
           /// </summary>
           private PWM1.PWM1 pwm1;
           /// <summary>
           /// Step display for ADIM mode, drawn in the same spot as pwm1.
           /// </summary>
           private adim1.adim1 adim1;
        /*=====================================================*/
           Debugging MyDebugging = new Debugging ();
           /// <summary>
           /// Supplies the device enumeration, path matching and notification registration used by
           /// FindTheHid, OnDeviceChange and Shutdown.
           /// </summary>
           DeviceManagement MyDeviceManagement = new DeviceManagement ();
           /// <summary>
           /// Holds the matched device's attributes and capabilities; Capabilities supplies the
           /// report lengths that size every read and write buffer.
           /// </summary>
           Hid CAT3649_HID = new Hid();
           /// <summary>
           /// Latest input report; replaced with a device-sized array by ReadReport after a
           /// successful read, otherwise it keeps its previous contents.
           /// </summary>
           public byte[] inputBuffer = new byte[9];
           private IntPtr deviceNotificationHandle;
           /// <summary>
           /// Set when the read handle cannot be opened; in that case no write handle is opened
           /// either.
           /// </summary>
           private Boolean exclusiveAccess;
           /// <summary>
           /// Handle opened with no access rights; it is used only to query attributes,
           /// capabilities and buffer counts, never to transfer reports.
           /// </summary>
           private Microsoft.Win32.SafeHandles.SafeFileHandle hidHandle;
           private string hidUsage;
           /// <summary>
           /// Gate for sending: WriteReport copies the caller's bytes only while this is true, and
           /// the timers and handlers check it before they touch the board.
           /// </summary>
           public Boolean deviceDetected;
           /// <summary>
           /// Path of the matched board; OnDeviceChange compares arrival and removal messages
           /// against it.
           /// </summary>
           private string myDevicePathName;
           /// <summary>
           /// Overlapped read handle used by ReadReport.
           /// </summary>
           private Microsoft.Win32.SafeHandles.SafeFileHandle readHandle ;
           /// <summary>
           /// Write handle used for every output report; it stays null if the read handle failed to
           /// open.
           /// </summary>
           private Microsoft.Win32.SafeHandles.SafeFileHandle writeHandle ;
        /*======================================================*/
           internal FrmMain FrmMy;
           /// <summary>
           /// Duty byte last derived by timer1; ton and toff always add up to 255.
           /// </summary>
           byte ton;
           String tonText;
           String toffText;
           byte toff;
           /// <summary>
           /// ADIM enable state, flipped by each press of the enable button and cleared whenever
           /// the UI returns to PWM mode.
           /// </summary>
           bool enFlag;
           /// <summary>
           /// Current ADIM step, 1 to 32; each DIM press or timer2 tick advances it and wraps 33
           /// back to 1.
           /// </summary>
           int stepValue;
        /*======================================================*/
        protected override void Dispose(bool disposing)
                {
                    if (disposing && (components != null))
                        {
                        components.Dispose();
                        }
                    base.Dispose(disposing);
                }
        /// <summary>
        /// Designer layout: pwm1 and adim1 sit at the same spot, and redLED and grayLED are stacked
        /// at (86,31) so that showing one and hiding the other looks like a single LED turning on.
        /// The slider's 0–255 range matches the duty byte sent to the board.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmMain));
            this.pwmBox = new System.Windows.Forms.GroupBox();
            this.adim1 = new adim1.adim1();
            this.pwm1 = new PWM1.PWM1();
            this.intensSlider = new System.Windows.Forms.TrackBar();
            this.adimBox = new System.Windows.Forms.GroupBox();
            this.redLED = new System.Windows.Forms.PictureBox();
            this.stepBox = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.grayLED = new System.Windows.Forms.PictureBox();
            this.dimButton = new System.Windows.Forms.Button();
            this.enButton = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.adimCheck = new System.Windows.Forms.RadioButton();
            this.pwmCheck = new System.Windows.Forms.RadioButton();
            this.alsBox = new System.Windows.Forms.GroupBox();
            this.alsCheck = new System.Windows.Forms.CheckBox();
            this.gainBox = new System.Windows.Forms.GroupBox();
            this.pdownCheck = new System.Windows.Forms.RadioButton();
            this.lowCheck = new System.Windows.Forms.RadioButton();
            this.mCheck = new System.Windows.Forms.RadioButton();
            this.vcBox = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox10 = new System.Windows.Forms.GroupBox();
            this.ledBox = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.listBox = new System.Windows.Forms.Label();
            this.exitButton = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.timer2 = new System.Windows.Forms.Timer(this.components);
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pwmBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.intensSlider)).BeginInit();
            this.adimBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.redLED)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grayLED)).BeginInit();
            this.groupBox2.SuspendLayout();
            this.alsBox.SuspendLayout();
            this.gainBox.SuspendLayout();
            this.groupBox10.SuspendLayout();
            this.groupBox6.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pwmBox
            // 
            this.pwmBox.Controls.Add(this.adim1);
            this.pwmBox.Controls.Add(this.pwm1);
            this.pwmBox.Controls.Add(this.intensSlider);
            this.pwmBox.ForeColor = System.Drawing.Color.Blue;
            this.pwmBox.Location = new System.Drawing.Point(149, 153);
            this.pwmBox.Name = "pwmBox";
            this.pwmBox.Size = new System.Drawing.Size(366, 155);
            this.pwmBox.TabIndex = 98;
            this.pwmBox.TabStop = false;
            this.pwmBox.Text = "CAT3649 Command Mode";
            // 
            // adim1
            // 
            this.adim1.En = 0;
            this.adim1.Location = new System.Drawing.Point(5, 16);
            this.adim1.Name = "adim1";
            this.adim1.Size = new System.Drawing.Size(355, 100);
            this.adim1.Start = 0;
            this.adim1.Step = 0;
            this.adim1.TabIndex = 0;
            this.adim1.TabStop = false;
            this.adim1.Text = "Pulse - Dimming";
            // 
            // pwm1
            // 
            this.pwm1.Culoare = System.Drawing.Color.Red;
            this.pwm1.Location = new System.Drawing.Point(5, 16);
            this.pwm1.Name = "pwm1";
            this.pwm1.Size = new System.Drawing.Size(355, 100);
            this.pwm1.TabIndex = 88;
            this.pwm1.TabStop = false;
            this.pwm1.Text = "PWM";
            this.pwm1.ToffTEXT = null;
            this.pwm1.TonTEXT = null;
            this.pwm1.ValueOff = 0;
            this.pwm1.ValueOn = 0;
            // 
            // intensSlider
            // 
            this.intensSlider.AutoSize = false;
            this.intensSlider.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.intensSlider.Location = new System.Drawing.Point(19, 123);
            this.intensSlider.Maximum = 255;
            this.intensSlider.Name = "intensSlider";
            this.intensSlider.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.intensSlider.Size = new System.Drawing.Size(333, 23);
            this.intensSlider.TabIndex = 87;
            this.intensSlider.TickStyle = System.Windows.Forms.TickStyle.None;
            this.intensSlider.ValueChanged += new System.EventHandler(this.intensSlider_ValueChanged);
            // 
            // adimBox
            // 
            this.adimBox.Controls.Add(this.redLED);
            this.adimBox.Controls.Add(this.stepBox);
            this.adimBox.Controls.Add(this.label1);
            this.adimBox.Controls.Add(this.grayLED);
            this.adimBox.Controls.Add(this.dimButton);
            this.adimBox.Controls.Add(this.enButton);
            this.adimBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.adimBox.Location = new System.Drawing.Point(9, 153);
            this.adimBox.Name = "adimBox";
            this.adimBox.Size = new System.Drawing.Size(133, 155);
            this.adimBox.TabIndex = 96;
            this.adimBox.TabStop = false;
            this.adimBox.Text = "ADIM";
            // 
            // redLED
            // 
            this.redLED.Image = global::CAT3649EVAL_7.Properties.Resources.led3;
            this.redLED.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.redLED.Location = new System.Drawing.Point(86, 31);
            this.redLED.Name = "redLED";
            this.redLED.Size = new System.Drawing.Size(33, 30);
            this.redLED.TabIndex = 4;
            this.redLED.TabStop = false;
            // 
            // stepBox
            // 
            this.stepBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.stepBox.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.stepBox.Location = new System.Drawing.Point(86, 122);
            this.stepBox.Name = "stepBox";
            this.stepBox.Size = new System.Drawing.Size(34, 24);
            this.stepBox.TabIndex = 6;
            this.stepBox.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label1.Location = new System.Drawing.Point(9, 127);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(60, 15);
            this.label1.TabIndex = 5;
            this.label1.Text = "Step Nr.  :";
            // 
            // grayLED
            // 
            this.grayLED.Image = global::CAT3649EVAL_7.Properties.Resources.led4;
            this.grayLED.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.grayLED.Location = new System.Drawing.Point(86, 31);
            this.grayLED.Name = "grayLED";
            this.grayLED.Size = new System.Drawing.Size(33, 30);
            this.grayLED.TabIndex = 3;
            this.grayLED.TabStop = false;
            // 
            // dimButton
            // 
            this.dimButton.FlatAppearance.BorderColor = System.Drawing.Color.Blue;
            this.dimButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.dimButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.dimButton.Location = new System.Drawing.Point(6, 80);
            this.dimButton.Name = "dimButton";
            this.dimButton.Size = new System.Drawing.Size(70, 30);
            this.dimButton.TabIndex = 1;
            this.dimButton.Text = "DIM";
            this.dimButton.UseVisualStyleBackColor = false;
            this.dimButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.dimButton_MouseDown);
            this.dimButton.MouseUp += new System.Windows.Forms.MouseEventHandler(this.dimButton_MouseUp);
            // 
            // enButton
            // 
            this.enButton.FlatAppearance.BorderColor = System.Drawing.Color.Blue;
            this.enButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.enButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.enButton.Location = new System.Drawing.Point(6, 31);
            this.enButton.Name = "enButton";
            this.enButton.Size = new System.Drawing.Size(70, 30);
            this.enButton.TabIndex = 0;
            this.enButton.Text = "EN/DIS";
            this.enButton.UseVisualStyleBackColor = false;
            this.enButton.Click += new System.EventHandler(this.enButton_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.adimCheck);
            this.groupBox2.Controls.Add(this.pwmCheck);
            this.groupBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.groupBox2.ForeColor = System.Drawing.Color.Blue;
            this.groupBox2.Location = new System.Drawing.Point(9, 79);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(133, 68);
            this.groupBox2.TabIndex = 95;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "CAT3649 Control";
            // 
            // adimCheck
            // 
            this.adimCheck.AutoSize = true;
            this.adimCheck.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.adimCheck.Location = new System.Drawing.Point(9, 42);
            this.adimCheck.Name = "adimCheck";
            this.adimCheck.Size = new System.Drawing.Size(111, 19);
            this.adimCheck.TabIndex = 1;
            this.adimCheck.TabStop = true;
            this.adimCheck.Text = "CAT3649  ADIM";
            this.adimCheck.UseVisualStyleBackColor = true;
            this.adimCheck.CheckedChanged += new System.EventHandler(this.adimCheck_CheckedChanged);
            // 
            // pwmCheck
            // 
            this.pwmCheck.AutoSize = true;
            this.pwmCheck.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pwmCheck.Location = new System.Drawing.Point(9, 19);
            this.pwmCheck.Name = "pwmCheck";
            this.pwmCheck.Size = new System.Drawing.Size(111, 19);
            this.pwmCheck.TabIndex = 0;
            this.pwmCheck.TabStop = true;
            this.pwmCheck.Text = "CAT3649  PWM";
            this.pwmCheck.UseVisualStyleBackColor = true;
            this.pwmCheck.CheckedChanged += new System.EventHandler(this.pwmCheck_CheckedChanged);
            // 
            // alsBox
            // 
            this.alsBox.Controls.Add(this.alsCheck);
            this.alsBox.Controls.Add(this.gainBox);
            this.alsBox.Controls.Add(this.vcBox);
            this.alsBox.Controls.Add(this.label2);
            this.alsBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.alsBox.ForeColor = System.Drawing.Color.Blue;
            this.alsBox.Location = new System.Drawing.Point(9, 314);
            this.alsBox.Name = "alsBox";
            this.alsBox.Size = new System.Drawing.Size(506, 78);
            this.alsBox.TabIndex = 97;
            this.alsBox.TabStop = false;
            this.alsBox.Text = "Ambient Light Sensor NOA1211";
            // 
            // alsCheck
            // 
            this.alsCheck.AutoSize = true;
            this.alsCheck.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.alsCheck.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.alsCheck.Location = new System.Drawing.Point(9, 38);
            this.alsCheck.Name = "alsCheck";
            this.alsCheck.Size = new System.Drawing.Size(60, 19);
            this.alsCheck.TabIndex = 2;
            this.alsCheck.Text = "Select";
            this.alsCheck.UseVisualStyleBackColor = true;
            this.alsCheck.CheckedChanged += new System.EventHandler(this.alsCheck_CheckedChanged);
            // 
            // gainBox
            // 
            this.gainBox.Controls.Add(this.pdownCheck);
            this.gainBox.Controls.Add(this.lowCheck);
            this.gainBox.Controls.Add(this.mCheck);
            this.gainBox.ForeColor = System.Drawing.Color.Blue;
            this.gainBox.Location = new System.Drawing.Point(83, 20);
            this.gainBox.Name = "gainBox";
            this.gainBox.Size = new System.Drawing.Size(287, 49);
            this.gainBox.TabIndex = 78;
            this.gainBox.TabStop = false;
            this.gainBox.Text = "Gain";
            // 
            // pdownCheck
            // 
            this.pdownCheck.AutoSize = true;
            this.pdownCheck.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pdownCheck.Location = new System.Drawing.Point(170, 19);
            this.pdownCheck.Name = "pdownCheck";
            this.pdownCheck.Size = new System.Drawing.Size(95, 19);
            this.pdownCheck.TabIndex = 2;
            this.pdownCheck.TabStop = true;
            this.pdownCheck.Text = "Power Down";
            this.pdownCheck.UseVisualStyleBackColor = true;
            this.pdownCheck.CheckedChanged += new System.EventHandler(this.pdownCheck_CheckedChanged);
            // 
            // lowCheck
            // 
            this.lowCheck.AutoSize = true;
            this.lowCheck.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lowCheck.Location = new System.Drawing.Point(101, 19);
            this.lowCheck.Name = "lowCheck";
            this.lowCheck.Size = new System.Drawing.Size(48, 19);
            this.lowCheck.TabIndex = 1;
            this.lowCheck.TabStop = true;
            this.lowCheck.Text = "Low";
            this.lowCheck.UseVisualStyleBackColor = true;
            this.lowCheck.CheckedChanged += new System.EventHandler(this.lowCheck_CheckedChanged);
            // 
            // mCheck
            // 
            this.mCheck.AutoSize = true;
            this.mCheck.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.mCheck.Location = new System.Drawing.Point(9, 19);
            this.mCheck.Name = "mCheck";
            this.mCheck.Size = new System.Drawing.Size(71, 19);
            this.mCheck.TabIndex = 0;
            this.mCheck.TabStop = true;
            this.mCheck.Text = "Medium";
            this.mCheck.UseVisualStyleBackColor = true;
            this.mCheck.CheckedChanged += new System.EventHandler(this.mCheck_CheckedChanged);
            // 
            // vcBox
            // 
            this.vcBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.vcBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this.vcBox.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.vcBox.Location = new System.Drawing.Point(395, 39);
            this.vcBox.Name = "vcBox";
            this.vcBox.Size = new System.Drawing.Size(72, 22);
            this.vcBox.TabIndex = 1;
            this.vcBox.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.label2.ForeColor = System.Drawing.Color.Blue;
            this.label2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label2.Location = new System.Drawing.Point(392, 17);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(91, 15);
            this.label2.TabIndex = 77;
            this.label2.Text = "Sensor Output :";
            // 
            // groupBox10
            // 
            this.groupBox10.Controls.Add(this.ledBox);
            this.groupBox10.Controls.Add(this.progressBar1);
            this.groupBox10.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.groupBox10.ForeColor = System.Drawing.Color.Blue;
            this.groupBox10.Location = new System.Drawing.Point(149, 79);
            this.groupBox10.Name = "groupBox10";
            this.groupBox10.Size = new System.Drawing.Size(366, 68);
            this.groupBox10.TabIndex = 94;
            this.groupBox10.TabStop = false;
            this.groupBox10.Text = "LEDs Intensity";
            // 
            // ledBox
            // 
            this.ledBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.ledBox.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.ledBox.Location = new System.Drawing.Point(9, 30);
            this.ledBox.Name = "ledBox";
            this.ledBox.Size = new System.Drawing.Size(58, 23);
            this.ledBox.TabIndex = 12;
            this.ledBox.Text = "0 %";
            this.ledBox.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // progressBar1
            // 
            this.progressBar1.ForeColor = System.Drawing.Color.Blue;
            this.progressBar1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.progressBar1.Location = new System.Drawing.Point(73, 32);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(279, 21);
            this.progressBar1.Step = 1;
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBar1.TabIndex = 0;
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.listBox);
            this.groupBox6.ForeColor = System.Drawing.Color.FromArgb(192, 0, 192);
            this.groupBox6.Location = new System.Drawing.Point(6, 398);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(509, 48);
            this.groupBox6.TabIndex = 92;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "Status Box";
            // 
            // listBox
            // 
            this.listBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.listBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.listBox.ForeColor = System.Drawing.Color.Blue;
            this.listBox.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.listBox.Location = new System.Drawing.Point(9, 16);
            this.listBox.Name = "listBox";
            this.listBox.Size = new System.Drawing.Size(486, 23);
            this.listBox.TabIndex = 0;
            this.listBox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // exitButton
            // 
            this.exitButton.FlatAppearance.BorderColor = System.Drawing.Color.Blue;
            this.exitButton.ForeColor = System.Drawing.Color.Black;
            this.exitButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.exitButton.Location = new System.Drawing.Point(445, 26);
            this.exitButton.Name = "exitButton";
            this.exitButton.Size = new System.Drawing.Size(70, 31);
            this.exitButton.TabIndex = 91;
            this.exitButton.Text = "EXIT";
            this.exitButton.UseVisualStyleBackColor = false;
            this.exitButton.Click += new System.EventHandler(this.exitButton_Click);
            // 
            // timer1
            // 
            this.timer1.Interval = 150;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // timer2
            // 
            this.timer2.Interval = 250;
            this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBox1.Location = new System.Drawing.Point(9, 5);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(417, 68);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 93;
            this.pictureBox1.TabStop = false;
            // 
            // FrmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Silver;
            this.ClientSize = new System.Drawing.Size(521, 451);
            this.Controls.Add(this.pwmBox);
            this.Controls.Add(this.adimBox);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.alsBox);
            this.Controls.Add(this.groupBox10);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.groupBox6);
            this.Controls.Add(this.exitButton);
            this.DoubleBuffered = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FrmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "CAT3649 EVAL BOARD  Rev. 1.1";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FrmMain_FormClosed);
            this.Load += new System.EventHandler(this.FrmMain_Load);
            this.pwmBox.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.intensSlider)).EndInit();
            this.adimBox.ResumeLayout(false);
            this.adimBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.redLED)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.grayLED)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.alsBox.ResumeLayout(false);
            this.alsBox.PerformLayout();
            this.gainBox.ResumeLayout(false);
            this.gainBox.PerformLayout();
            this.groupBox10.ResumeLayout(false);
            this.groupBox6.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Not referenced by any shown code.
        /// </summary>
        private delegate void MarshalToForm(string action, string textToAdd);

        /// <summary>
        /// Matches the parameter list of InputReportViaInterruptTransfer.Read, so a delegate of
        /// this type can run that read asynchronously and return its ref results through EndInvoke.
        /// </summary>
        private delegate void ReadInputReportDelegate(Microsoft.Win32.SafeHandles.SafeFileHandle hidHandle, Microsoft.Win32.SafeHandles.SafeFileHandle readHandle, Microsoft.Win32.SafeHandles.SafeFileHandle writeHandle, ref bool deviceDetected, ref byte[] readBuffer, ref bool success);

        public FrmMain()
            {
            InitializeComponent();
            }
        /// <summary>
        /// Setting checkboxes and radio buttons here fires their CheckedChanged handlers, which
        /// send reports, so all UI setup comes after FindTheHid has opened the write handle.
        /// </summary>
        private void FrmMain_Load(object sender, System.EventArgs e)
            {
            try
                {
                FrmMy = this;
                // Recreates CAT3649_HID before the search so the attributes and capabilities are
                // filled in on a fresh object.
                Startup();
                deviceDetected = FindTheHid();
                }

            catch (Exception exep)
                {

                // Application.Exit does not return at once, so execution continues; the
                // deviceDetected test below keeps the setup from talking to a board that was not
                // found.
                DisplayException(exep);
                Application.Exit();
                }
            if (deviceDetected == true)
                {
                this.adim1.Start = 0;
                this.adim1.En = 0;
                alsCheck.Checked = false;
                // pdownCheck starts unchecked, so this fires its handler, which turns PWM off and
                // sends the power-down command; pwmCheck then fires its own handler, which sends
                // the PC-connection command.
                pdownCheck.Checked = true;
                progressBar1.Maximum = 100;
                pwmCheck.Checked = true;
                adimBox.Enabled = false;
                enFlag = false;
                grayLED.Show();
                redLED.Hide();
                gainBox.Enabled = false;
                vcBox.Text = "0.0 V";
                // Sent again explicitly, then PWM output is turned off, leaving the board idle at
                // duty 0 until the user acts.
                pcConnection(1);
                startPWM(0);
                listBox.Text = "CAT3649 - PWM Mode.  ALS - Power down.";
                }
            }
        /// <summary>
        /// Called from WndProc for each WM_DEVICECHANGE message; only messages whose device name
        /// matches myDevicePathName are acted on, so other USB devices plugging in or out are
        /// ignored.
        /// </summary>
        internal void OnDeviceChange(Message m)
            {

            try
                {
                if (m.WParam.ToInt32() == Hid.DBT_DEVICEARRIVAL)
                    {

                    // If the device is present in the Device Management's list of connected devices, steps for interrupt transfer may be called.
                    if (MyDeviceManagement.DeviceNameMatch(m, myDevicePathName))
                        {
                        listBox.Text = "Device attached";
                    }
                    }
                else if (m.WParam.ToInt32() == Hid.DBT_DEVICEREMOVECOMPLETE)
                    {
                    if (MyDeviceManagement.DeviceNameMatch(m, myDevicePathName))
                        {
                        listBox.Text = "CAT3649EVAL Board removed";
                        // Clearing the flag before exit stops the timers and handlers from writing
                        // to handles whose device is gone.
                        FrmMy.deviceDetected = false;
                        Application.Exit();
                        }
                    }
                }
            catch (Exception exep)
                {

                DisplayException(exep);
                Application.Exit();
                }
            }
        /// <summary>
        /// Enumerates every HID path, opens each with no access rights, and keeps the first one
        /// whose vendor ID and low 16 bits of product ID match. It then registers for
        /// notifications, reads capabilities, and opens the real read and write handles. If nothing
        /// matches, it shows a message, requests exit and returns false.
        /// </summary>
        private bool FindTheHid()
            {
            Boolean deviceFound = false;
            // The search loop stops at the first match or after all 128 slots have been tried.
            String[] devicePathName = new String[128];
            Guid hidGuid = Guid.Empty;
            Int32 memberIndex = 0;
            Int32 myProductID = 0;
            Int16 myVendorID = 0;
            Boolean success = false;

            try
                {
                deviceDetected = false;

                // Vendor ID and product ID of the evaluation board.
                myVendorID = 0x1057;
                myProductID = 0x8910;

                Hid.HidD_GetHidGuid(ref hidGuid);

                // Fill an array with the device path names of all attached HIDs.
                deviceFound = MyDeviceManagement.FindDeviceFromGuid(hidGuid, ref devicePathName);

                if (deviceFound == true)
                    {
                    memberIndex = 0;

                    do
                        {
                        // Open with no access rights, shared read/write, open existing.
                        hidHandle = FileIO.CreateFile(devicePathName[memberIndex], 0, 3, IntPtr.Zero, 3, 0, 0);

                        if (!hidHandle.IsInvalid)
                            {
                            success = Hid.HidD_GetAttributes(hidHandle, ref CAT3649_HID.DeviceAttributes);

                            if (success == true)
                                {
                                // The product ID is masked to 16 bits before comparison, so sign
                                // extension of the stored value cannot cause a mismatch; the
                                // non-short-circuit & evaluates both sides either way.
                                if ((CAT3649_HID.DeviceAttributes.VendorID == myVendorID) & ((CAT3649_HID.DeviceAttributes.ProductID & 0xFFFF) == myProductID))
                                    {
                                    deviceDetected = true;
                                    myDevicePathName = devicePathName[memberIndex];
                                    }
                                else
                                    {
                                    deviceDetected = false;
                                    // Handles of devices that don't match are closed immediately,
                                    // so after the loop hidHandle refers only to the matched
                                    // board.
                                    hidHandle.Close();
                                    }
                                }
                            else
                                {
                                deviceDetected = false;
                                hidHandle.Close();
                                }
                            }

                        // Prepare to examine the next device.
                        memberIndex = memberIndex + 1;
                        }
                    while (!((deviceDetected == true) | (memberIndex == devicePathName.Length)));
                    }

                if (deviceDetected == true)
                    {
                    // Register to receive notifications if the device is removed or attached.
                    success = MyDeviceManagement.RegisterForDeviceNotifications(myDevicePathName, FrmMy.Handle, hidGuid, ref deviceNotificationHandle);

                    // Capabilities must be read before any report is sent, because WriteReport and
                    // ReadReport size their buffers from OutputReportByteLength and
                    // InputReportByteLength.
                    CAT3649_HID.Capabilities = CAT3649_HID.GetDeviceCapabilities(hidHandle);

                    if (success == true)
                        {
                        hidUsage = CAT3649_HID.GetHidUsage(CAT3649_HID.Capabilities);

                        GetInputReportBufferSize();

                        // Read handle: generic read, shared read/write, open existing, overlapped.
                        readHandle = FileIO.CreateFile(myDevicePathName, 0x80000000u, 3, IntPtr.Zero, 3, 0x40000000, 0);

                        if (readHandle.IsInvalid)
                            {
                            exclusiveAccess = true;
                            }
                        else
                            {
                            // Write handle: generic write, shared read/write, open existing.
                            writeHandle = FileIO.CreateFile(myDevicePathName, 0x40000000u, 3, IntPtr.Zero, 3, 0, 0);

                            // Remove any Input reports waiting in the buffer.
                            CAT3649_HID.FlushQueue(readHandle);
                            }
                        }
                    return deviceDetected;
                    }

                MessageBox.Show("CAT3649EVAL Board is not detected!");

                Application.Exit();
                return false;
                }

            catch (Exception exep)
                {
                DisplayException(exep);
                MessageBox.Show("CAT3649EVAL Board is not detected!");

                Application.Exit();
                // Rethrowing lets FrmMain_Load's catch report the failure as well, so the user may
                // see two messages before the application closes.
                throw;
                }
            }

        /// <summary>
        /// Stops device notifications only if a board had been detected, then clears the flag.
        /// </summary>
        private void DeviceHasChanged()
            {
            try
                {
                if (this.deviceDetected == true)
                    {
                    MyDeviceManagement.StopReceivingDeviceNotifications(deviceNotificationHandle);
                    }
                deviceDetected = false;
                }
            catch (Exception exep)
                {
                DisplayException(exep);
                Application.Exit();
                }
            }


        /// <summary>
        /// The reset command is sent while deviceDetected is still true and the write handle is
        /// still open; clearing the flag first would send an empty buffer, and closing the handles
        /// first would make the write fail.
        /// </summary>
        private void exitButton_Click(object sender, EventArgs e)
            {
            timer1.Stop();
            resetDevice();
            
            deviceDetected = false;
            try
                {
                Shutdown();
                }
            catch (Exception exep)
                {
                DisplayException(exep);
                Application.Exit();
                }
            // Exit closes the form, which raises FormClosed and runs Shutdown a second time;
            // Shutdown skips handles that are null or invalid.
            Application.Exit();
            }

        /// <summary>
        /// Covers closing the window by means other than the exit button; timer1 is stopped first
        /// so no tick writes to a closing handle.
        /// </summary>
        private void FrmMain_FormClosed(object sender, FormClosedEventArgs e)
            {

            deviceDetected = false;
            timer1.Stop();
            timer1.Enabled = false;
            try
                {
                Shutdown();
                }
            catch (Exception exep)
                {
                DisplayException(exep);
                Application.Exit();
                }
            }
        /// <summary>
        /// Queries the driver's input buffer count into a local variable that is discarded
        /// afterwards; only an exception here has any effect.
        /// </summary>
        private void GetInputReportBufferSize()
            {
		    int bufferSize = 0;

            try
                {
                CAT3649_HID.GetNumberOfInputBuffers(hidHandle, ref bufferSize);
                }
            catch (Exception exep)
                {
                DisplayException(exep);
                Application.Exit();
                }

            }
        /// <summary>
        /// Async completion for a delegate-based read: EndInvoke copies the ref results back into
        /// deviceDetected, readBuffer and success, and the buffer is stored only when both the call
        /// completed and the read succeeded.
        /// </summary>
        private void GetInputReportData(IAsyncResult ar)
            {

            Byte[] readBuffer = null;
            Boolean success = false;


            try
                {
                // Retrieve the delegate.
                ReadInputReportDelegate MyDelegate = (ReadInputReportDelegate)ar.AsyncState;

                // Call EndInvoke to retrieve the results.
                MyDelegate.EndInvoke(ref deviceDetected, ref readBuffer, ref success, ar);

                if ((ar.IsCompleted==true) & (success==true))
                    {
                    
                    inputBuffer = readBuffer;


                    }
                else // Read failed
                    {
                    Application.Exit();
                    }

                }
            catch (Exception exep)
                {
                DisplayException(exep);
                Application.Exit();
                }
            }

        /// <summary>
        /// Closes each of the three handles if it was opened and is still valid, then stops device
        /// notifications; it is reached from both the exit button and FormClosed.
        /// </summary>
        private void Shutdown()
            {
            try
                {
                if ((hidHandle != null) && (!hidHandle.IsInvalid))
                    {
                    hidHandle.Close();
                    }
                if ((readHandle != null) && (!readHandle.IsInvalid))
                    {
                    readHandle.Close();
                    }
                if ((writeHandle != null) && (!writeHandle.IsInvalid))
                    {
                    writeHandle.Close();
                    }

                MyDeviceManagement.StopReceivingDeviceNotifications(deviceNotificationHandle);
                }
            catch (Exception exep)
                {
                DisplayException(exep);
                Application.Exit();
                }
            }

        private void Startup()
            {
            try
                {

                CAT3649_HID = new Hid();
                }
            catch (Exception exep)
                {


                DisplayException(exep);

                }
            }

        ~FrmMain()
            { }

        protected override void WndProc(ref Message m)
            {
            try
                {
                // Device-change messages are handled before base.WndProc, and every message is
                // still passed on to the default handler.
                if (m.Msg == Hid.WM_DEVICECHANGE)
                    {
                    OnDeviceChange(m);
                    }

                base.WndProc(ref m);
                // Pass message to default handler.
                }
            catch (Exception exep)
                {
                DisplayException(exep);
                MessageBox.Show("CAT3649EVAL Board is not connected !");
                }
            }

        /// <summary>
        /// Every caught exception in the form ends up here, so any failure is reported and then
        /// ends the application.
        /// </summary>
        private static void DisplayException(Exception e)
            {
            MessageBox.Show("Exception: " + e.Message, "Unexpected Exception", MessageBoxButtons.OK);
            Application.Exit();
            }
        /// <summary>
        /// Copies b[0..8] into a buffer of the device's output report length, so callers must pass
        /// at least 9 bytes and the device report must hold at least 9. Byte 0 is the HID report
        /// ID: commands in this form use 0x01, the sensor sequence uses 0x02. While deviceDetected
        /// is false, the zero-filled buffer is written instead.
        /// </summary>
        private void WriteReport(byte[] b)
            {

            byte[] OutputReportBuffer = null;

            try
                {
                // A failure to allocate here, for example when Capabilities was never read, is
                // caught below and ends the application.
                OutputReportBuffer = new Byte[CAT3649_HID.Capabilities.OutputReportByteLength];


                int i;

                if (deviceDetected == true)
                    {
                    for (i = 0; i <= 8; i++)
                        {
                        OutputReportBuffer[i] = b[i];
                        }
                    }

                Hid.OutputReportViaInterruptTransfer myOutputReportViaInterruptTransfer = new Hid.OutputReportViaInterruptTransfer();
                myOutputReportViaInterruptTransfer.Write(OutputReportBuffer, writeHandle);
                }

            catch (Exception exep)
                {
                timer1.Stop();
                timer1.Enabled = false;
                DisplayException(exep);
                Application.Exit();
                }
            }
       /// <summary>
       /// The read buffer is sized from the device's input report length and replaces inputBuffer
       /// when the read succeeds. From then on, inputBuffer's length follows the device rather than
       /// the initial 9.
       /// </summary>
       private void ReadReport()
            {
            Boolean bytesRead = false;
            Byte[] ReadBuffer = new Byte[CAT3649_HID.Capabilities.InputReportByteLength];
            try
                {
                Hid.InputReportViaInterruptTransfer myInputReportViaInterruptTransfer = new Hid.InputReportViaInterruptTransfer();
                // Read may update deviceDetected through its ref parameter, so a failed read can
                // turn off later sends.
                myInputReportViaInterruptTransfer.Read(hidHandle, readHandle, writeHandle, ref deviceDetected, ref ReadBuffer, ref bytesRead);
                if (bytesRead == true)
                    {
                    inputBuffer = ReadBuffer;
                    }
                }
            catch (Exception exep)
                {
                timer1.Stop();
                timer1.Enabled = false;
                DisplayException(exep);
                Application.Exit();
                }
            }

        /// <summary>
        /// Sends a 16-byte payload: byte 0 is forced to report ID 0x03 and b[1..16] is copied, so b
        /// needs at least 17 elements and the device's output report must be at least 17 bytes
        /// long. Nothing is sent while deviceDetected is false.
        /// </summary>
        private void WriteReport16(byte[] b)
            {

            byte[] OutputReportBuffer = null;

            try
                {
                if (deviceDetected == true)
                    {
                    OutputReportBuffer = new Byte[CAT3649_HID.Capabilities.OutputReportByteLength];
                    OutputReportBuffer[0] = 0x03;

                    int i;

                    for (i = 1; i <= 16; i++)
                        {
                        OutputReportBuffer[i] = b[i];
                        }

                    Hid.OutputReportViaInterruptTransfer myOutputReportViaInterruptTransfer = new Hid.OutputReportViaInterruptTransfer();
                    myOutputReportViaInterruptTransfer.Write(OutputReportBuffer, writeHandle);
                    }
                }

            catch (Exception exep)
                {
                timer1.Stop();
                timer1.Enabled = false;
                DisplayException(exep);
                Application.Exit();
                }
            }
     
        public void deviceWrite(byte[] b)
            {
            try
                {
                WriteReport(b);

                }
            catch (Exception exep)
                {
                timer1.Stop();
                DisplayException(exep);
                Application.Exit();
                }
            }

        /// <summary>
        /// Request and reply as a pair: the command in b is written, then one input report is read.
        /// If the read fails, the previous inputBuffer is returned unchanged, so callers cannot
        /// tell a stale reply from a fresh one.
        /// </summary>
        public byte[] deviceRead(byte[] b)
            {
            WriteReport(b);
            ReadReport();
            return inputBuffer;
            }

        /// <summary>
        /// Converts the sensor reading into an LED duty. For example, raw 512 gives 3.43×512/1023 ≈
        /// 1.72 V, a bar value of (int)(1.7167×100/3.5) = 49, and a duty of 49×256/100 = 125 by
        /// integer division; the board gets bytes 126 and 125, and the display shows Ton 1.61 ms
        /// and Toff 1.69 ms.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            byte[] Buffer = new byte[9];
            byte[] reply = null;
            double dsns = 0;

            // Stops itself once the board is flagged as gone, so polling ends without a separate
            // shutdown call.
            if (deviceDetected == false)
                {
                    timer1.Stop();
                    timer1.Enabled = false;
                }
                else
                {
            reply = adcMas(3);
            // Bytes 4 and 5 of the reply form a little-endian count; 3.43 V corresponds to the
            // full count of 1023.
            dsns = reply[4] + 256 * reply[5];
            dsns = 3.43f * dsns / 1023;

            vcBox.Text = dsns.ToString("f") + "  V ";
            // At a count of 1023 this reaches about 98, within the Maximum of 100 that PWM mode
            // sets.
            progressBar1.Value = (int)(dsns * 100/3.5);
            ledBox.Text = progressBar1.Value + " %";
            // Integer arithmetic, so the percentage is scaled back to a 0–255 duty before it is
            // stored in the double.
            dsns = progressBar1.Value * 256 / 100;
            Buffer[0] = 0x01;
            Buffer[1] = 0x31;
            Buffer[2] = (byte)(dsns + 1);
            Buffer[3] = (byte)dsns;
  
            deviceWrite(Buffer);
            
            this.ton = (byte)dsns;
            
            this.toff = (byte)(255 - dsns);
            this.tonText = "Ton = " + (ton * 3.3 / 256).ToString("f") + " ms";
            this.toffText = "Toff = " + (3.3 - ton * 3.3 / 256).ToString("f") + " ms";
            pwm1.Culoare = Color.Blue;
            pwm1.TonTEXT = tonText;
            pwm1.ToffTEXT = toffText;
            pwm1.ValueOn = ton;
            pwm1.ValueOff = toff;
            // Re-enables PWM output on every tick, because power-down and the mode handlers may
            // have turned it off.
            startPWM(1);
            }
        }
        /// <summary>
        /// Runs the sensor read sequence: three report-0x02 writes with byte 6 set to 0, 1 and 1,
        /// then a 0x20 command sent through deviceRead whose reply carries the reading. Buffer is
        /// reused, so DIN stays in byte 2 for all four sends, including the final request.
        /// </summary>
        private byte[] adcMas(byte DIN)
            {
            byte[] Buffer = new byte[9];
            Buffer[0] = 0x02;
            Buffer[2] = DIN;
            Buffer[6] = 0x00;
            deviceWrite(Buffer);
            Buffer[0] = 0x02;
            Buffer[6] = 0x01;
            deviceWrite(Buffer);
            Buffer[0] = 0x02;
            Buffer[6] = 0x01;
            deviceWrite(Buffer);
            Buffer[0] = 0x01;
            Buffer[1] = 0x20;
            return deviceRead(Buffer);
            }
        private void mCheck_CheckedChanged(object sender, EventArgs e)
            {
            byte[] Buffer = new byte[9];
            // Starting timer1 makes the sensor drive the LED duty from here on; Low does the same,
            // and Power Down stops it.
            timer1.Start();

            Buffer[0] = 0x01;
            Buffer[1] = 0x40;       
            deviceWrite (Buffer);
            listBox.Text = "CAT3649 - PWM Mode.  ALS - Medium Mode.";

            }

        private void lowCheck_CheckedChanged(object sender, EventArgs e)
            {
            byte[] Buffer = new byte[9];
            timer1.Start();

            Buffer[0] = 0x01;
            Buffer[1] = 0x41;       
            deviceWrite (Buffer);
            listBox.Text = "CAT3649 - PWM Mode.  ALS - Low Mode.";
            }

        /// <summary>
        /// Turns PWM off and stops polling before sending power-down, then resets the displays to
        /// the zero-duty state (ValueOn 0, ValueOff 255, 0 %) so they match the board.
        /// </summary>
        private void pdownCheck_CheckedChanged(object sender, EventArgs e)
            {
            byte[] Buffer = new byte[9];
            startPWM(0);
            timer1.Stop();
            Buffer[0] = 0x01;
            Buffer[1] = 0x42;       
            deviceWrite (Buffer);
            pwm1.TonTEXT = "Ton = 0 ms";
            pwm1.ToffTEXT = "Toff = 3.30 ms";
            pwm1.ValueOn = 0;
            pwm1.ValueOff = 255;
            progressBar1.Value = 0;
            ledBox.Text = "0%"; 
            stepBox.Text = "";
            listBox.Text = "CAT3649 - PWM Mode.  ALS - Power down.";
            }

        /// <summary>
        /// Selecting the sensor forces PWM mode, locks out ADIM and hides the slider, because
        /// timer1 takes over the duty. Deselecting it stops polling and selects Power Down, whose
        /// handler turns the sensor off on the board if it was not already selected.
        /// </summary>
        private void alsCheck_CheckedChanged(object sender, EventArgs e)
            {
            if (alsCheck.Checked == true)
                {
                pwmCheck.Checked = true;
                gainBox.Enabled = true;
                adimCheck.Enabled = false;
                // Resetting the slider fires intensSlider_ValueChanged, which sends a zero duty to
                // the board before it is hidden.
                intensSlider.Value = 0;
                intensSlider.Visible = false;
                pwm1.ValueOn = 0;
                pwm1.TonTEXT = "0.0ms";
                pwm1.ToffTEXT = "3.30ms";
                enFlag = false;
                grayLED.Show();
                redLED.Hide();
                progressBar1.Value = 0;
                ledBox.Text = "0%"; 
                stepBox.Text = "";
                startPWM(0);
               }
            else
                { 
                timer1.Stop();
                pdownCheck.Checked = true;
                adimCheck.Enabled = true;
                intensSlider.Value = 0;
                intensSlider.Visible = true;
                gainBox.Enabled = false;
                vcBox.Text = "0.0 V";
                }
            listBox.Text = "CAT3649 - PWM Mode.  ALS - Power down.";
            }
        /// <summary>
        /// pwmCheck and adimCheck share groupBox2, so switching modes fires this handler and
        /// pwmCheck_CheckedChanged together; each one handles its own half of the switch.
        /// </summary>
        private void adimCheck_CheckedChanged(object sender, EventArgs e)
            {
            if (adimCheck.Checked == true)
            {
                startPWM(0);
                adim1.En = 0;
                pwm1.Visible = false;
                adim1.Visible = true;
                adimBox.Enabled = true;
                intensSlider.Visible = false;
                // The bar switches to a 32-step scale for ADIM; the value must be 32 or less
                // before any later step sets it.
                progressBar1.Maximum = 32;
                pcConnection(1);
                listBox.Text = "CAT3649 - ADIM Mode.  ALS - Power down.";
            }
            else
            { 
                // Turns PWM output back on when leaving ADIM, and clears the ADIM enable state so
                // the next enable press starts again at step 1.
                startPWM(1);
                adimBox.Enabled = false;
                intensSlider.Visible = true;
                enFlag = false;
                grayLED.Show();
                redLED.Hide();
                progressBar1.Value = 0;
                ledBox.Text = "0%"; 
                stepBox.Text = "";
                progressBar1.Maximum = 100;
                listBox.Text = "CAT3649 - PWM Mode.  ALS - Power down.";
            }
        }

        private void pwmCheck_CheckedChanged(object sender, EventArgs e)
            {
            if (pwmCheck.Checked == true)
            { 
                pcConnection(1);
                pwm1.ValueOn = 0;
                pwm1.TonTEXT = "0.0ms";
                pwm1.ToffTEXT = "3.30ms";
                // Resetting the slider fires intensSlider_ValueChanged, which sends a zero duty
                // and stops timer1.
                intensSlider.Value = 0;
                pwm1.Visible = true;
                adim1.Visible = false;
                progressBar1.Value = 0;
                listBox.Text = "CAT3649 - PWM Mode.  ALS - Power down.";
            }
            else
            { 
                startPWM(0);
                listBox.Text = "CAT3649 - ADIMM Mode.  ALS - Power down.";
            }
            }

        /// <summary>
        /// Sends the slider value as the duty byte. For example, 128 shows 100×128/255 = 50 % in
        /// the label and 128×100/256 = 50 on the bar; at 255 the label reads 100 % but the bar
        /// stops at 99, because the two use different divisors.
        /// </summary>
        private void intensSlider_ValueChanged(object sender, EventArgs e)
            {
            byte[] Buffer = new byte[9];
            if (deviceDetected == true)
                {
                // Manual control overrides sensor polling, so timer1 is stopped before the new
                // duty is sent.
                timer1.Stop();
                int intens = intensSlider.Value;
                Buffer[0] = 0x01;
                Buffer[1] = 0x31;
                Buffer[3] = (byte)intens;
                deviceWrite(Buffer);
                ledBox.Text = (100 * intens / 0xFF).ToString() + " %";
                progressBar1.Value = (intens * 100 / 256);
                pwm1.ValueOn = intens;
                pwm1.ValueOff = 255 - intens;
               
                tonText = "Ton = " + (intens * 3.3 / 256).ToString("f") + " ms";
                toffText = "Toff = " + (3.3 - intens * 3.3 / 256).ToString("f") + " ms";

                pwm1.Culoare = Color.Blue;
                pwm1.TonTEXT = tonText;
                pwm1.ToffTEXT = toffText;
                }
            }

        /// <summary>
        /// Each press toggles ADIM. Enabling resets to step 1 with the bar at 32 (100 %) and sends
        /// command 0x01; disabling sends 0x02, zeroes the bar and leaves adim1 showing the last
        /// step.
        /// </summary>
        private void enButton_Click(object sender, EventArgs e)
        {
            byte[] Buffer = new byte[9];
            if (deviceDetected == true)

            {
                enFlag = !enFlag;
                if (enFlag == false)
                {
                    this.adim1.Start = 0;
                    grayLED.Show();
                    redLED.Hide();
                    Buffer[0] = 0x01;
                    Buffer[1] = 0x02;
                    deviceWrite(Buffer);
                    this.adim1.Step = stepValue - 1;
                    progressBar1.Value = 0;
                }
                else
                {
                    this.adim1.Visible = true;
                    this.adim1.En = 1;
                    this.adim1.Start = 1;  
                    this.adim1.Step = 0;
                    stepValue = 1;
                    progressBar1.Value = 32;
                    stepBox.Text = stepValue.ToString ();
                    grayLED.Hide();
                    redLED.Show();
             

                    Buffer[0] = 0x01;
                    Buffer[1] = 0x01;
                    deviceWrite(Buffer);
                }
                // Shared by both branches: a bar value of 32 gives 100 %, and 0 gives 0 %.
                ledBox.Text = (100 * progressBar1.Value/32).ToString () + " %"; 
            }
        }

        /// <summary>
        /// One step happens at once on press, then timer2 repeats it every 250 ms until MouseUp.
        /// The bar value tracks 33 − stepValue: step 2 gives bar 31 and 96 %, and the step after 32
        /// wraps to step 1 with the bar reset to 32.
        /// </summary>
        private void dimButton_MouseDown(object sender, MouseEventArgs e)
        {
            byte[] Buffer = new byte[9];
            if (this.enFlag == true)
            {
                Buffer[0] = 0x01;
                Buffer[1] = 0x03;

                deviceWrite(Buffer);
                stepValue = stepValue + 1;
                if (stepValue == 33) stepValue = 1;
                stepBox.Text = stepValue.ToString ();
                this.adim1.Step = stepValue -1;
                progressBar1.Value = progressBar1.Value - 1;
                // At step 32 the bar is at 1, so the next press reaches 0 here and is put back to
                // 32, in step with stepValue wrapping to 1.
                if (progressBar1.Value == 0) progressBar1.Value = 32;
                ledBox.Text = (100 * progressBar1.Value / 32).ToString() + " %";
                timer2.Enabled = true;
                timer2.Start();
            }
        }

        private void dimButton_MouseUp(object sender, MouseEventArgs e)
        {
            if (this.enFlag == true)
            {
                timer2.Enabled = false;
                timer2.Stop();
            }
        }

        /// <summary>
        /// Same step as dimButton_MouseDown, repeated while the button is held; it also checks
        /// deviceDetected, so removing the board stops the repeats from sending.
        /// </summary>
        private void timer2_Tick(object sender, EventArgs e)
        {
            byte[] Buffer = new byte[9];
            if ((deviceDetected == true)&( enFlag == true))
            {
                Buffer[0] = 0x01;
                Buffer[1] = 0x03;
                deviceWrite(Buffer);
                stepValue = stepValue + 1;
                if (stepValue == 33) stepValue = 1;
                stepBox.Text = stepValue.ToString();
                this.adim1.Step = stepValue - 1;
                progressBar1.Value = progressBar1.Value - 1;
                if (progressBar1.Value == 0) progressBar1.Value = 32;
                ledBox.Text = (100 * progressBar1.Value / 32).ToString() + " %";
            }
        }
        /// <summary>
        /// Command 0x30 with byte 2 set to 1 or 0 turns PWM output on or off; the duty itself is
        /// sent separately with command 0x31.
        /// </summary>
        private void startPWM(byte enP)
            {
            byte[] Buffer = new byte[9];
            Buffer[0] = 0x01;
            Buffer[1] = 0x30;
            Buffer[2] = enP;
            deviceWrite(Buffer);
            }

        private void pcConnection (byte conn)
            {
            byte[] Buffer = new byte[9];
            Buffer[0] = 0x01;
            Buffer[1] = 0x04;
            Buffer[2] =  conn;
            deviceWrite(Buffer);
            }
        /// <summary>
        /// Sent by the exit button before the handles are closed.
        /// </summary>
        private void resetDevice()
            {
            byte[] Buffer = new byte[9];
            Buffer[0] = 0x01;
            Buffer[1] = 0x05;
            deviceWrite(Buffer);
            }
        }
    }
