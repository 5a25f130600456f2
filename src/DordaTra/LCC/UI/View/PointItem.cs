/*
 * Image marker that stands for one point: SetPos moves it at once, Draw applies the stored
 * position again, and SetPointImg swaps the sprite.
 */
namespace DordaTra.LCC.UI.View {
    using UnityEngine;
    using UnityEngine.UI;

    public class PointItem : GeometryBase<PointItem> {
        [SerializeField] private Image m_PointImg;

        private Vector3 _pos;

        public int index { get; set; }
        public Vector3 worldPos { get; set; }

        public override App.GeometryType geometryType => App.GeometryType.Point;

        /// <summary>
        /// Draw places the marker at the position last given to SetPos.
        /// </summary>
        public override bool Draw() {
            transform.localPosition = _pos;

            return true;
        }

        /// <summary>
        /// The index is ignored; every call replaces the single stored position.
        /// </summary>
        public override void SetPos(int index, Vector3 pos) {
            _pos = pos;
            transform.localPosition = pos;
        }

        public void SetPointImg(Sprite pointSprite, bool setNativeSize = true) {
            m_PointImg.sprite = pointSprite;

            // With native size, the item's own RectTransform takes the image's size, so its bounds
            // match the sprite.
            if (setNativeSize) {
                m_PointImg.SetNativeSize();
                (transform as RectTransform).sizeDelta = m_PointImg.rectTransform.sizeDelta;
            }
        }
    }
}
