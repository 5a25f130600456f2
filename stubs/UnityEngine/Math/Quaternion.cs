// Unity engine stand-in: Quaternion (rotation value type with Unity's semantics, left-handed, ZXY Euler order).
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace UnityEngine
{
    [Serializable]
    public struct Quaternion : IEquatable<Quaternion>, IFormattable
    {
        public const float kEpsilon = 0.000001f;
        const float kVectorEpsilon = 0.00001f;

        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public float this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return x;
                    case 1: return y;
                    case 2: return z;
                    case 3: return w;
                    default: throw new IndexOutOfRangeException("Invalid Quaternion index!");
                }
            }
            set
            {
                switch (index)
                {
                    case 0: x = value; break;
                    case 1: y = value; break;
                    case 2: z = value; break;
                    case 3: w = value; break;
                    default: throw new IndexOutOfRangeException("Invalid Quaternion index!");
                }
            }
        }

        public void Set(float newX, float newY, float newZ, float newW) { x = newX; y = newY; z = newZ; w = newW; }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        [JsonIgnore]
        public Vector3 eulerAngles
        {
            get => MakePositive(ToEulerRad(this) * Mathf.Rad2Deg);
            set => this = FromEulerRad(value * Mathf.Deg2Rad);
        }

        [JsonIgnore] public Quaternion normalized => Normalize(this);
        public void Normalize() { this = Normalize(this); }

        public static Quaternion Normalize(Quaternion q)
        {
            float mag = (float)Math.Sqrt(Dot(q, q));
            if (mag < Mathf.Epsilon) return identity;
            return new Quaternion(q.x / mag, q.y / mag, q.z / mag, q.w / mag);
        }

        public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
        {
            return new Quaternion(
                lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
                lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
                lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
                lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
        }

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            float x = rotation.x * 2f, y = rotation.y * 2f, z = rotation.z * 2f;
            float xx = rotation.x * x, yy = rotation.y * y, zz = rotation.z * z;
            float xy = rotation.x * y, xz = rotation.x * z, yz = rotation.y * z;
            float wx = rotation.w * x, wy = rotation.w * y, wz = rotation.w * z;
            Vector3 res;
            res.x = (1f - (yy + zz)) * point.x + (xy - wz) * point.y + (xz + wy) * point.z;
            res.y = (xy + wz) * point.x + (1f - (xx + zz)) * point.y + (yz - wx) * point.z;
            res.z = (xz - wy) * point.x + (yz + wx) * point.y + (1f - (xx + yy)) * point.z;
            return res;
        }

        static bool IsEqualUsingDot(float dot) => dot > 1.0f - kEpsilon;

        public static bool operator ==(Quaternion lhs, Quaternion rhs) => IsEqualUsingDot(Dot(lhs, rhs));
        public static bool operator !=(Quaternion lhs, Quaternion rhs) => !(lhs == rhs);

        public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

        public static float Angle(Quaternion a, Quaternion b)
        {
            float dot = Mathf.Min(Mathf.Abs(Dot(a, b)), 1.0f);
            return IsEqualUsingDot(dot) ? 0.0f : Mathf.Acos(dot) * 2.0f * Mathf.Rad2Deg;
        }

        public static Quaternion Euler(float x, float y, float z) => FromEulerRad(new Vector3(x, y, z) * Mathf.Deg2Rad);
        public static Quaternion Euler(Vector3 euler) => FromEulerRad(euler * Mathf.Deg2Rad);

        public static Quaternion Inverse(Quaternion rotation) => new Quaternion(-rotation.x, -rotation.y, -rotation.z, rotation.w);

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float mag = axis.magnitude;
            if (mag <= kEpsilon) return identity;
            float half = angle * Mathf.Deg2Rad * 0.5f;
            float s = (float)Math.Sin(half) / mag;
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
        }

        public void ToAngleAxis(out float angle, out Vector3 axis)
        {
            Quaternion q = Normalize(this);
            float rad = 2.0f * (float)Math.Acos(Mathf.Clamp(q.w, -1f, 1f));
            angle = rad * Mathf.Rad2Deg;
            if (Mathf.Approximately(rad, 0f)) { axis = Vector3.right; return; }
            float div = 1.0f / (float)Math.Sqrt(Math.Max(0f, 1.0f - q.w * q.w));
            axis = new Vector3(q.x * div, q.y * div, q.z * div);
        }

        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
        {
            float fromMag = fromDirection.magnitude, toMag = toDirection.magnitude;
            if (fromMag < kVectorEpsilon || toMag < kVectorEpsilon) return identity;
            return FromToNormalized(fromDirection / fromMag, toDirection / toMag);
        }

        public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            float mag = forward.magnitude;
            // A forward shorter than kVectorEpsilon silently gives identity in this stub, whereas
            // Unity also returns identity but logs "Look rotation viewing vector is zero".
            if (mag < kVectorEpsilon) return identity;
            Vector3 z = forward / mag;
            Vector3 x = Vector3.Cross(upwards, z);
            float xMag = x.magnitude;
            if (xMag >= kVectorEpsilon)
            {
                x /= xMag;
                Vector3 y = Vector3.Cross(z, x);
                if (Math.Abs(y.sqrMagnitude - 1f) < kEpsilon)
                    return FromRotationMatrix(x.x, y.x, z.x, x.y, y.y, z.y, x.z, y.z, z.z);
            }
            // Forward parallel to up: Unity falls back to the shortest rotation from +Z to forward.
            return FromToNormalized(Vector3.forward, z);
        }

        public static Quaternion Lerp(Quaternion a, Quaternion b, float t) => LerpUnclamped(a, b, Mathf.Clamp01(t));

        public static Quaternion LerpUnclamped(Quaternion a, Quaternion b, float t)
        {
            Quaternion r;
            if (Dot(a, b) < 0f)
                r = new Quaternion(a.x + t * (-b.x - a.x), a.y + t * (-b.y - a.y), a.z + t * (-b.z - a.z), a.w + t * (-b.w - a.w));
            else
                r = new Quaternion(a.x + t * (b.x - a.x), a.y + t * (b.y - a.y), a.z + t * (b.z - a.z), a.w + t * (b.w - a.w));
            return Normalize(r);
        }

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => SlerpUnclamped(a, b, Mathf.Clamp01(t));

        public static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t)
        {
            float dot = Dot(a, b);
            Quaternion tmp = b;
            if (dot < 0f) { dot = -dot; tmp = new Quaternion(-b.x, -b.y, -b.z, -b.w); }
            if (dot < 0.95f)
            {
                float angle = (float)Math.Acos(dot);
                float sinadiv = 1.0f / (float)Math.Sin(angle);
                float sinat = (float)Math.Sin(angle * t);
                float sinaomt = (float)Math.Sin(angle * (1.0f - t));
                return new Quaternion((a.x * sinaomt + tmp.x * sinat) * sinadiv, (a.y * sinaomt + tmp.y * sinat) * sinadiv,
                    (a.z * sinaomt + tmp.z * sinat) * sinadiv, (a.w * sinaomt + tmp.w * sinat) * sinadiv);
            }
            return LerpUnclamped(a, tmp, t);
        }

        public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
        {
            float angle = Angle(from, to);
            if (angle == 0.0f) return to;
            return SlerpUnclamped(from, to, Mathf.Min(1.0f, maxDegreesDelta / angle));
        }

        // Euler radians -> quaternion, Unity's ZXY order: q = qY * qX * qZ.
        static Quaternion FromEulerRad(Vector3 e)
        {
            float cX = (float)Math.Cos(e.x / 2f), sX = (float)Math.Sin(e.x / 2f);
            float cY = (float)Math.Cos(e.y / 2f), sY = (float)Math.Sin(e.y / 2f);
            float cZ = (float)Math.Cos(e.z / 2f), sZ = (float)Math.Sin(e.z / 2f);
            Quaternion qX = new Quaternion(sX, 0f, 0f, cX);
            Quaternion qY = new Quaternion(0f, sY, 0f, cY);
            Quaternion qZ = new Quaternion(0f, 0f, sZ, cZ);
            return (qY * qX) * qZ;
        }

        // Quaternion -> Euler radians through the rotation matrix, as Unity's MatrixToEuler (YXZ decomposition).
        static Vector3 ToEulerRad(Quaternion q)
        {
            float x = q.x * 2f, y = q.y * 2f, z = q.z * 2f;
            float xx = q.x * x, yy = q.y * y, zz = q.z * z;
            float xy = q.x * y, xz = q.x * z, yz = q.y * z;
            float wx = q.w * x, wy = q.w * y, wz = q.w * z;
            float m00 = 1f - (yy + zz), m01 = xy - wz, m02 = xz + wy;
            float m10 = xy + wz, m11 = 1f - (xx + zz), m12 = yz - wx;
            float m22 = 1f - (xx + yy);
            Vector3 v;
            if (m12 < 0.999f)
            {
                if (m12 > -0.999f)
                {
                    v.x = (float)Math.Asin(-m12);
                    v.y = (float)Math.Atan2(m02, m22);
                    v.z = (float)Math.Atan2(m10, m11);
                }
                else
                {
                    v.x = Mathf.PI * 0.5f;
                    v.y = (float)Math.Atan2(m01, m00);
                    v.z = 0f;
                }
            }
            else
            {
                v.x = -Mathf.PI * 0.5f;
                v.y = (float)Math.Atan2(-m01, m00);
                v.z = 0f;
            }
            return MakePositiveRad(v);
        }

        static Vector3 MakePositiveRad(Vector3 e)
        {
            const float negativeFlip = -0.0001f;
            const float positiveFlip = Mathf.PI * 2f - 0.0001f;
            for (int i = 0; i < 3; i++)
            {
                if (e[i] < negativeFlip) e[i] += 2f * Mathf.PI;
                else if (e[i] > positiveFlip) e[i] -= 2f * Mathf.PI;
            }
            return e;
        }

        static Vector3 MakePositive(Vector3 euler)
        {
            float negativeFlip = -0.0001f * Mathf.Rad2Deg;
            float positiveFlip = 360.0f + negativeFlip;
            for (int i = 0; i < 3; i++)
            {
                if (euler[i] < negativeFlip) euler[i] += 360.0f;
                else if (euler[i] > positiveFlip) euler[i] -= 360.0f;
            }
            return euler;
        }

        // Shortest rotation between two unit vectors (Moller-Hughes matrix, as Unity's FromToRotation).
        static Quaternion FromToNormalized(Vector3 from, Vector3 to)
        {
            Vector3 v = Vector3.Cross(from, to);
            float e = Vector3.Dot(from, to);
            float f = e < 0 ? -e : e;
            if (f > 1.0f - kEpsilon)
            {
                Vector3 ax;
                float ox = Math.Abs(from.x), oy = Math.Abs(from.y), oz = Math.Abs(from.z);
                if (ox < oy) ax = ox < oz ? new Vector3(1f, 0f, 0f) : new Vector3(0f, 0f, 1f);
                else ax = oy < oz ? new Vector3(0f, 1f, 0f) : new Vector3(0f, 0f, 1f);
                Vector3 u = ax - from, w = ax - to;
                float c1 = 2.0f / Vector3.Dot(u, u), c2 = 2.0f / Vector3.Dot(w, w), c3 = c1 * c2 * Vector3.Dot(u, w);
                float[,] m = new float[3, 3];
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                        m[i, j] = -c1 * u[i] * u[j] - c2 * w[i] * w[j] + c3 * w[i] * u[j];
                    m[i, i] += 1.0f;
                }
                return FromRotationMatrix(m[0, 0], m[0, 1], m[0, 2], m[1, 0], m[1, 1], m[1, 2], m[2, 0], m[2, 1], m[2, 2]);
            }
            float h = 1.0f / (1.0f + e);
            float hvx = h * v.x, hvz = h * v.z, hvxy = hvx * v.y, hvxz = hvx * v.z, hvyz = hvz * v.y;
            return FromRotationMatrix(
                e + hvx * v.x, hvxy - v.z, hvxz + v.y,
                hvxy + v.z, e + h * v.y * v.y, hvyz - v.x,
                hvxz - v.y, hvyz + v.x, e + hvz * v.z);
        }

        // 3x3 rotation matrix (row, column) -> quaternion, as Unity's MatrixToQuaternion.
        internal static Quaternion FromRotationMatrix(float m00, float m01, float m02, float m10, float m11, float m12,
            float m20, float m21, float m22)
        {
            float[,] m = { { m00, m01, m02 }, { m10, m11, m12 }, { m20, m21, m22 } };
            Quaternion q = new Quaternion();
            float trace = m00 + m11 + m22;
            if (trace > 0.0f)
            {
                float root = (float)Math.Sqrt(trace + 1.0f);
                q.w = 0.5f * root;
                root = 0.5f / root;
                q.x = (m21 - m12) * root;
                q.y = (m02 - m20) * root;
                q.z = (m10 - m01) * root;
            }
            else
            {
                int[] next = { 1, 2, 0 };
                int i = 0;
                if (m11 > m00) i = 1;
                if (m22 > m[i, i]) i = 2;
                int j = next[i], k = next[j];
                float root = (float)Math.Sqrt(m[i, i] - m[j, j] - m[k, k] + 1.0f);
                q[i] = 0.5f * root;
                root = 0.5f / root;
                q.w = (m[k, j] - m[j, k]) * root;
                q[j] = (m[j, i] + m[i, j]) * root;
                q[k] = (m[k, i] + m[i, k]) * root;
            }
            return Normalize(q);
        }

        public override bool Equals(object other) => other is Quaternion q && Equals(q);
        public bool Equals(Quaternion other) => x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w);
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);

        public override string ToString() => ToString(null, null);
        public string ToString(string format) => ToString(format, null);

        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format)) format = "F5";
            if (formatProvider == null) formatProvider = CultureInfo.InvariantCulture.NumberFormat;
            return string.Format("({0}, {1}, {2}, {3})", x.ToString(format, formatProvider), y.ToString(format, formatProvider),
                z.ToString(format, formatProvider), w.ToString(format, formatProvider));
        }
    }
}
