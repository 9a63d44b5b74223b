/*
 * Tests the ESP301 updater end to end. socat joins two pseudo-terminals linked as COM1 and
 * controller in a fresh temporary folder. The Controller program answers on one end while the form
 * drives Command on the other. Results come from the status box, the progress bar and the image
 * file the controller keeps, and every process that was started is killed on dispose.
 */
namespace Tests;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;
using ESP301;
using Xunit;

/// <summary>
/// Each test runs in its own folder, where socat links COM1 to the controller's end of a pty pair.
/// </summary>
public class ESP301Tests : IDisposable
{
    /// <summary>
    /// A random name keeps each test's links and files apart.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    private readonly List<Process> processes = new List<Process>();
    private readonly byte[] firmware = new byte[1000];

    public ESP301Tests()
    {
        Directory.CreateDirectory(this.folder);
        // The relative names COM1, controller, firmware.bin and image.bin all resolve inside this
        // folder, including the links socat creates.
        Directory.SetCurrentDirectory(this.folder);
        // Seed 2 gives the same 1000 bytes on every run, which is 4 blocks of 256.
        new Random(2).NextBytes(this.firmware);
        File.WriteAllBytes("firmware.bin", this.firmware);
    }

    public void Dispose()
    {
        this.processes.ForEach(process => process.Kill());
    }

    private Process Start(string program, string arguments)
    {
        ProcessStartInfo start = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
        this.processes.Add(Process.Start(start));
        return this.processes[this.processes.Count - 1];
    }

    private void LinkCom1ToController()
    {
        this.Start("socat", "pty,raw,echo=0,link=COM1 pty,raw,echo=0,link=controller");
        // Both links must exist before anything opens them.
        Forms.PumpUntil(() => File.Exists("COM1") && File.Exists("controller"), 5000);
    }

    private static unsafe Protocole Open(string port)
    {
        fixed (byte* name = Encoding.ASCII.GetBytes(port + "\0"))
        {
            // Opens at 115200 baud, the same rate the Controller uses.
            Protocole protocole = new Protocole((sbyte*)name, 115200);
            protocole.timeOut(100);
            return protocole;
        }
    }

    /// <summary>Presses Update as the window does once a firmware file is chosen.</summary>
    private (string status, ProgressBar bar) Update(string port)
    {
        using MainForm form = new MainForm();
        form.Show();
        Forms.Get<ComboBox>(form, "comBox").SelectedItem = port;
        Command command = Forms.Get<Command>(form, "command");
        RichTextBox status = Forms.Get<RichTextBox>(form, "updateText");
        command.fileName = "firmware.bin";
        command.eraseAll();
        // Done once the status is filled in and the worker flag is down, or after 30 s.
        Forms.PumpUntil(() => status.Text != "" && !command.threadActive, 30000);
        return (status.Text, Forms.Get<ProgressBar>(form, "PB_Firm"));
    }

    [Fact]
    public void UpdateWritesTheFileToTheController()
    {
        this.LinkCom1ToController();
        string controller = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Controller.exe");
        // ReadLine returns when the Controller prints that its port is open, so the update cannot
        // start before it listens.
        this.Start("mono", $"\"{controller}\" controller image.bin").StandardOutput.ReadLine();

        (string status, ProgressBar bar) = this.Update("COM1");

        Assert.Equal("Update done.", status);
        Assert.Equal(this.firmware, File.ReadAllBytes("image.bin"));
        // (1000+255)/256 = 4 blocks, each acknowledged, so the bar ends full.
        Assert.Equal(4, bar.Maximum);
        Assert.Equal(4, bar.Value);
    }

    [Fact]
    public void UpdateThroughAPortWithNothingBehindItCannotOpenIt()
    {
        // The folder has no COM2 link, so the port cannot be opened.
        Assert.Equal("COM2 could not be opened.", this.Update("COM2").status);
    }

    [Fact]
    public void UpdateStopsWhenTheControllerDoesNotAnswer()
    {
        // Nothing reads the controller end, so the erase waits its full 10 s without an 'A'.
        this.LinkCom1ToController();

        (string status, ProgressBar bar) = this.Update("COM1");

        Assert.Equal("The controller did not answer.", status);
        // No block was written, so the bar never stepped.
        Assert.Equal(0, bar.Value);
    }

    [Fact]
    public unsafe void FrameWithABadChecksumIsDropped()
    {
        this.LinkCom1ToController();
        Protocole sender = Open("COM1");
        Protocole receiver = Open("controller");
        uint written;

        // The checksum of 'A', 0, 0 is 'A', so 'A'+1 fails the check.
        fixed (byte* frame = new byte[] { 0x02, (byte)'A', 0, 0, (byte)'A' + 1 })
        {
            sender.write(frame, 5, &written);
        }
        receiver.receive();
        Assert.False(receiver.commandReady);

        // A good frame after the dropped one still parses, which shows the receiver went back to
        // waiting for 0x02.
        sender.send((sbyte)'A', null, 0);
        receiver.receive();
        Assert.True(receiver.commandReady);
        Assert.Equal('A', (char)receiver.command);
    }
}
