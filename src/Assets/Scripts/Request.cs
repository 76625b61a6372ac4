/*
 * Pooled marker for one emergency call that records, in simulated minutes, when it was created,
 * assigned an ambulance, reached and closed, and changes colour once an ambulance is assigned.
 * Create stamps the start and queues it with ERSManager; Destroy hands it back to the pool, whose
 * Return calls Reset to clear every time.
 */
using UnityEngine;

public class Request : MonoBehaviour
{
	public double TimeOfCreation { get; private set; }
	public double TimeOfAmbulanceAllocation { get; private set; }
	public double TimeOfAmbulanceArrival { get; private set; }
	public double TimeOfClosure { get; private set; }
	public double ServedIn { get; private set; }

	/// <summary>
	/// Minutes since creation, read live from the game clock.
	/// </summary>
	public float Age { get { return (float)(Game.Instance.Minutes - TimeOfCreation); } }

	public Ambulance servicingAmbulance;
	public Color colorWhenNotServed = new Color(1, 0, 0);
	public Color colorOnBeingServed = new Color(1, 0.5f, 0);

	public void Reset()
	{
		servicingAmbulance = null;
		transform.SetParent(RequestsPool.Instance.transform);
		TimeOfCreation = 0;
		TimeOfAmbulanceAllocation = 0;
		TimeOfAmbulanceArrival = 0;
		TimeOfClosure = 0;
		ServedIn = 0;
	}

	public void Create()
	{
		servicingAmbulance = null;
		TimeOfCreation = Game.Instance.Minutes;

		Register();
	}

	void Register()
	{
		ERSManager.Instance.RegisterRequest(this);
	}

	// Update is called once per frame
	void Update()
	{
		if (servicingAmbulance == null)
			GetComponent<SpriteRenderer>().color = colorWhenNotServed;
		else
			GetComponent<SpriteRenderer>().color = colorOnBeingServed;
	}

	public void InformAmbulanceAssigned(Ambulance a)
	{
		servicingAmbulance = a;
		TimeOfAmbulanceAllocation = Game.Instance.Minutes;
	}

	public void InformAmbulanceArrived()
	{
		this.TimeOfAmbulanceArrival = Game.Instance.Minutes;
		// Created at minute 10 and reached at minute 25 gives a ServedIn of 15.
		this.ServedIn = TimeOfAmbulanceArrival - TimeOfCreation;
	}

	public void InformReachedHospital()
	{
		TimeOfClosure = Game.Instance.Minutes;
	}

	public void Destroy()
	{
		RequestsPool.Instance.Return(this);
	}
}
