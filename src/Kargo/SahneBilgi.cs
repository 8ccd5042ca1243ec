/*
 * Turns three-number scene directions into world vectors along three editable camera axes, and
 * back again, and keeps the most recently woken instance in a static field for other scripts.
 */
using UnityEngine;

namespace Kargo
{
    /// Kamera düzlemi taban adaptörü.
    ///  - U(2, -1, 0): dünya-taban vektörü (x→sağ, y→ileri, z→yukarı)
    ///  - Sag / Ileri / Yukari: kamera ekseni
    public class SahneBilgi : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so it stays null until an instance wakes, and the last instance to wake
        /// wins.
        /// </summary>
        public static SahneBilgi Ornek;
        public Vector3 cx = Vector3.right, cy = Vector3.forward, cz = Vector3.up;

        void Awake()
        {
            Ornek = this;
        }

        public Vector3 U(float x, float y, float z)
        {
            // Example: with the default axes, U(2, -1, 0) is (2, 0, -1).
            return cx * x + cy * y + cz * z;
        }

        public Vector3 U(Vector3 b)
        {
            return U(b.x, b.y, b.z);
        }

        /// Dünya vektörünü (2,−1,0 gibi) geçiş bazına çevirir.
        public Vector3 B(Vector3 u)
        {
            // Takes the dot product of u with each axis. This undoes U only while the three axes
            // are unit length and perpendicular to each other.
            return new Vector3(Vector3.Dot(cx, u), Vector3.Dot(cy, u), Vector3.Dot(cz, u));
        }

        public Vector3 Yukari
        {
            get { return cz; }
        }

        public Vector3 Ileri
        {
            get { return cy; }
        }

        public Vector3 Sag
        {
            get { return cx; }
        }
    }
}
