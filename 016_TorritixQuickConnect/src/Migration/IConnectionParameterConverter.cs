/*
 * Declares a parameterless conversion step whose input and output come from the implementing type.
 */
namespace Torritix.QuickConnect.Migration
{
    internal interface IConnectionParameterConverter
    {
        void Convert();
    }
}
