/*
 * Advances a simulated clock by a fixed number of simulated seconds each frame and derives total
 * minutes and time within the current day from it, and holds the seeded random generator that
 * request generation draws from. Restart reloads the scene and calls Start to zero the clock
 * again.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Game : MonoBehaviour
{
	public static Game Instance { get; private set; }

	const int SECONDS_IN_A_DAY = 86400;

	// A real minute is simulated with a Game minute.
	public int simulatedKmsPerUnit = 12;
	public int simulatedSecondsPerFrame = 60;  // Simulated secs per Unity frame

	public long Seconds { get; private set; }
	public double Minutes { get; private set; }
	public int SecondsInCurrentDay { get; private set; }
	public float MinutesInCurrentDay { get; private set; }
	public float HoursInCurrentDay { get; private set; }

	public System.Random Random { get; private set; }

	void Awake()
	{
		DontDestroyOnLoad(gameObject);

		if (Instance == null) Instance = this;
		else Destroy(gameObject);

		SetRandomSeed(0);
	}

	public void Restart()
	{
		SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
		Start();
	}

	// Use this for initialization
	void Start()
	{
		Seconds = 0;
		Minutes = 0;
		SecondsInCurrentDay = 0;
		MinutesInCurrentDay = 0;
		HoursInCurrentDay = 0;
	}

	public void SetRandomSeed(int seed)
	{
		Random = new System.Random(seed);
	}

	// Update is called once per frame
	void Update()
	{
		// At 60 seconds per frame, 1440 frames make one day, after which SecondsInCurrentDay wraps
		// back to 0.
		Seconds += simulatedSecondsPerFrame;
		Minutes = Seconds / 60.0;
		SecondsInCurrentDay = (int)(Seconds % SECONDS_IN_A_DAY);
		MinutesInCurrentDay = SecondsInCurrentDay / 60.0f;
		HoursInCurrentDay = MinutesInCurrentDay / 60.0f;
	}

	public float GetTimeOfDayAsFractionOfDayPassed() { return SecondsInCurrentDay / (float)SECONDS_IN_A_DAY; }

	public Vector2 GetTimeOfDayAsPointOnCircle()
	{
		// At 6:00 the fraction is 0.25, theta is π/2 and the point is (1, 0); midnight gives (0,
		// 1).
		float theta = GetTimeOfDayAsFractionOfDayPassed() * 2.0f * Mathf.PI;
		return new Vector2(Mathf.Sin(theta), Mathf.Cos(theta));
	}
}
