using UnityEngine;

public class RequestsPool : MonoBehaviour
{
	public static RequestsPool Instance { get; private set; }

	public Request requestPrefab;
	public Request[] requests;
	public int maximumRequests = 100;  // the maximum no. of requests that can exist in any given moment
	public Vector2 stashPoint = new Vector2(-100, -100);

	int nextPooledRequestID = 0;


	void Awake()
	{
		if (Instance == null) Instance = this;
		else Destroy(gameObject);
	}

	void Start()
	{
		requests = new Request[maximumRequests];

		// Create and pool the requests prefabs
		for (int i = 0; i < maximumRequests; i++)
		{
			requests[i] = Instantiate(requestPrefab, stashPoint, Quaternion.identity);
			// Pooled requests stay inactive at stashPoint until CreateNew.
			requests[i].gameObject.SetActive(false);
			requests[i].Reset();
		}
	}

	// Creates a new request and registers it with ERSManager to be served by
	// any available Ambulance.
	public Request CreateNew(Vector2 position)
	{
		// The pool is a ring buffer. Only the next slot is checked, so creation fails with null
		// whenever that slot is still active, even if other slots are free.
		var r = requests[nextPooledRequestID];
		if (r.gameObject.activeSelf)
		{
			Debug.LogError("No more requests can be created right now");
			return null;
		}

		// The index advances only on success, so a failed call retries the same slot.
		nextPooledRequestID = (nextPooledRequestID + 1) % maximumRequests;  // get ready for the next request
		r.gameObject.transform.position = position;
		r.gameObject.SetActive(true);
		r.Create();

		return r;
	}

	public void Return(Request r)
	{
		r.gameObject.SetActive(false);
		r.Reset();
	}

	// Update is called once per frame
	void Update()
	{

	}
}
