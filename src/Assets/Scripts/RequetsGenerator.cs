using UnityEngine;

public class RequetsGenerator : MonoBehaviour
{
	public static RequetsGenerator Instance { get; private set; }

	public float requestsPerHour = 2;

	// Update is called once per frame
	void Update()
	{
		// Find how many requests are to be generated per frame; then choose this script to generate a request according to thata
		// probability.
		float requestsPerSecond = requestsPerHour / 3600.0f;
		float requestsPerFrame = Game.Instance.simulatedSecondsPerFrame * requestsPerSecond;
		// The expected count per frame is used directly as a probability, so at most one request
		// is made per frame. For example, 2/hour × 60 s = 0.033.
		float probabilityOfGeneratingARequestInEachFrame = requestsPerFrame;
		var r = (float)Game.Instance.Random.NextDouble();
		if (r < probabilityOfGeneratingARequestInEachFrame)
		{
			// The position is uniform within a rectangle the size of localScale, centred on this
			// object.
			var p = new Vector2(transform.position.x + transform.localScale.x * ((float)Game.Instance.Random.NextDouble() - 0.5f),
				transform.position.y + transform.localScale.y * ((float)Game.Instance.Random.NextDouble() - 0.5f));

			// Returns null when the pool slot is busy, and this request is then not created.
			RequestsPool.Instance.CreateNew(p);
		}
	}
}
