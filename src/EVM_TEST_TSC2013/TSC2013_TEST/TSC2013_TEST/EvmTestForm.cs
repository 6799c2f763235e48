/*
 * A Windows Forms test tool that lists USB serial ports found through WMI, opens the chosen one at
 * 230400 baud and decodes the incoming byte stream. The stream is split into byte-stuffed frames
 * that run from a head byte to a tail byte. Calibration frames drive a countdown label, and
 * finger-position frames are plotted on a ZedGraph chart. Decoder state (the payload buffer, the
 * escape flag and the in-frame flag) lives in fields, so a frame may span several DataAvailable
 * reads. The order of use is enforced: Load disables the controls, Connect enables Calibrate and
 * the tabs, and the Test tab stays blocked until a calibration frame reports completion.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Management;
using System.Text.RegularExpressions;
using ZedGraph;
using CommStudio.Connections;
using System.Drawing;

namespace EvmTest
{
    public class EvmTestForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Each member's name is used directly as the WMI class in the query built by
        /// MulGetHardwareInfo, because an enum converts to its member name in string concatenation;
        /// the form itself queries only Win32_PnPEntity.
        /// </summary>
        public enum HardwareEnum
        {
            // 硬件
            Win32_Processor, // CPU 处理器
            Win32_PhysicalMemory, // 物理内存条
            Win32_Keyboard, // 键盘
            Win32_PointingDevice, // 点输入设备，包括鼠标。
            Win32_FloppyDrive, // 软盘驱动器
            Win32_DiskDrive, // 硬盘驱动器
            Win32_CDROMDrive, // 光盘驱动器
            Win32_BaseBoard, // 主板
            Win32_BIOS, // BIOS 芯片
            Win32_ParallelPort, // 并口
            Win32_SerialPort, // 串口
            Win32_SerialPortConfiguration, // 串口配置
            Win32_SoundDevice, // 多媒体设置，一般指声卡。
            Win32_SystemSlot, // 主板插槽 (ISA & PCI & AGP)
            Win32_USBController, // USB 控制器
            Win32_NetworkAdapter, // 网络适配器
            Win32_NetworkAdapterConfiguration, // 网络适配器设置
            Win32_Printer, // 打印机
            Win32_PrinterConfiguration, // 打印机设置
            Win32_PrintJob, // 打印机任务
            Win32_TCPIPPrinterPort, // 打印机端口
            Win32_POTSModem, // MODEM
            Win32_POTSModemToSerialPort, // MODEM 端口
            Win32_DesktopMonitor, // 显示器
            Win32_DisplayConfiguration, // 显卡
            Win32_DisplayControllerConfiguration, // 显卡设置
            Win32_VideoController, // 显卡细节。
            Win32_VideoSettings, // 显卡支持的显示模式。
            // 操作系统
            Win32_TimeZone, // 时区
            Win32_SystemDriver, // 驱动程序
            Win32_DiskPartition, // 磁盘分区
            Win32_LogicalDisk, // 逻辑磁盘
            Win32_LogicalDiskToPartition, // 逻辑磁盘所在分区及始末位置。
            Win32_LogicalMemoryConfiguration, // 逻辑内存配置
            Win32_PageFile, // 系统页文件信息
            Win32_PageFileSetting, // 页文件设置
            Win32_BootConfiguration, // 系统启动配置
            Win32_ComputerSystem, // 计算机信息简要
            Win32_OperatingSystem, // 操作系统信息
            Win32_StartupCommand, // 系统自动启动程序
            Win32_Service, // 系统安装的服务
            Win32_Group, // 系统管理组
            Win32_GroupUser, // 系统组帐号
            Win32_UserAccount, // 用户帐号
            Win32_Process, // 系统进程
            Win32_Thread, // 系统线程
            Win32_Share, // 共享
            Win32_NetworkClient, // 已安装的网络客户端
            Win32_NetworkProtocol, // 已安装的网络协议
            Win32_PnPEntity, //all device
        } //硬件枚举结束
        /// <summary>
        /// Runs "select * from &lt;class&gt;" and gathers the string value of propKey from every
        /// object whose value contains filter as a case-sensitive substring. Objects with a null
        /// value are skipped, duplicates are kept, and an empty filter matches every non-null
        /// value. With no match the result is an empty array; any exception gives null instead, so
        /// callers must check for null.
        /// </summary>
        public static string[] MulGetHardwareInfo(HardwareEnum hardType, string propKey, string filter)
        {
            List<string> strs = new List<string>();
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from " + hardType))
                {
                    ManagementObjectCollection moc = searcher.Get();
                    foreach (ManagementBaseObject mo in moc)
                    {
                        if (mo.Properties[propKey] != null && mo.Properties[propKey].Value != null)
                        {
                            if (mo.Properties[propKey].Value.ToString().Contains(filter))
                            {
                                strs.Add(mo.Properties[propKey].Value.ToString());
                            }
                        }
                    }
                    searcher.Dispose();
                }
            }
            catch
            {
                return null;
            }
            return strs.ToArray();
        }
        //Parameters for faster bit handling
        private const byte FRAME_HEAD_BYTE = 0xDB; // Frame Head (unique non reoccurring bit 
        private const byte FRAME_CTRL_BYTE = 0xDC; // Byte stuffing identifier
        private const byte FRAME_TAIL_BYTE = 0xDE; // Frame Tail
        //Calibration Data (consists of 2 bytes)
        private const char FRAME_LABEL_CALIBRATION = 'c';
        /// <summary>
        /// Frame sizes count the label character; a calibration frame is the label plus the low and
        /// high bytes of one 16-bit value.
        /// </summary>
        private const int SIZE_OF_CALIBRATION_FRAME = 3;
        //Signal Data
        private const char FRAME_LABEL_SIGNAL = 's';
        private const int SIZE_OF_SIGNAL_FRAME = 61;
        //Baseline Data
        private const char FRAME_LABEL_BASELINE = 'b';
        private const int SIZE_OF_BASELINE_FRAME = 121;
        //Raw Data
        private const char FRAME_LABEL_RAW_DATA = 'r';
        private const int SIZE_OF_RAW_DATA_FRAME = 17;
        //FJS algorithm introduce new frame label - finger position
        private const char FRAME_LABEL_FINGER_POS = 'f';
        /// <summary>
        /// The label plus 16 payload characters; UpdateFingerPosChart reads only three x/y pairs at
        /// indices 1 through 12.
        /// </summary>
        private const int SIZE_OF_FINGER_POS_FRAME = 17;
        //Message frame label
        private const char FRAME_LABEL_MSG = 'm';
        //Gesture ID frame label
        private const char FRAME_LABEL_GESTURE_ID = 'g';
        //Param frame label
        private const char FRAME_LABEL_PARAMS_DATA = 'p';
        private const int SIZE_OF_PARAMS_DATA_FRAME = 27;

        /// <summary>
        /// Set after an unescaped control byte and cleared once the next byte is consumed; it
        /// persists between reads, so an escape split across two DataAvailable events still
        /// decodes.
        /// </summary>
        private bool m_ControlDetected;
        /// <summary>
        /// True from a head byte until the matching tail byte; while it is false, bytes are
        /// dropped.
        /// </summary>
        private bool m_FrameHeadDetected;
        private bool m_IsConnected;
        /// <summary>
        /// Set only when the calibration countdown reaches zero, and read by TabControl_Selecting
        /// to unlock tab changes; disconnecting does not clear it.
        /// </summary>
        private bool m_IsCalibrated;

        /// <summary>
        /// Accumulates the unstuffed payload, one char per byte with the same numeric value (0 to
        /// 255), so ParseData and the decoders can index characters as raw bytes.
        /// </summary>
        private StringBuilder m_BufferDataIn = new StringBuilder();
        private System.Windows.Forms.Button ButtonConnect;
        private CommStudio.Connections.SerialConnection m_SerialConnection;
        private ListBox listBoxSerialPort;
        internal Button ButtonCalibrate;
        internal Button ButtonTest;
        private TabControl TabControl;
        private TabPage TabPageCalibrate;
        private TabPage TabPageTest;
        private System.Windows.Forms.Label LabelCalibrationMessage;
        private ZedGraphControl ZedGraphFingerPos;
        private System.ComponentModel.IContainer components;
        private GraphPane TouchGraphPane;
        private PointPairList pointList;
        private Button ButtonClear;
        private Button ButtonRefresh;
        private StatusStrip StatusStrip;
        private ToolStripStatusLabel StatusStripPortStatus;
        /// <summary>
        /// Shared receive buffer that each read refills from offset 0; HandlePacketAvailable looks
        /// only at the first count bytes.
        /// </summary>
        private byte[] SerialPortIncomingData = new byte[4096];
        private LineItem TouchCurve;

        public EvmTestForm()
        {
            InitializeComponent();
            Application.EnableVisualStyles();
        }

        /// <summary>
        /// m_SerialConnection is created with the components container, so disposing the container
        /// here also disposes the connection.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// The designer-set connection options (COM1 at 115200) are only defaults;
        /// cmdOpenClose_Click replaces them with the selected port at 230400 before opening.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EvmTestForm));
            this.ButtonConnect = new System.Windows.Forms.Button();
            this.m_SerialConnection = new CommStudio.Connections.SerialConnection(this.components);
            this.listBoxSerialPort = new System.Windows.Forms.ListBox();
            this.ButtonCalibrate = new System.Windows.Forms.Button();
            this.ButtonTest = new System.Windows.Forms.Button();
            this.TabControl = new System.Windows.Forms.TabControl();
            this.TabPageCalibrate = new System.Windows.Forms.TabPage();
            this.StatusStrip = new System.Windows.Forms.StatusStrip();
            this.LabelCalibrationMessage = new System.Windows.Forms.Label();
            this.TabPageTest = new System.Windows.Forms.TabPage();
            this.ButtonClear = new System.Windows.Forms.Button();
            this.ZedGraphFingerPos = new ZedGraph.ZedGraphControl();
            this.ButtonRefresh = new System.Windows.Forms.Button();
            this.StatusStripPortStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.TabControl.SuspendLayout();
            this.TabPageCalibrate.SuspendLayout();
            this.StatusStrip.SuspendLayout();
            this.TabPageTest.SuspendLayout();
            this.SuspendLayout();
            // 
            // ButtonConnect
            // 
            this.ButtonConnect.BackColor = System.Drawing.SystemColors.Control;
            this.ButtonConnect.Font = new System.Drawing.Font("Microsoft Sans Serif", 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ButtonConnect.Location = new System.Drawing.Point(344, 12);
            this.ButtonConnect.Name = "ButtonConnect";
            this.ButtonConnect.Size = new System.Drawing.Size(206, 69);
            this.ButtonConnect.TabIndex = 44;
            this.ButtonConnect.Text = "Connect";
            this.ButtonConnect.UseVisualStyleBackColor = false;
            this.ButtonConnect.Click += new System.EventHandler(this.cmdOpenClose_Click);
            // 
            // m_SerialConnection
            // 
            this.m_SerialConnection.Break = false;
            this.m_SerialConnection.DataAvailableThreshold = 1;
            this.m_SerialConnection.Encoding = ((System.Text.Encoding)(resources.GetObject("m_SerialConnection.Encoding")));
            this.m_SerialConnection.Options = new CommStudio.Connections.SerialOptions("COM1", 115200, CommStudio.Connections.Parity.None, 8, CommStudio.Connections.CommStopBits.One, false, false, true, false, true, true);
            this.m_SerialConnection.SynchronizingObject = this;
            this.m_SerialConnection.DataAvailable += new CommStudio.Connections.Connection.DataAvailableEventHandler(this.serialConnection_DataAvailable);
            // 
            // listBoxSerialPort
            // 
            this.listBoxSerialPort.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.listBoxSerialPort.FormattingEnabled = true;
            this.listBoxSerialPort.ItemHeight = 20;
            this.listBoxSerialPort.Location = new System.Drawing.Point(4, 12);
            this.listBoxSerialPort.Name = "listBoxSerialPort";
            this.listBoxSerialPort.Size = new System.Drawing.Size(191, 64);
            this.listBoxSerialPort.TabIndex = 46;
            // 
            // ButtonCalibrate
            // 
            this.ButtonCalibrate.BackColor = System.Drawing.Color.Yellow;
            this.ButtonCalibrate.Font = new System.Drawing.Font("Microsoft Sans Serif", 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ButtonCalibrate.Location = new System.Drawing.Point(556, 12);
            this.ButtonCalibrate.Name = "ButtonCalibrate";
            this.ButtonCalibrate.Size = new System.Drawing.Size(157, 69);
            this.ButtonCalibrate.TabIndex = 47;
            this.ButtonCalibrate.Text = "Calibrate";
            this.ButtonCalibrate.UseVisualStyleBackColor = false;
            this.ButtonCalibrate.Click += new System.EventHandler(this.ButtonCalibrate_Click);
            // 
            // ButtonTest
            // 
            this.ButtonTest.BackColor = System.Drawing.Color.RoyalBlue;
            this.ButtonTest.Font = new System.Drawing.Font("Microsoft Sans Serif", 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ButtonTest.Location = new System.Drawing.Point(719, 12);
            this.ButtonTest.Name = "ButtonTest";
            this.ButtonTest.Size = new System.Drawing.Size(112, 69);
            this.ButtonTest.TabIndex = 48;
            this.ButtonTest.Text = "Test";
            this.ButtonTest.UseVisualStyleBackColor = false;
            this.ButtonTest.Click += new System.EventHandler(this.ButtonTest_Click);
            // 
            // TabControl
            // 
            this.TabControl.Controls.Add(this.TabPageCalibrate);
            this.TabControl.Controls.Add(this.TabPageTest);
            this.TabControl.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.TabControl.Font = new System.Drawing.Font("Microsoft Sans Serif", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TabControl.Location = new System.Drawing.Point(0, 96);
            this.TabControl.Name = "TabControl";
            this.TabControl.SelectedIndex = 0;
            this.TabControl.Size = new System.Drawing.Size(835, 504);
            this.TabControl.TabIndex = 49;
            this.TabControl.Selecting += new System.Windows.Forms.TabControlCancelEventHandler(this.TabControl_Selecting);
            // 
            // TabPageCalibrate
            // 
            this.TabPageCalibrate.BackColor = System.Drawing.SystemColors.Control;
            this.TabPageCalibrate.Controls.Add(this.StatusStrip);
            this.TabPageCalibrate.Controls.Add(this.LabelCalibrationMessage);
            this.TabPageCalibrate.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TabPageCalibrate.ForeColor = System.Drawing.Color.Yellow;
            this.TabPageCalibrate.Location = new System.Drawing.Point(4, 40);
            this.TabPageCalibrate.Name = "TabPageCalibrate";
            this.TabPageCalibrate.Padding = new System.Windows.Forms.Padding(3);
            this.TabPageCalibrate.Size = new System.Drawing.Size(827, 460);
            this.TabPageCalibrate.TabIndex = 0;
            this.TabPageCalibrate.Text = "CALIBRATION";
            // 
            // StatusStrip
            // 
            this.StatusStrip.Font = new System.Drawing.Font("Microsoft Sans Serif", 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.StatusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.StatusStripPortStatus});
            this.StatusStrip.Location = new System.Drawing.Point(3, 435);
            this.StatusStrip.Name = "StatusStrip";
            this.StatusStrip.Size = new System.Drawing.Size(821, 22);
            this.StatusStrip.TabIndex = 1;
            this.StatusStrip.Text = "StatusStrip";
            // 
            // LabelCalibrationMessage
            // 
            this.LabelCalibrationMessage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LabelCalibrationMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 99.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LabelCalibrationMessage.Location = new System.Drawing.Point(3, 3);
            this.LabelCalibrationMessage.Name = "LabelCalibrationMessage";
            this.LabelCalibrationMessage.Size = new System.Drawing.Size(821, 454);
            this.LabelCalibrationMessage.TabIndex = 0;
            this.LabelCalibrationMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // TabPageTest
            // 
            this.TabPageTest.Controls.Add(this.ButtonClear);
            this.TabPageTest.Controls.Add(this.ZedGraphFingerPos);
            this.TabPageTest.Location = new System.Drawing.Point(4, 40);
            this.TabPageTest.Name = "TabPageTest";
            this.TabPageTest.Padding = new System.Windows.Forms.Padding(3);
            this.TabPageTest.Size = new System.Drawing.Size(827, 460);
            this.TabPageTest.TabIndex = 1;
            this.TabPageTest.Text = "TEST";
            this.TabPageTest.UseVisualStyleBackColor = true;
            // 
            // ButtonClear
            // 
            this.ButtonClear.BackColor = System.Drawing.SystemColors.MenuHighlight;
            this.ButtonClear.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ButtonClear.Font = new System.Drawing.Font("Microsoft Sans Serif", 39.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ButtonClear.Location = new System.Drawing.Point(585, 3);
            this.ButtonClear.Name = "ButtonClear";
            this.ButtonClear.Size = new System.Drawing.Size(239, 454);
            this.ButtonClear.TabIndex = 1;
            this.ButtonClear.Text = "Clear";
            this.ButtonClear.UseVisualStyleBackColor = false;
            this.ButtonClear.Click += new System.EventHandler(this.ButtonClear_Click);
            // 
            // ZedGraphFingerPos
            // 
            this.ZedGraphFingerPos.Dock = System.Windows.Forms.DockStyle.Left;
            this.ZedGraphFingerPos.Location = new System.Drawing.Point(3, 3);
            this.ZedGraphFingerPos.Name = "ZedGraphFingerPos";
            this.ZedGraphFingerPos.ScrollGrace = 0D;
            this.ZedGraphFingerPos.ScrollMaxX = 0D;
            this.ZedGraphFingerPos.ScrollMaxY = 0D;
            this.ZedGraphFingerPos.ScrollMaxY2 = 0D;
            this.ZedGraphFingerPos.ScrollMinX = 0D;
            this.ZedGraphFingerPos.ScrollMinY = 0D;
            this.ZedGraphFingerPos.ScrollMinY2 = 0D;
            this.ZedGraphFingerPos.Size = new System.Drawing.Size(582, 454);
            this.ZedGraphFingerPos.TabIndex = 0;
            // 
            // ButtonRefresh
            // 
            this.ButtonRefresh.BackColor = System.Drawing.SystemColors.Control;
            this.ButtonRefresh.Font = new System.Drawing.Font("Microsoft Sans Serif", 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ButtonRefresh.Location = new System.Drawing.Point(201, 12);
            this.ButtonRefresh.Name = "ButtonRefresh";
            this.ButtonRefresh.Size = new System.Drawing.Size(137, 69);
            this.ButtonRefresh.TabIndex = 50;
            this.ButtonRefresh.Text = "Refresh";
            this.ButtonRefresh.UseVisualStyleBackColor = false;
            this.ButtonRefresh.Click += new System.EventHandler(this.ButtonRefresh_Click);
            // 
            // StatusStripPortStatus
            // 
            this.StatusStripPortStatus.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.StatusStripPortStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.StatusStripPortStatus.ForeColor = System.Drawing.SystemColors.ControlText;
            this.StatusStripPortStatus.Name = "StatusStripPortStatus";
            this.StatusStripPortStatus.Size = new System.Drawing.Size(0, 17);
            // 
            // EvmTestForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(835, 600);
            this.Controls.Add(this.ButtonRefresh);
            this.Controls.Add(this.TabControl);
            this.Controls.Add(this.ButtonTest);
            this.Controls.Add(this.ButtonCalibrate);
            this.Controls.Add(this.listBoxSerialPort);
            this.Controls.Add(this.ButtonConnect);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "EvmTestForm";
            this.Text = "TSC2013EVM TEST PROGRAM (v1.0)";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.EvmTestForm_FormClosed);
            this.Load += new System.EventHandler(this.EvmTestForm_Load);
            this.TabControl.ResumeLayout(false);
            this.TabPageCalibrate.ResumeLayout(false);
            this.TabPageCalibrate.PerformLayout();
            this.StatusStrip.ResumeLayout(false);
            this.StatusStrip.PerformLayout();
            this.TabPageTest.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Windows Forms needs the UI thread in a single-threaded apartment.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.Run(new EvmTestForm());
        }

        #region "Custom Functions"
        /// <summary>
        /// Rebuilds the port list from PnP devices whose Name contains "USB Serial Port".
        /// cmdOpenClose_Click later extracts the COM name from these same description strings. If
        /// the WMI query fails, the list is simply left empty.
        /// </summary>
        private void RefreshSerialPort()
        {
            /* 
             * To resolve the errors for Win7 OS that cannot find the issue of Serial Port 
             * Proposal add extra info - Keyword
             */
            string[] portDescriptions = MulGetHardwareInfo(HardwareEnum.Win32_PnPEntity, "Name", "USB Serial Port");
            listBoxSerialPort.Items.Clear();
            if (portDescriptions != null)
            {
                foreach (string item in portDescriptions)
                {
                    listBoxSerialPort.Items.Add(item);
                }
            }
            // A port is selected automatically only when exactly one matches; otherwise the user
            // must pick one before Connect works.
            if(portDescriptions != null && portDescriptions.Length == 1)
            {
                listBoxSerialPort.SelectedIndex = 0;
            }
            
        }

        /// <summary>
        /// Sets up the chart here, before any port can be opened, because TouchCurve must exist
        /// before ZedGraphClear or AddPointToChart run.
        /// </summary>
        private void EvmTestForm_Load(object sender, System.EventArgs e)
        {
            RefreshSerialPort();
            DisableUIComponents();
            m_IsConnected = false;
            ZedGraphInit();
            StatusStripPortStatus.Text = "Disconnected";
            StatusStripPortStatus.BackColor = System.Drawing.Color.Red;
        }

        /// <summary>
        /// Byte-level state machine for the framing protocol. Example: DB 63 DC DE 00 DE gives the
        /// following steps. DB clears the buffer and enters a frame, 63 appends 'c', DC arms the
        /// escape, DE is appended literally, 00 is appended, and the final DE ends the frame, so
        /// ParseData receives three characters.
        /// </summary>
        private void HandlePacketAvailable(int count)
        {
            if (count <= 0) // Do not process empty packets.
                return;

            byte data;
            for (int i = 0; i < count; i++)
            {
                data = SerialPortIncomingData[i];
                // Only an unescaped head byte starts a frame; it also restarts a frame already in
                // progress and discards its partial payload.
                if (!m_ControlDetected && (data == FRAME_HEAD_BYTE)) // A new starting point
                {
                    m_BufferDataIn.Remove(0, m_BufferDataIn.Length);
                    m_FrameHeadDetected = true;
                }
                else if (m_FrameHeadDetected)
                {
                    // If this byte is supposed to be stuffed, then continue on.
                    if (m_ControlDetected)
                    {
                        // An escaped byte is stored as-is, even if it equals the head, control or
                        // tail value.
                        m_BufferDataIn.Append((char)data);
                        m_ControlDetected = false;
                        continue;
                    }

                    if (data == FRAME_CTRL_BYTE)
                    {
                        // Indicates the next value has been stuffed.
                        m_ControlDetected = true;
                    }
                    else if (data == FRAME_TAIL_BYTE) // end of packet received
                    {
                        // The buffer is not emptied here; the next head byte clears it.
                        ParseData(m_BufferDataIn.ToString());
                        m_FrameHeadDetected = false;
                    }
                    else
                    {
                        m_BufferDataIn.Append((char)data);
                        m_ControlDetected = false;
                    }
                }
                else /* no new frame detected */
                {
                    // Outside a frame, escapes are still tracked, so an escaped head byte that
                    // appears before any frame does not falsely start one.
                    if (!m_ControlDetected && (data == FRAME_CTRL_BYTE))
                    {
                        m_ControlDetected = true;
                    }
                    else
                    {
                        m_ControlDetected = false;
                    }
                }
            }
        }

        /// <summary>
        /// Reads a little-endian 16-bit count from characters 1 (low) and 2 (high) and shows 255
        /// minus it as the number of frames left. For example, low 0x0A and high 0x00 give 10 and
        /// show 245; any count of 255 or more ends calibration. Invoke runs each UI change on the
        /// thread that created the control.
        /// </summary>
        private void UpdateCalibrationValue(string BufferDataIn)
        {
            int CalValue = BufferDataIn[2];		        /* get MSB */
            CalValue = (CalValue << 8) + BufferDataIn[1];   /* get LSB */
            CalValue = 255 - CalValue;
            if (CalValue > 0)
            {
                LabelCalibrationMessage.Invoke(new EventHandler(delegate
                {
                    LabelCalibrationMessage.Text = "" + CalValue;   // Remaining Number of Calibration Frames
                }));
            }
            else
            {
                // The flag is set before the UI updates, so tab selection unlocks even while the
                // label is still changing.
                m_IsCalibrated = true;
                LabelCalibrationMessage.Invoke(new EventHandler(delegate
                {
                    LabelCalibrationMessage.BackColor = System.Drawing.Color.Lime;
                    LabelCalibrationMessage.Text = "Done";
                }));

                //ButtonCalibrate button
                ButtonCalibrate.Invoke(new EventHandler(delegate
                {
                    ButtonCalibrate.Enabled = false;
                }));

                ButtonTest.Invoke(new EventHandler(delegate
                {
                    ButtonTest.Enabled = true;
                }));
            }
        }
       
        /// <summary>
        /// Dispatches on the label character; frames with another label or an unexpected length are
        /// ignored without notice.
        /// </summary>
        private void ParseData(string BufferDataIn)
        {
            if (BufferDataIn.Length <= 0)
            {
                return;
            }

            switch (BufferDataIn[0])
            {
                case FRAME_LABEL_CALIBRATION:
                    if (BufferDataIn.Length == SIZE_OF_CALIBRATION_FRAME)
                    {
                        UpdateCalibrationValue(BufferDataIn);
                    }
                    break;
                case FRAME_LABEL_FINGER_POS:
                    if (BufferDataIn.Length == SIZE_OF_FINGER_POS_FRAME)
                    {
                        UpdateFingerPosChart(BufferDataIn);
                    }
                    break;
                default:
                    break;
            }
        }

        private void EnableUIComponents()
        {
            ButtonCalibrate.Enabled = true;
            ButtonTest.Enabled = true;
        }
        private void EnableTestButton()
        {
            ButtonTest.Enabled = true;
        }

        /// <summary>
        /// Also returns to the calibration tab, so a fresh connection always starts on the
        /// countdown view.
        /// </summary>
        private void EnableCalibrateButton()
        {
            ButtonCalibrate.Enabled = true;
            TabControl.SelectedIndex = 0;
        }

       
        /// <summary>
        /// Disables the whole tab control and blanks the countdown label, but leaves m_IsCalibrated
        /// and the plotted points unchanged.
        /// </summary>
        private void DisableUIComponents()
        {
            ButtonCalibrate.Enabled = false;
            ButtonTest.Enabled = false;
            TabControl.Enabled = false;
            TabControl.SelectedIndex = 0;
            LabelCalibrationMessage.BackColor = System.Drawing.SystemColors.Control;
            LabelCalibrationMessage.Text = "";
        }

        /// <summary>
        /// Only chart number 1 is handled; other numbers do nothing. Each point triggers a rescale
        /// and a full repaint.
        /// </summary>
        public void AddPointToChart(int ChartNO, double x, double y)
        {
            if (ChartNO == 1)
            {
                ZedGraphFingerPos.Invoke(new EventHandler(delegate
                {
                    TouchCurve.AddPoint(x, y);
                    ZedGraphFingerPos.AxisChange();
                    ZedGraphFingerPos.Refresh();

                }));
            }
        }
        /// <summary>
        /// Points are plotted only while the Test tab is showing; frames that arrive at other times
        /// are dropped. Each of the three slots holds x low, x high, y low and y high. For example,
        /// characters 1 to 4 equal to 0x10, 0x02, 0x20, 0x03 give x = 528 and y = 800. A coordinate
        /// of 0xFFFF marks an empty slot, which is skipped. All slots feed the single curve.
        /// </summary>
        private void UpdateFingerPosChart(string data)
        {
            int x = 0;
            int y = 0;
            if (TabControl.SelectedIndex == 1)
            {
                for (int i = 0; i < 3; i++)
                {
                    x = data[i * 4 + 2];                   // MSB
                    x = (x << 8) + data[i * 4 + 1];        // LSB

                    y = data[i * 4 + 4];                   // MSB
                    y = (y << 8) + data[i * 4 + 3];        // LSB

                    if (x != 0xFFFF && y != 0xFFFF)
                    {
                        AddPointToChart(1, x, y);
                    }

                }

            }
        }

        /// <summary>
        /// Fixes both axes at 0 to 4100 and creates the one scatter curve that AddPointToChart and
        /// ZedGraphClear share.
        /// </summary>
        private void ZedGraphInit()
        {


            TouchGraphPane = ZedGraphFingerPos.GraphPane;
            TouchGraphPane.Title.Text = "";
            TouchGraphPane.XAxis.Title.Text = "X";
            TouchGraphPane.YAxis.Title.Text = "Y";

            TouchGraphPane.XAxis.Scale.Min = 0;
            TouchGraphPane.XAxis.Scale.Max = 4100;
            TouchGraphPane.YAxis.Scale.Min = 0;
            TouchGraphPane.YAxis.Scale.Max = 4100;
            ZedGraphFingerPos.AxisChange();
            ZedGraphFingerPos.Refresh();

            TouchGraphPane.Chart.Fill = new ZedGraph.Fill(Color.White,
                                     Color.LightGoldenrodYellow, 45.0f);

            TouchGraphPane.Fill = new ZedGraph.Fill(Color.White,
                                     Color.SlateGray, 45.0f);


            pointList = new PointPairList();

            // Shown as unconnected filled circles; TouchCurve stores its points in pointList.
            TouchCurve = TouchGraphPane.AddCurve("Finger 1", pointList, Color.Black, SymbolType.Circle);
            TouchCurve.Line.IsVisible = false;
            TouchCurve.Symbol.Border.IsVisible = false;
            TouchCurve.Symbol.Fill = new Fill(Color.Firebrick);
        }   

        #endregion

        /// <summary>
        /// Toggles the connection. Closing resets the controls and the chart; opening configures
        /// the selected port, enables calibration and the tabs, and shows the result in the status
        /// strip.
        /// </summary>
        private void cmdOpenClose_Click(object sender, System.EventArgs e)
        {
            if (listBoxSerialPort.SelectedIndex == -1)
            {
                MessageBox.Show("Select one serial port first", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            string portDescription = listBoxSerialPort.Items[listBoxSerialPort.SelectedIndex].ToString();
            string selectedPort = null;
            // The last "COMn" match in the description wins; for example "USB Serial Port (COM7)"
            // yields "COM7".
            MatchCollection matches = Regex.Matches(portDescription, "COM[\\d]+");
            foreach (Match match in matches)
            {
                selectedPort = match.Value;
            }

            if (m_SerialConnection.IsOpen == true)
            {
                m_SerialConnection.Close();
                ButtonConnect.Text = "Connect";
                DisableUIComponents();
                ZedGraphClear();
                StatusStripPortStatus.Text = "Disconnected";
                StatusStripPortStatus.BackColor = System.Drawing.Color.Red;
            }
            else
            {
                string errMsgForPort = null;

                //The following code is required to set the port name, as there could have been errors with getting the port at runtime.

                int portbaud = 230400;

                // Only IOException is caught and reported in a message box; any other exception
                // thrown while opening propagates out of the click handler.
                try
                {
                    m_SerialConnection.Options = new SerialOptions(selectedPort,
                          portbaud, Parity.None, 8, CommStopBits.One, false, false, true, false, true, true);
                    m_SerialConnection.Open();
                }
                catch (System.IO.IOException exc)
                {
                    errMsgForPort = exc.Message;
                }

                if (errMsgForPort != null)
                {
                    MessageBox.Show(errMsgForPort, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                m_IsConnected = true;
                ButtonConnect.Text = "Disconnect";
                EnableCalibrateButton();
                TabControl.Enabled = true;
                StatusStripPortStatus.Text = "Connected";
                StatusStripPortStatus.BackColor = System.Drawing.Color.Lime;
            }
            return;
        }
        /// <summary>
        /// Reads every byte the connection reports as available into the shared buffer and passes
        /// the count read to the frame decoder.
        /// </summary>
        private void serialConnection_DataAvailable(object sender, System.EventArgs e)
        {
            int count = m_SerialConnection.Read(SerialPortIncomingData, 0,	m_SerialConnection.Available);
            HandlePacketAvailable(count);
        }

        /// <summary>
        /// Opens a modal MessageBoardDialog and returns once it closes.
        /// </summary>
        private void ButtonCalibrate_Click(object sender, System.EventArgs e)
        {
            MessageBoardDialog msgBoard = new MessageBoardDialog();
            msgBoard.ShowDialog();
        }

        /// <summary>
        /// Setting SelectedIndex raises Selecting, so this switch is cancelled until calibration
        /// has finished.
        /// </summary>
        private void ButtonTest_Click(object sender, System.EventArgs e)
        {
            TabControl.SelectedIndex = 1;
        }

        /// <summary>
        /// Closes the port on exit if it is still open.
        /// </summary>
        private void EvmTestForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (m_SerialConnection.IsOpen == true)
            {
                m_SerialConnection.Close();
            }
        }
        /// <summary>
        /// Removes all plotted points but keeps the curve and axis settings.
        /// </summary>
        private void ZedGraphClear()
        {
            TouchCurve.Clear();
            ZedGraphFingerPos.Refresh();
        }

        private void ButtonClear_Click(object sender, EventArgs e)
        {
            ZedGraphClear();
        }

        private void ButtonRefresh_Click(object sender, EventArgs e)
        {
           RefreshSerialPort();            
        }
        /// <summary>
        /// Cancels every tab change until m_IsCalibrated is set, which keeps the Test tab
        /// unreachable before calibration completes.
        /// </summary>
        private void TabControl_Selecting(object sender, TabControlCancelEventArgs e)
        {
            if (!m_IsCalibrated)
                e.Cancel = true; 
      
        }

    

      
    }
}
