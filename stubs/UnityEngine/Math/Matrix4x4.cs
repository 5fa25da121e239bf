// Stand-in for UnityEngine.Matrix4x4: a 4x4 transform matrix acting on column vectors (the camera's
// world-to-camera matrix is built from it).
using System;

namespace UnityEngine {
    /// <summary>
    /// Unlike Unity's Matrix4x4, the entries are private fields, and the struct has no indexer,
    /// identity, MultiplyPoint or other members beyond those written here; products and inverses
    /// are worked out in doubles and stored back as floats.
    /// </summary>
    public struct Matrix4x4 {
        // Entries by row then column; a default matrix is all zeros, as in the engine.
        float m00, m01, m02, m03;
        float m10, m11, m12, m13;
        float m20, m21, m22, m23;
        float m30, m31, m32, m33;

        public static Matrix4x4 Scale(Vector3 v) {
            return FromArray(new double[,] { { v.x, 0, 0, 0 }, { 0, v.y, 0, 0 }, { 0, 0, v.z, 0 }, { 0, 0, 0, 1 } });
        }

        // Translation * rotation * scale: scales, then rotates, then moves a point.
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) {
            Vector3 x = q * new Vector3(s.x, 0f, 0f), y = q * new Vector3(0f, s.y, 0f), z = q * new Vector3(0f, 0f, s.z);
            return FromArray(new double[,] { { x.x, y.x, z.x, pos.x }, { x.y, y.y, z.y, pos.y }, { x.z, y.z, z.z, pos.z }, { 0, 0, 0, 1 } });
        }

        // Gauss-Jordan elimination with partial pivoting; a singular matrix gives the zero matrix.
        public Matrix4x4 inverse {
            get {
                double[,] a = ToArray(), inv = new double[4, 4];
                for (int i = 0; i < 4; i++) {
                    inv[i, i] = 1;
                }
                for (int c = 0; c < 4; c++) {
                    int p = c;
                    for (int r = c + 1; r < 4; r++) {
                        if (Math.Abs(a[r, c]) > Math.Abs(a[p, c])) {
                            p = r;
                        }
                    }
                    if (Math.Abs(a[p, c]) < 1e-12) {
                        return new Matrix4x4();
                    }
                    for (int k = 0; k < 4; k++) {
                        (a[c, k], a[p, k]) = (a[p, k], a[c, k]);
                        (inv[c, k], inv[p, k]) = (inv[p, k], inv[c, k]);
                    }
                    double d = a[c, c];
                    for (int k = 0; k < 4; k++) {
                        a[c, k] /= d;
                        inv[c, k] /= d;
                    }
                    for (int r = 0; r < 4; r++) {
                        if (r != c && a[r, c] != 0) {
                            double f = a[r, c];
                            for (int k = 0; k < 4; k++) {
                                a[r, k] -= f * a[c, k];
                                inv[r, k] -= f * inv[c, k];
                            }
                        }
                    }
                }
                return FromArray(inv);
            }
        }

        public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs) {
            double[,] a = lhs.ToArray(), b = rhs.ToArray(), m = new double[4, 4];
            for (int r = 0; r < 4; r++) {
                for (int c = 0; c < 4; c++) {
                    m[r, c] = a[r, 0] * b[0, c] + a[r, 1] * b[1, c] + a[r, 2] * b[2, c] + a[r, 3] * b[3, c];
                }
            }
            return FromArray(m);
        }

        double[,] ToArray() {
            return new double[,] { { m00, m01, m02, m03 }, { m10, m11, m12, m13 }, { m20, m21, m22, m23 }, { m30, m31, m32, m33 } };
        }

        static Matrix4x4 FromArray(double[,] a) {
            Matrix4x4 m;
            m.m00 = (float)a[0, 0]; m.m01 = (float)a[0, 1]; m.m02 = (float)a[0, 2]; m.m03 = (float)a[0, 3];
            m.m10 = (float)a[1, 0]; m.m11 = (float)a[1, 1]; m.m12 = (float)a[1, 2]; m.m13 = (float)a[1, 3];
            m.m20 = (float)a[2, 0]; m.m21 = (float)a[2, 1]; m.m22 = (float)a[2, 2]; m.m23 = (float)a[2, 3];
            m.m30 = (float)a[3, 0]; m.m31 = (float)a[3, 1]; m.m32 = (float)a[3, 2]; m.m33 = (float)a[3, 3];
            return m;
        }
    }
}
