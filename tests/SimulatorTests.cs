/*
 * Runs the start program as a child process and drives it over UDP on loopback the way a gym agent
 * would, checking each command's text reply and the binary layout of step replies. Simulator
 * starts the process, learns its port from a line the program prints, and sends every request and
 * receives every reply through one client socket. Started adds the init handshake that every test
 * but the first needs, and a using on each Simulator ends the child process before its socket
 * closes.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

// The start program, run as a child process and spoken to over UDP on loopback as a gym agent does.
sealed class Simulator : IDisposable
{
    /// <summary>
    /// Works out to 988 floats, the count that observation_space reports for the discrete form, or
    /// 3952 bytes.
    /// </summary>
    public const int ObservationBytes = (100 * 5 + 6 * (1 + 5 * 16) + 2) * sizeof(float);

    public readonly Process Process;
    public readonly int Port;
    /// <summary>
    /// Port 0 lets the system pick a free local port, and replies come back to it.
    /// </summary>
    readonly UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));

    public Simulator()
    {
        var bound = new TaskCompletionSource<int>();
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Player.dll"))
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        Process = new Process { StartInfo = start };
        Process.OutputDataReceived += (_, e) =>
        {
            // The first output line naming a port completes the wait, and TrySetResult ignores any
            // later one. Data is null when the stream closes, hence the empty fallback.
            var match = Regex.Match(e.Data ?? "", @"bound to port (\d+)");
            if (match.Success) bound.TrySetResult(int.Parse(match.Groups[1].Value));
        };
        Process.Start();
        Process.BeginOutputReadLine();
        Process.BeginErrorReadLine();
        // A program that never prints its port is killed before the test fails, so no child is
        // left running.
        if (!bound.Task.Wait(TimeSpan.FromSeconds(30)))
        {
            Process.Kill();
            Assert.Fail("the simulator named no port");
        }
        Port = bound.Task.Result;
        // Ten seconds without a reply makes Receive throw instead of hanging the test.
        client.Client.ReceiveTimeout = 10000;
    }

    public static Simulator Started()
    {
        var simulator = new Simulator();
        try
        {
            Assert.Equal("ack", simulator.Say("init"));
            return simulator;
        }
        catch
        {
            simulator.Dispose();
            throw;
        }
    }

    public byte[] Send(string command)
    {
        var bytes = Encoding.ASCII.GetBytes(command);
        client.Send(bytes, bytes.Length, new IPEndPoint(IPAddress.Loopback, Port));
        var sender = new IPEndPoint(IPAddress.Any, 0);
        // Each command waits for exactly one datagram, so calls go one at a time and the reply is
        // taken as the answer to the command just sent.
        return client.Receive(ref sender);
    }

    public string Say(string command) => Encoding.ASCII.GetString(Send(command));

    public (byte[] Observation, float Reward, bool Terminal, Dictionary<string, int> Info) Step(int action, int observationBytes = ObservationBytes)
    {
        var reply = Send("step " + action);
        // A step reply holds the observation, then the reward as a float, then a float that is 1
        // when the episode is over, then JSON of integer counts. At the default size these start
        // at bytes 3952, 3956 and 3960, so image replies must pass their own size.
        return (reply[..observationBytes], BitConverter.ToSingle(reply, observationBytes), BitConverter.ToSingle(reply, observationBytes + 4) == 1f,
            JsonSerializer.Deserialize<Dictionary<string, int>>(reply.AsSpan(observationBytes + 8)));
    }

    public static double Minutes(byte[] observation)
    {
        // The last two floats are read as a point on a clock face, and a full turn scales to 1440
        // minutes: x = 1 with y = 0 gives a quarter turn, which is 360 minutes.
        float x = BitConverter.ToSingle(observation, observation.Length - 8), y = BitConverter.ToSingle(observation, observation.Length - 4);
        return Math.Atan2(x, y) * 1440 / (2 * Math.PI);
    }

    public void Dispose()
    {
        // After close the process has already quit, so it is killed only if still running, and it
        // is waited for before the socket is closed.
        if (!Process.HasExited) Process.Kill();
        Process.WaitForExit();
        client.Dispose();
    }
}

public class SimulatorTests
{
    [Fact]
    public void InitIsAcknowledgedOnceAndASecondProgramBindsTheNextPort()
    {
        using var first = new Simulator();
        using var second = new Simulator();
        // The second program, started while the first holds its port, is expected to bind the next
        // port up.
        Assert.Equal(first.Port + 1, second.Port);
        Assert.Equal("ack", first.Say("init"));
        Assert.Equal("Sorry! I am already initialized", first.Say("init"));
    }

    [Fact]
    public void SpacesAreReported()
    {
        using var simulator = Simulator.Started();
        Assert.Equal("36", simulator.Say("action_space_n"));
        Assert.Equal("discrete " + Simulator.ObservationBytes / sizeof(float), simulator.Say("observation_space"));
    }

    [Fact]
    public void ObservationTypeIsChosenAndBadImageSizesRefused()
    {
        using var simulator = Simulator.Started();
        Assert.Equal("ack", simulator.Say("set_image_observation_space true 10 14"));
        Assert.Equal("image 10 14 9", simulator.Say("observation_space"));
        foreach (var size in new[] { "0 14", "10 1", "100 100" })
        {
            // A zero width, a height of 1 and a 100 by 100 grid are all refused, and the 10 by 14
            // setting stays in force.
            Assert.Equal("Invalid image dimensions", simulator.Say("set_image_observation_space true " + size));
        }
        Assert.Equal("image 10 14 9", simulator.Say("observation_space"));
        Assert.Equal("ack", simulator.Say("set_image_observation_space false"));
        Assert.Equal("discrete 988", simulator.Say("observation_space"));
    }

    [Fact]
    public void TheSameSeedGivesTheSameEpisode()
    {
        using var simulator = Simulator.Started();
        List<byte[]> Episode()
        {
            Assert.Equal("ack", simulator.Say("seed 7"));
            var replies = new List<byte[]> { simulator.Send("reset") };
            // Actions cycle through all 36. Assert.Equal then compares the two lists reply by
            // reply and byte by byte.
            for (int i = 0; i < 600; i++) replies.Add(simulator.Send("step " + i % 36));
            return replies;
        }
        Assert.Equal(Episode(), Episode());
    }

    [Fact]
    public void ResetBuildsTheSceneAnew()
    {
        using var simulator = Simulator.Started();
        var first = simulator.Send("reset");
        Assert.Equal(Simulator.ObservationBytes, first.Length);
        for (int i = 0; i < 30; i++) simulator.Step(6);
        // No seed is set, yet the second reset's reply matches the first byte for byte, so the 30
        // steps leave no trace.
        Assert.Equal(first, simulator.Send("reset"));
    }

    [Fact]
    public void StepRelocatesAnAmbulanceAndPassesOneFrame()
    {
        using var simulator = Simulator.Started();
        var reset = simulator.Send("reset");
        var step = simulator.Step(6);
        Assert.Equal(new[] { 0, 2, 1, 1, 1, 0 }, Enumerable.Range(0, 6).Select(b => step.Info["base" + b]));
        Assert.Equal(1, step.Info["ambs_relocating"]);
        Assert.False(step.Terminal);
        Assert.Equal(Simulator.Minutes(reset) + 1, Simulator.Minutes(step.Observation), 2);
        // 99 lies outside the 36 actions and gets an error text instead of a step reply.
        Assert.Equal("Invalid action", simulator.Say("step 99"));
    }

    [Fact]
    public void AnEpisodeServesRequestsAndEndsAfterADay()
    {
        using var simulator = Simulator.Started();
        simulator.Say("seed 1");
        simulator.Send("reset");
        var busy = new HashSet<string>();
        var rewards = new List<float>();
        while (true)
        {
            var step = simulator.Step(0);
            busy.UnionWith(step.Info.Where(i => i.Key.StartsWith("ambs_to") && i.Value > 0).Select(i => i.Key));
            rewards.Add(step.Reward);
            // The cap of 1500 steps keeps a program that never ends its episode from looping the
            // test forever.
            if (step.Terminal || rewards.Count == 1500) break;
        }
        Assert.Equal(1439, rewards.Count);  // reset's reply comes two minutes in
        Assert.Equal(new[] { "ambs_to_base", "ambs_to_hospital", "ambs_to_request" }, busy.Order());
        Assert.Contains(rewards, r => r > 0);
        Assert.Contains(rewards, r => r < 0);
    }

    [Fact]
    public void ImageObservationPutsEachThingInItsChannel()
    {
        using var simulator = Simulator.Started();
        simulator.Say("set_image_observation_space true 10 14");
        var image = simulator.Send("reset");
        Assert.Equal(10 * 14 * 9, image.Length);
        // Each cell keeps its 9 channel bytes together, so byte cell * 9 + channel belongs to that
        // cell. Cells lists which of the 140 cells have a non-zero byte in the given channel.
        int[] Cells(byte[] observation, int channel) => Enumerable.Range(0, 140).Where(cell => observation[cell * 9 + channel] > 0).ToArray();

        Assert.Equal(5, Cells(image, 0).Length);  // the bases that hold an ambulance
        Assert.Equal(Cells(image, 0), Cells(image, 4));  // and their idle ambulances
        Assert.All(new[] { 1, 2, 3, 5, 6, 7 }, channel => Assert.Empty(Cells(image, channel)));
        Assert.Equal(new[] { 0, 1 }, Cells(image, 8));  // the time of day, just after midnight
        // Bytes 8 and 17 are channel 8 of cells 0 and 1.
        Assert.Equal(new byte[] { 128, 254 }, new[] { image[8], image[17] });

        var step = simulator.Step(6, image.Length);
        // After action 6, one fewer cell is set in channel 0 and exactly one cell is set in
        // channel 5.
        Assert.Equal(4, Cells(step.Observation, 0).Length);
        Assert.Single(Cells(step.Observation, 5));
    }

    [Fact]
    public void RenderSwitchesTheCameraOnAndOff()
    {
        using var simulator = Simulator.Started();
        Assert.Equal("ack", simulator.Say("render"));
        Assert.Equal("ack", simulator.Say("render close"));
    }

    [Fact]
    public void CloseQuitsTheProgram()
    {
        using var simulator = Simulator.Started();
        Assert.Equal("Quitting", simulator.Say("close"));
        // Close must end the process within ten seconds with exit code 0.
        Assert.True(simulator.Process.WaitForExit(10000));
        Assert.Equal(0, simulator.Process.ExitCode);
    }

    [Fact]
    public void AnythingElseIsAnUnknownCommand()
    {
        using var simulator = Simulator.Started();
        Assert.Equal("Unknown Command", simulator.Say("fly"));
    }
}
