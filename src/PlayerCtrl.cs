/*
 * Controls a networked player. The owning client reads keyboard and mouse input to move, turn, aim
 * and fire, while other clients' copies follow the position, rotation and animation state received
 * through OnPhotonSerializeView. Firing is sent as an RPC to the others and also run locally, so
 * each client spawns its own bullet object. Escape switches the owner between movement and an ESC
 * state in which only the Escape check runs. playerState, set from input on the owner and from the
 * stream elsewhere, drives the animator bools.
 */
using Photon.Pun;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class PlayerCtrl : MonoBehaviourPunCallbacks, IPunObservable
{
    float initHp = 100.0f;

    [SerializeField]
    private float speed = 10.0f;
    [SerializeField]
    private float rotSpeed = 1.0f;
    public Transform MainCam;

    GameObject Bullet;
    public Transform LunchPos;
    
    public AudioClip fireSfx;
    public TextMeshProUGUI nickName;
    public Image hpBar;
    
    [SerializeField] private PlayerState playerState;
    [SerializeField] private ControlState ctrlState;

    private AudioSource audio;

    /// <summary>
    /// Latest pose received from the owner; non-owned copies move toward it in Update.
    /// </summary>
    private Vector3 currPos = Vector3.zero;
    private Quaternion currRot = Quaternion.identity;

    private bool isDead;

    private Animator PlayerAnim;

    private void Awake()
    {
        Bullet = Resources.Load<GameObject>("Bullet");
    }

    void Start()
    {
        audio = GetComponent<AudioSource>();

        // MainCam is set here only for the owning copy; non-owned copies never reach
        // LunchPosRotCtrl, which reads it.
        if (photonView.IsMine)
        {
            Camera.main.GetComponent<FollowCam>().target = transform.Find("LookAt_DM");
            MainCam = Camera.main.transform;
        }

        nickName.text = photonView.Owner.NickName;
        PlayerAnim = transform.Find("PlayerModel").GetComponent<Animator>();

        playerState = PlayerState.Idle;
        ctrlState = ControlState.MOVE;
    }

    void Update()
    {
        // Input runs only for the owning client while not dead; in every other case the transform
        // follows the received pose below.
        if (photonView.IsMine && !isDead)
        {
            switch (ctrlState)
            {
                case ControlState.MOVE:
                    {
                        InputHandling();
                        CheckCtrlState();
                        LunchPosRotCtrl();
                        UpdateState();
                    }
                    break;
                // In ESC only Escape is watched, and the return skips AnimationCtrl, so animator
                // bools keep their last values until MOVE resumes. Stage1_Manager toggles its menu
                // on the same key press.
                case ControlState.ESC:
                    CheckCtrlState();
                    return;
                default:
                    break;
            }
        }
        else if ((transform.position - currPos).sqrMagnitude >= 100.0f)   //Magitude 연산은 길이 계산기때문에 비용이 많이 나감. SqrMagitude가 필요 (제곱)
        {
            // Jumps straight to the received pose when it is 10 units or more away (10 squared is
            // 100); closer gaps are smoothed below.
            transform.position = currPos;
            transform.rotation = currRot;
        }
        else
        {
            // Closes the fraction deltaTime * 10 of the remaining gap each frame, about 0.17 at 60
            // fps, so roughly a sixth of the distance per frame.
            transform.position = Vector3.Lerp(transform.position, currPos, Time.deltaTime * 10.0f);
            transform.rotation = Quaternion.Slerp (transform.rotation, currRot, Time.deltaTime * 10.0f);
        }

        AnimationCtrl();
    }
    /// <summary>
    /// Runs on each client that receives the RPC, plus the shooter's own direct call. The bullet is
    /// a plain local Instantiate at this copy's LunchPos, using the shooter's rotation.
    /// </summary>
    [PunRPC]
    void LunchBullet(Quaternion rotation)
    {
        audio.PlayOneShot(fireSfx, 1.0f);
        Instantiate(Bullet, LunchPos.position, rotation);
    }

    /// <summary>
    /// Aims LunchPos at whatever the camera's forward ray hits within 200 units; when nothing is
    /// hit, the previous aim is kept.
    /// </summary>
    void LunchPosRotCtrl()
    {
        Debug.DrawRay(MainCam.position, MainCam.forward * 200.0f, Color.green);
        RaycastHit hit;
        if (Physics.Raycast(MainCam.position, MainCam.forward, out hit, 200.0f))
        {
            LunchPos.LookAt(hit.point);
            Debug.DrawRay(LunchPos.position, LunchPos.forward * 200.0f, Color.green);
        }
    }

    void CheckCtrlState()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            switch (ctrlState)
            {
                case ControlState.MOVE:
                    ctrlState = ControlState.ESC;
                    break;
                case ControlState.ESC:
                    ctrlState = ControlState.MOVE;
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Translate works in local space, so Vertical moves along the facing and Horizontal strafes,
    /// at speed units per second. Mouse X turns the body by rotSpeed degrees per axis unit.
    /// </summary>
    void InputHandling() 
	{
        float pH = Input.GetAxis("Horizontal");
		float pV = Input.GetAxis("Vertical");
        float rotMouse = Input.GetAxis("Mouse X");
        pH = pH * speed * Time.deltaTime;
		pV = pV * speed * Time.deltaTime;

		transform.Translate(pH, 0, pV);

        transform.rotation *= Quaternion.AngleAxis(rotMouse * rotSpeed, Vector3.up);

        // The RPC goes only to the others and the direct call covers this client, so the shot
        // happens once on each client.
        if (Input.GetMouseButtonDown(0))
        {
            photonView.RPC("LunchBullet", RpcTarget.Others, LunchPos.rotation);
            LunchBullet(LunchPos.rotation);
        }
    }
    
    /// <summary>
    /// Maps playerState onto the animator bools; the side runs set isRun as well.
    /// </summary>
    void AnimationCtrl() 
    {
        switch (playerState) 
        {
            case PlayerState.Idle:
                PlayerAnim.SetBool("isRun", false);
                PlayerAnim.SetBool("isRight", false);
                PlayerAnim.SetBool("isLeft", false);
                break;
            case PlayerState.Run:
                PlayerAnim.SetBool("isRun", true);
                PlayerAnim.SetBool("isRight", false);
                PlayerAnim.SetBool("isLeft", false);
                break;
            case PlayerState.RightRun:
                PlayerAnim.SetBool("isRight", true);
                PlayerAnim.SetBool("isRun", true);
                PlayerAnim.SetBool("isLeft", false);
                break;
            case PlayerState.LeftRun:
                PlayerAnim.SetBool("isLeft", true);
                PlayerAnim.SetBool("isRun", true);
                PlayerAnim.SetBool("isRight", false);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Key presses switch the state, and a later check in the same frame overrides an earlier one,
    /// so W and A pressed together give LeftRun. A release returns to Idle only when no other
    /// movement key is held. Otherwise the method returns at once, leaving the state unchanged and
    /// skipping the checks for the remaining keys this frame.
    /// </summary>
    void UpdateState() 
    {
        if (Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.S))
        {
            playerState = PlayerState.Run;
        }
        else if (Input.GetKeyUp(KeyCode.W) || Input.GetKeyUp(KeyCode.S))
        {
            if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.D))
            {
                return;
            }
            else
            {
                playerState = PlayerState.Idle;
            }
        }

        if (Input.GetKeyDown(KeyCode.A))
        {
            playerState = PlayerState.LeftRun;
        }
        else if (Input.GetKeyUp(KeyCode.A))
        {
            if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.S))
            {
                return;
            }
            else
            {
                playerState = PlayerState.Idle;
            }
        }

        if (Input.GetKeyDown(KeyCode.D))
        {
            playerState = PlayerState.RightRun;
        }
        else if (Input.GetKeyUp(KeyCode.D))
        {
            if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.S))
            {
                return;
            }
            else
            {
                playerState = PlayerState.Idle;
            }
        }
    }

    /// <summary>
    /// Write and read order must match: position, rotation, then playerState. The owner writes;
    /// other copies store the pose in currPos and currRot and apply the state directly.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            stream.SendNext(transform.position);
            stream.SendNext(transform.rotation);
            stream.SendNext(playerState);
        }
        else
        {
            currPos = (Vector3)stream.ReceiveNext();
            currRot = (Quaternion)stream.ReceiveNext();
            playerState = (PlayerState)stream.ReceiveNext();
        }
    }
}
