/*
 * Keeps one player character and the pose it should take. RolePos and RoleRotation hold the
 * world-space pose while no character exists, and reading DefaultRole creates the character from a
 * prefab the first time it is needed. When LCCCtrlMgr reports that a load has finished, the pose
 * and the free-look camera are reset from the loaded attributes, which are converted from LCC
 * object space to world space. Removing the character first saves its pose, so creating it again
 * puts it back in the same place. The load handler is added in Start and removed in OnDestroy, so
 * it lasts as long as this component.
 */
using UnityEngine;
using DordaTra.LCC.App;
using DordaTra.LCC.Res;

namespace DordaTra.LCC.Controller
{
    public class RoleController : SingletonMono<RoleController>
    {
        /// <summary>
        /// Animator parameter hashes are computed once when the class loads, so callers can drive
        /// the animator without hashing strings each time.
        /// </summary>
        public static int IDLE = Animator.StringToHash("idle");
        public static int WALK = Animator.StringToHash("walk");
        public static int RUN = Animator.StringToHash("run");
        public static int JUMP = Animator.StringToHash("jump");
        /// <summary>
        /// Prefab name under "prefabs/". With the default value, CreateRole loads "prefabs/girl".
        /// </summary>
        [SerializeField]
        private string m_DefaultRoleName = "girl";
        /// <summary>
        /// Stays null until DefaultRole is first read. Unity objects compare equal to null once
        /// destroyed, so after RemoveDefaultRole the next read of DefaultRole creates a new
        /// character.
        /// </summary>
        private Role _defaultRole;
        /// <summary>
        /// World-space pose that new characters spawn with, and the pose reported while no
        /// character exists.
        /// </summary>
        public Vector3 RolePos { get; set; } = Vector3.zero;
        public Quaternion RoleRotation { get; set; } = Quaternion.identity;
        /// <summary>
        /// 右手坐标系的位置
        /// </summary>
        public Vector3 RolePosRightUpZ { 
            get {
                // A live character may have moved since RolePos was set, so its own transform
                // takes priority over the stored pose.
                if (_defaultRole != null)
                {
                    return LCCCtrlMgr.Instance.WorldToLCCObjectSpace(_defaultRole.transform.position);
                }
                return LCCCtrlMgr.Instance.WorldToLCCObjectSpace(this.RolePos);
            } }
        /// <summary>
        /// 右手坐标系的朝向
        /// </summary>
        public Quaternion RoleRotationRightUpZ { get {
                if (_defaultRole != null)
                {
                    return LCCCtrlMgr.Instance.WorldToLCCObjectSpace(_defaultRole.transform.rotation);
                }
                return LCCCtrlMgr.Instance.WorldToLCCObjectSpace(this.RoleRotation);
            } }

        public Role DefaultRole {
            get {
                // The character is created lazily at RolePos and RoleRotation.
                if (_defaultRole == null)
                {
                    _defaultRole = CreateRole();
                }
                return _defaultRole;
            }
            private set {
                _defaultRole = value;
            }
        }

        // Awake is called when the script instance is being loaded.
        void Awake()
        {
            // Setting Instance in Awake lets other components use it from their Start.
            Instance = this;
        }

        // Start is called before the first frame update
        void Start()
        {
            // Subscribing in Start relies on LCCCtrlMgr.Instance having been set during Awake.
            LCCCtrlMgr.Instance.OnLCCLoadCompleteHandler += LCCLoadCompleteHandler;
        }

        private void OnDestroy()
        {
            LCCCtrlMgr.Instance.OnLCCLoadCompleteHandler -= LCCLoadCompleteHandler;
        }

        private void LCCLoadCompleteHandler()
        {
            ResetToBornPoint();
        }

        public Role CreateRole()
        {
            // The resource path is "prefabs/" plus m_DefaultRoleName. This transform is passed to
            // GenerateCopy along with the loaded prefab.
            var role = ResMgr.Instance.Load<GameObject>("prefabs/"+m_DefaultRoleName).GenerateCopy<Role>(transform);
            role.transform.position = RolePos;
            role.transform.rotation = RoleRotation;
            // The player tag lets other code find this object as the player.
            role.tag = Const.TAG_PLAYER;
            // Puts the character on the Player layer.
            role.gameObject.layer = (int)LayerType.Player;
            return role;
        }

        public void RemoveDefaultRole()
        {
            if (_defaultRole != null)
            {
                // The pose is saved before Destroy so that the next CreateRole places the
                // replacement where this character stood.
                RolePos = _defaultRole.transform.position;
                RoleRotation = _defaultRole.transform.rotation;
                Destroy(_defaultRole.gameObject);
            }
        }

        /// <summary>
        /// 恢复出生位置
        /// </summary>
        public void ResetToBornPoint()
        {
            // Any exception while reading the role or camera data falls back to the origin pose
            // and the default camera, for example a missing role entry that causes a null
            // reference. When LCCAttrs is null, nothing changes, including the camera.
            try
            {
                if (LCCCtrlMgr.Instance.LCCAttrs != null)
                {
                    // Stored positions are in LCC object space. Converting them here lets them be
                    // applied straight to world transforms.
                    RolePos = LCCCtrlMgr.Instance.LCCObjectToWorldSpace(LCCCtrlMgr.Instance.LCCAttrs.role.position.ToVector3());
                    RoleRotation = LCCCtrlMgr.Instance.LCCObjectToWorldSpace(LCCCtrlMgr.Instance.LCCAttrs.role.rotation.ToQuaternion());
                    Vector3 pos = LCCCtrlMgr.Instance.LCCObjectToWorldSpace(LCCCtrlMgr.Instance.LCCAttrs.role.cameraPosition.ToVector3());
                    Quaternion rot = LCCCtrlMgr.Instance.LCCObjectToWorldSpace(LCCCtrlMgr.Instance.LCCAttrs.role.cameraRotation.ToQuaternion());
                    // The camera pose comes from the same attribute entry as the role pose, so
                    // both reset together.
                    AppMgr.Instance.SetFreeLookCameraTransform(pos, rot);
                }
            }
            catch (System.Exception)
            {
                Debugger.LogWarning("there is no role point data");
                RolePos = Vector3.zero;
                RoleRotation = Quaternion.identity;

                AppMgr.Instance.SetDefaultFreeLookCameraTransform();
            }
            //重置默认人物位置
            if (_defaultRole != null)
            {
                _defaultRole.transform.position = RolePos;
                _defaultRole.transform.rotation = RoleRotation;
            }
        }
    }
}
