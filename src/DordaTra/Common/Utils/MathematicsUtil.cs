/*
 * Static unit conversions from metres and square metres to centimetres, feet and inches, each a
 * plain float multiplication.
 */
using UnityEngine;

namespace DordaTra.Common.Utils
{
    public static class MathematicsUtil
    {

        #region Length

        public static float Meter2Centimeter(float meter)
        {
            return meter * 100;
        }

        public static float Meter2Feet(float meter)
        {
            return meter * 3.28084f;
        }

        public static float Meter2Inch(float meter)
        {
            return meter * 39.37008f;
        }
        #endregion


        #region Area
        public static float SquareMeter2SquareCentimeter(float squareMeter)
        {
            return squareMeter * 10000;
        }
        public static float SquareMeter2SquareFeet(float squareMeter)
        {
            return squareMeter * 10.763911f;
        }

        public static float SquareMeter2SquareInch(float squareMeter)
        {
            // Goes through square feet and multiplies by 144 (12 × 12): 1 m² gives 10.763911 × 144
            // ≈ 1550.0 in².
            return SquareMeter2SquareFeet(squareMeter) * 144;
        }
        #endregion
    }

}
