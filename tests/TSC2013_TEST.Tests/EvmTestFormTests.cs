using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// WinForms under Mono wants one UI thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvmTest.Tests
{
    // The EVM stand-in on one port, in the test's working folder, fed on its standard input.
    internal sealed class Evm : IDisposable
    {
        private readonly Process m_Process;

        public Evm(string port)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "stubs", "tsc2013evm.py")))
                folder = Path.GetDirectoryName(folder);
            ProcessStartInfo start = new ProcessStartInfo("python3", "\"" + Path.Combine(folder, "stubs", "tsc2013evm.py") + "\" " + port);
            start.WorkingDirectory = Environment.CurrentDirectory;
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            m_Process = Process.Start(start);
            m_Process.StandardOutput.ReadLine(); // "EVM on COMn" once the port is there
        }

        public void Send(string line)
        {
            m_Process.StandardInput.WriteLine(line);
            m_Process.StandardInput.Flush();
        }

        public void Dispose()
        {
            m_Process.StandardInput.Close();
            m_Process.WaitForExit(5000);
        }
    }

    public class EvmTestFormTests : IDisposable
    {
        private readonly string m_OldFolder = Environment.CurrentDirectory;
        private readonly List<IDisposable> m_Owned = new List<IDisposable>();
        private EvmTestForm m_Form;

        public EvmTestFormTests()
        {
            string folder = Path.Combine(Path.GetTempPath(), "evmtest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.CurrentDirectory = folder;
        }

        public void Dispose()
        {
            if (m_Form != null && !m_Form.IsDisposed)
                m_Form.Close();
            m_Owned.Reverse();
            m_Owned.ForEach(owned => owned.Dispose());
            string folder = Environment.CurrentDirectory;
            Environment.CurrentDirectory = m_OldFolder;
            Directory.Delete(folder, true);
        }

        private Evm StartEvm(string port)
        {
            Evm evm = new Evm(port);
            m_Owned.Add(evm);
            return evm;
        }

        private void StartForm()
        {
            m_Form = new EvmTestForm();
            m_Form.Show();
            Application.DoEvents();
        }

        private T Get<T>(string name)
        {
            return (T)typeof(EvmTestForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(m_Form);
        }

        private void Click(string button)
        {
            Get<Button>(button).PerformClick();
            Application.DoEvents();
        }

        private void WaitFor(Func<bool> condition, string what)
        {
            DateTime deadline = DateTime.Now.AddSeconds(5);
            while (!condition())
            {
                Assert.True(DateTime.Now < deadline, "timed out waiting for " + what);
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        // Runs action, answering the first modal box it opens with its accept button (or closing it);
        // returns the box's caption.
        private string AnswerModal(Action action)
        {
            string caption = null;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form != m_Form && form.Visible);
                if (box == null)
                    return;
                timer.Stop();
                caption = box.Text;
                if (box.AcceptButton != null)
                    box.AcceptButton.PerformClick();
                else
                    box.Close();
            };
            timer.Start();
            action();
            timer.Dispose();
            return caption;
        }

        private string Status
        {
            get { return Get<ToolStripStatusLabel>("StatusStripPortStatus").Text; }
        }

        private List<PointF> Points
        {
            get { return Get<ZedGraph.PointPairList>("pointList"); }
        }

        private void Connect()
        {
            Click("ButtonConnect");
            Assert.Equal("Connected", Status);
        }

        private void Calibrate(Evm evm)
        {
            Assert.Equal("Calibration", AnswerModal(() => Click("ButtonCalibrate")));
            evm.Send("calibrate");
            Label label = Get<Label>("LabelCalibrationMessage");
            WaitFor(() => label.Text == "Done", "the calibration");
            Assert.Equal(Color.Lime, label.BackColor);
        }

        private void CalibrateAndTest(Evm evm)
        {
            Connect();
            Calibrate(evm);
            Click("ButtonTest");
            Assert.Equal(1, Get<TabControl>("TabControl").SelectedIndex);
        }

        [Fact]
        public void Start_ListsTheUsbSerialPortsAndShowsDisconnected()
        {
            StartEvm("COM3");
            StartForm();
            ListBox ports = Get<ListBox>("listBoxSerialPort");
            Assert.Equal("TSC2013EVM TEST PROGRAM (v1.0)", m_Form.Text);
            Assert.Equal(new object[] { "USB Serial Port (COM3)" }, ports.Items.Cast<object>());
            Assert.Equal(0, ports.SelectedIndex);
            Assert.Equal("Disconnected", Status);
            Assert.Equal(Color.Red, Get<ToolStripStatusLabel>("StatusStripPortStatus").BackColor);
            Assert.False(Get<Button>("ButtonCalibrate").Enabled);
            Assert.False(Get<Button>("ButtonTest").Enabled);
        }

        [Fact]
        public void Refresh_ListsThePortsAgainAndSelectsNoneOfSeveral()
        {
            Evm com3 = StartEvm("COM3");
            StartEvm("COM4");
            StartForm();
            ListBox ports = Get<ListBox>("listBoxSerialPort");
            Assert.Equal(new object[] { "USB Serial Port (COM3)", "USB Serial Port (COM4)" }, ports.Items.Cast<object>());
            Assert.Equal(-1, ports.SelectedIndex);
            com3.Dispose();
            Click("ButtonRefresh");
            Assert.Equal(new object[] { "USB Serial Port (COM4)" }, ports.Items.Cast<object>());
        }

        [Fact]
        public void Connect_OpensTheSelectedPort()
        {
            StartEvm("COM3");
            StartForm();
            Connect();
            Assert.Equal(Color.Lime, Get<ToolStripStatusLabel>("StatusStripPortStatus").BackColor);
            Assert.Equal("Disconnect", Get<Button>("ButtonConnect").Text);
            Assert.True(Get<Button>("ButtonCalibrate").Enabled);
            Assert.True(Get<CommStudio.Connections.SerialConnection>("m_SerialConnection").IsOpen);
        }

        [Fact]
        public void Connect_WithNoPortSelectedOrAGonePort_ShowsAnErrorAndStaysDisconnected()
        {
            StartForm();
            Assert.Equal("Error", AnswerModal(() => Click("ButtonConnect")));
            Assert.Equal("Disconnected", Status);

            Get<ListBox>("listBoxSerialPort").Items.Add("USB Serial Port (COM3)");
            Get<ListBox>("listBoxSerialPort").SelectedIndex = 0;
            Assert.Equal("Error", AnswerModal(() => Click("ButtonConnect")));
            Assert.Equal("Disconnected", Status);
            Assert.Equal("Connect", Get<Button>("ButtonConnect").Text);
            Assert.False(Get<CommStudio.Connections.SerialConnection>("m_SerialConnection").IsOpen);
        }

        [Fact]
        public void Disconnect_ClosesThePortAndClearsTheChart()
        {
            Evm evm = StartEvm("COM3");
            StartForm();
            CalibrateAndTest(evm);
            evm.Send("100 200");
            WaitFor(() => Points.Count == 1, "the finger");
            Click("ButtonConnect");
            Assert.Equal("Disconnected", Status);
            Assert.Equal("Connect", Get<Button>("ButtonConnect").Text);
            Assert.False(Get<Button>("ButtonCalibrate").Enabled);
            Assert.False(Get<Button>("ButtonTest").Enabled);
            Assert.Empty(Points);
            Assert.False(Get<CommStudio.Connections.SerialConnection>("m_SerialConnection").IsOpen);
        }

        [Fact]
        public void Calibrate_ShowsTheDialogAndCountsDownToDone()
        {
            Evm evm = StartEvm("COM3");
            StartForm();
            Connect();
            Calibrate(evm);
            Assert.False(Get<Button>("ButtonCalibrate").Enabled);
            Assert.True(Get<Button>("ButtonTest").Enabled);
        }

        [Fact]
        public void Test_PlotsTheFingersOnTheChartAndClearEmptiesIt()
        {
            Evm evm = StartEvm("COM3");
            StartForm();
            CalibrateAndTest(evm);
            evm.Send("100 200 3000 4000 50 60");
            WaitFor(() => Points.Count == 3, "the fingers");
            Assert.Equal(new[] { new PointF(100, 200), new PointF(3000, 4000), new PointF(50, 60) }, Points);
            Click("ButtonClear");
            Assert.Empty(Points);
        }

        [Fact]
        public void FingerFrames_DecodeStuffedBytesAndSkipAbsentFingers()
        {
            Evm evm = StartEvm("COM3");
            StartForm();
            CalibrateAndTest(evm);
            evm.Send("219 56540 65535 7 222 56286");
            WaitFor(() => Points.Count == 2, "the fingers");
            Assert.Equal(new[] { new PointF(219, 56540), new PointF(222, 56286) }, Points);
        }

        [Fact]
        public void BeforeCalibration_TheTestTabIsRefusedAndFingersAreNotPlotted()
        {
            Evm evm = StartEvm("COM3");
            StartForm();
            Connect();
            TabControl tabs = Get<TabControl>("TabControl");
            tabs.SelectedIndex = 1;
            Assert.Equal(0, tabs.SelectedIndex);
            evm.Send("100 200");
            Calibrate(evm);
            Assert.Empty(Points);
        }

        [Fact]
        public void ClosingTheWindow_ClosesThePort()
        {
            StartEvm("COM3");
            StartForm();
            Connect();
            m_Form.Close();
            Assert.False(Get<CommStudio.Connections.SerialConnection>("m_SerialConnection").IsOpen);
        }

        [Fact]
        public void PublicCalls_ListHardwareAndAddPoints()
        {
            StartEvm("COM3");
            Assert.Equal(new[] { "USB Serial Port (COM3)" }, EvmTestForm.MulGetHardwareInfo(EvmTestForm.HardwareEnum.Win32_PnPEntity, "Name", "USB Serial Port"));
            Assert.Empty(EvmTestForm.MulGetHardwareInfo(EvmTestForm.HardwareEnum.Win32_PnPEntity, "Name", "Bluetooth"));
            StartForm();
            m_Form.AddPointToChart(1, 1.5, 2.5);
            Assert.Equal(new[] { new PointF(1.5f, 2.5f) }, Points);
        }
    }
}
