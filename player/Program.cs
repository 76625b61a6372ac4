// The start program: plays the Unity engine's part for the ERS simulator. It lays out the scene in code, registers it
// as build index 0, loads it and runs frames until Application.Quit.
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    static readonly Vector2[] hospitalPositions = { new Vector2(-4, 0.5f), new Vector2(0, -1), new Vector2(4, 0.5f) };
    static readonly Vector2[] basePositions =
    {
        new Vector2(-5, 3), new Vector2(0, 3.5f), new Vector2(5, 3), new Vector2(-5, -3), new Vector2(0, -3.5f), new Vector2(5, -3)
    };

    public static void Main()
    {
        // The scene's builder becomes build index 0; LoadScene only records that index, and the
        // scene is built and its scripts awoken at the first frame of Run.
        Engine.scenes.Add(BuildScene);
        SceneManager.LoadScene(0);
        Engine.Run();
    }

    static void BuildScene()
    {
        new GameObject("Main Camera").AddComponent<Camera>();
        new GameObject("Game").AddComponent<Game>();
        new GameObject("Environment").AddComponent<Environment>();
        PlaceManager();
        PlacePool();
        foreach (var position in hospitalPositions)
        {
            Place(new GameObject("Hospital"), position, 0.5f).AddComponent<Hospital>();
        }
        // Each base position gives one Base, in the same order, so bases[i] sits at
        // basePositions[i].
        new GameObject("BasesInitializer").AddComponent<BasesInitializer>().bases = basePositions.Select(PlaceBase).ToArray();

        var generator = new GameObject("RequetsGenerator");
        generator.transform.localScale = new Vector3(14, 10);
        generator.AddComponent<RequetsGenerator>();
        generator.AddComponent<DynamicRequestRate>().peakTime = 0.5f;
    }

    /// <summary>
    /// The collider's box is the scale around the position: a size of 0.5 at (-4, 0.5) covers x
    /// from -4.25 to -3.75 and y from 0.25 to 0.75.
    /// </summary>
    public static GameObject Place(GameObject gameObject, Vector2 position, float size)
    {
        gameObject.transform.position = position;
        gameObject.transform.localScale = new Vector3(size, size);
        gameObject.AddComponent<Collider2D>();
        return gameObject;
    }

    public static ERSManager PlaceManager()
    {
        var manager = new GameObject("ERSManager").AddComponent<ERSManager>();
        // The ambulance is made with Engine.Prefab, so it stays out of the live objects and is
        // never awoken or updated itself; the manager keeps its Ambulance component as a template.
        manager.ambulancePrefab = Place(Engine.Prefab("Ambulance"), new Vector2(), 0.3f).AddComponent<Ambulance>();
        return manager;
    }

    public static RequestsPool PlacePool()
    {
        var pool = new GameObject("RequestsPool").AddComponent<RequestsPool>();
        // The SpriteRenderer goes on before Request, so the request template holds Transform,
        // Collider2D, SpriteRenderer and Request in that order.
        var request = Place(Engine.Prefab("Request"), new Vector2(), 0.2f);
        request.AddComponent<SpriteRenderer>();
        pool.requestPrefab = request.AddComponent<Request>();
        return pool;
    }

    public static Base PlaceBase(Vector2 position)
    {
        var b = Place(new GameObject("Base"), position, 0.5f);
        var spawnPoint = new GameObject("SpawnPoint");
        spawnPoint.transform.position = position;
        // SetParent keeps the world position, so the spawn point sits on the base with a zero
        // local offset.
        spawnPoint.transform.SetParent(b.transform);
        return b.AddComponent<Base>();
    }
}
