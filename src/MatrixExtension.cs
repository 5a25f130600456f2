using UnityEngine;

public static class MatrixExtension
{
    #region Execute by order (Position->Rotation->Scale)
    /// <summary>
    /// 提取位置
    /// </summary>
    /// <param name="matrix"></param>
    /// <param name="position"></param>
    public static void DecomposeMatrixPosition(this Matrix4x4 matrix, out Vector3 position)
    {
        // Column 3 holds the translation. The Vector4-to-Vector3 conversion drops w.
        position = matrix.GetColumn(3);
    }

    /// <summary>
    /// 提取旋转
    /// </summary>
    /// <param name="matrix"></param>
    /// <param name="rotation"></param>
    public static void DecomposeMatrixRotation(this Matrix4x4 matrix, out Quaternion rotation)
    {
        Matrix4x4 mat = matrix;
        // Normalizing the basis columns removes scale, so only direction reaches LookRotation.
        mat.SetColumn(0, matrix.GetColumn(0).normalized);
        mat.SetColumn(1, matrix.GetColumn(1).normalized);
        mat.SetColumn(2, matrix.GetColumn(2).normalized);
        // Forward is column 2 and up is column 1. Column 0 is not read, so the rotation cannot
        // carry a mirror along x.
        rotation = Quaternion.LookRotation(mat.GetColumn(2), mat.GetColumn(1));
    }

    /// <summary>
    /// 提取缩放
    /// </summary>
    /// <param name="matrix"></param>
    /// <param name="scale"></param>
    public static void DecomposeMatrixScale(this Matrix4x4 matrix, out Vector3 scale)
    {
        // Column lengths are never negative. Columns scaled by 2, 3 and 4 give (2, 3, 4).
        scale = new Vector3(matrix.GetColumn(0).magnitude,
                                 matrix.GetColumn(1).magnitude,
                                 matrix.GetColumn(2).magnitude);

        // Detect negative scale; use determinant of 3x3 non-translation matrix
        // 
        //     | a  b  c |    
        // M = | d  e  f |
        //     | g  h  i |
        //
        // det(M) = a * (ei − fh) − b * (di − fg) + c * (dh − eg)

        if (matrix.Determinant() < 0f)
        {
            // A negative determinant means a mirrored basis. Only x receives the sign: a flip on
            // any single axis comes back as (-1, 1, 1) scale.
            scale.x = -scale.x;
        }
    }
    /// <summary>
    /// 分解矩阵 一次性提取 P，R，S
    /// </summary>
    /// <param name="matrix"></param>
    /// <returns></returns>
    public static void DecomposeMatrix(this Matrix4x4 matrix, out Vector3 position, out Quaternion rotation, out Vector3 scale)
    {
        // The three extractions read the matrix independently, so their order does not change the
        // results.
        DecomposeMatrixPosition(matrix, out position);

        DecomposeMatrixRotation(matrix, out rotation);

        DecomposeMatrixScale(matrix, out scale);
    }

    /// <summary>
    /// 求4x4矩阵的行列式
    /// </summary>
    /// <param name="matrix"></param>
    /// <returns></returns>
    public static float Determinant(this Matrix4x4 matrix)
    {
        float a = matrix.m00;
        float b = matrix.m01;
        float c = matrix.m02;
        float d = matrix.m03;
        float e = matrix.m10;
        float f = matrix.m11;
        float g = matrix.m12;
        float h = matrix.m13;
        float i = matrix.m20;
        float j = matrix.m21;
        float k = matrix.m22;
        float l = matrix.m23;
        float n = matrix.m30;
        float m = matrix.m31;
        float o = matrix.m32;
        float p = matrix.m33;
        // Expansion along the bottom row. For an affine matrix with bottom row (0, 0, 0, 1) only
        // the p term remains, which is the upper-left 3x3 determinant.
        return n * (d * g * j - c * h * j - d * f * k + b * h * k + c * f * l - b * g * l)
                  + m * (a * g * l - a * h * k + d * e * k - c * e * l + c * h * i - d * g * i)
                  + o * (a * h * j - a * f * l - d * e * j + b * e * l + d * f * i - b * h * i)
                  + p * (-c * f * i - a * g * j + a * f * k + c * e * j - b * e * k + b * g * i);
    }
    #endregion
}
