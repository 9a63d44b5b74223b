/*
 * Drives the TEC3700 updater against a device played by a temporary file named in USBCOMM_DEVICE,
 * where every written frame is appended. The test then walks the file frame by frame, checks each
 * start byte, command and checksum, and rebuilds the image from the 'W' frames.
 */
namespace Tests;

using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using TEC3700;
using Xunit;

public class TEC3700Tests
{
    [Fact]
    public void UpdateErasesTheDeviceAndWritesTheFileInFrames()
    {
        string device = Path.GetTempFileName();
        string firmware = Path.GetTempFileName();
        // 600 bytes, for which the form's progress bar counts 3 blocks.
        byte[] bytes = new byte[600];
        new Random(1).NextBytes(bytes);
        File.WriteAllBytes(firmware, bytes);
        Environment.SetEnvironmentVariable("USBCOMM_DEVICE", device);
        using MainForm form = new MainForm();
        form.Show();
        Command command = Forms.Get<Command>(form, "command");
        RichTextBox status = Forms.Get<RichTextBox>(form, "updateText");
        ProgressBar bar = Forms.Get<ProgressBar>(form, "PB_Firm");

        Assert.True(command.TestUSBComm());
        command.fileName = firmware;
        command.eraseAll();
        Forms.PumpUntil(() => status.Text != "" && !command.threadActive, 10000);

        Assert.Equal("Update done.", status.Text);
        Assert.Equal(3, bar.Maximum);
        Assert.Equal(3, bar.Value);
        byte[] written = File.ReadAllBytes(device);
        MemoryStream image = new MemoryStream();
        for (int pos = 0; pos < written.Length;)
        {
            // The data size is in bytes 2 and 3, high byte first.
            int size = written[pos + 2] << 8 | written[pos + 3];
            int sum = 0;
            // Sums the command, both size bytes and the data, as the frame's last byte expects.
            for (int i = 1; i < size + 4; i++)
            {
                sum += written[pos + i];
            }
            Assert.Equal(0x02, written[pos]);
            Assert.Equal((byte)sum, written[pos + 4 + size]);
            Assert.Equal(pos == 0 ? 'E' : 'W', (char)written[pos + 1]);
            if (pos > 0)
            {
                // Each 'W' address must equal the bytes gathered so far, so blocks arrive in order
                // with no gaps.
                Assert.Equal(image.Length, written[pos + 4] << 24 | written[pos + 5] << 16 | written[pos + 6] << 8 | written[pos + 7]);
                image.Write(written, pos + 8, size - 4);
            }
            // The next frame starts after 5 framing bytes plus the data.
            pos += size + 5;
        }
        Assert.Equal(bytes, image.ToArray());
    }

    [Fact]
    public void UpdateWithNoDeviceSaysSoAndStartsNoThread()
    {
        // Removes the variable, so OpenDevices finds no device.
        Environment.SetEnvironmentVariable("USBCOMM_DEVICE", null);
        using MainForm form = new MainForm();
        form.Show();
        Command command = Forms.Get<Command>(form, "command");

        Assert.False(command.TestUSBComm());
        form.B_Download.PerformClick();

        Assert.Equal("No device found.", Forms.Get<RichTextBox>(form, "updateText").Text);
        // trd stays null: the click started no thread.
        Assert.Null(Forms.Get<Thread>(command, "trd"));
    }
}
