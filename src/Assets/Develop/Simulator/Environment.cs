/*
 * Exposes the simulation to an outside agent over UDP as a reset/step environment. Start binds the
 * first free port counting up from 7710 and blocks until an "init" datagram arrives. After that,
 * each Update first sends any reply owed for a reset or step issued on an earlier frame, then
 * blocks reading commands until one needs the simulation to advance (step, reset) or the program
 * is closing. Observations are either a flat float vector or a byte grid of per-cell channels.
 * Step replies add reward, a terminal flag and a JSON-style info string, and every reply goes to
 * the endpoint of the latest datagram.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

public class Environment : MonoBehaviour
{
    static Environment instance;

    /// <summary>
    /// A request whose ServedIn is below this value earns 1, below twice this value earns 0.5, and
    /// otherwise earns nothing.
    /// </summary>
    public float fullRewardDeadline = 30f;
    /// <summary>
    /// Reward taken away per litre of fuel that an ambulance is computed to burn each frame.
    /// </summary>
    public float fuelPenaltyPerLitre = 0.05f;

    public const int startingPortNo = 7710;
    public const int maxPortNo = 8000;
    /// <summary>
    /// After a reset, Update waits this many frames before building the reply, so the restarted
    /// scene runs first.
    /// </summary>
    const int FRAMES_TO_SKIP_ON_RESET = 1;
    const int MAX_DATAGRAM_SIZE = 65507; // largest payload a single UDP datagram over IPv4 can carry

    IPEndPoint ipep;
    UdpClient socket;
    /// <summary>
    /// Each Receive overwrites this with the datagram's source, so replies go to whoever sent the
    /// latest message.
    /// </summary>
    IPEndPoint sender;


    /// <summary>
    /// stepping and reseting mark a command whose reply must wait until a frame has simulated.
    /// quitting stops the command loop. isTerminal remembers whether the last step ended the
    /// episode.
    /// </summary>
    bool stepping = false;
    bool quitting = false;
    bool reseting = false;
    bool isTerminal = false;

    int skipFrames = 0;

    /// <summary>
    /// The image size changes only through set_image_observation_space, which checks it first.
    /// </summary>
    public bool imageObservationSpace = false;
    public int imageWidth = 14; //default
    public int imageHeight = 10; //default
    public const int imageChannels = 9; // 1 for bases + 3 for requests + 4 for ambulances + 1 for time of day

    private void Awake()
    {
        // The object survives scene loads. A later second Environment destroys itself, so the
        // first one keeps the socket.
        DontDestroyOnLoad(gameObject);
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            DestroyObject(this.gameObject);
        }
    }

    void Start()
    {
        
        // Tries ports 7710 to 7999 and stops at the first that binds. A SocketException means that
        // port is taken, so the next one is tried.
        for (int portNo = startingPortNo; socket == null && portNo < maxPortNo; portNo++) 
        {
            try
            {
                ipep = new IPEndPoint(IPAddress.Any, portNo); // endpoint where server is listening
                socket = new UdpClient(ipep);
                Debug.Log("ERS Simulator bound to port " + portNo);
                System.Console.WriteLine("ERS Simulator bound to port " + portNo);
            }
            catch (SocketException)
            {
                //ignore
            }
        }

        // When no port bound, the quitting flag keeps Update's command loop from running.
        if (socket == null)
        {
            Debug.LogError("FATAL: Failed to bind to any port number. Quitting!!");
            System.Console.WriteLine("FATAL: Failed to bind to any port number. Quitting!!");
            quitting = true;
            Application.Quit();
        }

        // Any-address placeholder; Receive fills it with the real sender.
        sender = new IPEndPoint(IPAddress.Any, 0);

        //wait until init
        do
        {
        }
        while (!GetMessage().Equals("init"));
        // Messages received before init are dropped without an answer. Only init gets an ack, and
        // only then can frames run.
        ReplyAck();
    }

    // Update is called once per frame
    void Update()
    {
        // Skipped frames let the game simulate after a reset without replying or reading commands.
        if (skipFrames > 0)
        {
            skipFrames--;
            return;
        }
        // The reply for the last command is sent first, so the observation reflects one simulated
        // frame after the action or reset.
        if (stepping || reseting)
        {
            var state = GetCurrentObservation();
            if (reseting)
            {
                ReplyObservation(state);
                reseting = false;
            }
            if (stepping)
            {
                // GetCurrentReward clears the served list, so this call must come once per step to
                // count each request once.
                var reward = GetCurrentReward();
                if (reward > 0f) { 
                    Debug.Log("reward: " + reward);
                }
                var extraInfo = GetExtraInfo();
                // Stored so that a later step can tell the episode has already ended.
                isTerminal = GetIsTerminal();
                ReplyObservation(state, reward, isTerminal, extraInfo);
                stepping = false;
            }
        }
        // Socket reads block the main thread, so the game stays frozen until a step or reset lets
        // this Update return and one more frame simulate. Queries such as seed or
        // observation_space are answered inside the loop without advancing time.
        while (!stepping && !quitting && !reseting)
        {
            // Commands are space-separated, command first and then arguments. For example, "step
            // 5" gives command step and argument 5.
            string[] rawMessage = GetMessage().Split(' ');
            string command = rawMessage[0];
            string argument = rawMessage.Length > 1 ? rawMessage[1] : null;
            switch (command)
            {
                case "init":
                    ReplyMessage("Sorry! I am already initialized");
                    break;
                // No reply is sent here. The observation goes out from Update once
                // FRAMES_TO_SKIP_ON_RESET frames have run.
                case "reset":
                    Game.Instance.Restart();
                    skipFrames = FRAMES_TO_SKIP_ON_RESET;
                    reseting = true;
                    isTerminal = false;
                    break;
                case "seed":
                    var seed = int.Parse(argument);
                    Game.Instance.SetRandomSeed(seed);
                    ReplyAck();
                    break;
                case "step":
                    // Only logged; the step is still carried out.
                    if (isTerminal)
                    {
                        Debug.LogError("WTH! how dare agent call step after episode has ended without calling restart?");
                    }
                    // Valid actions are 0 to B*B-1 for B bases. An out-of-range action is answered
                    // at once and does not advance the simulation.
                    var action = int.Parse(argument);
                    if (action < 0 || action >= GetActionSpaceLength())
                    {
                        Debug.LogError("Invalid action: " + action);
                        ReplyMessage("Invalid action");
                        break;
                    }
                    Act(action);
                    stepping = true;
                    break;
                case "render":
                    // "render close" turns the main camera off; any other argument, including
                    // none, turns it on.
                    GameObject cam = GameObject.Find("Main Camera");
                    cam.GetComponent<Camera>().enabled = !"close".Equals(argument);
                    ReplyAck();
                    break;
                // No reply is sent; the loop just reads the next datagram.
                case "none":
                    break;
                // quitting ends the loop, so the closed socket is not read again.
                case "close":
                    ReplyMessage("Quitting");
                    socket.Close();
                    Application.Quit();
                    quitting = true;
                    break;
                case "set_image_observation_space":
                    // The format is "set_image_observation_space true H W" or
                    // "set_image_observation_space false", with height before width.
                    bool includeImageObservationSpace = bool.Parse(argument);
                    if (includeImageObservationSpace)
                    {
                        // For example, 10 by 14 with 9 channels is 1260 bytes, well under the
                        // single-datagram limit.
                        int height = int.Parse(rawMessage[2]);
                        int width = int.Parse(rawMessage[3]);
                        // the time of day occupies two cells of the first row and the image is sent as one datagram
                        if (height < 1 || width < 2 || (long)height * width * imageChannels > MAX_DATAGRAM_SIZE)
                        {
                            Debug.LogError("Invalid image dimensions: " + height + "x" + width);
                            ReplyMessage("Invalid image dimensions");
                            break;
                        }
                        imageObservationSpace = true;
                        imageHeight = height;
                        imageWidth = width;
                    }
                    else
                    {
                        imageObservationSpace = false;
                    } 
                    ReplyAck();
                    break;
                // The reply is "image H W 9" for the grid, or "discrete N" where N is the float
                // count of the flat observation.
                case "observation_space":
                    string response = null;
                    if (imageObservationSpace)
                    {
                        response = "image " + imageHeight + " " + imageWidth + " " + imageChannels;
                    }
                    else
                    {
                        // GetObservationSpaceLength builds a whole flat observation to count its
                        // length.
                        response = "discrete " + GetObservationSpaceLength();
                    }
                    //send shape
                    ReplyMessage(response);
                    break;
                // Number of discrete actions, B*B for B bases.
                case "action_space_n":
                    ReplyMessage(GetActionSpaceLength().ToString());
                    break;
                default:
                    Debug.LogError("Unrecognized message");
                    ReplyMessage("Unknown Command");
                    break;
            }
        }
    }

    /// <summary>
    /// Blocks until a datagram arrives, stores its source in sender, and decodes the bytes as
    /// ASCII.
    /// </summary>
    string GetMessage()
    {
        byte[] receivedBytes = socket.Receive(ref sender);
        if (receivedBytes == null)
        {
            return "none";
        }
        string message = Encoding.ASCII.GetString(receivedBytes, 0, receivedBytes.Length);
        return message;
    }

    void ReplyMessage(byte[] message)
    {
        socket.Send(message, message.Length, sender);
    }

    void ReplyMessage(string msg)
    {
        byte[] msgBytes = Encoding.ASCII.GetBytes(msg);
        socket.Send(msgBytes, msgBytes.Length, sender);
    }

    void ReplyAck()
    {
        byte[] ack = Encoding.ASCII.GetBytes("ack");
        socket.Send(ack, ack.Length, sender);
    }

    /// <summary>
    /// The reply is laid out as the observation bytes, then reward and terminal flag (1 or 0) as
    /// two floats in native byte order, then the ASCII info text with no length prefix. The
    /// receiver must therefore know the observation length to split it.
    /// </summary>
    void ReplyObservation(byte[] currentObservation, float reward, bool isTerminal, string extraInfo)
    {
        byte[] extraInfoBytes = Encoding.ASCII.GetBytes(extraInfo);
        byte[] observationMessage = new byte[currentObservation.Length + extraInfoBytes.Length + 2 * sizeof(float)];
        System.Buffer.BlockCopy(currentObservation, 0, observationMessage, 0, currentObservation.Length);
        System.Buffer.BlockCopy(
            new float[] { reward, (isTerminal ? 1f : 0f) }, 
            0, observationMessage, currentObservation.Length, 2 * sizeof(float));
        System.Buffer.BlockCopy(extraInfoBytes, 0, observationMessage, currentObservation.Length + 2 * sizeof(float), extraInfoBytes.Length);
        ReplyMessage(observationMessage);
    }

    /// <summary>
    /// A reset reply carries the observation alone.
    /// </summary>
    void ReplyObservation(byte[] currentObservation)
    {
        ReplyMessage(currentObservation);
    }

    byte[] GetCurrentObservation()
    {
        if (imageObservationSpace)
        {
            // The float buffer adds up fractions per cell. After each update the matching byte
            // cell is rewritten as value times 255, so the byte grid ends up holding the final
            // totals.
            float[,,] imageObservationBuffer = new float[imageHeight, imageWidth, imageChannels];
            byte[,,] observation = new byte[imageHeight, imageWidth, imageChannels];
            // These evaluate to the map bounds (-7,-5) and (7,5).
            Vector2 minCoordinates = new Vector2(-30 * 7f / 30, -30 * 5f / 30);
            Vector2 maxCoordinates = new Vector2(30 * 7f / 30, 30 * 5f / 30);
            foreach (var b in ERSManager.Instance.bases)
            {
                //compute the coordinates of the zone
                Vector2 zoneCoordinates = GetZone(imageWidth, imageHeight, b.transform.position, minCoordinates, maxCoordinates);
                // Channel 0 holds the share of all ambulances allocated to bases in this cell. For
                // example, 2 of 10 gives 0.2, stored as byte 51.
                imageObservationBuffer[(int)zoneCoordinates.y, (int)zoneCoordinates.x, 0] += (float)b.allocatedAmbulances.Count / ERSManager.Instance.AMBUALNCES_COUNT;
                observation[(int)zoneCoordinates.y, (int)zoneCoordinates.x, 0] = (byte)(imageObservationBuffer[(int)zoneCoordinates.y, (int)zoneCoordinates.x, 0] * 255); 
            }
            foreach (var req in RequestsPool.Instance.requests)
            {
                // Inactive requests are left out of the grid.
                if (!req.gameObject.activeSelf)
                    continue;
                Vector2 zoneCoordinates = GetZone(imageWidth, imageHeight, req.transform.position, minCoordinates, maxCoordinates);
                // Channel 1 counts unassigned requests as a fraction of the pool's maximum.
                if (req.servicingAmbulance == null)
                {
                    //no ambulance assigned to it
                    //(un)fulfilled orders
                    imageObservationBuffer[(int)zoneCoordinates.y, (int)zoneCoordinates.x, 1] += 
                        1f / RequestsPool.Instance.maximumRequests;
                } 
                else if (req.servicingAmbulance.state == Ambulance.State.InTransitToRequest)
                {
                    //fulfilled orders
                    float previousFullfilledRequestCount = imageObservationBuffer[(int)zoneCoordinates.y, (int)zoneCoordinates.x, 2];
                    // Channel 2 counts requests whose ambulance is still en route. Channel 3 holds
                    // the running mean of those ambulances' straight-line distance to the request,
                    // divided by the map diagonal.
                    imageObservationBuffer[(int)zoneCoordinates.y, (int)zoneCoordinates.x, 2] += 
                        1f / RequestsPool.Instance.maximumRequests;
                    float ambulanceArrivalTime =
                        (req.transform.position - req.servicingAmbulance.transform.position).magnitude
                        / (maxCoordinates - minCoordinates).magnitude;
                    // Running-mean update with n = previous count times maximumRequests: new mean
                    // = (d + n*oldMean)/(n+1). For example, with maximum 10, one earlier request
                    // at mean 0.2 and a new distance of 0.4, the result is (0.4 + 0.2)/2 = 0.3.
                    float averageArrivalTime = (ambulanceArrivalTime
                        + previousFullfilledRequestCount * RequestsPool.Instance.maximumRequests
                        * imageObservationBuffer[(int)zoneCoordinates.y, (int)zoneCoordinates.x, 3])
                        / (imageObservationBuffer[(int)zoneCoordinates.y, (int)zoneCoordinates.x, 2] * RequestsPool.Instance.maximumRequests);
                    imageObservationBuffer[(int)zoneCoordinates.y, (int)zoneCoordinates.x, 3] = averageArrivalTime;
                }
                observation[(int)zoneCoordinates.y, (int)zoneCoordinates.x, 1] = (byte)(imageObservationBuffer[(int)zoneCoordinates.y, (int)zoneCoordinates.x, 1] * 255);
                observation[(int)zoneCoordinates.y, (int)zoneCoordinates.x, 2] = (byte)(imageObservationBuffer[(int)zoneCoordinates.y, (int)zoneCoordinates.x, 2] * 255);
                observation[(int)zoneCoordinates.y, (int)zoneCoordinates.x, 3] = (byte)(imageObservationBuffer[(int)zoneCoordinates.y, (int)zoneCoordinates.x, 3] * 255);
            }

            // Channels 4 to 7 hold ambulance shares by state: 4 for Idle or InTransitToBase, 5 for
            // Relocating, 6 for InTransitToRequest, 7 for InTransitToHospital. The two waiting
            // states add to no channel.
            foreach (var ambulance in ERSManager.Instance.ambulances)
            {
                Vector2 zoneCoordinates = GetZone(imageWidth, imageHeight, ambulance.transform.position, minCoordinates, maxCoordinates);
                switch (ambulance.state)
                {
                    case Ambulance.State.Idle:
                        imageObservationBuffer[(int)zoneCoordinates.y, (int)zoneCoordinates.x, 4] += 1f / ERSManager.Instance.AMBUALNCES_COUNT;
                        break;
                    case Ambulance.State.Relocating:
                        imageObservationBuffer[(int)zoneCoordinates.y, (int)zoneCoordinates.x, 5] += 1f / ERSManager.Instance.AMBUALNCES_COUNT;
                        break;
                    case Ambulance.State.InTransitToBase:
                        imageObservationBuffer[(int)zoneCoordinates.y, (int)zoneCoordinates.x, 4] += 1f / ERSManager.Instance.AMBUALNCES_COUNT;
                        break;
                    case Ambulance.State.InTransitToHospital:
                        imageObservationBuffer[(int)zoneCoordinates.y, (int)zoneCoordinates.x, 7] += 1f / ERSManager.Instance.AMBUALNCES_COUNT;
                        break;
                    case Ambulance.State.InTransitToRequest:
                        imageObservationBuffer[(int)zoneCoordinates.y, (int)zoneCoordinates.x, 6] += 1f / ERSManager.Instance.AMBUALNCES_COUNT;
                        break;
                }
                observation[(int)zoneCoordinates.y, (int)zoneCoordinates.x, 4] = (byte)(imageObservationBuffer[(int)zoneCoordinates.y, (int)zoneCoordinates.x, 4] * 255);
                observation[(int)zoneCoordinates.y, (int)zoneCoordinates.x, 5] = (byte)(imageObservationBuffer[(int)zoneCoordinates.y, (int)zoneCoordinates.x, 5] * 255);
                observation[(int)zoneCoordinates.y, (int)zoneCoordinates.x, 6] = (byte)(imageObservationBuffer[(int)zoneCoordinates.y, (int)zoneCoordinates.x, 6] * 255);
                observation[(int)zoneCoordinates.y, (int)zoneCoordinates.x, 7] = (byte)(imageObservationBuffer[(int)zoneCoordinates.y, (int)zoneCoordinates.x, 7] * 255);

            }

            //time
            {
                Vector2 timeOfDay = Game.Instance.GetTimeOfDayAsPointOnCircle();
                // The time of day, a point on the unit circle, is mapped from -1..1 to 0..1 and
                // stored in the first two cells of channel 8; this is why the width must be at
                // least 2. For example, x = -1 becomes 0.
                imageObservationBuffer[0, 0, 8] = (timeOfDay.x + 1) / 2;
                imageObservationBuffer[0, 1, 8] = (timeOfDay.y + 1) / 2;
                observation[0, 0, 8] = (byte)(imageObservationBuffer[0, 0, 8] * 255);
                observation[0, 1, 8] = (byte)(imageObservationBuffer[0, 1, 8] * 255);
            }

            //create byte array to send back
            byte[] message = new byte[imageHeight * imageWidth * imageChannels];
            // BlockCopy flattens the array in row-major order: row, then column, with channel
            // changing fastest.
            System.Buffer.BlockCopy(observation, 0, message, 0, message.Length);
            return message;
        } 
        else
        {
            // Flat layout of normalised floats: requests, then bases with ambulance blocks, then
            // time.
            List<float> observation = new List<float>();
            float maxXCoordinate = 30 * 7f / 30;
            float maxYCoordinate = 30 * 5f / 30;
            //requests
            foreach (var request in RequestsPool.Instance.requests)
            {
                if (!request.gameObject.activeSelf)
                {
                    // Inactive pool slots still take five zeros, so each slot keeps a fixed
                    // five-float block.
                    observation.AddRange(new float[] { 0, 0, 0, 0, 0 });
                    continue;
                }
                float age = request.Age / 60; //requests are at max, an hour old. 
                int assigned;
                if (request.servicingAmbulance == null)
                {
                    assigned = 0;
                }
                else
                {
                    assigned = 1;
                }
                // Dividing by the half-extent maps the map's positions to -1..1.
                float x = request.transform.position.x / maxXCoordinate;
                float z = request.transform.position.y / maxYCoordinate;
                // The block is active flag, age, assigned flag, x, y.
                observation.AddRange(new float[] { 1, age, assigned, x, z });
            }

            // For each base: its allocation share, then for every ambulance a membership flag, a
            // 7-value state one-hot and four positions (own, base, request, hospital; zeros when
            // absent). That makes B*(1+16A) floats; for example, 3 bases and 5 ambulances give
            // 243.
            foreach (var b in ERSManager.Instance.bases)
            {
                observation.Add((float)b.allocatedAmbulances.Count / ERSManager.Instance.AMBUALNCES_COUNT);
                foreach (var ambulance in ERSManager.Instance.ambulances)
                {
                    if (b.allocatedAmbulances.Contains(ambulance))
                    {
                        observation.Add(1);
                    } 
                    else
                    {
                        observation.Add(0);
                    }
                    // The one-hot is sized by the number of State values, so adding a state
                    // changes the vector length.
                    float[] state = new float[System.Enum.GetNames(typeof(Ambulance.State)).Length];
                    state[(int)ambulance.state] = 1f;
                    float[] emptyLocation = new float[2];
                    observation.AddRange(state);
                    observation.AddRange(new float[] { ambulance.transform.position.x / maxXCoordinate, ambulance.transform.position.y / maxYCoordinate });
                    observation.AddRange(new float[] { ambulance.currentBase.transform.position.x / maxXCoordinate, ambulance.currentBase.transform.position.y / maxYCoordinate });
                    if (ambulance.currentRequest != null)
                    {
                        observation.AddRange(new float[] {
                            ambulance.currentRequest.transform.position.x / maxXCoordinate,
                            ambulance.currentRequest.transform.position.y / maxYCoordinate } );
                    } 
                    else
                    {
                        observation.AddRange(emptyLocation);
                    }

                    if (ambulance.currentHospital != null)
                    {
                        observation.AddRange(new float[] {
                            ambulance.currentHospital.transform.position.x / maxXCoordinate,
                            ambulance.currentHospital.transform.position.y / maxYCoordinate } );
                    } 
                    else  
                    {
                        observation.AddRange(emptyLocation);
                    }
                }
            }

            //time
        {
            // Unlike the image channel, the time is sent raw here, in the range -1..1.
            Vector2 timeOfDay = Game.Instance.GetTimeOfDayAsPointOnCircle();
            observation.Add(timeOfDay.x);
            observation.Add(timeOfDay.y);
        }
            float[] observationFloatArray = observation.ToArray();
            //return to bytes
            byte[] message = new byte[observationFloatArray.Length * sizeof(float)];
            // The floats are copied as raw bytes in native byte order.
            System.Buffer.BlockCopy(observationFloatArray, 0, message, 0, message.Length);
            return message;
        }
    }

    /// <summary>
    /// Maps world coordinates linearly to a cell index by truncating. For example, width 14 over
    /// -7..7 turns x = 0.5 into (7.5*14/14) = 7.5, so the index is 7.
    /// </summary>
    Vector2 GetZone(int X_Length, int Y_Length, Vector2 coordinates, Vector2 minCoordinates, Vector2 maxCoordinates)
    {
        int x_coordinate = (int)((coordinates.x - minCoordinates.x) * X_Length / (maxCoordinates.x - minCoordinates.x));
        int y_coordinate = (int)((coordinates.y - minCoordinates.y) * Y_Length / (maxCoordinates.y - minCoordinates.y));
        return new Vector2(x_coordinate, y_coordinate);
    }

    float GetCurrentReward()
    {
        // reward counts the requests served, weighted by how quickly they were served
        float reward = 0f;
        // These are the requests served since the last reward. The list is cleared afterwards, so
        // each one is rewarded once.
        foreach (var request in ERSManager.Instance.requestsServedInThisFrame)
        {
            // For example, with a deadline of 30, ServedIn 20 earns 1, 45 earns 0.5 and 70 earns
            // 0.
            if(request.ServedIn < this.fullRewardDeadline)
            {
                reward += 1f;
            } else if (request.ServedIn < 2*this.fullRewardDeadline)
            {
                reward += 0.5f;
            } else
            {
                reward += 0;
            }
        }
        ERSManager.Instance.requestsServedInThisFrame.Clear();
        //fuel penalty disincentivizes unneccesary relocations
        //eg. out of two empty ambulances, one relocating to base and nearest ambulance and the other not even relocating
        //the agent should disincentivzed the unnecessary action
        foreach (var amb in ERSManager.Instance.ambulances)
        {
            // Every ambulance that is not Idle is charged one frame's step. MovePerFrame times kms
            // per unit gives km, dividing by kmsPerLitre gives litres, and multiplying by the
            // penalty gives the cost. For example, 1 km at 10 km/L with a penalty of 0.05 costs
            // 0.005.
            if(amb.state != Ambulance.State.Idle)
            {
                reward -= amb.MovePerFrame * Game.Instance.simulatedKmsPerUnit * fuelPenaltyPerLitre / amb.kmsPerLitre;
            }
        }
        return reward;
    }

    bool GetIsTerminal()
    {
        // The episode ends once simulated time passes 1440 minutes, that is 24 hours.
        return Game.Instance.Minutes > 24 * 60;
    }

    /// <summary>
    /// Builds JSON object text such as {"base0":3,...,"ambs_idle":2,...}: allocation counts per
    /// base ID, then ambulance counts by state. The waiting states are not counted.
    /// </summary>
    string GetExtraInfo()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append("{");
        for (int baseIdx = 0; baseIdx < ERSManager.Instance.bases.Count; baseIdx++)
        {
            var b = ERSManager.Instance.bases[baseIdx];
            builder.Append("\"base" + b.ID + "\":" + b.allocatedAmbulances.Count + ",");
        }
        int idleAmbulances = 0;
        int goingToBaseAmbulances = 0;
        int goingToHospitalAmbulances = 0;
        int goingToRequestAmbulances = 0;
        int relocatingAmbulances = 0;
        foreach (var ambulance in ERSManager.Instance.ambulances)
        {
            switch (ambulance.state)
            {
                case Ambulance.State.Idle:
                    idleAmbulances += 1;
                    break;
                case Ambulance.State.Relocating:
                    relocatingAmbulances += 1;
                    break;
                case Ambulance.State.InTransitToBase:
                    goingToBaseAmbulances += 1;
                    break;
                case Ambulance.State.InTransitToHospital:
                    goingToHospitalAmbulances += 1;
                    break;
                case Ambulance.State.InTransitToRequest:
                    goingToRequestAmbulances += 1;
                    break;
            }
        }
        builder.Append("\"ambs_idle\":" + idleAmbulances + ",");
        builder.Append("\"ambs_relocating\":" + relocatingAmbulances + ",");
        builder.Append("\"ambs_to_base\":" + goingToBaseAmbulances + ",");
        builder.Append("\"ambs_to_request\":" + goingToRequestAmbulances + ",");
        builder.Append("\"ambs_to_hospital\":" + goingToHospitalAmbulances);
        builder.Append("}");
        return builder.ToString();
    }

    void Act(int action)
    {
        // For action N, move an ambulance from base N%B to base N/B
        // Where B is the number of bases
        int baseCount = ERSManager.Instance.bases.Count;
        // For example, with 3 bases, action 5 moves an ambulance from base 2 to base 1. Actions 0,
        // 4 and 8 have the same base on both sides.
        Base from = ERSManager.Instance.bases[action % baseCount];
        Base to = ERSManager.Instance.bases[action / baseCount];
        ERSManager.Instance.RelocateAnAmbulance(from, to);
    }

    /// <summary>
    /// Builds a full observation only to measure it. It is called only when the flat layout is
    /// active, where the byte length divided by 4 is the float count.
    /// </summary>
    int GetObservationSpaceLength()
    {
        //Ugly, but the most effective way
        //must return n requests, b bases, a ambulances
        return GetCurrentObservation().Length / sizeof(float);
    }

    int GetActionSpaceLength()
    {
        // Every ordered pair of bases, including a base paired with itself.
        return ERSManager.Instance.bases.Count * ERSManager.Instance.bases.Count;
    }
}
