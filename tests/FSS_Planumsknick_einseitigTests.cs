/*
 * Sets up a private folder holding the example, the plug-in assembly and its template. Each test
 * runs the example under mono and checks what the forwarded calls print, whether the proxy
 * assembly appears, and when a changed template is compiled again.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

/// <summary>
/// Each test runs the example, which does the host's part, in a fresh folder of its own: the
/// wrapper's static constructor runs once a process and reads the template beside the executable.
/// </summary>
public class FSS_Planumsknick_einseitigTests : IDisposable
{
    /// <summary>
    /// Each forwarded call prints its method name followed by this text, so the tests match whole
    /// lines against the name plus Values.
    /// </summary>
    private const string Values = " FSS_Planumsknick_einseitig a8d4ccfb97d4406892fbbc23ed8370b1 10.4.524.0";
    private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    public FSS_Planumsknick_einseitigTests()
    {
        Directory.CreateDirectory(_folder);
        foreach (string file in new[] { "example.exe", "FSS_Planumsknick_einseitig.dll", "ProxyDllTemplate.tpl" })
        {
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(_folder, file));
        }
    }

    /// <summary>
    /// The recursive delete also removes the proxy assembly built during the test.
    /// </summary>
    public void Dispose() => Directory.Delete(_folder, true);

    private string Template => Path.Combine(_folder, "ProxyDllTemplate.tpl");

    private string ProxyDll => Path.Combine(_folder, "a8d4ccfb97d4406892fbbc23ed8370b1_Proxy.dll");

    private string Run(int expectedExitCode = 0)
    {
        ProcessStartInfo info = new ProcessStartInfo("mono", "example.exe")
        {
            WorkingDirectory = _folder,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        using (Process process = Process.Start(info))
        {
            // Standard output and error are joined so that a failed exit-code check also shows the
            // compiler errors.
            string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
            process.WaitForExit();
            Assert.True(expectedExitCode == process.ExitCode, output);
            return output;
        }
    }

    [Fact]
    public void FirstUseBuildsTheProxyAndForwardsEachCall()
    {
        Assert.False(File.Exists(ProxyDll));

        string[] expected = { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" };
        // RemoveEmptyEntries drops the empty piece after the final newline, and the four lines
        // must appear in the host's call order.
        Assert.Equal(Array.ConvertAll(expected, name => name + Values), Run().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
        Assert.True(File.Exists(ProxyDll));
    }

    [Fact]
    public void OnlyATemplateWrittenAfterTheProxyIsCompiledAgain()
    {
        Run();
        File.WriteAllText(Template, File.ReadAllText(Template).Replace("%Version_Proxy%", "%Version_Proxy% changed"));

        // With the template dated before the proxy, the old proxy is kept, so the output lacks the
        // suffix.
        File.SetLastWriteTime(Template, File.GetLastWriteTime(ProxyDll).AddMinutes(-1));
        Assert.Contains("Draw" + Values + "\n", Run());

        // With the template dated after the proxy, the proxy is rebuilt and the edited version
        // text shows up.
        File.SetLastWriteTime(Template, File.GetLastWriteTime(ProxyDll).AddMinutes(1));
        Assert.Contains("Draw" + Values + " changed\n", Run());

        // With no template, the proxy already built keeps serving calls.
        File.Delete(Template);
        Assert.Contains("Draw" + Values + " changed\n", Run());
    }

    [Fact]
    public void ATemplateThatDoesNotCompileReportsTheCompilerErrors()
    {
        // Dropping the semicolon makes the compiler report CS1002.
        File.WriteAllText(Template, File.ReadAllText(Template).Replace("\");", "\")"));

        string output = Run(1);
        Assert.Contains("Failed to compile assembly from source!", output);
        Assert.Contains("CS1002", output);
    }
}
