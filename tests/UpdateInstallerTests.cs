/*
 * Calls the private Main of the UpdateInstaller assembly through reflection, as the program would
 * be started. Each test gets a fresh data folder through XDG_DATA_HOME. A helper thread picks up
 * the text of the message box that Main shows and closes that box. The tests then check the
 * message, Environment.ExitCode, and whether anything was installed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

public class UpdateInstallerTests
{
    // Under Mono, LocalApplicationData is $XDG_DATA_HOME.
    static string AppData()
    {
        // A new GUID folder for each test keeps tests from seeing each other's updates.
        string data = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
        return Path.Combine(data, "LanriVoEGS");
    }

    // Runs Main as the program does while another thread reads its message box and closes it.
    static (string message, int exitCode) Install(params string[] args)
    {
        string message = null;
        var reader = new Thread(() =>
        {
            // Polls every 50 ms for up to 600 rounds, about 30 seconds, and stops once a message
            // has been captured.
            for (int i = 0; i < 600 && message == null; i++)
            {
                Thread.Sleep(50);
                // The open-forms list can change while it is read, so InvalidOperationException is
                // swallowed and the read is tried again on the next round.
                try
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().ToList())
                    {
                        // Only forms that declare a private msgbox_text field are treated as the
                        // message box.
                        var text = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        if (text != null && box.IsHandleCreated)
                        {
                            message = (string)text.GetValue(box);
                            // The form is closed through Invoke so that the thread that owns it
                            // does the closing.
                            box.Invoke((MethodInvoker)box.Close);
                        }
                    }
                }
                catch (InvalidOperationException)
                {
                }
            }
        });
        reader.Start();
        // ExitCode is process-wide, so it is cleared before the call and again after reading it.
        // This keeps one test's value out of the next.
        Environment.ExitCode = 0;
        Assembly.Load("UpdateInstaller").GetType("UpdateInstaller").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
        reader.Join();
        int exitCode = Environment.ExitCode;
        Environment.ExitCode = 0;
        return (message, exitCode);
    }

    /// <summary>
    /// This is the test process's own id, passed as the last two arguments.
    /// </summary>
    static string Pid => Process.GetCurrentProcess().Id.ToString();

    [Fact]
    public void ReleaseNotSignedByTheKeyIsRefused()
    {
        string local = AppData();
        string release = Path.Combine(local, "updates", "2.0");
        Directory.CreateDirectory(release);
        byte[] client = Encoding.ASCII.GetBytes("client build");
        File.WriteAllBytes(Path.Combine(release, "client.exe"), client);
        string hash;
        using (var sha = SHA256.Create())
        {
            hash = BitConverter.ToString(sha.ComputeHash(client)).Replace("-", "").ToLowerInvariant();
        }
        // The payload's size and sha256 match client.exe, so only the signature can cause the
        // refusal.
        string payload = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"size\":" + client.Length + ",\"sha256\":\"" + hash + "\"}"));
        // The signature is 384 zero bytes, and the release is expected to be refused.
        File.WriteAllText(Path.Combine(release, "release.json"), "{\"payload\":\"" + payload + "\",\"signature\":\"" + Convert.ToBase64String(new byte[384]) + "\"}");

        var result = Install(release, Pid, Pid);
        Assert.Contains("Update signature invalid", result.message);
        Assert.Equal(1, result.exitCode);
        Assert.False(Directory.Exists(Path.Combine(local, "installed")));
    }

    [Fact]
    public void BadRequestsFoldersAndLinksAreRefused()
    {
        string local = AppData();
        // Giving two arguments instead of three is rejected as an invalid request.
        Assert.Contains("Invalid update request", Install(Pid, Pid).message);

        // The folder name updates-old starts with "updates" but is not that folder, and it is
        // expected to be refused.
        string sibling = Path.Combine(local, "updates-old", "2.0");
        Directory.CreateDirectory(sibling);
        Assert.Contains("Invalid update folder", Install(sibling, Pid, Pid).message);

        Directory.CreateDirectory(Path.Combine(local, "updates"));
        string linked = Path.Combine(local, "updates", "linked");
        // A symbolic link inside updates points at the sibling folder. Creating it needs the ln
        // tool, and following it is expected to be refused.
        Process.Start("ln", "-s \"" + sibling + "\" \"" + linked + "\"").WaitForExit();
        var result = Install(linked, Pid, Pid);
        Assert.Contains("Linked update path refused", result.message);
        Assert.Equal(1, result.exitCode);
    }
}
