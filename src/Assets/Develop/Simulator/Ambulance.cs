/*
 * Runs one ambulance through a per-frame state machine: it waits at or returns to its base,
 * relocates when given a new base, drives to a dispatched request, waits on scene, carries the
 * patient to the nearest hospital, waits there, then heads back to base. Each frame's movement is
 * a straight-line step capped at MovePerFrame, which is rebuilt from driving speed and the game's
 * simulated scale and time step. Arrival anywhere is detected by 2D collider contact, not by
 * distance. Dispatch and AssignBase are the outside inputs, and the manager is told when a request
 * is served and when it reaches a hospital.
 */
using UnityEngine;

public class Ambulance : MonoBehaviour
{
    public enum State
    {
        Idle,
        InTransitToRequest,
        WaitingAtRequestSite,
        InTransitToHospital,
        WaitingAtHospital,
        InTransitToBase,
        Relocating
    }

    /// <summary>
    /// Speed in km per simulated hour; Update turns it into world units per frame.
    /// </summary>
    public float drivingSpeed = 60f;
    /// <summary>
    /// Not read in this class; the environment's fuel penalty divides the distance driven by it.
    /// </summary>
    public float kmsPerLitre = 10f;
    public float minutesAtRequestSite = 5f;
    public float minutesAtHospital = 5f;
    /// <summary>
    /// Recomputed at the start of every Update, so a change to speed or simulation scale takes
    /// effect on the next frame.
    /// </summary>
    public float MovePerFrame { get; private set; }

    /// <summary>
    /// Set by AssignBase when the base changes. It is consumed only in Idle or InTransitToBase, so
    /// a busy ambulance finishes its job before it starts relocating.
    /// </summary>
    public bool relocationOrder;
    public Request currentRequest;
    public Base currentBase;
    public Hospital currentHospital;
    public State state;
    public int ID { get; private set; }

    /// <summary>
    /// Simulated seconds spent waiting. Each counter is reset to zero when the matching waiting
    /// state is entered.
    /// </summary>
    int secondsSpentAtHospital;
    int secondsSpentAtRequestSite;

    private void Awake()
    {
        // Registering in Awake gives the ID before other scripts' Start methods run.
        ID = ERSManager.Instance.RegisterAmbulance(this);
        Debug.Log("Registered ambulance. id no: " + ID);
    }

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Example: 60 km/h with 1 km per unit gives 60 units per hour, then 1/60 unit per
        // simulated second, then 1 unit per frame at 60 simulated seconds per frame.
        MovePerFrame = drivingSpeed * (1f / Game.Instance.simulatedKmsPerUnit);
        MovePerFrame /= 3600f;
        MovePerFrame *= Game.Instance.simulatedSecondsPerFrame;
        switch (state)
        {
            case State.Idle:
                // The pending order becomes the Relocating state here, and the move itself starts
                // on the next frame.
                if (relocationOrder)
                {
                    state = State.Relocating;
                    relocationOrder = false;
                }
                else if (!atBase())
                {
                    // An Idle ambulance that is not touching its base drives back to it. For
                    // example, a first AssignBase sets no relocation order, but the ambulance
                    // still moves there from Idle.
                    moveTowards(currentBase.transform.position);
                }
                break;
            case State.InTransitToBase:
                if (relocationOrder)
                {
                    state = State.Relocating;
                    relocationOrder = false;
                }
                else if (atBase())
                    state = State.Idle;
                else
                    moveTowards(currentBase.transform.position);
                break;
            // moveTowards reads currentBase every frame, so a base reassigned mid-trip changes the
            // destination at once.
            case State.Relocating:
                if (atBase())
                    state = State.Idle;
                else
                    moveTowards(currentBase.transform.position);
                break;
            case State.InTransitToRequest:
                // On contact the request is parented to the ambulance so it travels with it, and
                // it is marked served. The hospital is picked now, from the ambulance's position
                // at the scene.
                if (currentRequest != null && GetComponent<Collider2D>().IsTouching(currentRequest.GetComponent<Collider2D>()))
                {
                    state = State.WaitingAtRequestSite;
                    //assume that it takes constant amt of time for scene
                    secondsSpentAtRequestSite = 0;
                    currentRequest.transform.SetParent(transform);
                    ERSManager.Instance.MarkAsServed(currentRequest);
                    currentHospital = FindNearestHospital();
                    if (currentHospital == null)
                    {
                        Debug.LogError("There are no hospitals!!");
                    }
                }
                else
                    moveTowards(currentRequest.transform.position);
                break;
            case State.InTransitToHospital:
                //start the countdown on scene, delete request, transition to waiting at hospitak
                if (currentHospital != null && GetComponent<Collider2D>().IsTouching(currentHospital.GetComponent<Collider2D>()))
                {
                    state = State.WaitingAtHospital;
                    secondsSpentAtHospital = 0;
                    ERSManager.Instance.MarkAsReachedHospital(currentRequest);
                    currentRequest = null;
                }
                else
                    moveTowards(currentHospital.transform.position);
                break;
            case State.WaitingAtHospital:
                //countdown, switch to in transit to base state
                secondsSpentAtHospital += Game.Instance.simulatedSecondsPerFrame;
                // The limit is in minutes and the counter is in simulated seconds. For example, 5
                // minutes at 60 simulated seconds per frame ends after 5 frames.
                if (secondsSpentAtHospital >= this.minutesAtHospital * 60f)
                {
                    currentRequest = null;
                    state = State.InTransitToBase;
                    currentHospital = null;
                }
                break;
            case State.WaitingAtRequestSite:
                //countdown, switch to in transit hospital state
                secondsSpentAtRequestSite += Game.Instance.simulatedSecondsPerFrame;
                if (secondsSpentAtRequestSite >= this.minutesAtRequestSite * 60f)
                {
                    state = State.InTransitToHospital;
                }

                break;
        }
    }

    void moveTowards(Vector3 position)
    {
        var distanceVector = position - transform.position;
        // ClampMagnitude stops the step from overshooting: when the target is closer than
        // MovePerFrame, the ambulance lands exactly on it. Only x and y change, and z is left as
        // it was.
        Vector2 clampedDistanceVector = Vector2.ClampMagnitude(new Vector2(distanceVector.x, distanceVector.y), MovePerFrame);

        transform.position += new Vector3(clampedDistanceVector.x, clampedDistanceVector.y);
    }

    void FixedUpdate()
    {
         
    }

    bool atBase()
    {
        return this.GetComponent<Collider2D>().IsTouching(currentBase.GetComponent<Collider2D>());
    }

    /// <summary>
    /// Linear scan over every registered hospital. It returns null when there are none, and the
    /// strict less-than keeps the first of two equally near hospitals.
    /// </summary>
    Hospital FindNearestHospital()
    {
        Hospital nearest = null;
        float nearestSqrDistance = float.PositiveInfinity;

        foreach (var hospital in ERSManager.Instance.hospitals)
        {
            //distance is sqrMag because sorting doesnt need to know distance
            float sqrDistance = (this.transform.position - hospital.transform.position).sqrMagnitude;
            if (sqrDistance < nearestSqrDistance)
            {
                nearest = hospital;
                nearestSqrDistance = sqrDistance;
            }
        }

        return nearest;
    }

    /// <summary>
    /// A dispatch is accepted only from Idle or InTransitToBase (see IsBusy). Otherwise the request
    /// is dropped and an error is logged.
    /// </summary>
    public void Dispatch(Request request)
    {
        if (!IsBusy()) 
        {
            currentRequest = request;
            state = State.InTransitToRequest;
        }
        else
        {
            Debug.LogError("Invalid dispatch request!!! The ambulance is busy right now");
        }
    }

    /// <summary>
    /// Neither a first assignment (no current base) nor reassigning the same base sets a relocation
    /// order.
    /// </summary>
    public void AssignBase(Base b)
    {
        if (this.currentBase != null && this.currentBase != b)
        {
            this.relocationOrder = true;
        }
        this.currentBase = b;
    }

    /// <summary>
    /// An ambulance on its way back to base counts as free, so it can be dispatched again mid-trip.
    /// </summary>
    public bool IsBusy()
    {
        //returns true if the ambulance is busy, i.e. not idle
        return state != State.Idle && state != State.InTransitToBase;
    }
}
