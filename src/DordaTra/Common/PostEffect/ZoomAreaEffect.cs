/*
 * Two screen-magnifier components, each working on its own copy of a serialized material that is
 * made in Awake and destroyed with the component. HoleEffect writes hole radius, zoom, edge
 * strength and a screen-fraction offset to that copy through its property setters and in Start.
 * While workable is set, it also writes the mouse position each Update. It never draws, so
 * whatever renders with mat picks up these values. ZoomAreaEffect only stores the mouse position
 * in Update; in OnRenderImage it pushes position, zoom, edge and size to its copy and blits the
 * camera image through it.
 */
using UnityEngine;

namespace DordaTra.Common.PostEffect
{
    public class HoleEffect : MonoBehaviour
    {
        public bool workable { get; set; }
        public Material mat { get; private set; }

        [SerializeField]
        private Material m_Mat;

        /// <summary>
        /// The Vector4 literal is narrowed to a Vector2, so tracking starts at the screen centre
        /// (0.5, 0.5) until workable is set.
        /// </summary>
        private Vector2 _pos = new Vector4(0.5f, 0.5f);

        private Vector2 _uvOffset;
        [SerializeField]
        private Vector2 m_Offset = new Vector2(0, 240);
        public Vector2 offset
        {
            get { return m_Offset; }
            set
            {
                m_Offset = value;
                // Turns the pixel offset into a fraction of the screen, so 240 px on a 1080-high
                // screen gives about 0.222. Start runs this with the serialized offset.
                _uvOffset = new Vector2(m_Offset.x / Screen.width, m_Offset.y / Screen.height);
                if (mat)
                {
                    mat.SetVector("_UVOffset", _uvOffset);
                }
            }
        }

        [SerializeField][Range(-1f, 1f)][Tooltip("放大强度")]
        private float m_ZoomFactor = 0.4f;

        public float zoomFactor
        {
            get { return m_ZoomFactor; }
            // Unlike offset, this setter and the next two use mat without a check, so they need
            // Awake to have run first.
            set
            {
                m_ZoomFactor = value;
                mat.SetFloat("_ZoomFactor", m_ZoomFactor);
            }
        }

        [SerializeField] [Range(0.01f, 1f)] [Tooltip("放大镜大小")]
        private float m_HoleRadius = 0.15f;

        public float holeRadius
        {
            get { return m_HoleRadius; }
            set
            {
                m_HoleRadius = value;
                mat.SetFloat("_HoleRadius", m_HoleRadius);
            }
        }

        [SerializeField]
        [Range(0.0001f, 0.1f)]
        [Tooltip("凸镜边缘强度")]
        private float m_EdgeFactor = 0.05f;

        public float edgeFactor
        {
            get { return m_EdgeFactor; }
            set
            {
                m_EdgeFactor = value;
                mat.SetFloat("_EdgeFactor", m_EdgeFactor);
            }
        }


        private Vector2 _scaleFactor = Vector2.one;

        public Vector2 scaleFactor
        {
            get { return _scaleFactor; }
            set
            {
                _scaleFactor = value;
            }
        }

        private void Awake()
        {
            // Instantiate gives this component its own material, so values written later do not
            // change the shared asset or its other users.
            mat = Instantiate(m_Mat);
        }

        private void Start()
        {
            // Start runs after Awake, so mat exists when the serialized values are first written.
            mat.SetFloat("_HoleRadius", m_HoleRadius);
            mat.SetFloat("_ZoomFactor", m_ZoomFactor);
            mat.SetFloat("_EdgeFactor", m_EdgeFactor);
            offset = m_Offset;
        }

        // The copy made in Awake belongs to this component.
        private void OnDestroy()
        {
            Destroy(mat);
        }

        private void Update()
        {
            if (workable && mat)
            {
                Vector2 mousePos = Input.mousePosition;
                // Mouse pixels become screen fractions: (960, 540) on a 1920x1080 screen gives
                // (0.5, 0.5).
                _pos = new Vector2(mousePos.x / Screen.width, mousePos.y / Screen.height);
                mat.SetVector("_ScreenPos",_pos);
            }
        }
    }

    public class ZoomAreaEffect : MonoBehaviour
    {
        public bool workable { get; set; }
        public Material mat { get; private set; }

        [SerializeField]
        private Material m_Mat;

        private Vector2 _pos = new Vector4(0.5f, 0.5f);

        [SerializeField]
        [Range(-2f, 2f)]
        [Tooltip("放大强度")]
        private float m_ZoomFactor = 0.4f;

        [SerializeField]
        [Range(0f, 0.2f)]
        [Tooltip("放大镜大小")]
        private float m_Size = 0.15f;

        [SerializeField]
        [Range(0.0001f, 0.1f)]
        [Tooltip("凸镜边缘强度")]
        private float m_EdgeFactor = 0.05f;

        private void Awake()
        {
            mat = Instantiate(m_Mat);
        }

        // The copy made in Awake belongs to this component.
        private void OnDestroy()
        {
            Destroy(mat);
        }

        private void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            if (mat)
            {
                // Values are written every frame, so inspector edits to the serialized fields take
                // effect without any setters.
                mat.SetVector("_Pos", _pos);
                mat.SetFloat("_ZoomFactor", m_ZoomFactor);
                mat.SetFloat("_EdgeFactor", m_EdgeFactor);
                mat.SetFloat("_Size", m_Size);
                Graphics.Blit(source, destination, mat);
            }
            else
            {
                // Without a material the source is copied unchanged, so the camera image still
                // reaches the destination.
                Graphics.Blit(source, destination);
            }
        }

        private void Update()
        {
            if (workable)
            {
                Vector2 mousePos = Input.mousePosition;
                // This is the same mapping as in HoleEffect; the position is only stored here and
                // reaches the material at the next OnRenderImage.
                _pos = new Vector2(mousePos.x / Screen.width, mousePos.y / Screen.height);
            }
        }

    }
}
