using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class ERSManager : MonoBehaviour
{
	public static ERSManager Instance { get; private set; }

	public int AMBUALNCES_COUNT = 5;
	public Ambulance ambulancePrefab;

	public List<Base> bases = new List<Base>();
	public List<Ambulance> ambulances = new List<Ambulance>();
	public List<Hospital> hospitals = new List<Hospital>();

	public Queue<Request> unservedRequests = new Queue<Request>();
	public HashSet<Request> beingServed = new HashSet<Request>();
	public HashSet<Request> beingTransportedToHospital = new HashSet<Request>();
	public List<Request> requestsServedInThisFrame = new List<Request>();

	public int RegisterBase(Base b)
	{
		bases.Add(b);
		return bases.Count - 1;  // id no.
	}

	public int RegisterAmbulance(Ambulance a)
	{
		ambulances.Add(a);
		return ambulances.Count - 1;  // id no.
	}

	public int RegisterHospital(Hospital h)
	{
		hospitals.Add(h);
		return hospitals.Count - 1;  // id no.
	}

	public void RegisterRequest(Request r)
	{
		unservedRequests.Enqueue(r);
	}

	public void MarkAsServed(Request r)
	{
		r.InformAmbulanceArrived();
		beingServed.Remove(r);
		beingTransportedToHospital.Add(r);
		requestsServedInThisFrame.Add(r);
	}

	public void MarkAsReachedHospital(Request r)
	{
		r.InformReachedHospital();
		beingTransportedToHospital.Remove(r);
		// This returns the request to the pool, where it is reset, so it comes after the other
		// bookkeeping on r.
		r.Destroy();
	}

	void Awake()
	{
		if (Instance == null) Instance = this;
		else Destroy(gameObject);

		// Create ambulances
		for (int i = 0; i < AMBUALNCES_COUNT; i++)
		{
			Instantiate(ambulancePrefab);
		}
	}

	// Use this for initialization
	void Start()
	{
		int totalAllocationCount = 0;
		int totalWeightageAcrossAllBases = bases.Sum(b => b.initialAllocationPercentage);  // Note that this weightage need not add up to 100
																						   // and hence need to be normalized.

		// Allocate ambulances to each base in the proportion available in the portfolio
		int k = 0;  // k is the total number of ambulances allocated to bases until now.
		foreach (var b in bases)
		{
			// Integer division rounds each share down. For example, weights 1,1,1 with 5
			// ambulances give each base 5/3 = 1, so only 3 are placed here. The weights must not
			// sum to zero.
			int allocationCount = b.initialAllocationPercentage * ambulances.Count / totalWeightageAcrossAllBases;
			totalAllocationCount += allocationCount;

			for (; k < totalAllocationCount; k++)
			{
				AllocateAmbulance(b, ambulances[k]);
			}
		}

		// For rounding off errors, if any ambulances still remain, allocate them circularly one by one.
		int j = 0;
		if (totalAllocationCount < ambulances.Count)
		{
			// Each base loses less than one ambulance to rounding, so the leftovers number fewer
			// than the bases and j stays in range. Leftovers go to the first bases in list order.
			for (; k < ambulances.Count; k++)
			{
				AllocateAmbulance(bases[j++], ambulances[k]);
			}
		}
	}

	// If a has no base
	//  Set it spawn point of this b
	// Assign base to this b
	// If a's old base was different from this, remove it there
	// Add ambulance to b
	void AllocateAmbulance(Base b, Ambulance a)
	{
		// Only a first allocation teleports the ambulance to the spawn point. A later reassignment
		// keeps its current position.
		if (a.currentBase == null)
		{
			a.transform.position = b.transform.Find("SpawnPoint").position;
			a.state = Ambulance.State.Idle;
		}
									  
		if (a.currentBase != null && a.currentBase != b) { a.currentBase.RemoveAmbulance(a); }  // Because only Base has the right to add/remove ambulance
																								 // in its allocated ambulance list

		a.AssignBase(b); b.AddAmbulance(a);
	}

	public void RelocateAnAmbulance(Base from, Base to)
	{
		if (from != to)
		{
			// Where is lazy, so Count() and OrderBy each re-run the filter over the base's current
			// list.
			var idleAmbulances = from.allocatedAmbulances.Where(a => !a.IsBusy() && !a.relocationOrder);
			if (idleAmbulances.Count() == 0)
			{
				// If no idle ambulance is free, a busy one that is not already relocating or
				// ordered to relocate is taken instead.
				idleAmbulances = from.allocatedAmbulances.Where(a => a.IsBusy() && a.state != Ambulance.State.Relocating && !a.relocationOrder);
			}

			if (idleAmbulances.Count() > 0)
			{
				var ambulanceToRelocate = idleAmbulances.OrderBy(a => (a.transform.position - to.transform.position).magnitude)
														.First();
				AllocateAmbulance(to, ambulanceToRelocate);
			}
		}
	}

	void Update()
	{
		ServeRequests();
	}

	void ServeRequests()
	{
		// Requests are served oldest first, each getting the nearest idle ambulance. Peek comes
		// before Dequeue so a request stays queued when no ambulance is free, and it is retried
		// next frame.
		while (unservedRequests.Count > 0)
		{
			var request = unservedRequests.Peek();

			var nearestIdleAmbulance = ambulances.Where(a => !a.IsBusy())
												 .OrderBy(a => (a.transform.position - request.transform.position).magnitude)
												 .FirstOrDefault();

			if (nearestIdleAmbulance == null) break;  // no idle ambulance available; stop looking

			nearestIdleAmbulance.Dispatch(request);
			request.InformAmbulanceAssigned(nearestIdleAmbulance);
			unservedRequests.Dequeue();
			beingServed.Add(request);
		}
	}
}
