using UnityEngine;

public class Hospital : MonoBehaviour
{
	public int ID { get; private set; }

	void Awake()
	{
		// The ID is this hospital's index in the manager's list. ERSManager.Instance must already
		// be set when this runs.
		ID = ERSManager.Instance.RegisterHospital(this);  // Add self to the list of registered hospitals with manager
		Debug.Log("Registered hospital. id no: " + ID);
	}

	// Use this for initialization
	void Start()
	{
	}

	// Update is called once per frame
	void Update()
	{
	}
}
