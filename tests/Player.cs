using System.Diagnostics;

// A started examples/Host program, driven through its standard input as a player would.
sealed class Player : IDisposable
{
    readonly Process process;

    public Player()
    {
        ProcessStartInfo start = new ProcessStartInfo("dotnet", "Host.dll " + Directory.CreateTempSubdirectory().FullName)
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = AppContext.BaseDirectory
        };
        process = Process.Start(start);
        process.BeginErrorReadLine();
        Run("tap DialogAgeGate.AddValueToInputField 3", "tap DialogAgeGate.AddValueToInputField 0", "tap DialogAgeGate.SubmitAge");
    }

    // Runs the commands, then `show`; returns all that was printed.
    public string Run(params string[] commands)
    {
        foreach (string command in commands.Append("show"))
        {
            process.StandardInput.WriteLine(command);
        }
        string output = string.Empty, line;
        while ((line = process.StandardOutput.ReadLine()) != null)
        {
            output += line + "\n";
            if (line.StartsWith("scene: "))
            {
                break;
            }
        }
        return output;
    }

    // The strip of pad cells along the top of the game screen.
    public byte[] Strip()
    {
        string file = Path.GetTempFileName();
        Run("shot " + file);
        return File.ReadAllBytes(file).Skip(15).Take(320 * 3).ToArray();
    }

    public void Dispose()
    {
        process.StandardInput.Close();
        if (!process.WaitForExit(5000))
        {
            process.Kill();
        }
    }
}
