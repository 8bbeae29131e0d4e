/*
 * Starts game clients as separate dotnet processes that all point at one local room server, and
 * collects each client's standard output under a lock. Expect polls a client by sending "show" and
 * waiting for a screen dump that holds the wanted texts. Each started client is kept in a static
 * list so that StopAll can kill all of them between tests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A game client in its own process, driven through its standard input.</summary>
sealed class Client
{
    /// <summary>
    /// Runs once, when Client is first used, so every client in the test run connects to the same
    /// server port.
    /// </summary>
    static readonly int port = RoomServer.Start(0);
    static readonly List<Client> started = new List<Client>();
    readonly Process process;
    readonly StringBuilder output = new StringBuilder();

    public Client()
    {
        // The player assembly is loaded from the test output folder; both streams are redirected
        // so commands can be written and every line can be captured.
        var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "UnityPlayer.dll")) { RedirectStandardInput = true, RedirectStandardOutput = true };
        info.Environment["PHOTON_SERVER"] = "127.0.0.1:" + port;
        process = Process.Start(info);
        process.OutputDataReceived += (sender, e) =>
        {
            lock (output)
            {
                output.AppendLine(e.Data);
            }
        };
        // Reading starts only after the handler is attached, so no early line is missed.
        process.BeginOutputReadLine();
        started.Add(this);
        // The constructor blocks until the client reports the lobby, which fails the test after 20
        // seconds.
        Expect("gui JoinedLobby");
    }

    public string Output
    {
        get
        {
            lock (output)
            {
                return output.ToString();
            }
        }
    }

    public void Send(params string[] lines)
    {
        foreach (var line in lines)
        {
            process.StandardInput.WriteLine(line);
        }
    }

    /// <summary>Shows the screen until it holds every text, and returns it.</summary>
    public string Expect(params string[] texts)
    {
        var screen = "";
        // Each round records the current output length and sends "show", so the screen holds only
        // the newest dump up to "end show". Rounds are 200 ms apart, and one 20 second deadline
        // covers all of them.
        for (var deadline = DateTime.Now.AddSeconds(20); DateTime.Now < deadline && !texts.All(screen.Contains); Thread.Sleep(200))
        {
            var mark = Output.Length;
            Send("show");
            while (!Output.Substring(mark).Contains("end show") && DateTime.Now < deadline)
            {
                Thread.Sleep(20);
            }
            screen = Output.Substring(mark);
        }
        // On failure, the message names the missing texts and shows the last screen.
        Assert.True(texts.All(screen.Contains), "missing " + string.Join(", ", texts.Where(t => !screen.Contains(t))) + " in\n" + screen);
        return screen;
    }

    public static void StopAll()
    {
        // Every process is killed before any wait, so the exits overlap instead of running one
        // after another.
        started.ForEach(client => client.process.Kill());
        started.ForEach(client => client.process.WaitForExit());
        started.Clear();
    }
}
