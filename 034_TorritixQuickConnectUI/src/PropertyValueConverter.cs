/*
 * Turns a property value into display text, with special handling for byte arrays.
 */
namespace Torritix.QuickConnect.UI
{
    #region Using directives.
    using System;
    #endregion

    public static class PropertyValueConverter
    {
        #region Static methods.

        public static string ConverToString(object value)
        {
            if (value == null)
            {
                return null;
            }

            // A byte array of exactly 16 bytes is shown as a Guid in "D" form. Any other length
            // becomes dash-separated hex pairs, so the bytes 0x0A, 0x1B give "0A-1B".
            if (value is byte[])
            {
                byte[] valueBytes = (byte[])value;
                if (valueBytes.Length == 16)
                {
                    return new Guid(valueBytes).ToString("D");
                }

                return BitConverter.ToString(valueBytes);
            }

            return value.ToString();
        }

        #endregion
    }
}
