using System;
#pragma warning disable 1591

namespace Torritix.QuickConnect.UI.UICommon.CommonControls
{
    /// <summary>
    /// Class MathUtil.
    /// </summary>
    public static class MathUtil
    {
        /// <summary>
        /// Increments the decrement number.
        /// </summary>
        /// <param name="num">The number.</param>
        /// <param name="minValue">The minimum value.</param>
        /// <param name="maxVal">The maximum value.</param>
        /// <param name="increment">if set to <c>true</c> [increment].</param>
        /// <returns>System.Int32.</returns>
        public static int IncrementDecrementNumber(string num, int minValue, int maxVal, bool increment)
        {
            // The text is turned into a number and clamped first, and then the step is applied.
            int newNumber = ValidateNumber(num, minValue, maxVal);

            if (increment)
            {
                // Stepping past the maximum wraps to the minimum. For example, with bounds 1..12,
                // stepping up from 12 gives 1.
                newNumber = (newNumber == maxVal) ? minValue : newNumber + 1;
            }
            else
            {
                // Stepping below the minimum wraps to the maximum. For example, with bounds 1..12,
                // stepping down from 1 gives 12.
                newNumber = (newNumber == minValue) ? maxVal : newNumber - 1;
            }

            return newNumber;
        }

        /// <summary>
        /// Validates the number.
        /// </summary>
        /// <param name="newNum">The new number.</param>
        /// <param name="minValue">The minimum value.</param>
        /// <param name="maxValue">The maximum value.</param>
        /// <returns>System.Int32.</returns>
        public static int ValidateNumber(string newNum, int minValue, int maxValue)
        {
            int num = 0;
            if (!Int32.TryParse(newNum, out num))
            {
                // Text that cannot be parsed, including null, is treated as 0 and clamped.
                return ValidateNumber(0, minValue, maxValue);
            }

            return ValidateNumber(num, minValue, maxValue);
        }

        /// <summary>
        /// Validates the number.
        /// </summary>
        /// <param name="newNum">The new number.</param>
        /// <param name="minValue">The minimum value.</param>
        /// <param name="maxValue">The maximum value.</param>
        /// <returns>System.Int32.</returns>
        public static int ValidateNumber(int newNum, int minValue, int maxValue)
        {
            // The lower bound is applied first and the upper bound second. If minValue is greater
            // than maxValue, the result is maxValue.
            newNum = Math.Max(newNum, minValue);
            newNum = Math.Min(newNum, maxValue);
            return newNum;
        }


    }
}
