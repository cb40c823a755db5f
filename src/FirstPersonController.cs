/*
 * Drives a networked first-person rigidbody through FishNet's client-side prediction. The owner
 * reads input every frame in Update into cached fields. On each network tick
 * TimeManagerTickEventHandler packs those fields into a MovementData and passes it to Replicate,
 * which applies movement force, a jump impulse, camera pitch and body yaw. After each tick the
 * server snapshots rigidbody and camera state through CreateReconcile and Reconcile, which
 * overwrite the predicted state with the server's. OnStartNetwork looks up the actions and
 * components before subscribing to the tick events, and OnStopNetwork removes those subscriptions.
 */
using FishNet.Object;
using FishNet.Object.Prediction;
using FishNet.Transporting;
using UnityEngine;
using UnityEngine.InputSystem;

public sealed class FirstPersonController : NetworkBehaviour
{
    /// <summary>
    /// One tick of player input. Its tick number lives in a private field that the prediction
    /// system reads and writes through GetTick and SetTick, so the constructor leaves it at zero.
    /// </summary>
    public struct MovementData : IReplicateData
    {
        public readonly float Horizontal;
        public readonly float Vertical;
        public readonly bool Jump;
        public readonly float Pitch;
        public readonly float Yaw;

        public MovementData(float horizontal, float vertical, bool jump, float pitch, float yaw) : this()
        {
            Horizontal = horizontal;
            Vertical = vertical;
            Jump = jump;
            Pitch = pitch;
            Yaw = yaw;
        }

        private uint _tick;
        public readonly uint GetTick()
        {
            return _tick;
        }
        public void SetTick(uint value)
        {
            _tick = value;
        }
        public void Dispose() { }
    }

    /// <summary>
    /// Server-side snapshot of body pose, velocities and camera rotation that clients are corrected
    /// to. Like MovementData, it carries its tick in a private field set through SetTick.
    /// </summary>
    public struct ReconciliationData : IReconcileData
    {
        public readonly Vector3 Position;
        public readonly Quaternion Rotation;
        public readonly Vector3 Velocity;
        public readonly Vector3 AngularVelocity;
        public readonly Quaternion CameraRotation;

        public ReconciliationData(Vector3 position, Quaternion rotation, Vector3 velocity, Vector3 angularVelocity, Quaternion cameraRotation) : this()
        {
            Position = position;
            Rotation = rotation;
            Velocity = velocity;
            AngularVelocity = angularVelocity;
            CameraRotation = cameraRotation;
        }

        private uint _tick;
        public readonly uint GetTick()
        {
            return _tick;
        }
        public void SetTick(uint value)
        {
            _tick = value;
        }
        public void Dispose() { }
    }

    [SerializeField] private InputActionAsset inputActionAsset;

    private InputAction _horizontalAction;
    private InputAction _verticalAction;
    private InputAction _jumpAction;
    private InputAction _pitchAction;
    private InputAction _yawAction;

    private Rigidbody _rigidBody;
    private Transform _camera;

    [SerializeField] private float movementSpeed;
    [SerializeField] private float jumpSpeed;
    [SerializeField] private Vector3 feetOffset;
    [SerializeField] private float feetRadius;
    [SerializeField] private LayerMask groundLayers;
    [SerializeField] private float pitchSensitivity;
    [SerializeField] private float yawSensitivity;

    [SerializeField] private Renderer[] renderers;

    /// <summary>
    /// Latest input read in Update. The tick handler sends whatever was read in the last frame
    /// before the tick, so frames between ticks overwrite each other.
    /// </summary>
    private float _horizontal;
    private float _vertical;
    private bool _jump;
    private float _pitch;
    private float _yaw;

    public override void OnStartNetwork()
    {
        _horizontalAction = inputActionAsset.FindAction("Horizontal");
        _verticalAction = inputActionAsset.FindAction("Vertical");
        _jumpAction = inputActionAsset.FindAction("Jump");
        _pitchAction = inputActionAsset.FindAction("Pitch");
        _yawAction = inputActionAsset.FindAction("Yaw");
        _horizontalAction.Enable();
        _verticalAction.Enable();
        _jumpAction.Enable();
        _pitchAction.Enable();
        _yawAction.Enable();
        _rigidBody = GetComponent<Rigidbody>();
        // The child must be named exactly "Camera", because Replicate, Reconcile and
        // CreateReconcile all dereference _camera.
        _camera = transform.Find("Camera");

        // Subscribing only after the actions, rigidbody and camera are cached keeps the handlers
        // from running before those references are set.
        TimeManager.OnTick += TimeManagerTickEventHandler;
        TimeManager.OnPostTick += TimeManagerPostTickEventHandler;
    }

    public override void OnStopNetwork()
    {
        TimeManager.OnTick -= TimeManagerTickEventHandler;
        TimeManager.OnPostTick -= TimeManagerPostTickEventHandler;
    }

    public override void OnStartClient()
    {
        // Other players' cameras are switched off so only the local player's view renders. The
        // owner instead hides its own renderers so its body does not block its camera.
        if (!IsOwner)
        {
            _camera.gameObject.SetActive(false);
            return;
        }
        foreach (Renderer renderer in renderers)
        {
            renderer.enabled = false;
        }
    }

    private void Update()
    {
        if (!IsOwner)
        {
            return;
        }
        _horizontal = _horizontalAction.ReadValue<float>();
        _vertical = _verticalAction.ReadValue<float>();
        // Jump is true only while the key is held and a sphere at the feet overlaps a ground
        // layer. The ground check therefore uses the body position from the frame the input was
        // read.
        _jump = _jumpAction.IsPressed() && Physics.CheckSphere(_rigidBody.position + feetOffset, feetRadius, groundLayers);
        _pitch = _pitchAction.ReadValue<float>();
        _yaw = _yawAction.ReadValue<float>();

        // Escape toggles the cursor lock. The return after unlocking stops execution from falling
        // through and locking the cursor again in the same frame.
        if (Keyboard.current.escapeKey.wasPressedThisFrame)
        {
            if (Cursor.lockState == CursorLockMode.Locked)
            {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
                return;
            }
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
    }

    private void TimeManagerTickEventHandler()
    {
        if (IsOwner)
        {
            Replicate(new MovementData(_horizontal, _vertical, _jump, _pitch, _yaw));
            return;
        }

        // Non-owners still call Replicate with a default MovementData so the replicate method runs
        // on their side every tick.
        Replicate(new MovementData());
    }

    private void TimeManagerPostTickEventHandler()
    {
        // Only the server creates reconcile data. It runs after the tick, so the snapshot includes
        // that tick's Replicate.
        if (!IsServerStarted)
        {
            return;
        }
        CreateReconcile();
    }

    [Replicate]
    private void Replicate(MovementData movementData, ReplicateState replicateState = ReplicateState.Invalid, Channel channel = Channel.Unreliable)
    {
        Quaternion rotation = _rigidBody.rotation;
        Vector3 right = rotation * Vector3.right;
        Vector3 forward = rotation * Vector3.forward;

        // Normalizing gives diagonal input the same force as straight input, and any nonzero input
        // gets the full movementSpeed. For example, H=1 and V=1 give about (0.707, 0, 0.707) times
        // movementSpeed. Zero input normalizes to a zero vector, so no force is applied.
        Vector3 force = Vector3.Normalize(right * movementData.Horizontal + forward * movementData.Vertical) * movementSpeed;
        _rigidBody.AddForce(force);

        if (movementData.Jump)
        {
            _rigidBody.AddForce(0f, jumpSpeed, 0f, ForceMode.Impulse);
        }

        Vector3 euler = _camera.localEulerAngles;
        // Unity reports local euler angles in [0, 360), so values above 180 are mapped to negative
        // numbers before clamping. For example, 350 becomes -10, and an input of 0.5 with
        // sensitivity 20 gives -10 - 10 = -20. That is inside ±67.5, so 340 is stored.
        float pitch = euler.x > 180f ? euler.x - 360f : euler.x;
        pitch = Mathf.Clamp(pitch - movementData.Pitch * pitchSensitivity, -67.5f, 67.5f);
        euler.x = pitch < 0f ? pitch + 360f : pitch;
        _camera.localEulerAngles = euler;

        // Yaw turns the whole rigidbody while pitch turns only the camera, so movement directions
        // follow yaw alone.
        _rigidBody.MoveRotation(_rigidBody.rotation * Quaternion.Euler(0f, movementData.Yaw * yawSensitivity, 0f));
    }

    [Reconcile]
    private void Reconcile(ReconciliationData reconciliationData, Channel channel = Channel.Unreliable)
    {
        // Pose, both velocities and camera rotation are all overwritten, which makes the client's
        // next predicted ticks start from the server's state.
        _rigidBody.Move(reconciliationData.Position, reconciliationData.Rotation);
        _rigidBody.linearVelocity = reconciliationData.Velocity;
        _rigidBody.angularVelocity = reconciliationData.AngularVelocity;
        _camera.localRotation = reconciliationData.CameraRotation;
    }

    public override void CreateReconcile()
    {
        // Arguments follow the constructor order, with position, rotation, velocity, angular
        // velocity and then camera rotation.
        Reconcile(new ReconciliationData(_rigidBody.position, _rigidBody.rotation, _rigidBody.linearVelocity, _rigidBody.angularVelocity, _camera.localRotation));
    }
}
