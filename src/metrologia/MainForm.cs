/*
 * Main calibration window for a four-channel module, working directly on the module's in-memory
 * structure through unsafe pointers. CalibrationBlock locates each channel and sampling-rate block
 * of float coefficients inside that structure. UpdateDataGridControl copies those blocks into the
 * manual grid, and GetDataGridControl copies the grid back. Auto-calibration, verification, flash
 * writing and the phase tools each run on their own worker thread. They share the RunProcess flag,
 * so only one session with the module runs at a time, and the Stop buttons clear it. Save and Load
 * round-trip the same coefficients through a text file whose line layout both methods must agree
 * on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Threading;
using System.IO;

namespace metrologia
{
  public partial class MainForm : System.Windows.Forms.Form
  {

    //Главное окно
    public static ErrorDataWork ErrorWorkProcess = new ErrorDataWork();
    public static LogFile LogFileThis = new LogFile();
    /// <summary>
    /// Shared settings object; InitializeApplication loads it and the commutation checkbox handler
    /// saves it back.
    /// </summary>
    public static CalibrationSettings CalibrationSettingsThis = CalibrationSettings.Instanse();
    /// <summary>
    /// Highest verification status shown so far; SetPanelVerifyStatus only lets it rise until a
    /// status of 0 resets it.
    /// </summary>
    private static int StatusLast = 0;

    /// <summary>
    /// Base address of the module structure; every coefficient pointer is computed from it by
    /// CalibrationBlock.
    /// </summary>
    public static unsafe TLTR22* module;
    public static unsafe TE01* te01;

    public delegate void AddDelegate(string[] NewValue);
    public AddDelegate AddDelegateThread;
    /// <summary>
    /// Busy flag shared by the worker threads. Each one refuses to start while it is set and clears
    /// it in finally. The Stop buttons and form closing clear it too, and RunCalibrovka reads it
    /// after calibration to tell a stopped run from a finished one.
    /// </summary>
    public bool RunProcess;

    private const int FrequencyCount = 25;
    private const int RangeCount = 6;
    private const int ChannelCount = 4;

    //Расположение калибровочных коэффициентов в структуре модуля
    private const int CalibrationDataOffset = 660;
    /// <summary>
    /// Each channel's area is FrequencyCount * FrequencyDataSize = 25 * 96 = 2400 bytes, so the
    /// frequency blocks of one channel fill it exactly.
    /// </summary>
    private const int ChannelDataSize = 2400;
    private const int FrequencyDataSize = 96;
    /// <summary>
    /// In a 96-byte block of 24 floats, offsets sit at float indices 0..5 and scale factors at
    /// ScaleIndex + 0..5, that is 6..11.
    /// </summary>
    private const int ScaleIndex = 6;
    /// <summary>
    /// Float indices 18..23 of each block hold the per-range values that MainForm_FormClosing
    /// overwrites.
    /// </summary>
    private const int UserScaleIndex = 18;
    /// <summary>
    /// Byte offset of the zero-terminated serial number string that buttonSaveCalibCoeff_Click
    /// writes into the file header.
    /// </summary>
    private const int SerialNumberOffset = 96;

    private const string BusyMessage = "Идет сеанс связи с модулем, нельзя запускать два одновременно";

    /// <summary>
    /// Designer component container, released in Dispose.
    /// </summary>
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.StatusStrip statusStrip1;
    public System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
    private System.Windows.Forms.TabControl tabControl1;
    private System.Windows.Forms.TabPage tabPage1;
    private System.Windows.Forms.TabPage tabPage2;
    private System.Windows.Forms.TabPage tabPage3;
    private System.Windows.Forms.Button buttonProgrammCalibCoeff;
    private System.Windows.Forms.Button buttonReadCalibCoeff;
    private System.Windows.Forms.Button buttonSaveCalibCoeff;
    private System.Windows.Forms.Button buttonStopAutoCalibration;
    private System.Windows.Forms.Button buttonAutoCalibration;
    public System.Windows.Forms.ListBox listBoxCalibrationStatus;
    private System.Windows.Forms.Button buttonStartTE01;
    private System.Windows.Forms.DataGridView dataGridViewManualCoeff;
    private System.Windows.Forms.DataGridViewTextBoxColumn Range;
    private System.Windows.Forms.DataGridViewTextBoxColumn K1;
    private System.Windows.Forms.DataGridViewTextBoxColumn Z1;
    private System.Windows.Forms.DataGridViewTextBoxColumn K2;
    private System.Windows.Forms.DataGridViewTextBoxColumn Z2;
    private System.Windows.Forms.DataGridViewTextBoxColumn K3;
    private System.Windows.Forms.DataGridViewTextBoxColumn Z3;
    private System.Windows.Forms.DataGridViewTextBoxColumn K4;
    private System.Windows.Forms.DataGridViewTextBoxColumn Z4;
    private System.Windows.Forms.CheckBox checkBoxUseInternalCommutation;
    private System.Windows.Forms.Button buttonStopVerification;
    private System.Windows.Forms.Button buttonStartVerification;
    public System.Windows.Forms.ComboBox comboBoxVerificationFreq;
    private System.Windows.Forms.ComboBox comboBoxVerificationType;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Panel panelShowVerifyStatus;
    private System.Windows.Forms.Button buttonLoadCoeff;
    private System.Windows.Forms.DataGridView dataGridViewAFCData;
    private System.Windows.Forms.DataGridViewTextBoxColumn Column6;
    private System.Windows.Forms.DataGridViewTextBoxColumn Column1;
    private System.Windows.Forms.DataGridViewTextBoxColumn Column7;
    private System.Windows.Forms.DataGridViewTextBoxColumn Column2;
    private System.Windows.Forms.DataGridViewTextBoxColumn Column3;
    private System.Windows.Forms.DataGridViewTextBoxColumn Column4;
    private System.Windows.Forms.DataGridViewTextBoxColumn Column5;
    private System.Windows.Forms.TabPage tabPage4;
    private System.Windows.Forms.Button buttonStartAdditional;
    private System.Windows.Forms.ComboBox comboBoxAdditionalType;
    private System.Windows.Forms.Label label4;
    public System.Windows.Forms.NumericUpDown numericUpDownPhazeGenFreq;
    private System.Windows.Forms.Label label7;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.Label label6;
    public System.Windows.Forms.ComboBox comboBoxPhazeDiskFreq;
    private System.Windows.Forms.Label label8;
    public System.Windows.Forms.NumericUpDown numericUpDownNumPhiriePsets;
    public System.Windows.Forms.CheckBox checkBoxPhazeACDC;
    private System.Windows.Forms.CheckBox checkBoxWriteCalibCoeffAfterAutoCalib;
    private System.Windows.Forms.SplitContainer splitContainer1;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label label9;
    public System.Windows.Forms.ComboBox comboBoxAutogenerationRanges;

    /// <summary>
    /// If InitializeApplication reports an error, the form closes itself from a short-lived thread.
    /// That thread calls Invoke, which needs a window handle, so CreateHandle runs first. Otherwise
    /// the grid gets seven rows per sampling rate, one header row plus six range rows, giving 25 *
    /// 7 = 175 rows. UpdateDataGridControl then overwrites the placeholder "1"/"0" cells with the
    /// module's values.
    /// </summary>
    public unsafe MainForm(TCONTEXT* tc, TLTR22* moduleThis)
    {
      Control.CheckForIllegalCrossThreadCalls = false;
      InitializeComponent();
      if (InitializeApplication(tc, moduleThis) != 0)
      {
        CreateHandle();
        Thread closingThread = new Thread(new ThreadStart(ClosingThread));
        closingThread.Start();
        return;
      }
      for (int freqIndex = 0; freqIndex < FrequencyCount; freqIndex++)
      {
        dataGridViewManualCoeff.Rows.Add(new object[] { "Частота ", " дискретизации", CalibrationSettings.ModuleFreqDiskr[freqIndex], "Гц" });
        for (int range = 0; range < RangeCount; range++)
        {
          dataGridViewManualCoeff.Rows.Add(new object[] { CalibrationSettings.ModuleRangesNamesByOrders[range], "1", "0", "1", "0", "1", "0", "1", "0" });
        }
      }
      UpdateDataGridControl();
      // Clips the status panel to a circle inset by 5 pixels; with the designer height of 68 the
      // circle is 58 pixels across.
      GraphicsPath path = new GraphicsPath();
      path.AddEllipse(5, 5, panelShowVerifyStatus.Height - 10, panelShowVerifyStatus.Height - 10);
      panelShowVerifyStatus.Region = new Region(path);
    }

    //Блок коэффициентов канала для частоты дискретизации
    private static unsafe float* CalibrationBlock(int channel, int freqIndex)
    {
      // Byte address = base + 660 + channel * 2400 + freqIndex * 96, read as floats. For example,
      // channel 1 at frequency index 2 starts at byte 660 + 2400 + 192 = 3252.
      return (float*)((byte*)module + CalibrationDataOffset + channel * ChannelDataSize + freqIndex * FrequencyDataSize);
    }

    /// <summary>
    /// Returns Module1.Initialize's result, or -1 if it or the settings load throws. The
    /// constructor treats any nonzero value as a reason to close.
    /// </summary>
    public unsafe int InitializeApplication(TCONTEXT* tc, TLTR22* moduleThis)
    {
      int result = 0;
      try
      {
        result = Module1.Initialize(tc, moduleThis);
        CalibrationSettingsThis.LoadCalibrationSettings();
        // Preselects the last sampling rate in the phase tool's list.
        comboBoxPhazeDiskFreq.SelectedIndex = comboBoxPhazeDiskFreq.Items.Count - 1;
        checkBoxUseInternalCommutation.Checked = CalibrationSettings.CalibrationSettingsThis.UseInternalConnectADC_DAC_TE01;
      }
      catch (Exception ex)
      {
        Module1.ErrorWork(ex);
        result = -1;
      }
      return result;
    }

    /// <summary>
    /// Walks the grid in the constructor's row order: one grey read-only header row, then six range
    /// rows per sampling rate. Channel c uses cell 2c+1 for the scale and cell 2c+2 for the offset,
    /// so channel 2 fills K3 and Z3. Each range row's display position is mapped to its slot in the
    /// block through CalibrationSettings.RangesByOrder.
    /// </summary>
    private unsafe void UpdateDataGridControl()
    {
      int row = 0;
      for (int freqIndex = 0; freqIndex < FrequencyCount; freqIndex++)
      {
        // Blanks every cell before rewriting the header text so no coefficient text is left in the
        // header row.
        for (int cell = 0; cell < dataGridViewManualCoeff.Rows[row].Cells.Count; cell++)
        {
          dataGridViewManualCoeff.Rows[row].Cells[cell].Value = "";
        }
        dataGridViewManualCoeff.Rows[row].Cells[0].Value = "Частота ";
        dataGridViewManualCoeff.Rows[row].Cells[1].Value = "дискретизации ";
        dataGridViewManualCoeff.Rows[row].Cells[2].Value = CalibrationSettings.ModuleFreqDiskr[freqIndex];
        dataGridViewManualCoeff.Rows[row].Cells[3].Value = "Гц";
        dataGridViewManualCoeff.Rows[row].DefaultCellStyle.BackColor = Color.LightGray;
        dataGridViewManualCoeff.Rows[row].ReadOnly = true;
        row++;
        for (int range = 0; range < RangeCount; range++)
        {
          for (int channel = 0; channel < ChannelCount; channel++)
          {
            float* block = CalibrationBlock(channel, freqIndex);
            float scale = block[ScaleIndex + CalibrationSettings.RangesByOrder[range]];
            dataGridViewManualCoeff.Rows[row].Cells[channel * 2 + 1].Value = scale.ToString("f6");
            float offset = block[CalibrationSettings.RangesByOrder[range]];
            dataGridViewManualCoeff.Rows[row].Cells[channel * 2 + 2].Value = offset.ToString("f6");
          }
          row++;
        }
      }
    }

    /// <summary>
    /// Reverse of UpdateDataGridControl, using the same row and cell mapping. The first row++ skips
    /// each header row. float.Parse uses the current culture and throws on text it cannot read.
    /// Coefficients copied before the failing cell stay changed in module memory.
    /// </summary>
    private unsafe void GetDataGridControl()
    {
      int row = 0;
      for (int freqIndex = 0; freqIndex < FrequencyCount; freqIndex++)
      {
        row++;
        for (int range = 0; range < RangeCount; range++)
        {
          for (int channel = 0; channel < ChannelCount; channel++)
          {
            float* block = CalibrationBlock(channel, freqIndex);
            block[ScaleIndex + CalibrationSettings.RangesByOrder[range]] = float.Parse(dataGridViewManualCoeff.Rows[row].Cells[channel * 2 + 1].Value.ToString());
            block[CalibrationSettings.RangesByOrder[range]] = float.Parse(dataGridViewManualCoeff.Rows[row].Cells[channel * 2 + 2].Value.ToString());
          }
          row++;
        }
      }
    }

    /// <summary>
    /// Colours only escalate. After 3 (red), a later 2 is ignored until a 0 resets the panel to
    /// green. A status above 3 is still stored but leaves the colour unchanged.
    /// </summary>
    public void SetPanelVerifyStatus(int Status)
    {
      if (StatusLast < Status || Status == 0)
      {
        switch (Status)
        {
          case 0:
            panelShowVerifyStatus.BackColor = Color.Green;
            break;
          case 1:
            panelShowVerifyStatus.BackColor = Color.Green;
            break;
          case 2:
            panelShowVerifyStatus.BackColor = Color.Yellow;
            break;
          case 3:
            panelShowVerifyStatus.BackColor = Color.Red;
            break;
        }
        StatusLast = Status;
      }
    }

    /// <summary>
    /// The 100 ms pause lets the constructor return before Close is marshalled onto the form's
    /// thread.
    /// </summary>
    public void ClosingThread()
    {
      Thread.Sleep(100);
      Invoke(new MethodInvoker(Close));
    }

    /// <summary>
    /// A null argument clears the grid right away on the caller's thread. Otherwise a copy of the
    /// row is posted with BeginInvoke, so the caller can reuse its array before the row is added.
    /// </summary>
    public void UpdateAFCLogWindowUpdate(string[] NewValue)
    {
      if (NewValue == null)
      {
        dataGridViewAFCData.Rows.Clear();
      }
      else
      {
        AddDelegateThread = new AddDelegate(AddThread);
        this.BeginInvoke(AddDelegateThread, new object[] { NewValue.Clone() });
      }
    }

    public void AddThread(string[] NewValue)
    {
      dataGridViewAFCData.Rows.Add(NewValue);
      // Selecting the new last row marks the latest result, since the grid allows only one
      // selected row.
      dataGridViewAFCData.Rows[dataGridViewAFCData.Rows.Count - 1].Selected = true;
    }

    private void toolStripStatusLabel1_Click(object sender, EventArgs e)
    {
      toolStripStatusLabel1.Text = "";
    }

    /// <summary>
    /// The completed flag is true only if calibration returned without throwing and RunProcess was
    /// still set, meaning Stop was not pressed. The optional flash write is called after finally
    /// has cleared RunProcess, because WriteBroaching would otherwise see the flag and refuse to
    /// run.
    /// </summary>
    private unsafe void RunCalibrovka()
    {
      if (RunProcess)
      {
        Module1.ErrorWork(new Exception(BusyMessage));
        return;
      }
      bool completed = false;
      try
      {
        RunProcess = true;
        Module1.AutoCalibrateADC(te01, module);
        // The grid is refreshed through Module1.OnWindow, because this method runs on a worker
        // thread.
        Module1.OnWindow(UpdateDataGridControl);
        completed = RunProcess;
      }
      catch (Exception ex)
      {
        Module1.ErrorWork(ex);
      }
      finally
      {
        RunProcess = false;
      }
      if (checkBoxWriteCalibCoeffAfterAutoCalib.Checked && completed)
      {
        buttonProgrammCalibCoeff_Click(null, null);
      }
    }

    private void buttonAutoCalibration_Click(object sender, EventArgs e)
    {
      Thread thread = new Thread(new ThreadStart(RunCalibrovka));
      thread.Start();
    }

    private unsafe void buttonStartTE01_Click(object sender, EventArgs e)
    {
      new TE01Form(te01).ShowDialog();
    }

    /// <summary>
    /// Runs on the UI thread. The grid is refreshed even when reading fails, so it shows whatever
    /// is in module memory.
    /// </summary>
    private unsafe void buttonReadCalibCoeff_Click(object sender, EventArgs e)
    {
      if (RunProcess)
      {
        Module1.ErrorWork(new Exception(BusyMessage));
        return;
      }
      int error = Module1.LTR22_GetCalibrovka(module);
      if (error != 0)
      {
        Module1.ErrorWork(new Exception("Не считывается калибровка " + error.ToString()));
      }
      UpdateDataGridControl();
    }

    /// <summary>
    /// Only clears the busy flag; the verification Stop button is wired to this same handler.
    /// </summary>
    private void buttonStopAutoCalibration_Click(object sender, EventArgs e)
    {
      RunProcess = false;
    }

    /// <summary>
    /// The selected list index picks the check. Indices 4 and 5 both call Verify_AFC, with false
    /// and true respectively. With no selection (index -1), nothing runs.
    /// </summary>
    private unsafe void RunVerification()
    {
      if (RunProcess)
      {
        Module1.ErrorWork(new Exception(BusyMessage));
        return;
      }
      try
      {
        RunProcess = true;
        switch (comboBoxVerificationType.SelectedIndex)
        {
          case 0:
            Module1.VerifyCalibrateADC_DC(te01, module);
            break;
          case 1:
            Module1.VerifyCalibrateADC_AC(te01, module);
            break;
          case 2:
            Module1.Verify_SNR(te01, module);
            break;
          case 3:
            Module1.Verify_SinFaz(te01, module);
            break;
          case 4:
            Module1.Verify_AFC(te01, module, false);
            break;
          case 5:
            Module1.Verify_AFC(te01, module, true);
            break;
          case 6:
            Module1.Verify_Threshold(te01, module);
            break;
        }
      }
      catch (Exception ex)
      {
        Module1.ErrorWork(ex);
      }
      finally
      {
        RunProcess = false;
      }
    }

    private void buttonStartVerification_Click(object sender, EventArgs e)
    {
      Thread thread = new Thread(new ThreadStart(RunVerification));
      thread.Start();
    }

    private void buttonProgrammCalibCoeff_Click(object sender, EventArgs e)
    {
      Thread thread = new Thread(new ThreadStart(WriteBroaching));
      thread.Start();
    }

    //Запись калибровочных коэффициентов из таблицы во флэш модуля с проверкой чтением
    private unsafe void WriteBroaching()
    {
      if (RunProcess)
      {
        Module1.ErrorWork(new Exception(BusyMessage));
        return;
      }
      try
      {
        RunProcess = true;
        GetDataGridControl();
        uint size = ChannelCount * ChannelDataSize;
        byte[] written = new byte[size];
        int error = Module1.LTR22_WriteBroaching(module, (byte*)CalibrationBlock(0, 0), size, true, true);
        // Pins the managed array so its address can be passed to the read call.
        fixed (byte* data = written)
        {
          if (error == 0)
          {
            error = Module1.LTR22_ReadAVRBroaching(module, data, size, 0, 1000);
          }
        }
        for (int i = 0; i < size && error == 0; i++)
        {
          if (written[i] != ((byte*)CalibrationBlock(0, 0))[i])
          {
            error = -1;
          }
        }
        if (error != 0)
        {
          Module1.ErrorWork(new Exception("Не записываются калибровочные коэффициенты " + error.ToString()));
        }
        else
        {
          Module1.AddLogMessage("Калибровочные коэффициенты записаны в модуль");
        }
      }
      catch (Exception ex)
      {
        Module1.ErrorWork(ex);
      }
      finally
      {
        RunProcess = false;
      }
    }

    /// <summary>
    /// The grid is parsed before the dialog opens, so the file reflects unsaved edits, and a parse
    /// error cancels the save. An existing file is deleted first, so the append-mode writer starts
    /// empty. The file is written as UTF-16.
    /// </summary>
    private unsafe void buttonSaveCalibCoeff_Click(object sender, EventArgs e)
    {
      SaveFileDialog dialog = new SaveFileDialog();
      dialog.Filter = "Report files (*.txt)|*.txt|All files (*.*)|*.*";
      dialog.FilterIndex = 1;
      dialog.RestoreDirectory = true;
      try
      {
        GetDataGridControl();
      }
      catch (Exception ex)
      {
        Module1.ErrorWork(ex);
        return;
      }
      if (dialog.ShowDialog() == DialogResult.OK)
      {
        if (File.Exists(dialog.FileName))
        {
          File.Delete(dialog.FileName);
        }
        using (StreamWriter writer = new StreamWriter(dialog.FileName, true, Encoding.Unicode))
        {
          // Reads the serial number as a zero-terminated 8-bit string starting at
          // SerialNumberOffset.
          string serial = new string((sbyte*)((byte*)module + SerialNumberOffset));
          writer.WriteLine("Модуль LTR - 22, серийный номер " + serial);
          for (int freqIndex = 0; freqIndex < FrequencyCount; freqIndex++)
          {
            writer.WriteLine("Частота дискретизации " + CalibrationSettings.ModuleFreqDiskr[freqIndex] + " Гц");
            for (int range = 0; range < RangeCount; range++)
            {
              writer.WriteLine("Диапазон +/- " + CalibrationSettings.ModuleRangesNamesByOrders[range]);
              for (int channel = 0; channel < ChannelCount; channel++)
              {
                float* block = CalibrationBlock(channel, freqIndex);
                float offset = block[CalibrationSettings.RangesByOrder[range]];
                float scale = block[ScaleIndex + CalibrationSettings.RangesByOrder[range]];
                // Produces lines such as "Канал 0 scale = X offset = Y", the format
                // buttonLoadCoeff_Click tokenises.
                writer.WriteLine("Канал " + channel.ToString() + " scale = " + scale.ToString("f6") + " offset = " + offset.ToString("f6"));
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Sets the frequency list to the sampling rate stored in settings for the chosen check. AC
    /// mode picks index 0, the all-frequencies entry. The threshold check, index 6, leaves the list
    /// unchanged.
    /// </summary>
    private void comboBoxVerificationType_SelectedIndexChanged(object sender, EventArgs e)
    {
      switch (comboBoxVerificationType.SelectedIndex)
      {
        case 0:
          comboBoxVerificationFreq.SelectedItem = ((int)CalibrationSettings.CalibrationSettingsThis.DCParameters.FrequencyDiskretization).ToString();
          break;
        case 1:
          comboBoxVerificationFreq.SelectedIndex = 0;
          break;
        case 2:
          comboBoxVerificationFreq.SelectedItem = ((int)CalibrationSettings.CalibrationSettingsThis.SNRParameters.FrequencyDiskretization).ToString();
          break;
        case 3:
          comboBoxVerificationFreq.SelectedItem = ((int)CalibrationSettings.CalibrationSettingsThis.SinFazParameters.FrequencyDiskretization).ToString();
          break;
        case 4:
          comboBoxVerificationFreq.SelectedItem = ((int)CalibrationSettings.CalibrationSettingsThis.AFC_AC.FrequencyDiskretization).ToString();
          break;
        case 5:
          comboBoxVerificationFreq.SelectedItem = ((int)CalibrationSettings.CalibrationSettingsThis.AFC_DC.FrequencyDiskretization).ToString();
          break;
      }
    }

    /// <summary>
    /// Header, frequency and range lines are skipped by position, so the file must follow the exact
    /// line order buttonSaveCalibCoeff_Click writes. The grid is refreshed from module memory even
    /// if the dialog is cancelled or parsing fails.
    /// </summary>
    private unsafe void buttonLoadCoeff_Click(object sender, EventArgs e)
    {
      OpenFileDialog dialog = new OpenFileDialog();
      dialog.Filter = "Report files (*.txt)|*.txt|All files (*.*)|*.*";
      dialog.FilterIndex = 1;
      dialog.RestoreDirectory = true;
      if (dialog.ShowDialog() == DialogResult.OK && File.Exists(dialog.FileName))
      {
        try
        {
          using (StreamReader reader = new StreamReader(dialog.FileName))
          {
            reader.ReadLine();
            for (int freqIndex = 0; freqIndex < FrequencyCount; freqIndex++)
            {
              reader.ReadLine();
              for (int range = 0; range < RangeCount; range++)
              {
                reader.ReadLine();
                for (int channel = 0; channel < ChannelCount; channel++)
                {
                  // If the file ends early, ReadLine returns null and Split throws. The catch
                  // reports it, and values already read stay in memory.
                  string line = reader.ReadLine();
                  string[] parts = line.Split(new char[] { ' ' });
                  for (int n = 0; n < parts.Length; n++)
                  {
                    // Splitting "Канал 0 scale = X offset = Y" on spaces puts "scale" at index 2
                    // and its value at 4. The loop then continues from 5, which is "offset", with
                    // its value at 7.
                    if (parts[n] == "scale" && n + 2 < parts.Length)
                    {
                      n = n + 2;
                      CalibrationBlock(channel, freqIndex)[ScaleIndex + CalibrationSettings.RangesByOrder[range]] = float.Parse(parts[n]);
                    }
                    if (parts[n] == "offset" && n + 2 < parts.Length)
                    {
                      n = n + 2;
                      CalibrationBlock(channel, freqIndex)[CalibrationSettings.RangesByOrder[range]] = float.Parse(parts[n]);
                    }
                  }
                }
              }
            }
          }
        }
        catch (Exception ex)
        {
          Module1.ErrorWork(ex);
        }
      }
      UpdateDataGridControl();
    }

    /// <summary>
    /// Clears the busy flag. For every channel and sampling rate, it then writes the same six fixed
    /// values into the UserScaleIndex slots of module memory.
    /// </summary>
    private unsafe void MainForm_FormClosing(object sender, FormClosingEventArgs e)
    {
      RunProcess = false;
      if (module != null)
      {
        for (int freqIndex = 0; freqIndex < FrequencyCount; freqIndex++)
        {
          for (int channel = 0; channel < ChannelCount; channel++)
          {
            float* block = CalibrationBlock(channel, freqIndex);
            block[UserScaleIndex + 0] = 3.0517578e-05f;
            block[UserScaleIndex + 1] = 9.155274e-06f;
            block[UserScaleIndex + 2] = 3.0517579e-06f;
            block[UserScaleIndex + 3] = 9.155273e-07f;
            block[UserScaleIndex + 4] = 0.00030517578f;
            block[UserScaleIndex + 5] = 9.1552734e-05f;
          }
        }
      }
    }

    /// <summary>
    /// The phase tools run under the same busy flag. Index 0 compares two modules and index 1
    /// compares channels within one module.
    /// </summary>
    private unsafe void SwitchAdditional()
    {
      if (RunProcess)
      {
        Module1.ErrorWork(new Exception(BusyMessage));
        return;
      }
      RunProcess = true;
      switch (comboBoxAdditionalType.SelectedIndex)
      {
        case 0:
          Module1.ProcessPhaze(te01, module);
          break;
        case 1:
          Module1.ProcessPhazeOneModule(te01, module);
          break;
      }
      RunProcess = false;
    }

    /// <summary>
    /// Saves the setting to storage on every click, not only on close.
    /// </summary>
    private void checkBoxUseInternalCommutation_Click(object sender, EventArgs e)
    {
      CalibrationSettings.CalibrationSettingsThis.UseInternalConnectADC_DAC_TE01 = checkBoxUseInternalCommutation.Checked;
      CalibrationSettingsThis.SaveCalibrationSettings();
    }

    private void buttonStartAdditional_Click(object sender, EventArgs e)
    {
      Thread thread = new Thread(new ThreadStart(SwitchAdditional));
      thread.Start();
    }

    /// <summary>
    /// On Enter, rounds the point count down to a power of two. For example, 100 gives log2 = 6.64,
    /// so the value becomes 2^6 = 64. The default 65536 is exact and stays unchanged.
    /// </summary>
    private void numericUpDownNumPhiriePsets_KeyPress(object sender, KeyPressEventArgs e)
    {
      if (e.KeyChar == '\r')
      {
        double power = Math.Log((double)numericUpDownNumPhiriePsets.Value, 2d);
        if (power - (int)power > 0d)
        {
          numericUpDownNumPhiriePsets.Value = (decimal)(int)Math.Pow(2d, (int)power);
        }
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Builds four tabs: auto calibration, manual coefficients, verification and extra phase tools.
    /// The log list goes in the lower split panel and the event handlers are wired up. Both Stop
    /// buttons are wired to buttonStopAutoCalibration_Click.
    /// </summary>
    private void InitializeComponent()
    {
      System.Windows.Forms.DataGridViewCellStyle headerCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
      this.statusStrip1 = new System.Windows.Forms.StatusStrip();
      this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
      this.tabControl1 = new System.Windows.Forms.TabControl();
      this.tabPage1 = new System.Windows.Forms.TabPage();
      this.checkBoxWriteCalibCoeffAfterAutoCalib = new System.Windows.Forms.CheckBox();
      this.buttonStopAutoCalibration = new System.Windows.Forms.Button();
      this.buttonAutoCalibration = new System.Windows.Forms.Button();
      this.tabPage2 = new System.Windows.Forms.TabPage();
      this.dataGridViewManualCoeff = new System.Windows.Forms.DataGridView();
      this.Range = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.K1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.Z1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.K2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.Z2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.K3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.Z3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.K4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.Z4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.buttonProgrammCalibCoeff = new System.Windows.Forms.Button();
      this.buttonReadCalibCoeff = new System.Windows.Forms.Button();
      this.buttonSaveCalibCoeff = new System.Windows.Forms.Button();
      this.buttonLoadCoeff = new System.Windows.Forms.Button();
      this.tabPage3 = new System.Windows.Forms.TabPage();
      this.dataGridViewAFCData = new System.Windows.Forms.DataGridView();
      this.Column6 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.Column1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.Column7 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.Column2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.Column3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.Column4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.Column5 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.label2 = new System.Windows.Forms.Label();
      this.comboBoxVerificationType = new System.Windows.Forms.ComboBox();
      this.buttonStopVerification = new System.Windows.Forms.Button();
      this.buttonStartVerification = new System.Windows.Forms.Button();
      this.tabPage4 = new System.Windows.Forms.TabPage();
      this.checkBoxPhazeACDC = new System.Windows.Forms.CheckBox();
      this.label8 = new System.Windows.Forms.Label();
      this.numericUpDownNumPhiriePsets = new System.Windows.Forms.NumericUpDown();
      this.label7 = new System.Windows.Forms.Label();
      this.label5 = new System.Windows.Forms.Label();
      this.label6 = new System.Windows.Forms.Label();
      this.comboBoxPhazeDiskFreq = new System.Windows.Forms.ComboBox();
      this.label4 = new System.Windows.Forms.Label();
      this.numericUpDownPhazeGenFreq = new System.Windows.Forms.NumericUpDown();
      this.buttonStartAdditional = new System.Windows.Forms.Button();
      this.comboBoxAdditionalType = new System.Windows.Forms.ComboBox();
      this.label3 = new System.Windows.Forms.Label();
      this.comboBoxVerificationFreq = new System.Windows.Forms.ComboBox();
      this.buttonStartTE01 = new System.Windows.Forms.Button();
      this.checkBoxUseInternalCommutation = new System.Windows.Forms.CheckBox();
      this.comboBoxAutogenerationRanges = new System.Windows.Forms.ComboBox();
      this.listBoxCalibrationStatus = new System.Windows.Forms.ListBox();
      this.panelShowVerifyStatus = new System.Windows.Forms.Panel();
      this.splitContainer1 = new System.Windows.Forms.SplitContainer();
      this.label1 = new System.Windows.Forms.Label();
      this.label9 = new System.Windows.Forms.Label();
      this.statusStrip1.SuspendLayout();
      this.tabControl1.SuspendLayout();
      this.tabPage1.SuspendLayout();
      this.tabPage2.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.dataGridViewManualCoeff)).BeginInit();
      this.tabPage3.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.dataGridViewAFCData)).BeginInit();
      this.tabPage4.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDownNumPhiriePsets)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPhazeGenFreq)).BeginInit();
      this.splitContainer1.Panel1.SuspendLayout();
      this.splitContainer1.Panel2.SuspendLayout();
      this.splitContainer1.SuspendLayout();
      this.SuspendLayout();
      // 
      // statusStrip1
      // 
      this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1});
      this.statusStrip1.Location = new System.Drawing.Point(0, 529);
      this.statusStrip1.Name = "statusStrip1";
      this.statusStrip1.Size = new System.Drawing.Size(912, 22);
      this.statusStrip1.TabIndex = 1;
      this.statusStrip1.Text = "statusStrip1";
      // 
      // toolStripStatusLabel1
      // 
      this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
      this.toolStripStatusLabel1.Size = new System.Drawing.Size(0, 17);
      this.toolStripStatusLabel1.Click += new System.EventHandler(this.toolStripStatusLabel1_Click);
      // 
      // tabControl1
      // 
      this.tabControl1.Controls.Add(this.tabPage1);
      this.tabControl1.Controls.Add(this.tabPage2);
      this.tabControl1.Controls.Add(this.tabPage3);
      this.tabControl1.Controls.Add(this.tabPage4);
      this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tabControl1.Location = new System.Drawing.Point(0, 0);
      this.tabControl1.Name = "tabControl1";
      this.tabControl1.SelectedIndex = 0;
      this.tabControl1.Size = new System.Drawing.Size(904, 226);
      this.tabControl1.TabIndex = 2;
      // 
      // tabPage1
      // 
      this.tabPage1.Controls.Add(this.checkBoxWriteCalibCoeffAfterAutoCalib);
      this.tabPage1.Controls.Add(this.buttonStopAutoCalibration);
      this.tabPage1.Controls.Add(this.buttonAutoCalibration);
      this.tabPage1.Location = new System.Drawing.Point(4, 25);
      this.tabPage1.Name = "tabPage1";
      this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
      this.tabPage1.Size = new System.Drawing.Size(896, 197);
      this.tabPage1.TabIndex = 0;
      this.tabPage1.Text = "Автокалибровка";
      this.tabPage1.UseVisualStyleBackColor = true;
      // 
      // checkBoxWriteCalibCoeffAfterAutoCalib
      // 
      this.checkBoxWriteCalibCoeffAfterAutoCalib.AutoSize = true;
      this.checkBoxWriteCalibCoeffAfterAutoCalib.Checked = true;
      this.checkBoxWriteCalibCoeffAfterAutoCalib.CheckState = System.Windows.Forms.CheckState.Checked;
      this.checkBoxWriteCalibCoeffAfterAutoCalib.Location = new System.Drawing.Point(6, 6);
      this.checkBoxWriteCalibCoeffAfterAutoCalib.Name = "checkBoxWriteCalibCoeffAfterAutoCalib";
      this.checkBoxWriteCalibCoeffAfterAutoCalib.Size = new System.Drawing.Size(468, 21);
      this.checkBoxWriteCalibCoeffAfterAutoCalib.TabIndex = 71;
      this.checkBoxWriteCalibCoeffAfterAutoCalib.Text = "Прошивать калибровочные коэффициенты после автокалибровки";
      this.checkBoxWriteCalibCoeffAfterAutoCalib.UseVisualStyleBackColor = true;
      // 
      // buttonStopAutoCalibration
      // 
      this.buttonStopAutoCalibration.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.buttonStopAutoCalibration.Location = new System.Drawing.Point(314, 168);
      this.buttonStopAutoCalibration.Name = "buttonStopAutoCalibration";
      this.buttonStopAutoCalibration.Size = new System.Drawing.Size(75, 23);
      this.buttonStopAutoCalibration.TabIndex = 70;
      this.buttonStopAutoCalibration.Text = "Stop";
      this.buttonStopAutoCalibration.UseVisualStyleBackColor = true;
      this.buttonStopAutoCalibration.Click += new System.EventHandler(this.buttonStopAutoCalibration_Click);
      // 
      // buttonAutoCalibration
      // 
      this.buttonAutoCalibration.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.buttonAutoCalibration.Location = new System.Drawing.Point(233, 168);
      this.buttonAutoCalibration.Name = "buttonAutoCalibration";
      this.buttonAutoCalibration.Size = new System.Drawing.Size(75, 23);
      this.buttonAutoCalibration.TabIndex = 69;
      this.buttonAutoCalibration.Text = "Start";
      this.buttonAutoCalibration.UseVisualStyleBackColor = true;
      this.buttonAutoCalibration.Click += new System.EventHandler(this.buttonAutoCalibration_Click);
      // 
      // tabPage2
      // 
      this.tabPage2.Controls.Add(this.dataGridViewManualCoeff);
      this.tabPage2.Controls.Add(this.buttonProgrammCalibCoeff);
      this.tabPage2.Controls.Add(this.buttonReadCalibCoeff);
      this.tabPage2.Controls.Add(this.buttonSaveCalibCoeff);
      this.tabPage2.Controls.Add(this.buttonLoadCoeff);
      this.tabPage2.Location = new System.Drawing.Point(4, 25);
      this.tabPage2.Name = "tabPage2";
      this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
      this.tabPage2.Size = new System.Drawing.Size(896, 197);
      this.tabPage2.TabIndex = 1;
      this.tabPage2.Text = "Ручная калибровка";
      this.tabPage2.UseVisualStyleBackColor = true;
      // 
      // dataGridViewManualCoeff
      // 
      this.dataGridViewManualCoeff.AllowUserToAddRows = false;
      this.dataGridViewManualCoeff.AllowUserToDeleteRows = false;
      this.dataGridViewManualCoeff.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
      this.dataGridViewManualCoeff.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
      this.dataGridViewManualCoeff.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
      headerCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
      headerCellStyle.BackColor = System.Drawing.SystemColors.Control;
      headerCellStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.139131F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      headerCellStyle.ForeColor = System.Drawing.SystemColors.WindowText;
      headerCellStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
      headerCellStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
      headerCellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
      this.dataGridViewManualCoeff.ColumnHeadersDefaultCellStyle = headerCellStyle;
      this.dataGridViewManualCoeff.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.dataGridViewManualCoeff.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Range,
            this.K1,
            this.Z1,
            this.K2,
            this.Z2,
            this.K3,
            this.Z3,
            this.K4,
            this.Z4});
      this.dataGridViewManualCoeff.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
      this.dataGridViewManualCoeff.Location = new System.Drawing.Point(3, 3);
      this.dataGridViewManualCoeff.Name = "dataGridViewManualCoeff";
      this.dataGridViewManualCoeff.RowHeadersVisible = false;
      this.dataGridViewManualCoeff.RowTemplate.DefaultCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
      this.dataGridViewManualCoeff.RowTemplate.DefaultCellStyle.NullValue = "0";
      this.dataGridViewManualCoeff.RowTemplate.Height = 24;
      this.dataGridViewManualCoeff.Size = new System.Drawing.Size(890, 166);
      this.dataGridViewManualCoeff.TabIndex = 67;
      // 
      // Range
      // 
      this.Range.HeaderText = "Range";
      this.Range.Name = "Range";
      this.Range.ReadOnly = true;
      // 
      // K1
      // 
      this.K1.HeaderText = "K1";
      this.K1.Name = "K1";
      // 
      // Z1
      // 
      this.Z1.HeaderText = "Z1";
      this.Z1.Name = "Z1";
      // 
      // K2
      // 
      this.K2.HeaderText = "K2";
      this.K2.Name = "K2";
      // 
      // Z2
      // 
      this.Z2.HeaderText = "Z2";
      this.Z2.Name = "Z2";
      // 
      // K3
      // 
      this.K3.HeaderText = "K3";
      this.K3.Name = "K3";
      // 
      // Z3
      // 
      this.Z3.HeaderText = "Z3";
      this.Z3.Name = "Z3";
      // 
      // K4
      // 
      this.K4.HeaderText = "K4";
      this.K4.Name = "K4";
      // 
      // Z4
      // 
      this.Z4.HeaderText = "Z4";
      this.Z4.Name = "Z4";
      // 
      // buttonProgrammCalibCoeff
      // 
      this.buttonProgrammCalibCoeff.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.buttonProgrammCalibCoeff.Location = new System.Drawing.Point(232, 175);
      this.buttonProgrammCalibCoeff.Name = "buttonProgrammCalibCoeff";
      this.buttonProgrammCalibCoeff.Size = new System.Drawing.Size(75, 23);
      this.buttonProgrammCalibCoeff.TabIndex = 66;
      this.buttonProgrammCalibCoeff.Text = "Write";
      this.buttonProgrammCalibCoeff.UseVisualStyleBackColor = true;
      this.buttonProgrammCalibCoeff.Click += new System.EventHandler(this.buttonProgrammCalibCoeff_Click);
      // 
      // buttonReadCalibCoeff
      // 
      this.buttonReadCalibCoeff.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.buttonReadCalibCoeff.Location = new System.Drawing.Point(151, 175);
      this.buttonReadCalibCoeff.Name = "buttonReadCalibCoeff";
      this.buttonReadCalibCoeff.Size = new System.Drawing.Size(75, 23);
      this.buttonReadCalibCoeff.TabIndex = 65;
      this.buttonReadCalibCoeff.Text = "Read";
      this.buttonReadCalibCoeff.UseVisualStyleBackColor = true;
      this.buttonReadCalibCoeff.Click += new System.EventHandler(this.buttonReadCalibCoeff_Click);
      // 
      // buttonSaveCalibCoeff
      // 
      this.buttonSaveCalibCoeff.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.buttonSaveCalibCoeff.Location = new System.Drawing.Point(313, 175);
      this.buttonSaveCalibCoeff.Name = "buttonSaveCalibCoeff";
      this.buttonSaveCalibCoeff.Size = new System.Drawing.Size(75, 23);
      this.buttonSaveCalibCoeff.TabIndex = 64;
      this.buttonSaveCalibCoeff.Text = "Save";
      this.buttonSaveCalibCoeff.UseVisualStyleBackColor = true;
      this.buttonSaveCalibCoeff.Click += new System.EventHandler(this.buttonSaveCalibCoeff_Click);
      // 
      // buttonLoadCoeff
      // 
      this.buttonLoadCoeff.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.buttonLoadCoeff.Location = new System.Drawing.Point(70, 175);
      this.buttonLoadCoeff.Name = "buttonLoadCoeff";
      this.buttonLoadCoeff.Size = new System.Drawing.Size(75, 23);
      this.buttonLoadCoeff.TabIndex = 63;
      this.buttonLoadCoeff.Text = "Load";
      this.buttonLoadCoeff.UseVisualStyleBackColor = true;
      this.buttonLoadCoeff.Click += new System.EventHandler(this.buttonLoadCoeff_Click);
      // 
      // tabPage3
      // 
      this.tabPage3.Controls.Add(this.dataGridViewAFCData);
      this.tabPage3.Controls.Add(this.label2);
      this.tabPage3.Controls.Add(this.comboBoxVerificationType);
      this.tabPage3.Controls.Add(this.buttonStopVerification);
      this.tabPage3.Controls.Add(this.buttonStartVerification);
      this.tabPage3.Location = new System.Drawing.Point(4, 25);
      this.tabPage3.Name = "tabPage3";
      this.tabPage3.Size = new System.Drawing.Size(896, 197);
      this.tabPage3.TabIndex = 2;
      this.tabPage3.Text = "Верификация";
      this.tabPage3.UseVisualStyleBackColor = true;
      // 
      // dataGridViewAFCData
      // 
      this.dataGridViewAFCData.AllowUserToAddRows = false;
      this.dataGridViewAFCData.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
      this.dataGridViewAFCData.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
      this.dataGridViewAFCData.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
      this.dataGridViewAFCData.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.dataGridViewAFCData.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column6,
            this.Column1,
            this.Column7,
            this.Column2,
            this.Column3,
            this.Column4,
            this.Column5});
      this.dataGridViewAFCData.Location = new System.Drawing.Point(337, 0);
      this.dataGridViewAFCData.MultiSelect = false;
      this.dataGridViewAFCData.Name = "dataGridViewAFCData";
      this.dataGridViewAFCData.RowHeadersVisible = false;
      this.dataGridViewAFCData.RowTemplate.Height = 24;
      this.dataGridViewAFCData.Size = new System.Drawing.Size(559, 197);
      this.dataGridViewAFCData.TabIndex = 78;
      // 
      // Column6
      // 
      this.Column6.HeaderText = "Частота дискретизации";
      this.Column6.Name = "Column6";
      // 
      // Column1
      // 
      this.Column1.HeaderText = "Частота генерации";
      this.Column1.Name = "Column1";
      // 
      // Column7
      // 
      this.Column7.HeaderText = "Диапазон";
      this.Column7.Name = "Column7";
      // 
      // Column2
      // 
      this.Column2.HeaderText = "Канал 1, Дб";
      this.Column2.Name = "Column2";
      // 
      // Column3
      // 
      this.Column3.HeaderText = "Канал 2, Дб";
      this.Column3.Name = "Column3";
      // 
      // Column4
      // 
      this.Column4.HeaderText = "Канал 3, Дб";
      this.Column4.Name = "Column4";
      // 
      // Column5
      // 
      this.Column5.HeaderText = "Канал 4, Дб";
      this.Column5.Name = "Column5";
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(8, 18);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(83, 17);
      this.label2.TabIndex = 76;
      this.label2.Text = "Тип вериф.";
      // 
      // comboBoxVerificationType
      // 
      this.comboBoxVerificationType.FormattingEnabled = true;
      this.comboBoxVerificationType.Items.AddRange(new object[] {
            "Режим DC",
            "Режим AC",
            "Проверка SNR",
            "Проверка Синфазной помехи",
            "Проверка АЧХ на AC",
            "Проверка АЧХ на DC",
            "Проверка переполнений диапазонов"});
      this.comboBoxVerificationType.Location = new System.Drawing.Point(99, 18);
      this.comboBoxVerificationType.Name = "comboBoxVerificationType";
      this.comboBoxVerificationType.Size = new System.Drawing.Size(232, 24);
      this.comboBoxVerificationType.TabIndex = 74;
      this.comboBoxVerificationType.Text = "Режим DC";
      this.comboBoxVerificationType.SelectedIndexChanged += new System.EventHandler(this.comboBoxVerificationType_SelectedIndexChanged);
      // 
      // buttonStopVerification
      // 
      this.buttonStopVerification.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.buttonStopVerification.Location = new System.Drawing.Point(226, 171);
      this.buttonStopVerification.Name = "buttonStopVerification";
      this.buttonStopVerification.Size = new System.Drawing.Size(75, 23);
      this.buttonStopVerification.TabIndex = 72;
      this.buttonStopVerification.Text = "Stop";
      this.buttonStopVerification.UseVisualStyleBackColor = true;
      this.buttonStopVerification.Click += new System.EventHandler(this.buttonStopAutoCalibration_Click);
      // 
      // buttonStartVerification
      // 
      this.buttonStartVerification.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.buttonStartVerification.Location = new System.Drawing.Point(145, 171);
      this.buttonStartVerification.Name = "buttonStartVerification";
      this.buttonStartVerification.Size = new System.Drawing.Size(75, 23);
      this.buttonStartVerification.TabIndex = 71;
      this.buttonStartVerification.Text = "Start";
      this.buttonStartVerification.UseVisualStyleBackColor = true;
      this.buttonStartVerification.Click += new System.EventHandler(this.buttonStartVerification_Click);
      // 
      // tabPage4
      // 
      this.tabPage4.Controls.Add(this.checkBoxPhazeACDC);
      this.tabPage4.Controls.Add(this.label8);
      this.tabPage4.Controls.Add(this.numericUpDownNumPhiriePsets);
      this.tabPage4.Controls.Add(this.label7);
      this.tabPage4.Controls.Add(this.label5);
      this.tabPage4.Controls.Add(this.label6);
      this.tabPage4.Controls.Add(this.comboBoxPhazeDiskFreq);
      this.tabPage4.Controls.Add(this.label4);
      this.tabPage4.Controls.Add(this.numericUpDownPhazeGenFreq);
      this.tabPage4.Controls.Add(this.buttonStartAdditional);
      this.tabPage4.Controls.Add(this.comboBoxAdditionalType);
      this.tabPage4.Location = new System.Drawing.Point(4, 25);
      this.tabPage4.Name = "tabPage4";
      this.tabPage4.Size = new System.Drawing.Size(896, 197);
      this.tabPage4.TabIndex = 3;
      this.tabPage4.Text = "Дополнительно";
      this.tabPage4.UseVisualStyleBackColor = true;
      // 
      // checkBoxPhazeACDC
      // 
      this.checkBoxPhazeACDC.AutoSize = true;
      this.checkBoxPhazeACDC.Location = new System.Drawing.Point(236, 107);
      this.checkBoxPhazeACDC.Name = "checkBoxPhazeACDC";
      this.checkBoxPhazeACDC.Size = new System.Drawing.Size(93, 21);
      this.checkBoxPhazeACDC.TabIndex = 85;
      this.checkBoxPhazeACDC.Text = "Режим DC";
      this.checkBoxPhazeACDC.UseVisualStyleBackColor = true;
      // 
      // label8
      // 
      this.label8.AutoSize = true;
      this.label8.Location = new System.Drawing.Point(455, 30);
      this.label8.Name = "label8";
      this.label8.Size = new System.Drawing.Size(315, 17);
      this.label8.TabIndex = 84;
      this.label8.Text = "Количество точек для фурье преобразования";
      // 
      // numericUpDownNumPhiriePsets
      // 
      this.numericUpDownNumPhiriePsets.Location = new System.Drawing.Point(776, 28);
      this.numericUpDownNumPhiriePsets.Maximum = new decimal(new int[] {
            16777216,
            0,
            0,
            0});
      this.numericUpDownNumPhiriePsets.Minimum = new decimal(new int[] {
            16,
            0,
            0,
            0});
      this.numericUpDownNumPhiriePsets.Name = "numericUpDownNumPhiriePsets";
      this.numericUpDownNumPhiriePsets.Size = new System.Drawing.Size(120, 22);
      this.numericUpDownNumPhiriePsets.TabIndex = 83;
      this.numericUpDownNumPhiriePsets.Value = new decimal(new int[] {
            65536,
            0,
            0,
            0});
      this.numericUpDownNumPhiriePsets.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.numericUpDownNumPhiriePsets_KeyPress);
      // 
      // label7
      // 
      this.label7.AutoSize = true;
      this.label7.Location = new System.Drawing.Point(334, 33);
      this.label7.Name = "label7";
      this.label7.Size = new System.Drawing.Size(24, 17);
      this.label7.TabIndex = 82;
      this.label7.Text = "Гц";
      // 
      // label5
      // 
      this.label5.AutoSize = true;
      this.label5.Location = new System.Drawing.Point(331, 68);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(24, 17);
      this.label5.TabIndex = 81;
      this.label5.Text = "Гц";
      // 
      // label6
      // 
      this.label6.AutoSize = true;
      this.label6.Location = new System.Drawing.Point(8, 65);
      this.label6.Name = "label6";
      this.label6.Size = new System.Drawing.Size(167, 17);
      this.label6.TabIndex = 80;
      this.label6.Text = "Частота дискретизации";
      // 
      // comboBoxPhazeDiskFreq
      // 
      this.comboBoxPhazeDiskFreq.FormattingEnabled = true;
      this.comboBoxPhazeDiskFreq.Items.AddRange(new object[] {
            "3472",
            "3720",
            "4006",
            "4340",
            "4734",
            "5208",
            "5580",
            "5787",
            "6009",
            "6510",
            "7102",
            "7440",
            "7812",
            "8680",
            "9765",
            "10416",
            "11160",
            "13020",
            "15625",
            "17361",
            "19531",
            "26041",
            "39062",
            "52083",
            "78125"});
      this.comboBoxPhazeDiskFreq.Location = new System.Drawing.Point(207, 65);
      this.comboBoxPhazeDiskFreq.Name = "comboBoxPhazeDiskFreq";
      this.comboBoxPhazeDiskFreq.Size = new System.Drawing.Size(121, 24);
      this.comboBoxPhazeDiskFreq.TabIndex = 79;
      this.comboBoxPhazeDiskFreq.Text = "32472";
      // 
      // label4
      // 
      this.label4.AutoSize = true;
      this.label4.Location = new System.Drawing.Point(8, 31);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(136, 17);
      this.label4.TabIndex = 78;
      this.label4.Text = "Частота генерации";
      // 
      // numericUpDownPhazeGenFreq
      // 
      this.numericUpDownPhazeGenFreq.DecimalPlaces = 1;
      this.numericUpDownPhazeGenFreq.Location = new System.Drawing.Point(208, 31);
      this.numericUpDownPhazeGenFreq.Maximum = new decimal(new int[] {
            40000,
            0,
            0,
            0});
      this.numericUpDownPhazeGenFreq.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
      this.numericUpDownPhazeGenFreq.Name = "numericUpDownPhazeGenFreq";
      this.numericUpDownPhazeGenFreq.Size = new System.Drawing.Size(120, 22);
      this.numericUpDownPhazeGenFreq.TabIndex = 77;
      this.numericUpDownPhazeGenFreq.Value = new decimal(new int[] {
            10000,
            0,
            0,
            0});
      // 
      // buttonStartAdditional
      // 
      this.buttonStartAdditional.Location = new System.Drawing.Point(334, 144);
      this.buttonStartAdditional.Name = "buttonStartAdditional";
      this.buttonStartAdditional.Size = new System.Drawing.Size(102, 23);
      this.buttonStartAdditional.TabIndex = 76;
      this.buttonStartAdditional.Text = "Запустить";
      this.buttonStartAdditional.UseVisualStyleBackColor = true;
      this.buttonStartAdditional.Click += new System.EventHandler(this.buttonStartAdditional_Click);
      // 
      // comboBoxAdditionalType
      // 
      this.comboBoxAdditionalType.FormattingEnabled = true;
      this.comboBoxAdditionalType.Items.AddRange(new object[] {
            "Сравнение фаз двух модулей",
            "Сравнение фаз каналов в модуле"});
      this.comboBoxAdditionalType.Location = new System.Drawing.Point(4, 144);
      this.comboBoxAdditionalType.Name = "comboBoxAdditionalType";
      this.comboBoxAdditionalType.Size = new System.Drawing.Size(324, 24);
      this.comboBoxAdditionalType.TabIndex = 75;
      this.comboBoxAdditionalType.Text = "Сравнение фаз двух модулей";
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(585, 16);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(24, 17);
      this.label3.TabIndex = 77;
      this.label3.Text = "Гц";
      // 
      // comboBoxVerificationFreq
      // 
      this.comboBoxVerificationFreq.FormattingEnabled = true;
      this.comboBoxVerificationFreq.Items.AddRange(new object[] {
            "Все частоты",
            "3472",
            "3720",
            "4006",
            "4340",
            "4734",
            "5208",
            "5580",
            "5787",
            "6009",
            "6510",
            "7102",
            "7440",
            "7812",
            "8680",
            "9765",
            "10416",
            "11160",
            "13020",
            "15625",
            "17361",
            "19531",
            "26041",
            "39062",
            "52083",
            "78125"});
      this.comboBoxVerificationFreq.Location = new System.Drawing.Point(458, 10);
      this.comboBoxVerificationFreq.Name = "comboBoxVerificationFreq";
      this.comboBoxVerificationFreq.Size = new System.Drawing.Size(121, 24);
      this.comboBoxVerificationFreq.TabIndex = 73;
      this.comboBoxVerificationFreq.Text = "Все частоты";
      // 
      // buttonStartTE01
      // 
      this.buttonStartTE01.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonStartTE01.Location = new System.Drawing.Point(653, 10);
      this.buttonStartTE01.Name = "buttonStartTE01";
      this.buttonStartTE01.Size = new System.Drawing.Size(146, 23);
      this.buttonStartTE01.TabIndex = 0;
      this.buttonStartTE01.Text = "Запуск TE01";
      this.buttonStartTE01.UseVisualStyleBackColor = true;
      this.buttonStartTE01.Click += new System.EventHandler(this.buttonStartTE01_Click);
      // 
      // checkBoxUseInternalCommutation
      // 
      this.checkBoxUseInternalCommutation.AutoSize = true;
      this.checkBoxUseInternalCommutation.Checked = true;
      this.checkBoxUseInternalCommutation.CheckState = System.Windows.Forms.CheckState.Checked;
      this.checkBoxUseInternalCommutation.Location = new System.Drawing.Point(4, 47);
      this.checkBoxUseInternalCommutation.Name = "checkBoxUseInternalCommutation";
      this.checkBoxUseInternalCommutation.Size = new System.Drawing.Size(442, 21);
      this.checkBoxUseInternalCommutation.TabIndex = 71;
      this.checkBoxUseInternalCommutation.Text = "Использовать внутреннюю коммутацию быстрый ЦАП - АЦП U";
      this.checkBoxUseInternalCommutation.UseVisualStyleBackColor = true;
      this.checkBoxUseInternalCommutation.Click += new System.EventHandler(this.checkBoxUseInternalCommutation_Click);
      // 
      // comboBoxAutogenerationRanges
      // 
      this.comboBoxAutogenerationRanges.FormattingEnabled = true;
      this.comboBoxAutogenerationRanges.Items.AddRange(new object[] {
            "Все диапазоны",
            "0,03 В",
            "0,1 В",
            "0,3 В",
            "1 В",
            "3 В",
            "10 В"});
      this.comboBoxAutogenerationRanges.Location = new System.Drawing.Point(85, 10);
      this.comboBoxAutogenerationRanges.Name = "comboBoxAutogenerationRanges";
      this.comboBoxAutogenerationRanges.Size = new System.Drawing.Size(153, 24);
      this.comboBoxAutogenerationRanges.TabIndex = 0;
      this.comboBoxAutogenerationRanges.Text = "Все диапазоны";
      // 
      // listBoxCalibrationStatus
      // 
      this.listBoxCalibrationStatus.Dock = System.Windows.Forms.DockStyle.Fill;
      this.listBoxCalibrationStatus.Font = new System.Drawing.Font("Courier New", 8.765218F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.listBoxCalibrationStatus.FormattingEnabled = true;
      this.listBoxCalibrationStatus.HorizontalScrollbar = true;
      this.listBoxCalibrationStatus.ItemHeight = 17;
      this.listBoxCalibrationStatus.Location = new System.Drawing.Point(0, 0);
      this.listBoxCalibrationStatus.Name = "listBoxCalibrationStatus";
      this.listBoxCalibrationStatus.Size = new System.Drawing.Size(904, 208);
      this.listBoxCalibrationStatus.TabIndex = 71;
      // 
      // panelShowVerifyStatus
      // 
      this.panelShowVerifyStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.panelShowVerifyStatus.BackColor = System.Drawing.Color.Green;
      this.panelShowVerifyStatus.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.panelShowVerifyStatus.Location = new System.Drawing.Point(831, 0);
      this.panelShowVerifyStatus.Name = "panelShowVerifyStatus";
      this.panelShowVerifyStatus.Size = new System.Drawing.Size(77, 68);
      this.panelShowVerifyStatus.TabIndex = 68;
      // 
      // splitContainer1
      // 
      this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
      this.splitContainer1.Location = new System.Drawing.Point(4, 74);
      this.splitContainer1.Name = "splitContainer1";
      this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
      // 
      // splitContainer1.Panel1
      // 
      this.splitContainer1.Panel1.Controls.Add(this.tabControl1);
      // 
      // splitContainer1.Panel2
      // 
      this.splitContainer1.Panel2.Controls.Add(this.listBoxCalibrationStatus);
      this.splitContainer1.Size = new System.Drawing.Size(904, 452);
      this.splitContainer1.SplitterDistance = 226;
      this.splitContainer1.TabIndex = 72;
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(285, 13);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(167, 17);
      this.label1.TabIndex = 78;
      this.label1.Text = "Частота дискретизации";
      // 
      // label9
      // 
      this.label9.AutoSize = true;
      this.label9.Location = new System.Drawing.Point(5, 12);
      this.label9.Name = "label9";
      this.label9.Size = new System.Drawing.Size(74, 17);
      this.label9.TabIndex = 79;
      this.label9.Text = "Диапазон";
      // 
      // MainForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(912, 551);
      this.Controls.Add(this.label9);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.splitContainer1);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.panelShowVerifyStatus);
      this.Controls.Add(this.checkBoxUseInternalCommutation);
      this.Controls.Add(this.statusStrip1);
      this.Controls.Add(this.buttonStartTE01);
      this.Controls.Add(this.comboBoxVerificationFreq);
      this.Controls.Add(this.comboBoxAutogenerationRanges);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Name = "MainForm";
      this.Text = "Калибровки";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
      this.statusStrip1.ResumeLayout(false);
      this.statusStrip1.PerformLayout();
      this.tabControl1.ResumeLayout(false);
      this.tabPage1.ResumeLayout(false);
      this.tabPage1.PerformLayout();
      this.tabPage2.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.dataGridViewManualCoeff)).EndInit();
      this.tabPage3.ResumeLayout(false);
      this.tabPage3.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.dataGridViewAFCData)).EndInit();
      this.tabPage4.ResumeLayout(false);
      this.tabPage4.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDownNumPhiriePsets)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPhazeGenFreq)).EndInit();
      this.splitContainer1.Panel1.ResumeLayout(false);
      this.splitContainer1.Panel2.ResumeLayout(false);
      this.splitContainer1.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
