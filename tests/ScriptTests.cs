using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The scripts in a scene of the test's own, built with the start program's pieces and run by the engine's stand-in.
public class ScriptTests
{
    static void Load(Action build)
    {
        // Clearing first leaves this builder as scene 0, so LoadScene(0) runs this test's build
        // and no other.
        Engine.scenes.Clear();
        Engine.scenes.Add(() =>
        {
            new GameObject("Game").AddComponent<Game>();
            build();
        });
        SceneManager.LoadScene(0);
        // One frame lets the placed scripts run before the test reads their state.
        Engine.Frame();
    }

    static void PlaceBases(params Base[] bases) => new GameObject("BasesInitializer").AddComponent<BasesInitializer>().bases = bases;

    [Fact]
    public void AmbulancesAreSharedByPercentageAndTheRemainderDealtOneByOne()
    {
        Base[] bases = null;
        Load(() =>
        {
            Program.PlaceManager().AMBUALNCES_COUNT = 7;
            // Of 7 ambulances, shares of 50, 30 and 20 give 3.5, 2.1 and 1.4. The whole parts 3, 2
            // and 1 leave one ambulance over, which goes to the first base, hence 4, 2 and 1.
            bases = new[] { 50, 30, 20 }.Select((share, i) =>
            {
                var b = Program.PlaceBase(new Vector2(i * 3 - 3, 0));
                b.initialAllocationPercentage = share;
                return b;
            }).ToArray();
            PlaceBases(bases);
        });
        Assert.Equal(new[] { 4, 2, 1 }, bases.Select(b => b.allocatedAmbulances.Count));
        Assert.All(bases, b => Assert.All(b.allocatedAmbulances, a => Assert.Equal(b.transform.position, a.transform.position)));
    }

    [Fact]
    public void RelocationTakesAnIdleAmbulanceBeforeABusyOne()
    {
        Base from = null, to = null;
        Load(() =>
        {
            Program.PlaceManager().AMBUALNCES_COUNT = 2;
            from = Program.PlaceBase(new Vector2(-3, 0));
            to = Program.PlaceBase(new Vector2(3, 0));
            // With no share for to, both ambulances start at from, which the final empty check
            // relies on.
            to.initialAllocationPercentage = 0;
            PlaceBases(from, to);
        });
        var idle = ERSManager.Instance.ambulances[0];
        var busy = ERSManager.Instance.ambulances[1];
        // The busy ambulance is already at the destination, yet the idle one must be picked first.
        busy.state = Ambulance.State.WaitingAtHospital;
        busy.transform.position = to.transform.position;

        ERSManager.Instance.RelocateAnAmbulance(from, to);
        Assert.Same(to, idle.currentBase);
        Assert.True(idle.relocationOrder);
        Assert.Same(from, busy.currentBase);

        ERSManager.Instance.RelocateAnAmbulance(from, to);
        Assert.Same(to, busy.currentBase);
        Assert.Empty(from.allocatedAmbulances);
    }

    [Fact]
    public void RewardCountsRequestsByMinutesToArrivalLessFuel()
    {
        Load(() =>
        {
            Program.PlaceManager().AMBUALNCES_COUNT = 1;
            Program.PlacePool();
            PlaceBases(Program.PlaceBase(new Vector2()));
        });
        var ambulance = ERSManager.Instance.ambulances[0];
        ambulance.state = Ambulance.State.WaitingAtHospital;  // busy all along, burning fuel
        ambulance.minutesAtHospital = float.PositiveInfinity;
        var environment = Engine.Prefab("Environment").AddComponent<Environment>();
        // The reward method is not public, so it is found by reflection and invoked with no
        // arguments.
        var reward = typeof(Environment).GetMethod("GetCurrentReward", BindingFlags.Instance | BindingFlags.NonPublic);
        var requests = Enumerable.Range(0, 4).Select(_ => RequestsPool.Instance.CreateNew(new Vector2(1, 1))).ToArray();

        int minutes = 0;
        // Minutes only rise, one frame per minute, so the requests are served at 29, 30, 59 and 60
        // minutes. Each check expects 1, 0.5, 0.5 and then 0, less 0.005 for fuel, to four decimal
        // places.
        foreach (var (request, servedIn, tier) in new[] { (requests[0], 29, 1f), (requests[1], 30, 0.5f), (requests[2], 59, 0.5f), (requests[3], 60, 0f) })
        {
            for (; minutes < servedIn; minutes++) Engine.Frame();
            ERSManager.Instance.MarkAsServed(request);
            Assert.Equal(tier - 0.005f, (float)reward.Invoke(environment, null), 4);
        }
    }
}
