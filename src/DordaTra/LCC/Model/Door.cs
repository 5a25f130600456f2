/*
 * A value-type record of a door: its identifiers, link and target, world position, and a viewpoint
 * position and rotation.
 */
using UnityEngine;

namespace DordaTra.LCC.Model
{
    public struct Door
    {
        public string guid;
        public Link link;
        private string _to;

        public string to
        {
            // Readonly getters let these properties be read through readonly references without
            // the compiler making defensive copies of the struct.
            readonly get => _to;
            set => _to = value;
        }

        public string doorName;
        public Vector3 position;
        private Vector3 _viewPosition;

        public Vector3 viewPosition
        {
            readonly get => _viewPosition;
            set => _viewPosition = value;
        }

        private Quaternion _viewRotate;

        public Quaternion viewRotate
        {
            readonly get => _viewRotate;
            set => _viewRotate = value;
        }
    }
}
