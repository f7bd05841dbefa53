/*
 * A test panel for a TE01 device reached through an unmanaged pointer and Module1 calls. The
 * constructor initializes the device and starts a background loop that reads an ADC value every 20
 * ms into a text box. Track bars and text boxes set fast and slow DAC DC levels, a combo box picks
 * the ADC source, and a button starts sine generation. Closing the form clears a static flag that
 * ends the read loop.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;


namespace metrologia
{
  public partial class TE01Form : System.Windows.Forms.Form
  {
    /// <summary>
    /// Static, so it is shared by every TE01Form: closing any one stops all read loops, and each
    /// constructor sets it back to true.
    /// </summary>
    static public bool ReadThreadRunning = true;

    unsafe void ReadValues()
    {
      double val;
      while (ReadThreadRunning)
      {
        val = Module1.GetUADC_Val(te01, 100, false, 0);
        // The text box update is handed to Module1.OnWindow as a delegate instead of being set
        // directly from this background thread.
        Module1.OnWindow(delegate { textBoxADC_U_Value.Text = val.ToString(); });
        System.Threading.Thread.Sleep(20);
      }
    }

    unsafe TE01* te01;
    public unsafe TE01Form(TE01* te01This)
    {
      System.Threading.Thread readThread;

      bool ok = false;
      try
      {
        // This is a static setting, so it turns off cross-thread checks for every control in the
        // process.
        Control.CheckForIllegalCrossThreadCalls = false;
        InitializeComponent();
        te01 = te01This;
        // te01 is assigned first because both Initialize and the read thread started below use
        // this field.
        Module1.Initialize(te01);
        ReadThreadRunning = true;
        readThread = new Thread(new ThreadStart(ReadValues));
        readThread.Start();
        ok = true;
      }
      finally
      {
        // If any step throws, the form is disposed and the exception still reaches the caller.
        if (!ok) base.Dispose(true);
      }
    }

    private System.Windows.Forms.CheckBox checkBoxUseFastDACMhzExit;
    private System.Windows.Forms.TextBox textBoxDDAC_Value;
    private System.Windows.Forms.TrackBar trackBarFastDAC;
    private System.Windows.Forms.TextBox textBoxADC_U_Value;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.TrackBar trackBarSlowDAC;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.TextBox textBoxSlowDAC;
    private System.Windows.Forms.Button buttonStartGenerationFDAC;
    private System.Windows.Forms.ComboBox comboBoxUADC_Source;
    private NumericUpDown numericUpDownFDACFreqSin;
    private Label label7;
    private Label label8;
    private Label label9;
    private NumericUpDown numericUpDownFDACAMPSin;
    private CheckBox checkBoxUseEEPROMGeFDAC;

    private System.ComponentModel.Container components = null;

    private void InitializeComponent()
    {
      this.textBoxDDAC_Value = new System.Windows.Forms.TextBox();
      this.trackBarFastDAC = new System.Windows.Forms.TrackBar();
      this.textBoxADC_U_Value = new System.Windows.Forms.TextBox();
      this.label1 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.label3 = new System.Windows.Forms.Label();
      this.label4 = new System.Windows.Forms.Label();
      this.label5 = new System.Windows.Forms.Label();
      this.trackBarSlowDAC = new System.Windows.Forms.TrackBar();
      this.label6 = new System.Windows.Forms.Label();
      this.textBoxSlowDAC = new System.Windows.Forms.TextBox();
      this.buttonStartGenerationFDAC = new System.Windows.Forms.Button();
      this.comboBoxUADC_Source = new System.Windows.Forms.ComboBox();
      this.numericUpDownFDACFreqSin = new System.Windows.Forms.NumericUpDown();
      this.label7 = new System.Windows.Forms.Label();
      this.label8 = new System.Windows.Forms.Label();
      this.label9 = new System.Windows.Forms.Label();
      this.numericUpDownFDACAMPSin = new System.Windows.Forms.NumericUpDown();
      this.checkBoxUseEEPROMGeFDAC = new System.Windows.Forms.CheckBox();
      this.checkBoxUseFastDACMhzExit = new System.Windows.Forms.CheckBox();
      ((System.ComponentModel.ISupportInitialize)(this.trackBarFastDAC)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.trackBarSlowDAC)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDownFDACFreqSin)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDownFDACAMPSin)).BeginInit();
      this.SuspendLayout();
      // 
      // textBoxDDAC_Value
      // 
      this.textBoxDDAC_Value.Location = new System.Drawing.Point(715, 25);
      this.textBoxDDAC_Value.Name = "textBoxDDAC_Value";
      this.textBoxDDAC_Value.Size = new System.Drawing.Size(100, 22);
      this.textBoxDDAC_Value.TabIndex = 8;
      this.textBoxDDAC_Value.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxDDAC_Value_KeyPress);
      // 
      // trackBarFastDAC
      // 
      this.trackBarFastDAC.Location = new System.Drawing.Point(137, 12);
      this.trackBarFastDAC.Maximum = 20000;
      this.trackBarFastDAC.Name = "trackBarFastDAC";
      this.trackBarFastDAC.Size = new System.Drawing.Size(508, 56);
      this.trackBarFastDAC.TabIndex = 6;
      this.trackBarFastDAC.TickFrequency = 1000;
      this.trackBarFastDAC.Value = 10000;
      this.trackBarFastDAC.Scroll += new System.EventHandler(this.trackBarFastDAC_Scroll);
      // 
      // textBoxADC_U_Value
      // 
      this.textBoxADC_U_Value.Location = new System.Drawing.Point(71, 211);
      this.textBoxADC_U_Value.Name = "textBoxADC_U_Value";
      this.textBoxADC_U_Value.Size = new System.Drawing.Size(100, 22);
      this.textBoxADC_U_Value.TabIndex = 9;
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(12, 25);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(101, 17);
      this.label1.TabIndex = 10;
      this.label1.Text = "Быстрый ЦАП";
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(13, 211);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(52, 17);
      this.label2.TabIndex = 11;
      this.label2.Text = "АЦП U";
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(834, 25);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(26, 17);
      this.label3.TabIndex = 12;
      this.label3.Text = "мВ";
      // 
      // label4
      // 
      this.label4.AutoSize = true;
      this.label4.Location = new System.Drawing.Point(177, 214);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(26, 17);
      this.label4.TabIndex = 13;
      this.label4.Text = "мВ";
      // 
      // label5
      // 
      this.label5.AutoSize = true;
      this.label5.Location = new System.Drawing.Point(12, 91);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(119, 17);
      this.label5.TabIndex = 14;
      this.label5.Text = "Медленный ЦАП";
      // 
      // trackBarSlowDAC
      // 
      this.trackBarSlowDAC.Location = new System.Drawing.Point(137, 74);
      this.trackBarSlowDAC.Maximum = 20000;
      this.trackBarSlowDAC.Name = "trackBarSlowDAC";
      this.trackBarSlowDAC.Size = new System.Drawing.Size(508, 56);
      this.trackBarSlowDAC.TabIndex = 15;
      this.trackBarSlowDAC.TickFrequency = 1000;
      this.trackBarSlowDAC.Value = 10000;
      this.trackBarSlowDAC.Scroll += new System.EventHandler(this.trackBarSlowDAC_Scroll);
      // 
      // label6
      // 
      this.label6.AutoSize = true;
      this.label6.Location = new System.Drawing.Point(834, 74);
      this.label6.Name = "label6";
      this.label6.Size = new System.Drawing.Size(26, 17);
      this.label6.TabIndex = 17;
      this.label6.Text = "мВ";
      // 
      // textBoxSlowDAC
      // 
      this.textBoxSlowDAC.Location = new System.Drawing.Point(715, 74);
      this.textBoxSlowDAC.Name = "textBoxSlowDAC";
      this.textBoxSlowDAC.Size = new System.Drawing.Size(100, 22);
      this.textBoxSlowDAC.TabIndex = 16;
      this.textBoxSlowDAC.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxSlowDAC_KeyPress);
      // 
      // buttonStartGenerationFDAC
      // 
      this.buttonStartGenerationFDAC.Location = new System.Drawing.Point(709, 137);
      this.buttonStartGenerationFDAC.Name = "buttonStartGenerationFDAC";
      this.buttonStartGenerationFDAC.Size = new System.Drawing.Size(203, 44);
      this.buttonStartGenerationFDAC.TabIndex = 18;
      this.buttonStartGenerationFDAC.Text = "Запуск генерации быстрого ЦАП";
      this.buttonStartGenerationFDAC.UseVisualStyleBackColor = true;
      this.buttonStartGenerationFDAC.Click += new System.EventHandler(this.buttonStartGenerationFDAC_Click);
      // 
      // comboBoxUADC_Source
      // 
      this.comboBoxUADC_Source.FormattingEnabled = true;
      this.comboBoxUADC_Source.Items.AddRange(new object[] {
            "Клеммы 1:1",
            "Клеммы 1:10",
            "Выход быстрого ЦАП",
            "Выход U+ медленного ЦАП",
            "Выход U- медленного ЦАП",
            "Шунт I модуля 392 Ом",
            "Шунт I модуля 2 Ом",
            "Шунт I модуля 49.8 Ом",
            "Шунт I модуля 0 Ом",
            "Сменный модуль",
            "калибровка нуля     (диапазон 1..5)",
            "калибровка масштаба (диапазон 1)",
            "ноль (BUF=0)",
            "ноль (BUF=1)"});
      this.comboBoxUADC_Source.Location = new System.Drawing.Point(226, 208);
      this.comboBoxUADC_Source.Name = "comboBoxUADC_Source";
      this.comboBoxUADC_Source.Size = new System.Drawing.Size(201, 24);
      this.comboBoxUADC_Source.TabIndex = 19;
      this.comboBoxUADC_Source.Text = "Клеммы 1:1";
      this.comboBoxUADC_Source.SelectedIndexChanged += new System.EventHandler(this.comboBoxUADC_Source_SelectedIndexChanged);
      // 
      // numericUpDownFDACFreqSin
      // 
      this.numericUpDownFDACFreqSin.DecimalPlaces = 1;
      this.numericUpDownFDACFreqSin.Location = new System.Drawing.Point(307, 138);
      this.numericUpDownFDACFreqSin.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
      this.numericUpDownFDACFreqSin.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            65536});
      this.numericUpDownFDACFreqSin.Name = "numericUpDownFDACFreqSin";
      this.numericUpDownFDACFreqSin.Size = new System.Drawing.Size(120, 22);
      this.numericUpDownFDACFreqSin.TabIndex = 20;
      this.numericUpDownFDACFreqSin.Value = new decimal(new int[] {
            1000,
            0,
            0,
            0});
      // 
      // label7
      // 
      this.label7.AutoSize = true;
      this.label7.Location = new System.Drawing.Point(12, 138);
      this.label7.Name = "label7";
      this.label7.Size = new System.Drawing.Size(129, 17);
      this.label7.TabIndex = 21;
      this.label7.Text = "Генерация синуса";
      // 
      // label8
      // 
      this.label8.AutoSize = true;
      this.label8.Location = new System.Drawing.Point(198, 138);
      this.label8.Name = "label8";
      this.label8.Size = new System.Drawing.Size(87, 17);
      this.label8.TabIndex = 22;
      this.label8.Text = "Частота, Гц";
      // 
      // label9
      // 
      this.label9.AutoSize = true;
      this.label9.Location = new System.Drawing.Point(453, 138);
      this.label9.Name = "label9";
      this.label9.Size = new System.Drawing.Size(106, 17);
      this.label9.TabIndex = 24;
      this.label9.Text = "Амплитуда, мВ";
      // 
      // numericUpDownFDACAMPSin
      // 
      this.numericUpDownFDACAMPSin.DecimalPlaces = 1;
      this.numericUpDownFDACAMPSin.Location = new System.Drawing.Point(583, 138);
      this.numericUpDownFDACAMPSin.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
      this.numericUpDownFDACAMPSin.Name = "numericUpDownFDACAMPSin";
      this.numericUpDownFDACAMPSin.Size = new System.Drawing.Size(120, 22);
      this.numericUpDownFDACAMPSin.TabIndex = 23;
      this.numericUpDownFDACAMPSin.Value = new decimal(new int[] {
            1000,
            0,
            0,
            0});
      // 
      // checkBoxUseEEPROMGeFDAC
      // 
      this.checkBoxUseEEPROMGeFDAC.AutoSize = true;
      this.checkBoxUseEEPROMGeFDAC.Location = new System.Drawing.Point(456, 166);
      this.checkBoxUseEEPROMGeFDAC.Name = "checkBoxUseEEPROMGeFDAC";
      this.checkBoxUseEEPROMGeFDAC.Size = new System.Drawing.Size(180, 21);
      this.checkBoxUseEEPROMGeFDAC.TabIndex = 25;
      this.checkBoxUseEEPROMGeFDAC.Text = "использовать EEPROM";
      this.checkBoxUseEEPROMGeFDAC.UseVisualStyleBackColor = true;
      // 
      // checkBoxUseFastDACMhzExit
      // 
      this.checkBoxUseFastDACMhzExit.AutoSize = true;
      this.checkBoxUseFastDACMhzExit.Location = new System.Drawing.Point(456, 194);
      this.checkBoxUseFastDACMhzExit.Name = "checkBoxUseFastDACMhzExit";
      this.checkBoxUseFastDACMhzExit.Size = new System.Drawing.Size(349, 21);
      this.checkBoxUseFastDACMhzExit.TabIndex = 26;
      this.checkBoxUseFastDACMhzExit.Text = "Использовать для быстрого ЦАП выход до 1 Мгц";
      this.checkBoxUseFastDACMhzExit.UseVisualStyleBackColor = true;
      // 
      // TE01Form
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(978, 262);
      this.Controls.Add(this.checkBoxUseFastDACMhzExit);
      this.Controls.Add(this.checkBoxUseEEPROMGeFDAC);
      this.Controls.Add(this.label9);
      this.Controls.Add(this.numericUpDownFDACAMPSin);
      this.Controls.Add(this.label8);
      this.Controls.Add(this.label7);
      this.Controls.Add(this.numericUpDownFDACFreqSin);
      this.Controls.Add(this.comboBoxUADC_Source);
      this.Controls.Add(this.buttonStartGenerationFDAC);
      this.Controls.Add(this.label6);
      this.Controls.Add(this.textBoxSlowDAC);
      this.Controls.Add(this.trackBarSlowDAC);
      this.Controls.Add(this.label5);
      this.Controls.Add(this.label4);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.textBoxADC_U_Value);
      this.Controls.Add(this.textBoxDDAC_Value);
      this.Controls.Add(this.trackBarFastDAC);
      this.Name = "TE01Form";
      this.Text = "TE01Form";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TE01Form_FormClosing);
      ((System.ComponentModel.ISupportInitialize)(this.trackBarFastDAC)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.trackBarSlowDAC)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDownFDACFreqSin)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDownFDACAMPSin)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }


    private unsafe void trackBarFastDAC_Scroll(object sender, System.EventArgs e)
    {
      // Track bar positions 0..20000 are shifted by -10000, so the default 10000 sends 0 and 12500
      // sends 2500. The call repeats every 1 ms until it returns 0, blocking the UI thread
      // meanwhile.
      while (Module1.SetFDAC_DCValue(te01, trackBarFastDAC.Value - 10000, checkBoxUseFastDACMhzExit.Checked) != 0)
      {
        Module1.Sleep(1);
      }
      textBoxDDAC_Value.Text = (trackBarFastDAC.Value - 10000).ToString();
    }

    private void textBoxDDAC_Value_KeyPress(object sender, KeyPressEventArgs e)
    {
      if (e.KeyChar == '\r')
      {
        try
        {
          // The typed value is truncated and shifted back, e.g. "-250.7" becomes -250 and then
          // position 9750. Text outside -10000..10000 makes the Value setter throw, and bad text
          // makes Parse throw; both go to ErrorWork. Setting Value in code does not raise Scroll,
          // so the handler is called directly.
          trackBarFastDAC.Value = ((int)float.Parse(textBoxDDAC_Value.Text)) + 10000;
          trackBarFastDAC_Scroll(null, null);
        }
        catch (Exception ex)
        {
          Module1.ErrorWork(ex);
        }
      }
    }

    private unsafe void trackBarSlowDAC_Scroll(object sender, System.EventArgs e)
    {
      while (Module1.SetSDAC_Value(te01, trackBarSlowDAC.Value - 10000) != 0)
      {
        Module1.Sleep(1);
      }
      textBoxSlowDAC.Text = (trackBarSlowDAC.Value - 10000).ToString();
    }

    private void textBoxSlowDAC_KeyPress(object sender, KeyPressEventArgs e)
    {
      if (e.KeyChar == '\r')
      {
        try
        {
          // Same mapping and error handling as the fast DAC text box.
          trackBarSlowDAC.Value = ((int)float.Parse(textBoxSlowDAC.Text)) + 10000;
          trackBarSlowDAC_Scroll(null, null);
        }
        catch (Exception ex)
        {
          Module1.ErrorWork(ex);
        }
      }
    }

    private unsafe void comboBoxUADC_Source_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      // The item index is sent unchanged, so reordering the Items list changes which source is
      // requested.
      while (Module1.SetUADC_Config(te01, comboBoxUADC_Source.SelectedIndex) != 0)
      {
        Module1.Sleep(1);
      }
    }

    private unsafe void buttonStartGenerationFDAC_Click(object sender, System.EventArgs e)
    {
      int error = Module1.SetFDAC_Sin(te01, (double)numericUpDownFDACFreqSin.Value, (double)numericUpDownFDACAMPSin.Value, checkBoxUseEEPROMGeFDAC.Checked, checkBoxUseFastDACMhzExit.Checked);
      // Unlike the DC setters, a failure here is reported once and not retried.
      if (error != 0)
      {
        Module1.ErrorWork(new Exception("Не запускается генерация быстрого ЦАП " + error.ToString()));
      }
    }

    private void TE01Form_FormClosing(object sender, FormClosingEventArgs e)
    {
      // This only signals the loop to stop; it does not wait for the read thread to exit.
      ReadThreadRunning = false;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        try
        {
          if (components != null)
          {
            components.Dispose();
          }
        }
        finally
        {
          base.Dispose(disposing);
        }
      }
      else
      {
        base.Dispose(false);
      }
    }

  }


}
