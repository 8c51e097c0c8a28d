using UnityEngine;

namespace VelteRo
{
    public class InteriorWall : MonoBehaviour
    {

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        public int x { get; private set; }

        public int z { get; private set; }

        public int rotate { get; private set; }

        /// <summary>
        /// Sets grid cell and rotation once; setters are private, so this is the only way these
        /// values change after creation.
        /// </summary>
        public void Init(int _x, int _z, int _rotate)
        {
            x = _x;
            z = _z;
            rotate = _rotate;
        }
    }
}
